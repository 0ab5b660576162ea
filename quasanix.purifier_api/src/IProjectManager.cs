/*
 * Declares the contract for an object that loads, saves and unloads a project file. It exposes
 * what the file holds: its projects, peak lists, searches, de novo results, Mascot configuration
 * and progress monitors. Implementations also raise property-change notifications, report errors
 * through ErrorHandler and must be disposed. The LoadPeakLists and LoadNewSearchResult handlers
 * let a caller receive peak lists and searches as they are loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using quasanix.msparser;
using quasanix.purifier_api.Events;
using quasanix.purifier_api.config;
using quasanix.purifier_api.Digest;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.Fragment;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Utils;
using quasanix.msquantlib;
using mdroapi;
using System.IO;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Provides an interface for classes that load and save project files.
    /// </summary>
    public interface IProjectManager : ErrorHandler, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Both handlers are settable properties rather than events, so assigning one replaces any
        /// handler set before it.
        /// </summary>
        LoadPeakListsHandler LoadPeakLists { get; set; }
        LoadNewSearchHandler LoadNewSearchResult { get; set; }

        bool IsLoaded { get; }
        bool IsReadOnly { get; set; }
        QuantlibProject.PRJ_TYPE ProjectType { get; }
        NewProjectDefinition NewProjectDefinition { get; }
        string CacheFileDirectory { get; }

        void ClearMascotConfigFiles();
        bool ContinueLoading();
        MascotSearchDisplaySettings DefaultSearchDisplaySettings { get; set; }
        void DeletePeakLists();
        /// <summary>
        /// Searches can be deleted by status object, by master search or by task id string; only
        /// the master-search overload reports success through a bool result.
        /// </summary>
        void DeleteSearch(PurifierSearchStatus search);
        bool DeleteSearch(PurifierMasterSearch search);
        void DeleteSearch(string taskid);
        /// <summary>
        /// deleteSequenceTags defaults to true, so a plain call also removes sequence tags.
        /// </summary>
        void DeleteSearches(bool deleteSequenceTags = true);
        ReadOnlyCollection<DeNovoSearch> DenovoSearches { get; }
        DigestManager DigestManager { get; }
        Distiller Distiller { get; }
        DistillerData2 DistillerData { get; set; }
        bool ExportDeNovoCSV(StreamWriter csv, int projectIndex = 0 /* zero mean all */);
        bool ExportDeNovoCSV(string file, int projectIndex = 0 /* zero mean all */);
        /// <summary>
        /// projectIndex defaults to -1 here but to 0 in ExportDeNovoCSV, where 0 means all, so the
        /// two exports do not share one default convention.
        /// </summary>
        bool ExportPeakLists(string filename, PeakListFormatOptions options, int projectIndex = -1, int peakListIndex = 0);
        bool ExportPeakLists(string filename, PeakListFormattingOptions options, int projectIndex = -1, int peakListIndex = 0);
        List<String> ExportProjectPeaklists(PeakListFormatOptions options);
        string FileDirectoryPath { get; }
        string Filename { get; }
        FragmentationManager FragmentationManager { get; }
        int GetNumberOfProjects();
        IProject GetProject(int index);
        Search GetSearch(string taskid);
        string GetTempFileName();
        bool HasPeakLists { get; }
        bool HasSearches { get; }
        bool IsExistingProjectFile { get; }
        bool IsIndependentMultifile { get; }
        bool IsMascotConfigFilesSet { get; }
        bool IsValid { get; }
        Search LoadedSearch { get; set; }
        ms_http_client.LoginResultCode LoginToMascotServer();
        MascotConfigFiles MascotConfigFiles { get; set; }
        MascotServer MascotServer { get; set; }
        CompositeMonitor MdroCompositeMonitor { get; }
        Monitor MdroLogMonitor { get; }
        Monitor MdroProgressMonitor { get; }
        Multiproject Multiproject { get; }
        PurifierProgressPump ProgressPump { get; set; }
        string ProjectCachePath { get; }
        string ProjectFilename { get; }
        ReadOnlyCollection<IProject> Projects { get; }
        /// <summary>
        /// taskid defaults to -1; the results come back through the out parameter, and the return
        /// value reports the outcome.
        /// </summary>
        QuantlibProject.QUANTITATE_RETURN_VAL Quantitate(PurifierNumberRanges proteinIndexes, out QuantitationData quantitationResults,
            long taskid = -1);
        string QuantitationSchemaFile { get; }
        string CrosslinkingSchemaFile { get; }
        bool SaveAs(string targetFile);
        ReadOnlyCollection<Search> Searches { get; }
        void SetDistillerData(DistillerData2 dd);
        string Title { get; }
        string UnimodSchemaFile { get; }
        void Unload();
        /// <summary>
        /// loadSearch defaults to true; the overload taking an existing Search has no such flag.
        /// </summary>
        void AddNewSearch(NewSearchDetails srch, bool loadSearch = true);
        PurifierSearchStatus GetSearchStatus(string taskId);
        void AddNewSearch(Search srch);
        string XmlSchemaPath { get; }
    }
}
