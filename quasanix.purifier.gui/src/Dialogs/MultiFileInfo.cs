using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using mdroapi;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api;
using Alphaleonis.Win32.Filesystem;
using System.Runtime.InteropServices;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Encapsulates the information necessary to add Distiller Projects, normal raw files
    /// or multifile project files
    /// </summary>
    public partial class MultiFileInfo : INotifyPropertyChanged, IProjectFileDefinition
    {
        // the source of a file of the open project (null for a file being added)
        public ISource Source { get; private set; }
        private string sampleName_;
        /// <summary>
        /// Return / Set the SampleName of the datasource
        /// </summary>
        public string SampleName
        {
            get
            {
                return sampleName_;
            }

            set
            {
                if (sampleName_ != value)
                {
                    sampleName_ = value;
                    raisePropertyChanged();
                }
            }
        }

        private int sampleNumber_;
        /// <summary>
        /// Return/ Set the Sample Number of the datasource
        /// </summary>
        public int SampleNumber
        {
            get
            {
                return sampleNumber_;
            }

            set
            {
                if (sampleNumber_ != value)
                {
                    sampleNumber_ = value;
                    raisePropertyChanged();
                }
            }
        }

        private string status_;
        /// <summary>
        /// Return Set the Status of the file
        /// </summary>
        public string Status
        {
            get
            {
                return status_;
            }

            set
            {
                if (status_ != value)
                {
                    status_ = value;
                    raisePropertyChanged();
                }
            }
        }

        private string fileName_;
        /// <summary>
        /// Returns / Sets the filename of the  file
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName_;
            }

            set
            {
                if (fileName_ != value)
                {
                    fileName_ = value;
                    raisePropertyChanged();
                }
            }
        }

        private string path_;
        /// <summary>
        /// Returns /Sets the path of the file
        /// </summary>
        public string Path
        {
            get
            {
                return path_;
            }

            set
            {
                if (path_ != value)
                {
                    path_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns whether it is a Distiller project
        /// </summary>
        public bool IsProject
        {
            get;
            private set;
        }

        private FileType dataFormat_;
        /// <summary>
        /// Returns the Filetype format 
        /// </summary>
        public FileType DataFormat
        {
            get
            {
                return dataFormat_;
            }
        }

        /// <summary>
        /// Raw file path of the data source
        /// </summary>
        public string RawFilePath
        {
            get;
            private set;
        }

        /// <summary>
        /// Additional data source settings such as HyStar method, hash
        /// </summary>
        public IAdditionalDataSourceParameters AdditionalParameters
        {
            get;
            set;
        }

        /// <summary>
        /// Sample Number greater than 0
        /// </summary>
        public bool IsValid
        {
            get
            {
                return SampleNumber > 0;
            }
        }

        /// <summary>
        /// Initializes a new instance of the MultiFileInfo class.
        /// </summary>
        public MultiFileInfo() { }

        /// <summary>
        /// Constructs a MultiFileInfo class based on the project file
        /// </summary>
        /// <param name="src">Data source of an opened distiller project</param>
        public MultiFileInfo(ISource src)
        {
            // Fills the item from a source already open in a project, so the project itself is
            // never opened here.
            SampleName = src.SampleName;
            SampleNumber = src.SampleNumber;
            RawFilePath = src.Path;
            // The status depends only on whether the owning project already has peak lists.
            Status = src.Project.HasPeaklists ? Purifier.IDS_PROCESSED : Purifier.IDS_NEW;

            // A project without a saved path falls back to the raw file's name and folder.
            // Otherwise the project file's own name and folder are shown.
            if (System.String.IsNullOrWhiteSpace(src.Project.ProjectPath))
            {
                FileName = Alphaleonis.Win32.Filesystem.Path.GetFileName(src.Path);
                Path     = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(src.Path);
            }
            else
            {
                FileName = Alphaleonis.Win32.Filesystem.Path.GetFileName(src.Project.ProjectPath);
                Path     = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(src.Project.ProjectPath);
            }

            // This constructor always marks the item as a Rover project, whatever the raw file's
            // own format is.
            dataFormat_ = FileTypes.GetSupportedFileTypes().GetFileType(FileTypes.FileType_e.Rover);
            IsProject = true;
            Source = src;
        }

        /// <summary>
        /// Initializes a new instance of the MultiFileInfo class initialized by the file file and format
        /// This supports the drag-n-drop mechanism to determine if the said data file is valid .
        /// </summary>
        /// <param name="filename">filename for a single file, and umbrella filename for DTF</param>
        /// <param name="format">FileType format   </param>
        /// <param name="sampleIndex">default sample index for the umbrella file, does not apply to project files</param>
        public MultiFileInfo(string filename, FileType format, int sampleIndex = 1)
        {
            // Starts as new. Each failure path below overwrites this with its own message.
            Status = Purifier.IDS_NEW;

            if (format.FileFormat == FileTypes.FileType_e.Rover)
            {
                // Set before opening, so the item counts as a project even when opening fails.
                IsProject = true;
                // Load up the mdro project
                IMDROProject project = null;

                try
                {
                    mdroapi.MDROProjectManager spMgr = PurifierApiExtensionMethods.PurifierApiExtensionMethods.CreateMDROProjectManager(quasanix.purifier_api.settings.MdroEnvironment.GetMdroEnvironment());
                    // The project is opened read-only and closed again in the finally block. Only
                    // its first data source spec is read.
                    project = spMgr.Open(filename, (int)mdroapi.MDROProjectFlags.MDROPROJECT_FLAG_OPEN_READ_ONLY);

                    if (project.IsOpen)
                    {
                        DataSourceSpecCollection dataSourceSpecColn = project.DataSourceSpecColln;
                        // Only the spec at index 1 is read. Projects holding more than one spec
                        // are rejected further down.
                        DataSourceSpec dataSourceSpec = dataSourceSpecColn[1];

                        DataSourceCollection dataSource = PurifierApiExtensionMethods.PurifierApiExtensionMethods.CreateMDRODataSourceCollection(quasanix.purifier_api.settings.MdroEnvironment.GetMdroEnvironment());
                        // Must run before ActivePath is read, because the sample info and
                        // RawFilePath below use that path.
                        dataSourceSpec.CheckRawFilePath(project, false);
                        IDataSourceHeader dshdr = dataSource.GetSampleInfo(dataSourceSpec.Format, dataSourceSpec.ActivePath, dataSourceSpec.Sample);

                        SampleName = dshdr.SampleName;
                        SampleNumber = dataSourceSpec.Sample;
                        RawFilePath = dataSourceSpec.ActivePath;

                        // The sample fields are filled first and then cleared on rejection.
                        // RawFilePath keeps the value it was given. A SampleNumber of 0 makes
                        // IsValid false.
                        if (project.IsIndependentMultifileProject())
                        {
                            Status = ErrorMessagesGUI.ERR_CANNOT_SELECT_MULTIFILE;
                            SampleNumber = 0;
                            SampleName = String.Empty;
                        }
                        else if (dataSourceSpecColn.Count > 1)
                        {
                            Status = ErrorMessagesGUI.ERR_ONLY_SINGLE_DATASOURCE;
                            SampleNumber = 0;
                            SampleName = String.Empty;
                        }
                    }
                    else
                    {
                        // A project that does not report itself as open gets empty sample data, so
                        // IsValid is false.
                        SampleName = String.Empty;
                        SampleNumber = 0;

                        Status = "Unable to open project file";
                    }
                }
                catch (COMException e)
                {
                    SampleName = String.Empty;
                    SampleNumber = 0;

                    Status = e.Message;
                }
                finally
                {
                    // Closes only a project that was actually opened, so a failed Open is not
                    // closed a second time.
                    if (project != null && project.IsOpen) project.Close();
                }
            }
            else
                try
                {
                    // Non-project files need a format with a value in MdroFormat. A format without
                    // one throws before the try can turn the error into a status message.
                    IDataSourceHeader dshdr = PurifierApiExtensionMethods.PurifierApiExtensionMethods.CreateMDRODataSourceCollection(quasanix.purifier_api.settings.MdroEnvironment.GetMdroEnvironment()).GetSampleInfo(format.MdroFormat.Value, filename, sampleIndex);
                    
                    SampleName = dshdr.SampleName;
                    SampleNumber = sampleIndex;
                    RawFilePath = filename;
                }
                catch (COMException e)
                {
                    SampleName = String.Empty;
                    SampleNumber = 0;

                    Status = e.Message;
                }

            // FileName and Path always come from the given filename, even after a failure. A
            // rejected file can still be shown with its location.
            FileName = Alphaleonis.Win32.Filesystem.Path.GetFileName(filename);
            Path = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(filename);
            dataFormat_ = format;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With CallerMemberName, each setter reports its own property name without passing a
        /// string.
        /// </summary>
        private void raisePropertyChanged([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #region IProjectFileDefinition explicit interface implementation

        bool IProjectFileDefinition.IsRovProjectFile
        {
            get
            {
                return IsProject;
            }
        }

        mdroDataSourceFormat_e IProjectFileDefinition.DataSourceFormat
        {
            get
            {
                // Projects always report the text format. Other files report their own format.
                return IsProject ? mdroDataSourceFormat_e.mdroDataSourceFormatText : DataFormat.MdroFormat.Value;
            }
        }

        string IProjectFileDefinition.Path
        {
            get
            {
                // For projects this is the project file's full path. For raw files it is the raw
                // data path.
                if (IsProject)
                    return Alphaleonis.Win32.Filesystem.Path.Combine(Path, FileName);
                else
                    return RawFilePath;
            }
        }

        int? IProjectFileDefinition.SampleIndex
        {
            get
            {
                // Projects have no sample index, so null is returned for them.
                int? sampleIndex = null;
                if (!IsProject)
                    sampleIndex = SampleNumber;

                return sampleIndex;
            }
        }

        #endregion
    }

    /// <summary>
    /// Compares items by what they refer to, not by reference.
    /// </summary>
    class MultiFileInfoEqualityComparer : IEqualityComparer<MultiFileInfo>
    {
        #region IEqualityComparer implementation
        public bool Equals(MultiFileInfo x, MultiFileInfo y)
        {
            // Two Rover projects match on folder and file name. Any other pair, including mixed
            // pairs, matches on raw path and sample number.
            if (x.DataFormat.FileFormat == FileTypes.FileType_e.Rover && y.DataFormat.FileFormat == FileTypes.FileType_e.Rover)
                return x.Path == y.Path && x.FileName == y.FileName;

            return x.RawFilePath == y.RawFilePath && x.SampleNumber == y.SampleNumber;
        }

        public int GetHashCode(MultiFileInfo obj)
        {
            // Equals matches Rover pairs on file location and any other pair on raw path and
            // sample number. No field is shared by every matching pair, so every item gets the
            // same hash and Equals decides.
            return 0;
        }
        #endregion
    }
}
