using System.Collections.Generic;
using quasanix.purifier_api.Events;
using quasanix.purifier_api.config;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.tasks;
using quasanix.msquantlib;
using mdroapi;
using ProcessingOptions = mdroapi.ProcessingOptions;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Provides a base interface for project classes
    /// </summary>
    public interface IProject : IMDROProjectStreamHelper
    {
        /// <summary>
        /// Consulted before peak lists are created; the flag says whether a data source is being
        /// loaded, and the returned value decides whether creation goes on.
        /// </summary>
        CreatePeakListsFlowControlHandler CreatePeakListsFlowHandler { get; set; }
        QuantlibProject.PRJ_TYPE ProjectType { get; }
        DenovoManager DenovoManager { get; }
        /// <summary>
        /// Deprecated. Temporary reference to a single Denovo Search
        /// </summary>
        DeNovoSearch DenovoSearch { get; }
        Distiller Distiller { get; }
        bool HasDenovoSearchResults { get; }
        bool HasPeaklists { get; }
        bool HasSequenceTags { get;  }
        bool HasSubSearches { get; }
        /// <summary>
        /// Position of this project within its project manager, which
        /// IProjectManager.GetProject(int) takes back as an index.
        /// </summary>
        int Index { get;  }
        bool IsValid { get;  }
        DataSourceCollection MdroDataSourceCollection { get; set; }
        DataSourceSpecCollection MdroDataSourceSpecCollection { get;  }
        PeakListCollection MdroPeakListCollection { get;  }
        MDROProject MdroProject { get;  }

        /// <summary>
        /// List of all PeakList objects populated in the project.
        /// </summary>
        PeakLists PeakLists { get; set; }
        string ProjectCachePath { get;  }
        IProjectManager ProjectManager { get;  }
        string ProjectPath { get;  }
        ProcessingOptions ProjectProcessingOptions { get; set; }
        IScanCollection ProjectScans { get;  }
        /// <summary>
        /// Api deprecated equivalent to DistillerData2
        /// </summary>
        [System.Obsolete("ProjectSettings is obsolete.", false)]
        DistillerData2 ProjectSettings { get;  }
        PurifierSearchStatusList PurifierSearchStatusList { get;  }
        SequenceTags SequenceTags { get;  }
        IEnumerable<ISource> Sources { get;  }
        string Title { get;  }
        /// <summary>
        /// Looks a scan up by data source id and scan id; the return value reports whether one was
        /// found, so scan is only meaningful when it is true.
        /// </summary>
        bool GetScan(int sourceId, int scanId, out Scan scan);
        string GetTempFileName();
        /// <summary>
        /// If sender is not null and the update occurs on a backgroundWorker then the method will query for
        /// cancellation status.
        /// </summary>
        PeakLists ProcessScans(out mdroapi.mdroProcessingStatus_e status, int minScanNumber = -1, int maxScanNumber = -1, Worker sender = null, bool updateProjectSettingsRange = true);
        bool SaveAs(string targetFile);
        void Unload();
    }

    /// <summary>
    /// Describes a file that a project is built from: its path, its data source format and, for
    /// some formats, a sample index.
    /// </summary>
    public interface IProjectFileDefinition
    {
        bool IsRovProjectFile { get; }
        mdroDataSourceFormat_e DataSourceFormat { get;}
        string Path { get; }
        /// <summary>
        /// SampleIndex is assigned for Agilent .D and Waters .raw files, so that a dataSource can be checked for uniqueness
        /// by comparing project Id and index.
        /// </summary>
        int? SampleIndex { get; }
    }

}
