/*
 * Represents one data project, opened either from a stored project file or from a list of raw data
 * files, and saves it back as a project file. The constructors tie the project to its manager,
 * which also acts as the error handler. They then either read the stored data source specs and
 * search status, or build specs from the raw paths, open the data source collection and wrap each
 * spec as a source. Peak lists, de novo results, sequence tags and sub-searches belong to the
 * project and are created lazily; changing the processing options marks them all for deletion.
 * SaveAs writes options, peak lists, search results, de novo results, tags, settings and search
 * status into one project file in a fixed order while reporting progress, and Unload and Dispose
 * release these pieces in turn. In independent multifile mode the settings, cache folder and
 * searches come from per-index sub-project data instead of the manager's shared ones.
 */
using PurifierApiExtensionMethods;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.Events;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using Alphaleonis.Win32.Filesystem;
using mdroapi;
using quasanix.msparser;
using System;
using System.Xml;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using quasanix.purifier_api.IndependentMultifile;
using quasanix.purifier_api.Utils;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;

namespace quasanix.purifier_api
{
    public partial class Project
        : DynamicFields,
        System.IDisposable,
        System.ComponentModel.INotifyPropertyChanged,
        IProject,
        IMDROProjectStreamHelper
    {
        /// <summary>
        /// Signed HResults compared against COMException.HResult; unchecked lets a value with the
        /// high bit set be stored as a negative int. The uint constants below are compared instead
        /// against ErrorCode cast to uint in processOpenCollectionCOMException.
        /// </summary>
        private const int MdroNoSuchStreamHResult = unchecked((int)0x80040236);
        private const int DistillerCouldNotAchieveProcOptsHResult = unchecked((int)0x80040225);
        private const uint DistillerScanTypeUnknown = 0x8004080A;
        private const uint DistillerMassUnknown = 0x8004080C;
        private const uint DistillerCentroidUnknown = 0x8004080F;
        private const uint DistillerBadFile = 0x8004086D;

        #region IProject methods

        /// <summary>
        /// Set partway through Dispose(bool), after peak lists and the de novo manager have been
        /// released. From then on HasPeaklists reports false, and a second Dispose(bool) call
        /// returns immediately.
        /// </summary>
        bool disposed_ = false;

        public IProjectManager ProjectManager { get; private set; }

        /// <summary>
        /// Maps the manager's project type onto the quant library type. The two FTICR variants map
        /// to their MALDI and ESI counterparts, and every other value, including unknown ones,
        /// falls through to GENERIC.
        /// </summary>
        public quasanix.msquantlib.QuantlibProject.PRJ_TYPE ProjectType
        {
            get
            {
                if ((mdroapi.PRJ_TYPE)ProjectManager.ProjectType == mdroapi.PRJ_TYPE.PRJ_TYPE_FTICR_MALDI)
                {
                    return quasanix.msquantlib.QuantlibProject.PRJ_TYPE.MALDI_FTICR;
                }
                if ((mdroapi.PRJ_TYPE)ProjectManager.ProjectType == mdroapi.PRJ_TYPE.PRJ_TYPE_FTICR_ESI)
                {
                    return quasanix.msquantlib.QuantlibProject.PRJ_TYPE.ESI_FTICR;
                }
                else
                {
                    return quasanix.msquantlib.QuantlibProject.PRJ_TYPE.GENERIC;
                }
            }
        }

        /// <summary>
        /// Local validity flag. While it is false, IsValid is false whatever the error handler
        /// says; while it is true, IsValid defers to errorHandler_.isValid(). The constructor sets
        /// it from the result of loading the search status.
        /// </summary>
        private bool valid_ = true;

        public bool IsValid
        {
            get
            {
                if (!valid_)
                {
                    return valid_;
                }
                return errorHandler_.isValid();
            }
            private set
            {
                valid_ = value;
            }
        }

        /// <summary>
        /// Starts at 1, so a constructor passing 1 changes nothing and raises no Index event.
        /// </summary>
        private int index_ = 1;

        public int Index
        {
            get
            {
                return index_;
            }
            internal set
            {
                // Setting the same value is a no-op. A new value is pushed to every sub-project
                // search so each search's ProjectIndex follows this project's position, and only
                // then is the change event raised.
                if (index_ != value)
                {
                    index_ = value;

                    if (subProjectSearches_ != null && subProjectSearches_.Count > 0)
                    {
                        foreach (var search in subProjectSearches_)
                        {
                            search.ProjectIndex = index_;
                        }
                    }
                    RaisePropertyChanged("Index");
                }
            }
        }

        private string title_ = null;

        public string Title
        {
            get
            {
                return title_;
            }
            private set
            {
                // Title changes are announced so bound views refresh. loadSources can overwrite
                // the constructor's title with the data file name.
                title_ = value;
                this.RaisePropertyChanged("Title");
            }
        }
        public IEnumerable<ISource> Sources { get; private set; }

        public quasanix.purifier_api.Events.CreatePeakListsFlowControlHandler CreatePeakListsFlowHandler { get; set; }

        #region mdro project handling

        private MDROProject mdroProject_ = null;

        public MDROProject MdroProject
        {
            get
            {
                return mdroProject_;
            }
            // Replacing the project first closes the previous one if it is still open, so
            // assigning a fresh MDROProject (as SaveAs does after creating a new file) releases
            // the old file. Assigning null also closes it.
            private set
            {
                if (mdroProject_ != null)
                {
                    if (mdroProject_.IsOpen)
                    {
                        mdroProject_.Close();
                    }
                }
                mdroProject_ = value;
                RaisePropertyChanged("MdroProject");
            }
        }

        private PeakLists peakLists_ = null;

        /// <summary>
        /// Filled from the stored project in loadSources, or built from raw file paths in
        /// loadRawFiles; the collection is indexed from 1.
        /// </summary>
        public DataSourceSpecCollection MdroDataSourceSpecCollection { get; private set; }
        
        private DataSourceCollection mdroDataSourceCollection_ = null;

        /// <summary>
        /// Set to null by Unload and Dispose, after which ProjectScans and SaveAs cannot reach the
        /// data sources until it is rebuilt.
        /// </summary>
        public DataSourceCollection MdroDataSourceCollection
        {
            get
            {
                return mdroDataSourceCollection_;
            }
            set
            {
                mdroDataSourceCollection_ = value;
            }
        }
        /// <summary>
        /// Reading this goes through the lazy PeakLists getter, so it creates an empty PeakLists
        /// object if none exists yet.
        /// </summary>
        public PeakListCollection MdroPeakListCollection
        {
            get
            {
                PeakListCollection oPeakLists = null;
                if (PeakLists != null)
                {
                    oPeakLists = PeakLists.MdroPeakListCollection;
                }
                return oPeakLists;
            }
        }

        public IScanCollection ProjectScans
        {
            get
            {
                return MdroDataSourceCollection.Scans;
            }
        }

        #endregion

        #region peaklist handling
        /// <summary>
        /// Evaluating this also creates the lazy PeakLists object on first use. A peak list set
        /// marked for deletion counts as having no peak lists.
        /// </summary>
        public bool HasPeaklists
        {
            get
            {
                if (disposed_)
                {
                    return false;
                }
                if (PeakLists != null && !PeakLists.IsDelete)
                {
                    return PeakLists.HasPeaklists;
                }

                return false;
            }
        }

        /// <summary>
        /// Only meaningful in independent multifile mode: true as soon as one sub-search is neither
        /// marked for deletion nor invalid. Callers that then loop over subProjectSearches_ visit
        /// the deleted or invalid entries as well.
        /// </summary>
        public bool HasSubSearches
        {
            get
            {
                if (ProjectManager.IsIndependentMultifile)
                {
                    if (subProjectSearches_ != null && subProjectSearches_.Count > 0)
                    {
                        foreach (Search search in subProjectSearches_)
                        {
                            if (!search.IsDelete && search.IsValid)
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }
                return false;
            }
        }

        //since we now support merged peaklist we can have mulitple files
        //Current project has just one peaklist
        //For a vector of peaklist collections to make sense we will need to extend
        public PeakLists PeakLists
        {
            get
            {
                // Lazily creates an empty set owned by this project and subscribes to its property
                // changes; Dispose unsubscribes before dropping it.
                if (peakLists_ == null)
                {
                    peakLists_ = new PeakLists(this);
                    peakLists_.PropertyChanged += peakLists__PropertyChanged;
                }
                return peakLists_;
            }
            set
            {
                // PeakListsUpdated is raised whenever the stored reference changes, including
                // clearing it, and SaveAs clears the flag after a successful save. A non-null
                // value must belong to this project; otherwise ERR_INCORRECT_PROJECT is recorded
                // and the old set is kept, although the flag and the change event still fire.
                if (peakLists_ != null)
                {
                    if (value == null || !ReferenceEquals(value, peakLists_))
                    {
                        PeakListsUpdated = true;
                    }
                }
                else if (peakLists_ == null && value != null)
                {
                    PeakListsUpdated = true;
                }

                if (value == null)
                {
                    peakLists_  = null;
                }
                else if (ReferenceEquals(value.Project, this))
                {
                    peakLists_ = value;
                    // A set that is already loaded carries its own processed scan range, which is
                    // copied into the project settings so the settings describe the data just
                    // attached.
                    if (peakLists_.Loaded)
                    {
                        ProjectSettings.SetProcessedScanRange(peakLists_);
                    }
                }
                else
                {
                    errorHandler_.addError(ErrorCodes_e.ERR_INCORRECT_PROJECT, "MdroPeakListCollection");
                }
                RaisePropertyChanged("PeakLists");
            }
        }

        #endregion
        #region peaklist processing

        //for detecting changes to mdropeaklist so we know we need to save it
        //internal once we need to access via a merged search for a merged search summary page
        internal bool PeakListsUpdated { get; set; }

        #endregion

        private PurifierSearchStatusList srchStatusList_ = null;

        /// <summary>
        /// Lazily created empty. The stored-project constructor replaces it with the list parsed
        /// from the project's search status stream, and crash recovery and SaveAs both read it.
        /// </summary>
        public PurifierSearchStatusList PurifierSearchStatusList
        {
            get
            {
                if (srchStatusList_ == null)
                {
                    srchStatusList_ = new PurifierSearchStatusList();
                }
                return srchStatusList_;
            }
            private set
            {
                srchStatusList_ = value;
            }
        }

        /// <summary>
        /// Points at the project manager passed to the constructor. Errors recorded here accumulate
        /// on the manager, and IsValid reads them back through isValid().
        /// </summary>
        private ErrorHandler errorHandler_ = null;

        public Distiller Distiller { get { return ProjectManager.Distiller; } }
        private SequenceTags tags_ = null;
        public SequenceTags SequenceTags
        {
            get
            {
                // Built on first use. The second argument tells the tags whether the project file
                // already holds a stream under the settings' sequence tag id, so MdroProject and
                // ProjectSettings must both be non-null at that moment.
                if (tags_ == null) {
                    tags_ = new SequenceTags(this, MdroProject.DoesStreamExist(mdroProjectStm_e.mdroProjectStmRover, ProjectSettings.SequenceTagsStreamId));
                }
                return tags_;
            }
            private set
            {
                tags_ = value;
            }
        }

        /// <summary>
        /// Reading this creates the SequenceTags object on first use, which touches the project
        /// file.
        /// </summary>
        public bool HasSequenceTags
        {
            get
            {
                return this.SequenceTags.Tags != null && this.SequenceTags.Tags.Count > 0;
            }
        }

        private quasanix.purifier_api.denovo.DenovoManager denovoManager_ = null;
        public quasanix.purifier_api.denovo.DenovoManager DenovoManager
        {
            get
            {
                // Created on first use; the de novo results themselves are stored on this manager,
                // not on the project.
                if (denovoManager_ == null)
                {
                    denovoManager_ = new quasanix.purifier_api.denovo.DenovoManager(this);
                }
                return denovoManager_;
            }

            private set
            {
                denovoManager_ = value;
            }
        }

        public quasanix.purifier_api.denovo.DeNovoSearch DenovoSearch
        {
            get
            {
                if (DenovoManager != null)
                {
                    return (DenovoManager.DenovoResults);
                }
                return null;
            }
            // Stores the results on the manager, creating the manager if needed, then announces
            // DenovoSearch. extractDeNovoResult uses this to attach a result read from the project
            // file.
            internal set
            {
                if (DenovoManager == null)
                {
                    DenovoManager = new denovo.DenovoManager(this);
                }
                DenovoManager.DenovoResults = value;
                RaisePropertyChanged("DenovoSearch");
            }
        }
        /// <summary>
        /// Results marked for deletion, for example after a change of processing options, count as
        /// absent.
        /// </summary>
        public bool HasDenovoSearchResults
        {
            get
            {
                return DenovoSearch != null && !DenovoSearch.IsDelete;
            }
        }

        /// <summary>
        /// Empty string for projects built from raw files and not yet saved; ProjectCachePath uses
        /// that to choose how it names the cache folder.
        /// </summary>
        public string ProjectPath
        {
            get
            {
                if (MdroProject != null)
                {
                    return MdroProject.Path;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// In independent multifile mode each sub-project gets its own folder under the manager's
        /// cache directory plus "cache". The folder is named by a hash of the project file name, or
        /// of the first data source's file name when the project has no path yet. The name is
        /// computed once and kept in subprojectCacheDirectory_, but the folder is recreated on
        /// every read if it is missing or not writable. Otherwise the manager's shared cache path
        /// is returned.
        /// </summary>
        public string ProjectCachePath
        {
            get
            {
                if (ProjectManager.IsIndependentMultifile)
                {
                    if (subprojectCacheDirectory_.IsNullOrWhiteSpace())
                    {
                        string projectCacheDir = Path.Combine(ProjectManager.CacheFileDirectory, "cache");
                        if (!Directory.Exists(projectCacheDir) || !FileUtils.HaveWriteAccessToFolder(projectCacheDir))
                        {
                            FileUtils.CreateDirectory(projectCacheDir);
                        }
                        // MdroDataSourceSpecCollection is 1-based, so [1] is the first data
                        // source. For example a project with no file whose first source is
                        // "run7.raw" caches under cache/ plus the hash of "run7.raw".
                        if (ProjectPath.IsNullOrWhiteSpace())
                        {
                            //project created from in memory raw file
                            subprojectCacheDirectory_ =
                                Path.Combine(projectCacheDir,
                                    Path.GetFileName(MdroDataSourceSpecCollection[1].Path).StringHashCode());
                        }
                        else
                        {
                            subprojectCacheDirectory_ =
                                Path.Combine(projectCacheDir,
                                    Path.GetFileName(ProjectPath).StringHashCode());
                        }
                    }

                    // Checked on every read, not only when the name is first computed, so a folder
                    // deleted while the project is open is created again.
                    if (!Directory.Exists(subprojectCacheDirectory_) || !FileUtils.HaveWriteAccessToFolder(subprojectCacheDirectory_))
                    {
                        FileUtils.CreateDirectory(subprojectCacheDirectory_);
                    }

                    return subprojectCacheDirectory_;
                }
                else
                {
                    return ProjectManager.ProjectCachePath;
                }
            }
        }

        public quasanix.purifier_api.distillerdata.DistillerData2 ProjectSettings
        {
            get
            {
                // In multifile mode the settings are per sub-project, looked up by Index. The
                // catch below turns a failed lookup into null, so callers such as loadSources test
                // for null before use.
                if (ProjectManager.IsIndependentMultifile)
                {
                    try {
                        return ProjectManager.Multiproject.GetSubProjectPreferences(Index);
                    } catch(NullReferenceException)
                    {
                        //this will be thrown if trying to access project
                        //settings, datafilename etc for .mdro file. This is
                        //consequence of the whole code base treating the 
                        //source(s) <--> project id as one to one i.e. no 
                        //concept that it might be one to many
                        return null;
                    }       
                }
                else
                {
                    return ProjectManager.DistillerData;
                }
            }
        }
        private mdroapi.ProcessingOptions procOpts_ = null;

        /// <summary>
        /// Resolved once and then cached, in priority order: options stored in the project file,
        /// options embedded in loaded peak lists, and finally the options the session's distiller
        /// is using. Because of the cache, later changes to any of those sources are not seen until
        /// the setter replaces the value.
        /// </summary>
        public mdroapi.ProcessingOptions ProjectProcessingOptions
        {
            get
            {
                if (procOpts_ == null)
                {
                    if (MdroProject != null)
                        MdroProject.LoadProcessingOptions(out procOpts_);
                    if (procOpts_ == null && HasPeaklists)
                    {
                        //use embedded distiller processing options from peaklists
                        //if present
                        procOpts_ = PeakLists.ProcessingOptions as ProcessingOptions;
                    }
                    //use the one the current session is using
                    if (procOpts_ == null)
                    {
                        procOpts_ = ProjectManager.Distiller.ProcessingOptions as ProcessingOptions;
                    }
                }
                return procOpts_;
            }
            set
            {
                // Compares against the current options, which may be resolved right here by the
                // getter; identical options are ignored entirely.
                mdroapi.ProcessingOptions curOpts = ProjectProcessingOptions;

                // check if the defaults options are being changed, invalidate peak lists/searches
                if (!value.AreProcessingOptionsIdentical(curOpts))
                {
                    // Different options are logged with the project title and stored. Everything
                    // computed with the old options is then invalidated: peak lists and every
                    // sub-search are marked for deletion and unloaded, de novo results and
                    // sequence tags are marked for deletion, and each concrete Source is notified.
                    // The project file changes only when SaveAs later writes the options.
                    EnumerationExtensions.LogMessage(
                             ErrorCodes_e.ERR_RESETTING_PROC_OPTS,
                         ms_loggingmonitor.Source_e.source_api,
                         new object[] { Title });

                    procOpts_ = value;
                   
                    if(HasPeaklists)
                    {
                        PeakLists.IsDelete = true;
                        PeakLists.Unload(true);
                    }
                    if (HasSubSearches)
                    {
                        foreach (var search in subProjectSearches_)
                        {
                            search.IsDelete = true;
                            search.Unload(true);
                        }
                    }
                    if(HasDenovoSearchResults)
                    {
                        DenovoSearch.IsDelete = true;
                        DenovoSearch.IsLoaded = false;
                    }
                    if (HasSequenceTags)
                    {
                        SequenceTags.IsDelete = true;
                    }
                    // Only concrete Source objects are told about the new options; other ISource
                    // implementations are left as they are.
                    foreach (ISource source in Sources)
                    {
                        if (source is Source)
                        {
                            (source as Source).ProcessingOptionsUpdated();
                        }
                    }
                }
            }
        }
        #endregion
        #region IDisposable Support

        /// <summary>
        /// Exceptions from Dispose(true) are swallowed so finalization is still suppressed;
        /// Dispose(bool) also catches and logs its own failures.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
            }
            catch { }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases in order: peak lists (after unsubscribing), the de novo manager, each
        /// disposable source, the data source collection, the spec collection, the project file,
        /// then each sub-search after unloading it. Failures on single sources, the data source
        /// collection and the project file are logged and the rest continues; any other failure
        /// skips the remaining steps but is logged. PropertyChanged subscribers are dropped even
        /// when disposing is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed_)
            {
                return;
            }

            if (disposing)
            {
                try
                {
                    if (PeakLists != null)
                    {
                        PeakLists.PropertyChanged -= peakLists__PropertyChanged;
                        PeakLists.Dispose();
                        // Going through the setter marks PeakListsUpdated and raises PeakLists
                        // while subscribers are still attached.
                        PeakLists = null;
                    }
                    if (denovoManager_ != null)
                    {
                        denovoManager_.Dispose();
                        denovoManager_ = null;
                    }

                    // From here on HasPeaklists returns false, so later steps of teardown see no
                    // peak lists.
                    disposed_ = true;

                    if (Sources != null)
                    {
                        foreach (ISource s in Sources)
                        {
                            try
                            {
                                if (s is System.IDisposable)
                                {
                                    (s as System.IDisposable).Dispose();
                                }
                            }
                            catch (Exception ex)
                            {
                                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.source_api, true);
                            }
                        }
                        Sources = null;
                    }
                    if (MdroDataSourceCollection != null)
                    {
                        try
                        {

                            MdroDataSourceCollection.CloseAll();
                        }
                        catch (Exception ex)
                        {
                            PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.source_api, true);
                        }
                        MdroDataSourceCollection = null;
                    }

                    if (MdroDataSourceSpecCollection != null)
                    {
                        MdroDataSourceSpecCollection = null;
                    }
                    if (MdroProject != null)
                    {
                        try
                        {
                            MdroProject.Close();
                            // Assigning null goes through the setter, which closes the file again
                            // only if it still reports being open.
                            MdroProject = null;
                        }
                        catch (Exception ex)
                        {
                            PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.source_api, true);
                        }
                    }

                    if (subProjectSearches_ != null && subProjectSearches_.Count > 0)
                    {
                        foreach (Search search in subProjectSearches_)
                        {
                            search.Unload(false);
                            search.Dispose();
                        }
                        subProjectSearches_.Clear();
                        subProjectSearches_ = null;
                    }

                    // After this, members that reach the manager, such as ProjectSettings,
                    // ProjectCachePath and Distiller, can no longer be used.
                    ProjectManager = null;
                }
                catch (Exception ex)
                {
                    ms_loggingmonitor.getDefaultMonitor().LogException(ex, ms_loggingmonitor.Source_e.source_api, true);
                }
            }
            PropertyChanged = null;
        }

        #endregion

        /// <summary>
        /// Opens a stored project. It records manager and index, adopts the already-opened
        /// MDROProject, titles the project after its file and loads sources from its data source
        /// specs. If the project is still valid it reads the search status, runs crash recovery on
        /// cached search status and extracts any stored de novo result. Any failure is logged,
        /// recorded as an error on the manager and rethrown to the caller.
        /// </summary>
        public Project(IProjectManager projectManager, int iProject, MDROProject mdroProject)
        {
            try
            {
                ProjectManager = projectManager;
                errorHandler_ = projectManager;
                Index = iProject;
                MdroProject = mdroProject;
                // loadSources overrides this title with the data file name when the project has
                // exactly one source.
                Title = Path.GetFileNameWithoutExtension(MdroProject.Path);
                loadSources();
                if (IsValid)
                {
                    ms_distiller_search_status_list srchStatus = new ms_distiller_search_status_list();
                    try
                    {
                        // Segment 1 of the search status stream is copied to a temporary file
                        // because the status parser loads from a file path, validating against the
                        // manager's schema. The temporary file is deleted right after parsing.
                        IMDROProjectIOStream stm = MdroProject.OpenStream(1,
                                                      mdroProjectStm_e.mdroProjectStmSearchStatus);
                        string srchStatusFile = ProjectManager.GetTempFileName();
                        stm.SaveToFile(srchStatusFile, false);
                        IsValid = srchStatus.loadXmlFile(ProjectManager.XmlSchemaPath, srchStatusFile)
                              && srchStatus.isValid();
                        File.Delete(srchStatusFile);
                        if (!IsValid)
                        {
                            errorHandler_.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, srchStatus.getLastErrorString(),
                            srchStatus.getLastError());
                        }
                        // The parsed list replaces the lazy empty one even when parsing failed, in
                        // which case IsValid is already false and the parser's last error has been
                        // recorded.
                        PurifierSearchStatusList = new PurifierSearchStatusList(srchStatus);
                        stm.Close();
                    }
                    catch (COMException ce)
                    {
                        // A project without a search status stream is normal: only the
                        // no-such-stream HResult is ignored, leaving the lazily created empty
                        // status list. Crash recovery below still runs in that case.
                        if (ce.HResult != MdroNoSuchStreamHResult)
                        {
                            throw;
                        }
                    }
                    // Recovery checks cached results against PurifierSearchStatusList, so it must
                    // run after the stored status has been loaded.
                    CrashedSubProjectSearchDisasterRecovery();
                }

                if (IsValid)
                {
                    //extract stored denovo result if present
                    extractDeNovoResult();
                }

            }
            catch (Exception ex)
            {
                // The exception is logged, converted to an error code and message that are
                // recorded on the manager, and then rethrown.
                ProjectManager.getLoggingMonitor().LogException(ex, ms_loggingmonitor.Source_e.source_api, PurifierApiEnvironment.IsLogExceptionStackTrace);
                PurifierApiInternalException transEx = ex.ToPurifierException();
                errorHandler_.addError(transEx.ErrorCode, transEx.Message);
                throw ex;
            }
        }
        /// <summary>
        /// Creates a project from raw data files.
        /// </summary>
        /// <param name="projectManager"></param>
        /// <param name="iProjectIndex"></param>
        /// <param name="dataFormats"></param>
        /// <param name="rawFiles"></param>
        /// <param name="sampleIndexes"></param>
        /// <param name="loadDataSources">set false to just generate the correct datasource spec</param>
        internal Project(IProjectManager projectManager, int iProjectIndex, List<mdroDataSourceFormat_e> dataFormats, List<string> rawFiles, List<int> sampleIndexes = null, bool loadDataSources = true)
        {
            ProjectManager = projectManager;
            errorHandler_ = projectManager;
            Index = iProjectIndex;
            // The title is the first raw file's name without extension, plus a space and the first
            // sample index when indexes are given. For example "data/run7.raw" with sample indexes
            // [3, 4] gives "run7 3".
            Title = string.Format("{0}{1}", Path.GetFileNameWithoutExtension(rawFiles[0]), (sampleIndexes != null && sampleIndexes.Count > 0 ? " " + sampleIndexes[0] : ""));
            loadRawFiles(dataFormats, rawFiles, sampleIndexes, loadDataSources);
        }

        /// <summary>
        /// Single-format variant. It wraps the format in a one-element list, so loadRawFiles
        /// applies that one format to every file. It also forwards the extra text-format
        /// parameters, which the list variant does not take.
        /// </summary>
        internal Project(IProjectManager projectManager, int iProject, mdroDataSourceFormat_e dataFormat,
                         List<string> rawFiles, List<int> sampleIndexes = null, bool loadDataSources = true, IAdditionalDataSourceParameters additionalTextParameters = null)
        {
            ProjectManager = projectManager;
            errorHandler_ = projectManager;
            Index = iProject;
            Title = string.Format("{0}{1}", Path.GetFileNameWithoutExtension(rawFiles[0]), (sampleIndexes != null && sampleIndexes.Count > 0 ? " " + sampleIndexes[0] : ""));
            var dataFormats = new List<mdroDataSourceFormat_e>();
            dataFormats.Add(dataFormat);
            loadRawFiles(dataFormats, rawFiles, sampleIndexes, loadDataSources, additionalTextParameters);
        }

        /// <summary>
        /// Replaces the current tags only when the given tags belong to this project. Otherwise it
        /// returns false and keeps the existing tags.
        /// </summary>
        public bool SetSequenceTags(SequenceTags tags)
        {
            if (tags.IsForProject(this))
            {
                SequenceTags = tags;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saves with a visible progress wrapper; the internal overload can run silently instead.
        /// </summary>
        public bool SaveAs(string targetFile)
        {
            return SaveAs(targetFile, false);
        }

        /// <summary>
        /// Writes the whole project into targetFile in a fixed order: processing options, peak
        /// lists (or removal of a stale peak list stream), this project's search results, de novo
        /// results, sequence tags, settings, then search status. It commits with Save only while
        /// success still holds. Most steps stop at the first failure, report SaveAsFailed to
        /// progress and return false, and exceptions are recorded on the error handler and also
        /// return false.
        /// </summary>
        internal bool SaveAs(string targetFile, bool silent)
        {
            // Saving is allowed only in the core GUI or daemon toolbox environments; anywhere else
            // ERR_CORE_NOT_LICENSED is recorded and nothing is written.
            if (!PurifierApiEnvironment.IsCoreGUI && !PurifierApiEnvironment.IsDaemonToolbox)
            {
                errorHandler_.addError(ErrorCodes_e.ERR_CORE_NOT_LICENSED);
                return false;
            }
            bool createProject = MdroProject == null;

            // Both paths are made absolute and compared ignoring case, so "Proj.mdro" and
            // ".\proj.mdro" in the same folder count as the same file and the save happens in
            // place; any other target creates a new file.
            if (!createProject)
            {
                string sourceFile = Path.GetFullPath(MdroProject.Path);
                string destFile = Path.GetFullPath(targetFile);
                createProject = !sourceFile.EqualsIgnoreCase(destFile);
            }

            // step splits 100 percent evenly over the estimated jobs; for example 7 jobs give
            // (short)(100.0 / 7) = 14 per step, truncated, so the running percentage can finish
            // below 100. The estimate is at least 3, so the division cannot be by zero.
            int jobcount = EstimateSaveJobCount();
            using (var ppch = (silent ? new SilentProgressWrapper(jobcount, TaskNames.TASK_SAVEPROJECT) :
                              new PurifierProgressWrapper(jobcount, TaskNames.TASK_SAVEPROJECT, true)))
            {
                long lProgressItem = ppch.ProgressID;
                PurifierProgressPump pump = ppch.Pump;

                // jobs_done and percent_complete are seeded from the progress item's current
                // state, so progress continues from where the wrapper started.
                int jobs_done = jobcount;//estimate current number of jobs taking place
                //Populate with initiating values
                pump.TryGetProgressItemCurrentSubTask(lProgressItem, out jobs_done);
                short percent_complete;
                pump.TryGetProgressItemPercentageCompleted(lProgressItem, out percent_complete);

                short step = (short)(100.0 / jobcount);

                // In multifile mode this records whether the first source was unloaded before the
                // save. For a new file that source is loaded silently, and finally marks it
                // unloaded again, so the save leaves its loaded state as it found it.
                bool dummy = ProjectManager.IsIndependentMultifile?!Sources.First().IsLoaded:false;
                try
                {
                    /* first validate whole set of processing options
                         * for now only do the raw file processing options
                         */
                    ProcessingOptions procOpts = ProjectProcessingOptions;

                    bool success = true;
                    IMDROProjectManager oProjManager = null;
                    MDROProject oMdroProject = null;

                    // A separate project manager from the MDRO environment creates any new file;
                    // an in-place save reuses the open project instead.
                    oProjManager = MdroEnvironment.GetMdroEnvironment().CreateMDROProjectManager();
                    if (!createProject && MdroProject != null)
                    {
                        oMdroProject = MdroProject;
                    }
                    if (oMdroProject == null)
                    {
                        //hmm that means we are creating a new project, not modifying an old one.
                        if (dummy && !Sources.First().IsLoaded)
                        {
                            (Sources.First() as Source).SilentLoad();
                        }

                        // A new file is created in the target folder, which is made first, and any
                        // existing file of that name is overwritten. The data source collection
                        // currently open is written into it, and the file is taken under control
                        // before anything else is written.
                        new FileInfo(targetFile).Directory.Create();

                        oMdroProject = oProjManager.Create(targetFile,
                                                       (int)mdroProjectCreate_e.mdroProjectOverwriteExisting,
                                                       MdroDataSourceCollection,
                                                       ProjectManager.MdroCompositeMonitor);
                        oMdroProject.TakeControl();
                    }
                    else
                    {
                        oMdroProject.TakeControl();
                        // For an in-place save the stored spec collection is rewritten only when
                        // the data source collection reports that the project needs updating.
                        if (MdroDataSourceCollection.ProjectUpdateRequired)
                        {
                            if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.log_info))
                            {
                                EnumerationExtensions.LogMessage(
                                        ErrorCodes_e.LOG_UPDATE_DATASOURCE_COLL_SPEC,
                                    ms_loggingmonitor.Source_e.source_api);
                            }
                            oMdroProject.UpdateDataSourceSpecColln(MdroDataSourceCollection);
                        }
                    }

                    if (procOpts != null)
                    {
                        try
                        {
                            success = procOpts.SaveToProject(oMdroProject);
                        }
                        catch (COMException ocex)
                        {
                            /*if save as to existing project file fails, perhaps because
                                 * a source has been added that has a different capabilities to the
                                 * existing file (eg xyz sources, and non xyz sources) try to
                                 * overwrite existing projetc*/
                            if (ocex.HResult == DistillerCouldNotAchieveProcOptsHResult && !createProject)
                            {
                                PurifierApiEnvironment.LoggingMonitor.LogException(ocex, ms_loggingmonitor.Source_e.source_mdro, PurifierApiEnvironment.IsLogExceptionStackTrace);

                                oMdroProject.Close();
                                // The retry assigns mdroProject_ directly, bypassing the setter,
                                // so the already-closed project is not closed again and no change
                                // event fires. The freshly created file becomes both the working
                                // file and the current project before the options are saved again.
                                mdroProject_ = oProjManager.Create(targetFile,
                                                               (int)mdroProjectCreate_e.mdroProjectOverwriteExisting,
                                                               MdroDataSourceCollection,
                                                               ProjectManager.MdroCompositeMonitor);
                                oMdroProject = MdroProject;
                                oMdroProject.TakeControl();
                                success = procOpts.SaveToProject(oMdroProject);
                            }
                            else
                            {
                                // Any other COM failure goes to the outer COMException handler,
                                // which records it and returns false.
                                throw ocex;
                            }
                        }
                    }

                    if (!success)
                    {
                        pump.UpdateProgress(lProgressItem, jobs_done, 100, percent_complete,
                            false, "SaveAsFailed".ToResourceMessage(new string[] { targetFile }), ProgressStatus.Error);
                        return false;
                    }
                    // Processing options count as the first completed job.
                    percent_complete += step;
                    //next job
                    pump.UpdateProgress(lProgressItem, jobs_done, 100, percent_complete, false,
                        "SavingProcessingOptions", ProgressStatus.RunningNoCancel);
                    jobs_done++;
                    // save peaklist
                    if (HasPeaklists)
                    {
                        // The peak list set saves its own collection; createProject tells it
                        // whether the target file is new.
                        ppch.UpdateProgress(jobs_done, 0, percent_complete, false,
                            "SavingPeaklistCollection", ProgressStatus.RunningNoCancel);
                        success = PeakLists.SavePeakListCollectionToProject(oMdroProject, createProject, lProgressItem);
                    }
                    else
                    {
                        //make sure we delete any existing peaklist collections when we have none to save
                        using (var _ = new PurifierProgressWrapper(1, TaskNames.TASK_SAVEPEAKLISTS, false))
                        {

                            if (oMdroProject.DoesStreamExist(mdroProjectStm_e.mdroProjectStmPeakLists, 0))
                            {
                                ms_loggingmonitor.getDefaultMonitor().LogMessage(
                                                          "Deleting peaklists stream",
                                                          ms_loggingmonitor.Source_e.source_api,
                                                          ms_loggingmonitor.Level_e.log_info,
                                                          263068);
                                ppch.UpdateProgress(jobs_done, 0, percent_complete, false,
                                            "DeletingPeaklistCollection", ProgressStatus.RunningNoCancel);

                                oMdroProject.DeleteStream(mdroProjectStm_e.mdroProjectStmPeakLists);
                            }
                            // The nested one-job wrapper is always driven to 100 percent, so its
                            // task reports done even when there was no stream to delete.
                            _.UpdateProgress(1, 100, 100, false, string.Empty, ProgressStatus.RunningNoCancel);
                        }

                    }
                    /*irrespective  we have no peaklist history to save */
                    if (success && PeakListsUpdated)
                    {
                        // Only a successful save clears the change flag. When there were no
                        // changes the else branch is entered but does nothing, because success is
                        // still true.
                        PeakListsUpdated = false;
                    }
                    else
                    {/*error saving peaklists*/
                        if (!success)
                        {
                            percent_complete += step;
                            pump.UpdateProgress(lProgressItem, jobs_done, 100, percent_complete, false,
                             "SaveAsFailed".ToResourceMessage(new string[] { targetFile }), ProgressStatus.Error);
                            return false;
                        }
                    }

                    percent_complete += step;
                    ppch.UpdateProgress(jobs_done, 100, percent_complete, false,
                            "SavingPeaklistCollection", ProgressStatus.RunningNoCancel);


                    //save all mascot seach results - (may have come from rorpp)
                    using (var _ = new PurifierProgressWrapper(1, TaskNames.TASK_SAVE_SEARCH_RESULT, false))
                    {
                        // Counts saved searches from 1 and is passed to each save as its ordinal;
                        // if it is still 1 after the loop, nothing was saved.
                        int iSrch = 1;
                        //save all results from searches that are identified to this project
                        foreach (var idx in PurifierSearchStatusList)
                        {
                            // Multifile projects look only among their own sub-searches; otherwise
                            // the manager's searches are looked up by task id. A result is written
                            // only if the search exists, is valid and its first task id equals the
                            // status entry's id.
                            Search msr = ProjectManager.IsIndependentMultifile?
                                GetSubSearch(idx.getTaskId()):
                                ProjectManager.GetSearch(idx.getTaskId()); 

                            /*for multiprojects we only want searches that are for the current project 
                             * index NB we are reading from the searchstatus.xml file
                             * for the project that contains the result */
                            if (msr != null && msr.IsValid && (msr.GetTaskId(1) == idx.getTaskId()))
                            {
                                success = msr.SaveToProjectFile(oMdroProject, createProject, _.ProgressID, iSrch, step);
                                iSrch++;
                                if (!success)
                                {
                                    pump.UpdateProgress(lProgressItem, jobs_done, 100, percent_complete, false,
                                        "SaveAsFailed".ToResourceMessage(new string[] { targetFile }), ProgressStatus.Error);
                                    return false;
                                }
                                // Each saved search advances the overall progress by one step and
                                // one job.
                                percent_complete += step;
                                pump.UpdateProgress(lProgressItem, jobs_done, 100, percent_complete, false,
                                    string.Empty, ProgressStatus.RunningNoCancel);
                                jobs_done++;

                            }
                        }
                        //if we get here and have failed to save any search results
                        //ensure the _ wrapper job sends Done message.
                        if (iSrch == 1)
                        {
                            // The nested save-result task must still report done when no search
                            // was written, so it is driven to 100 percent here.
                            _.UpdateProgress(1, 100, 100, false, string.Empty, ProgressStatus.RunningNoCancel);
                        }
                    }
                    //save denovo results
                    if (DenovoSearch != null)
                    {
                        using (var _ = new PurifierProgressWrapper(1, TaskNames.TASK_SAVE_DENOVO, false))
                        {
                            // The de novo result is saved as a single job scaled to 100 percent of
                            // its own nested task. Afterwards the overall percentage is re-read
                            // from the pump rather than incremented by step.
                            success = DenovoSearch.SaveToProjectFile(oMdroProject, createProject, _.ProgressID, 1, 100);
                        }
                        if (!success)
                        {
                            pump.UpdateProgress(lProgressItem, jobs_done, 100, percent_complete, false,
                                "SaveAsFailed".ToResourceMessage(new string[] { targetFile }), ProgressStatus.Error);
                            return false;
                        }
                        
                        pump.TryGetProgressItemPercentageCompleted(lProgressItem, out percent_complete);
                        jobs_done++;
                    }
                    else
                    {
                        // Without de novo results the de novo task is still opened and finished,
                        // so the task list shows it as done.
                        using (var _ = new PurifierProgressWrapper(1, TaskNames.TASK_SAVE_DENOVO, false))
                        {
                            //send a done message
                            _.UpdateProgress(1, 100, 100, false, string.Empty, ProgressStatus.RunningNoCancel);
                        }
                    }

                    // save sequence tags from denovo sequencing
                    if (HasSequenceTags)
                    {
                        // Sequence tags report on the main progress item with the current job
                        // number and step; on success the percentage is again read back from the
                        // pump.
                        success = SequenceTags.SaveToProjectFile(oMdroProject, createProject, lProgressItem, jobs_done, step);
                        if (!success)
                        {
                            pump.UpdateProgress(lProgressItem, jobs_done, 100, percent_complete, false,
                                "SaveAsFailed".ToResourceMessage(new string[] { targetFile }), ProgressStatus.Error);
                        }
                        else
                        {
                            pump.TryGetProgressItemPercentageCompleted(lProgressItem, out percent_complete);
                            jobs_done++;
                        }
                    }

                    //save searchengine prefefrences
                    pump.UpdateProgress(lProgressItem, jobs_done, 0, percent_complete, false, TaskNames.TASK_SAVE_PROJECTCONFIG,
                        ProgressStatus.RunningNoCancel);
                    using (var _ = new PurifierProgressWrapper(1, TaskNames.TASK_SAVE_PROJECTCONFIG, false))
                    {
                        if (ProjectManager.IsIndependentMultifile)
                        {
                            // Multifile projects save their own sub-project preferences. If the
                            // default server has no config files yet, the manager's are filled in
                            // first; when config files exist but lack an enzyme file, nothing is
                            // replaced.
                            var distillerData = ProjectManager.Multiproject.GetSubProjectPreferences(Index);
                            /*if we have been able to start processing we should have database
                             * search mascot configs and templates by now. Just handle the case 
                             * where mascot didnt start properly
                             **/
                            if (distillerData.DefaultMascotServer.ConfigFiles == null ||
                                distillerData.DefaultMascotServer.ConfigFiles.EnzymeFile == null)
                                {
                                    if (distillerData.DefaultMascotServer.ConfigFiles == null)
                                    {
                                        distillerData.DefaultMascotServer.ConfigFiles = ProjectManager.MascotConfigFiles;
                                    }
                                }
                            success = distillerData.SaveToProjectFile(oMdroProject, createProject, _.ProgressID);
                            if (!success)
                            {
                                pump.UpdateProgress(lProgressItem, jobs_done, 100, percent_complete, false,
                                    "SaveAsFailed".ToResourceMessage(new string[] { targetFile }), ProgressStatus.Error);
                                return false;
                            }
                        }
                        else
                        {
                            // Single-project mode saves the manager's shared settings instead.
                            success = ProjectManager.DistillerData.SaveToProjectFile(oMdroProject, createProject, _.ProgressID);
                            if (!success)
                            {
                                pump.UpdateProgress(lProgressItem, jobs_done, 100, percent_complete, false, "SaveAsFailed".ToResourceMessage(new string[] { targetFile }), ProgressStatus.Error);
                                return false;
                            }
                        }
                    }

                    //save identification provenance data
                    if (success)
                    {
                        jobs_done++;

                        percent_complete += step;
                        ppch.UpdateProgress(jobs_done, 0, percent_complete,
                            false, string.Empty, ProgressStatus.RunningNoCancel);

                        // Search status is written last, with the manager passed along, so the
                        // file lists the searches saved above.
                        success = PurifierSearchStatusList.saveToProjectFile(oMdroProject, ProjectManager,
                                                                             createProject, lProgressItem);
                        if (!success)
                        {
                            pump.UpdateProgress(lProgressItem, jobs_done, 100, percent_complete, false,
                                                "SaveAsFailed".ToResourceMessage(new string[] { targetFile }), ProgressStatus.Error);
                            return false;
                        }
                        percent_complete += step;
                        ppch.UpdateProgress(jobs_done, 100, percent_complete,
                            false, string.Empty, ProgressStatus.RunningNoCancel);
                        jobs_done++;
                    }
                    // Progress switches to indeterminate while the file is committed.
                    ppch.UpdateProgressIndeterminate(PurifierRes.IDS_FINISHING_SAVE, ProgressStatus.RunningNoCancel);
                    if (success)
                    {
                        // Everything written above is only committed by Save; when success is
                        // false the file is left uncommitted.
                        oMdroProject.Save();
                    }
                    //if successfully apply do the error handler free and disposing of any previously loaded project
                    if (!ReferenceEquals(mdroProject_, oMdroProject))
                    {
                        // The setter closes the previously open project file and announces
                        // MdroProject.
                        MdroProject = oMdroProject;
                    }
                    return success;
                }
                catch (System.Runtime.InteropServices.COMException ce)
                {
                    // The COM failure is recorded with its HResult, logged with the handler's last
                    // error and the stack trace, and reported as SaveAsFailed through the
                    // manager's progress pump.
                    errorHandler_.addError(ErrorCodes_e.ERR_MDRO_FATAL_ERROR,
                        ce.Message, ce.HResult);

                    ms_loggingmonitor.getDefaultMonitor().logMessage(
                                 ms_loggingmonitor.Level_e.log_error,
                                ms_loggingmonitor.Source_e.source_mdro,
                                errorHandler_.getLastError(),
                                ce.StackTrace
                                );

                    ProjectManager.ProgressPump.UpdateProgress(lProgressItem, jobs_done, 100, percent_complete, false,
                               "SaveAsFailed".ToResourceMessage(new string[] { targetFile }), ProgressStatus.Error);
                    return false;
                }
                catch (Exception ex)
                {
                    // Other exceptions are wrapped to obtain an error code, and the inner
                    // exception's message, type name and HResult are recorded.
                    PurifierApiInternalException transEx = new PurifierApiInternalException(ex);
                    errorHandler_.addError(transEx.ErrorCode,
                        transEx.InnerException.Message,
                        transEx.InnerException.GetType().Name,
                        transEx.InnerException.HResult);

                    PurifierApiEnvironment.LoggingMonitor.LogException(
                                 ex, ex is COMException ? ms_loggingmonitor.Source_e.source_mdro : ms_loggingmonitor.Source_e.source_api,
                                 PurifierApiEnvironment.IsLogExceptionStackTrace);

                    ProjectManager.ProgressPump.UpdateProgress(lProgressItem, jobs_done, 100, percent_complete, false,
                               "SaveAsFailed".ToResourceMessage(new string[] { targetFile }), ProgressStatus.Error);
                    return false;
                }
                finally
                {
                   
                    // Restores the first source's loaded flag if it was loaded only for this save.
                    // It also drops the stream helper so the next stream call rebuilds it against
                    // whatever project is now current.
                    if (dummy && Sources.First().IsLoaded)
                    {
                        Sources.First().IsLoaded = false;
                    }
                    if(projectStreamHelper_ != null)
                    {
                        projectStreamHelper_ = null;
                    }
                }
            }
        }
        /// <summary>
        /// Finds the first source with the given MDRO data source id and asks it for the scan. It
        /// returns false, with scan left null, when there are no sources, no source matches or the
        /// scan is not found.
        /// </summary>
        public bool GetScan(int sourceId, int scanId, out Scan scan)
        {
            scan = null;
            if (Sources != null)
            {
                ISource source = Sources.Where(s => s.MdroDataSourceId == sourceId).FirstOrDefault();
                if (source != null)
                {
                    scan = source.FindScanById(scanId);
                }
            }
            return (scan != null);
        }

        /// <summary>
        /// Releases working data in this order: *.pob files in the cache folder, peak lists,
        /// sub-searches, the data source collection, every loaded source, then the project file.
        /// Failures deleting files or closing the project file are ignored.
        /// </summary>
        public void Unload()
        {
            // Delete all files allocated for output
            string projCache = ProjectCachePath;
            if (!projCache.IsNullOrWhiteSpace())
            {
                var tempFiles = Directory.GetFiles(projCache, "*.pob");

                if (tempFiles != null && tempFiles.Length > 0)
                {
                    foreach (var tempFile in tempFiles)
                    {
                        try
                        {
                            File.Delete(tempFile);
                            // Each deleted file is traced only when trace logging is enabled.
                            if (ProjectManager.getLoggingMonitor().IsLogLevelSet(
                                ms_loggingmonitor.Level_e.log_trace))
                            {
                                
                                ProjectManager.getLoggingMonitor().logMessage(
                                         ms_loggingmonitor.Level_e.log_trace,
                                        ms_loggingmonitor.Source_e.source_api,
                                        0,
                                        string.Format("Deleted tempfile {0}", tempFile)
                                        );
                            }
                        }
                        catch { }
                    }
                }
            }

            if (HasPeaklists)
            {
                PeakLists.Unload(false);
            }

            // Every sub-search is unloaded once at least one is live, including ones already
            // marked for deletion.
            if (HasSubSearches)
            {
                foreach (var search in subProjectSearches_)
                {
                    search.Unload(false);
                }
            }

            if (MdroDataSourceCollection != null)
            {
                MdroDataSourceCollection.CloseAll();
                // The collection is closed and dropped; ProjectScans and SaveAs cannot use it
                // until it is rebuilt.
                MdroDataSourceCollection = null;
            }

            foreach (var source in Sources)
            {
                if (source.IsLoaded)
                {
                    // Multifile sources are closed; ordinary Source objects are unloaded silently;
                    // other ISource implementations are left alone.
                    if (source is IndependentMultifileSource)
                    {
                        (source as IndependentMultifileSource).Close();
                    }
                    else if (source is Source)
                    {
                        (source as Source).SilentUnload();
                    }
                }
            }

            if (MdroProject != null)
            {
                try
                {
                    MdroProject.Close();
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Estimates the number of progress jobs SaveAs will report. It adds 1 for peak lists, one
        /// per sub-search in multifile mode or per manager search otherwise, and 1 each for de novo
        /// results and sequence tags. For example a normal project with peak lists, 2 searches and
        /// de novo results gives 3 + 1 + 2 + 1 = 7. Every search is counted, not only those SaveAs
        /// later writes.
        /// </summary>
        internal int EstimateSaveJobCount()
        {
            int impute_line_progress_steps = 3;
            /*start at 3 for setting up mdro project , process options, opening all sources
             * each hitlist would count as one or more steps, processing status
             * 
             */

            if (HasPeaklists)
            {
                impute_line_progress_steps += 1;
            }

            if (ProjectManager.IsIndependentMultifile)
            {
                if (subProjectSearches_ != null && subProjectSearches_.Count > 0)
                {
                    impute_line_progress_steps += subProjectSearches_.Count;
                }

            }
            else
            {
                impute_line_progress_steps += ProjectManager.Searches.Count;
            }

            if (HasDenovoSearchResults)
            {
                impute_line_progress_steps += 1;
            }


            if (HasSequenceTags)
            {
                impute_line_progress_steps++;
            }
            return impute_line_progress_steps;
        }
        #region Denovo handling

        /// <summary>
        /// Copies the stored de novo stream (segment 1, under the manager's de novo stream id) into
        /// a .dnv file named after the title in the cache folder, then checks it for a
        /// DenovoSolutions element. If found, the file backs a new DeNovoSearch and is registered
        /// for deletion; otherwise the file is deleted. A missing stream is ignored and other COM
        /// errors propagate to the constructor.
        /// </summary>
        private void extractDeNovoResult()
        {
            try
            {
                var stream = MdroProject.OpenStream(1,
                                                    mdroProjectStm_e.mdroProjectStmRover,
                                                    ProjectManager.DistillerData.DenovoStreamId);

                string deNovoTempFilename = Path.Combine(ProjectCachePath, Title + ".dnv");

                // A file left over from an earlier extraction under the same title is removed
                // first, so the writer starts from an empty file.
                if (File.Exists(deNovoTempFilename))
                {
                    File.Delete(deNovoTempFilename);
                }
                var reader = new MdroTextStream(stream);
                reader.beginRead();
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(deNovoTempFilename, false))
                {
                    string buffer = null;
                    // Reads in 1024-unit requests until an empty or null chunk comes back,
                    // appending each chunk to the file.
                    while (!string.IsNullOrEmpty(buffer = reader.read(1024u)))
                    {
                        sw.Write(buffer);
                    }
                    sw.Flush();
                }
                reader.endRead();
                stream.Close();

                /*check*/
                bool hasDeNovo = false;
                // ReadToFollowing scans forward through the whole document, so the element can sit
                // at any depth.
                using (var xmlReader = XmlReader.Create(deNovoTempFilename))
                {
                    if (xmlReader.ReadToFollowing("DenovoSolutions"))
                        hasDeNovo = true;
                }
                if (hasDeNovo)
                {
                    DenovoSearch = new denovo.DeNovoSearch(this, deNovoTempFilename);
                    PurifierApiEnvironment.RegisterTemporaryFileForDeletion(deNovoTempFilename);
                }
                else
                {
                    File.Delete(deNovoTempFilename);
                }
            }
            catch (COMException ce)
            {
                if (ce.HResult != MdroNoSuchStreamHResult)
                {
                    throw;
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the spec collection from raw paths and opens it. Validation stops at the first
        /// problem, recording an error and leaving Sources unset. Each spec gets its format, its
        /// sample index (or 1) and, for text formats, extra parameters that are either passed in or
        /// asked for through the environment's helper. After opening, which is skipped when
        /// loadDataSources is false, one source is created per file, numbered from 1.
        /// </summary>
        private void loadRawFiles(List<mdroDataSourceFormat_e> dataFormats, List<string> rawFiles, List<int> sampleIndexes = null, bool loadDataSources = true, quasanix.purifier_api.IAdditionalDataSourceParameters additionalTextParameters = null)
        {
            List<Source> sources = new List<Source>();
            Dictionary<int, IAdditionalDataSourceParameters> missingTextParameters = new Dictionary<int, IAdditionalDataSourceParameters>();
            // The spec and data source collections are created before validation, so an early
            // return leaves them empty and the monitors still attached.
            MdroDataSourceSpecCollection =
                new DataSourceSpecCollection();
            MdroDataSourceCollection = MdroEnvironment.GetMdroEnvironment().CreateMDRODataSourceCollection();
            MdroDataSourceCollection.LogMonitor = ProjectManager.MdroLogMonitor;
            MdroDataSourceCollection.ProgressMonitor = ProjectManager.MdroProgressMonitor;
            // A non-empty sampleIndexes list must match rawFiles one to one; for example 3 files
            // with 2 indexes are rejected before any file is checked.
            if (sampleIndexes != null && sampleIndexes.Count > 0 && sampleIndexes.Count != rawFiles.Count)
            {
                errorHandler_.addError(ErrorCodes_e.ERR_RAWFILE_SAMPLE_IDX_MISMATCH);
                return;
            }
            for (int i = 0; i < rawFiles.Count; i++)
            {
                // With as many formats as files, each file takes its own format. Any other count,
                // including one format for several files, applies dataFormats[0] to every file.
                mdroDataSourceFormat_e dataFormat = (dataFormats.Count == rawFiles.Count ? dataFormats[i] : dataFormats[0]);
                // Folder-based formats need an existing directory; a file at that path is reported
                // as the wrong format, and nothing at all as a missing raw file. The checks for
                // file formats below mirror this.
                if (dataFormat.IsFileFolder())
                {
                    if (!Directory.Exists(rawFiles[i]))
                    {
                        if (File.Exists(rawFiles[i]))
                        {
                            errorHandler_.addError(ErrorCodes_e.ERR_INCORRECT_FILE_FORMAT, Path.GetFileName(rawFiles[i]));
                        }
                        else
                        {
                            errorHandler_.addError(ErrorCodes_e.ERR_RAWFILE_MISSING,
                                Path.GetFileName(rawFiles[i]), rawFiles[i], PurifierRes.PROJECT_DIRECTORY);
                        }
                        return;
                    }
                }
                else if (!File.Exists(rawFiles[i]))
                {
                    if (Directory.Exists(rawFiles[i]))
                    {
                        errorHandler_.addError(ErrorCodes_e.ERR_INCORRECT_FILE_FORMAT, Path.GetFileName(rawFiles[i]));
                    }
                    else
                    {
                        errorHandler_.addError(ErrorCodes_e.ERR_RAWFILE_MISSING,
                            Path.GetFileName(rawFiles[i]), rawFiles[i], PurifierRes.PROJECT_DIRECTORY);
                    }
                    return;
                }
                DataSourceSpec spec =
                    new DataSourceSpec();

                spec.Format = dataFormat;
                spec.Path = rawFiles[i];
                // The sample index is taken per file only when the counts match; otherwise each
                // spec uses sample 1.
                if (sampleIndexes != null && sampleIndexes.Count == rawFiles.Count)
                {
                    spec.Sample = sampleIndexes[i];
                }
                else
                {
                    spec.Sample = 1;
                }
                    // Parameters supplied by the caller are logged at info level and attached to
                    // every text-format spec.
                    if (dataFormat == mdroDataSourceFormat_e.mdroDataSourceFormatText && additionalTextParameters != null)
                    {

                        if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.log_info))
                        {
                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            sb.Append("Additional text parameters\\n");
                            sb.AppendFormat("IsMSMS={0}\\n", additionalTextParameters.IsMSMS());
                            sb.AppendFormat("IsPositive={0}\\n", additionalTextParameters.IsPositive());
                            sb.AppendFormat("IsProfile={0}\\n", additionalTextParameters.IsProfile());
                            if (additionalTextParameters.IsMSMS())
                            {
                                sb.AppendFormat("Precursor m/z={0}\\n", additionalTextParameters.GetPrecursorMoverZ());
                                sb.AppendFormat("Precursor charge={0}\\n", additionalTextParameters.GetPrecursorCharge());
                            }
                            ms_loggingmonitor.getDefaultMonitor().logMessage(
                                     ms_loggingmonitor.Level_e.log_info,
                                     ms_loggingmonitor.Source_e.source_system, 0, sb.ToString());
                        }

                        spec.SetAdditionalParameters(additionalTextParameters);
                    }
                    else if (dataFormat == mdroDataSourceFormat_e.mdroDataSourceFormatText && quasanix.purifier_api.internalclasses.PurifierApiEnvironment.MissingTextParametersHelper != null && loadDataSources)
                    {
                        // The helper is asked only when sources will be loaded. Its parameters are
                        // kept under the 1-based source number (i + 1), to match the numbering of
                        // the sources created below, and attached only when its out flag comes
                        // back true.
                        bool? cancel;
                        IAdditionalDataSourceParameters pars = quasanix.purifier_api.internalclasses.PurifierApiEnvironment.MissingTextParametersHelper(rawFiles[i], out cancel);
                        if(cancel.HasValue&& cancel.Value)
                        {
                            missingTextParameters[i+1] = pars;
                            spec.SetAdditionalParameters(pars);
                        }
                    }
                MdroDataSourceSpecCollection.Add(spec);
            }
            using (var ppch = new PurifierMdroProgressPump(ProjectManager.ProgressPump,
                                                          MdroDataSourceCollection.ProgressMonitor,
                                                          TaskNames.TASK_OPENINGDATASOURCES, true, 1, false, true, false, true))
            {
                try
                {
                    // processOpenCollectionCOMException always throws, so the source creation
                    // below is reached only when opening succeeded or was skipped.
                    if (loadDataSources)
                    {
                        ((IDataSourceCollection2)MdroDataSourceCollection).DoOpenColln(MdroDataSourceSpecCollection, true);
                    }
                }
                catch (COMException ce)
                {
                    processOpenCollectionCOMException(ce);
                }
                for (int i = 1; i <= rawFiles.Count; i++)
                {
                    // Sources 1..n match the positions in the spec collection. Parameters passed
                    // by the caller take precedence over ones obtained from the helper.
                    ISource source = SourceFactory.CreateSource(this, i, loadDataSources);
                    sources.Add(source as Source);
                    if(additionalTextParameters != null)
                        source.AdditionalDSSpecParameters = additionalTextParameters;
                    else if (missingTextParameters.ContainsKey(i))
                        source.AdditionalDSSpecParameters = missingTextParameters[i];
                }
                Sources = sources;
            }
            // The manager's monitors are detached once opening and source creation have finished.
            MdroDataSourceCollection.LogMonitor = null;
            MdroDataSourceCollection.ProgressMonitor = null;
        }

        /// <summary>
        /// Always throws. It walks the specs from 1 and asks each for its open error, and the first
        /// spec whose GetOpenError throws decides the exception. If no spec reports an error, the
        /// original exception is rethrown.
        /// </summary>
        private void processOpenCollectionCOMException(COMException ce)
        {
            //NB here things have failed, find out why extract extra parameters and carry on
            PurifierApiEnvironment.LoggingMonitor.LogException(ce, ms_loggingmonitor.Source_e.source_api, PurifierApiEnvironment.IsLogExceptionStackTrace);

            for (int i = 1; i <= MdroDataSourceSpecCollection.Count; i++)
            {
                DataSourceSpec spec = MdroDataSourceSpecCollection[i];
                try
                {
                    spec.GetOpenError();
                }
                catch (COMException ce2)
                {
                    //swap through commmon error here.
                    switch ((uint)ce2.ErrorCode)
                    {
                        // Each known code becomes an error naming the value that could not be
                        // read; for example an unknown mass becomes a parse error naming
                        // PrecursorMZRatio. A bad file becomes an open error naming the spec's
                        // active path, and any other code rethrows that spec's exception.
                        case DistillerScanTypeUnknown:
                            throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_DATAFILE_PARSE_FAILED, new string[] { "ScanType" });
                        case DistillerMassUnknown:
                            throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_DATAFILE_PARSE_FAILED, new string[] { "PrecursorMZRatio" });
                        case DistillerCentroidUnknown:
                            throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_DATAFILE_PARSE_FAILED, new string[] { "IsCentroided" });
                        case DistillerBadFile:
                            throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_OPENING_DATAFILE, new string[] { spec.ActivePath });
                        default:
                            throw ce2;
                    }
                }
            }
            //no joy return caller cry
            throw ce;
        }


        /// <summary>
        /// Reads the specs from the project file and checks that each raw file can be found,
        /// stopping at the first missing one with no data source collection and no sources. Outside
        /// multifile mode the whole collection is opened up front. Summed-scan collections come
        /// from the project settings, with the manager's shared settings as fallback for a single
        /// multifile source.
        /// </summary>
        private void loadSources()
        {
            List<Source> sources = new List<Source>();
            MdroDataSourceSpecCollection = MdroProject.DataSourceSpecColln;


            bool allResolved = true;
            int sourceCount = MdroDataSourceSpecCollection.Count;
            for (int i = 1; allResolved && i <= sourceCount; i++)
            {
                DataSourceSpec spec = MdroDataSourceSpecCollection[i];

                //ensure project title is set
                if (sourceCount == 1)
                {
                    // A single-source project is titled after its data file, overriding the
                    // project file name set by the constructor.
                    Title = Path.GetFileNameWithoutExtension(spec.Path);
                }
                //check raw file exists
                if (!spec.CheckRawFilePath(MdroProject, true))
                {
                    allResolved = false;
                    // The error names the file and, when one was resolved, its active path,
                    // otherwise the stored path.
                    errorHandler_.addError(ErrorCodes_e.ERR_RAWFILE_MISSING,
                        Path.GetFileName(spec.Path), (!spec.ActivePath.IsNullOrWhiteSpace() ? spec.ActivePath : spec.Path),
                        PurifierRes.PROJECT_DIRECTORY);
                    break;
                }
            }
            if (allResolved)
            {
                MdroDataSourceCollection = MdroEnvironment.GetMdroEnvironment().CreateMDRODataSourceCollection();
                MdroDataSourceCollection.LogMonitor = ProjectManager.MdroLogMonitor;
                MdroDataSourceCollection.ProgressMonitor = ProjectManager.MdroProgressMonitor;
            }
            else
            {
                return;
            }

            if (!ProjectManager.IsIndependentMultifile)
            {
                // Only the non-multifile case opens every data source here; open errors are turned
                // into specific exceptions, which end the load.
                using (var ppch = new PurifierMdroProgressPump(ProjectManager.ProgressPump,
                                                      MdroDataSourceCollection.ProgressMonitor,
                                                      TaskNames.TASK_OPENINGDATASOURCES, true, 1, false, true, false, false))
                {
                    try
                    {
                        ((IDataSourceCollection2)MdroDataSourceCollection).DoOpenColln(MdroDataSourceSpecCollection, true);
                    }
                    catch (COMException ce)
                    {
                        //NB here things have failed, find out why extract extra parameters and carry on
                        processOpenCollectionCOMException(ce);
                    }
                }
            }

            for (int i = 1; i <= sourceCount; i++)
            {
                // In multifile mode sources are created loaded only when this project's Index is
                // the manager's current sub-project index; otherwise they are created unloaded.
                ISource source = SourceFactory.CreateSource(this,i, ProjectManager.IsIndependentMultifile ? Index == ProjectManager.Multiproject.CurrentProjectIndex : true);
                sources.Add(source as Source);
            }
            Sources = sources;
            //only applies to mzml
            if (sources.Count() == 1)
            {
                if (ProjectSettings != null)
                {
                    sources[0].SummedScans = new SummedScansCollection(sources[0]
                        , ProjectSettings.SummedScans);
                }
                else if(ProjectManager.IsIndependentMultifile && ProjectManager.DistillerData != null)
                {
                    sources[0].SummedScans = new SummedScansCollection(sources[0]
                        , ProjectManager.DistillerData.SummedScans);
                }
            }
            else
            {
                // With several sources, each gets its own summed-scan collection built from the
                // same settings, and none is set when ProjectSettings is null.
                if (ProjectSettings != null)
                {
                    for(int i = 0; i < sources.Count; i++)
                    {
                        sources[i].SummedScans = new SummedScansCollection(sources[i]
                            , ProjectSettings.SummedScans);
                    }
                }
            }
        }
        #region processing

        /// <summary>
        /// Chooses the processing path from the environment's IsMDRONTA flag: true uses the NTA
        /// path, false or unset the older path. Both receive the same arguments.
        /// </summary>
        public PeakLists ProcessScans(out mdroProcessingStatus_e status,
            int minScanNumber = -1, int maxScanNumber = -1, Worker sender = null, bool updateProjectSettingsRange = true)
        {
            if (PurifierApiEnvironment.IsMDRONTA != null && (bool)PurifierApiEnvironment.IsMDRONTA)
            {
                return doProcessScansNTA(out status, minScanNumber, maxScanNumber, sender,updateProjectSettingsRange);
            }
            else
            {
                return processScansOld(out status, minScanNumber, maxScanNumber, sender, updateProjectSettingsRange);
            }
        }

        #endregion
        #region peaklist handling

        /// <summary>
        /// Drops the current peak lists and builds a new set owned by this project from the file,
        /// limited to the given scan range. Both assignments go through the setter, so
        /// PeakListsUpdated is set; the method always returns true.
        /// </summary>
        public bool LoadPeakListsFromTempFile(string filename,
            int minScanNumber = -1, int maxScanNumber = -1, bool newPeaklists = false)
        {
            if (PeakLists != null)
            {
                PeakLists = null;
            }
            PeakLists = new PeakLists(this, null, filename, minScanNumber, maxScanNumber);
            return true;
        }
        #endregion

        #region extension methods
        private MDROProjectStreamHelper projectStreamHelper_ = null;

        /// <summary>
        /// Rebuilt whenever it is missing while a project exists, or when it wraps a different
        /// MDROProject than the current one. Stream calls therefore always target the current file,
        /// and it stays null until a project has been set.
        /// </summary>
        private MDROProjectStreamHelper projectStreamHelper
        {
            get
            {
                if ((projectStreamHelper_ == null && mdroProject_ != null) ||
                    (projectStreamHelper_ != null && !ReferenceEquals(projectStreamHelper_.MDROProject, mdroProject_)))
                {
                    projectStreamHelper_ = new MDROProjectStreamHelper(mdroProject_);
                }
                return projectStreamHelper_;
            }
        }

        /// <summary>
        /// Like the other stream methods below, this forwards to the helper and returns false (null
        /// for OpenStream) when there is no helper.
        /// </summary>
        public bool DoesStreamExist(mdroProjectStm_e streamId, long segment = 0)
        {
            if (projectStreamHelper != null)
            {
                return projectStreamHelper.DoesStreamExist(streamId, segment);
            }
            return false;
        }
        
        public bool ExtractStreamToFile(
            string path, 
            mdroProjectStm_e streamId, 
            long segment = 0)
        {
            if (projectStreamHelper != null)
            {
                return projectStreamHelper.ExtractStreamToFile(path, streamId, segment);
            }
            return false;
        }

        public bool SaveFileToStream(
            string path, 
            mdroapi.mdroProjectStm_e streamId,
            long segment = 0,
            bool showProgress = true,
            string progressMessage = "")
        {
            if (projectStreamHelper != null)
            {
                return projectStreamHelper.SaveFileToStream(path, streamId, segment, showProgress, progressMessage);
            }
            return false;
        }

        public bool DeleteStream(mdroProjectStm_e streamId, long segment = 0)
        {
            if (projectStreamHelper != null)
            {
                return projectStreamHelper.DeleteStream(streamId, segment);
            }
            return false;
        }

        public IMDROProjectIOStream OpenStream(
           mdroProjectStm_e streamId,
           int openFlags,
           long segmentId = 0
           )
        {
            if (projectStreamHelper != null)
            {
                return projectStreamHelper.OpenStream(streamId, openFlags, segmentId);
            }
            return null;
        }

        /// <summary>
        /// Picks random names in the project cache folder until one does not exist; the file itself
        /// is not created. When the manager is the concrete ProjectManager the path is added to its
        /// temporary file list; other managers do not track it.
        /// </summary>
        public string GetTempFileName()
        {
            string path = null;
            bool proceed = false;
            while (!proceed)
            {
                path = Path.Combine(ProjectCachePath, Path.GetRandomFileName());
                if (!File.Exists(path))
                {
                    proceed = true;
                }
            }
            if (ProjectManager is ProjectManager)
            {
                ((ProjectManager)ProjectManager).TemporaryFiles.Add(path);
            }
            return path;
        }
        #endregion

        #region sub searches found for merged mdro files

        /// <summary>
        /// Mdro searchengine api file may have multiple searches searching over each
        /// datasource project
        /// </summary>
        private List<Search> subProjectSearches_ = null;
        /// <summary>
        /// Cache folder name computed once by ProjectCachePath in multifile mode and reused
        /// afterwards.
        /// </summary>
        private string subprojectCacheDirectory_ = null;

        /// <summary>
        /// Accepts sub-searches only in multifile mode. Merged searches are rejected with an
        /// exception, and a second search with an already present task id is logged and refused.
        /// Accepted searches take this project's Index.
        /// </summary>
        internal bool AddSubSearch(Search subsearch)
        {
            if (!ProjectManager.IsIndependentMultifile)
                return false;

            if (subsearch.IsMergedSearch())
            {
                throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE, new string[] {"subsearch is a merged search","subsearch"});
            }
            if (subProjectSearches_ == null)
            {
                subProjectSearches_ = new List<Search>();
            }

            //search not already added?
            if (subProjectSearches_.Where(s => s.TaskId == subsearch.TaskId).FirstOrDefault() != null)
            {
                EnumerationExtensions.LogMessage(ErrorCodes_e.LOG_TASKID_ALREADY_PRESENT,
                ms_loggingmonitor.Source_e.source_api,
                new object[] { subsearch.TaskId });
                return false;
            }
            subProjectSearches_.Add(subsearch);
            subsearch.ProjectIndex = Index;
            if (subsearch.IsNewSearch)
            {
                // For a new search, the current search status list is written to a fresh temporary
                // file, which is registered for deletion with the concrete manager or, failing
                // that, with the environment.
                TemporaryFile srchStatusFile = PurifierApiExtensionMethods.PurifierApiExtensionMethods.CreateTempFile(this, "search_status");
                if (ProjectManager is ProjectManager)
                {
                    ((ProjectManager)ProjectManager).TemporaryFiles.Add(srchStatusFile.FilePath);
                }
                else
                {
                    PurifierApiEnvironment.RegisterTemporaryFileForDeletion(srchStatusFile);
                }
                PurifierSearchStatusList.SaveXmlFile(srchStatusFile.FilePath);
            }

            return true;
        }

        /// <summary>
        /// Returns the first sub-search with an equal task id, including ones marked for deletion;
        /// null when there are none or no list exists.
        /// </summary>
        internal Search GetSubSearch(string taskid)
        {
            if (subProjectSearches_ != null)
            {
                foreach (Search search in subProjectSearches_)
                {
                    if (search.TaskId.Equals(taskid))
                    {
                        return search;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lists every sub-search's task id, including deleted and invalid ones; the list is empty
        /// when there are none.
        /// </summary>
        internal List<string> GetSubSearchTaskIds()
        {
            List<string> searchIds = new List<string>();
            if (subProjectSearches_ != null)
            {
                foreach (Search search in subProjectSearches_)
                {
                    searchIds.Add(search.TaskId);
                }
            }
            return searchIds;
        }
        /// <summary>
        /// Zero unless at least one sub-search is live, then the full count. For example 3
        /// sub-searches of which 1 is valid give 3, while 3 all marked for deletion give 0.
        /// </summary>
        internal int GetNumberOfSubSearches()
        {
            return HasSubSearches? subProjectSearches_.Count:0;
        }

        /// <summary>
        /// Runs only while at least one sub-search is live, then marks every sub-search for
        /// deletion and unloads it.
        /// </summary>
        internal void DeleteSubSearches()
        {
            if (HasSubSearches)
            {
                foreach (Search search in subProjectSearches_)
                {
                    search.IsDelete = true;
                    search.Unload(false);
                }
            }
        }

        #endregion

        #region crashed merge search disaster recovery
        /// <summary>
        /// Rebuilds search status left in the cache folder. It reads "search_status" and merges
        /// entries from "stashed_status" that are not already present, or uses the stash alone if
        /// the main file is missing or invalid. Each entry with a results file that is absent from
        /// the project's own status list is treated as crashed, and its cached results are added
        /// back to the project. Entries whose results cannot be added are written to the stash for
        /// another attempt, and the stash is removed when none remain.
        /// </summary>
        internal void CrashedSubProjectSearchDisasterRecovery()
        {
            string status_file = Path.Combine(ProjectCachePath, "search_status");
            string stashed_status = Path.Combine(ProjectCachePath, "stashed_status");

            if (File.Exists(status_file) || File.Exists(stashed_status))
            {
                bool isStatusFileLoaded = false;
                ms_distiller_search_status_list searchStatus = new ms_distiller_search_status_list();
                if (File.Exists(status_file) &&
                    searchStatus.loadXmlFile(
                        ProjectManager.XmlSchemaPath, status_file) && searchStatus.isValid())
                {
                    isStatusFileLoaded = true;
                }
                // Holds whatever the parser read. If the main file did not load, it is replaced
                // below by the stash list when that one is valid.
                PurifierSearchStatusList srchStatusList = new PurifierSearchStatusList(searchStatus);

                if (File.Exists(stashed_status))
                {
                    ms_distiller_search_status_list tmpSearchStatus = new ms_distiller_search_status_list();
                    if (tmpSearchStatus.loadXmlFile(
                        ProjectManager.XmlSchemaPath, stashed_status) && tmpSearchStatus.isValid())
                    {
                        PurifierSearchStatusList tmpStatusList = new PurifierSearchStatusList(tmpSearchStatus);
                        if (!isStatusFileLoaded)
                        {
                            srchStatusList = tmpStatusList;
                        }
                        else
                        {/*since we can stash search status in tmp file, we need to merge both*/
                            foreach (PurifierSearchStatus srch in tmpStatusList)
                            {
                                // Entries copied from the stash get their submit time parsed from
                                // text, and their results file path is copied once the entry
                                // exists.
                                if (srchStatusList.getSearch(srch.getTaskId()) == null)
                                {
                                    srchStatusList.AddSearchStatus(
                                        srch.getTaskId(),
                                        srch.getTitle(),
                                        srch.getServer(),
                                        DateTime.Parse(srch.getSubmitTime()),
                                        0);

                                    if (srchStatusList.getSearch(srch.getTaskId()) != null)
                                    {
                                        srchStatusList.getSearch(srch.getTaskId()).SetResultsFile(
                                            srch.getResultsFile());
                                    }
                                }
                            }
                        }
                    }
                }

                /*look at the status list and attempt to match up existing .dat xml files*/
                PurifierSearchStatusList crashedSubProjectSrchStatus = new PurifierSearchStatusList();
                foreach (PurifierSearchStatus srch in srchStatusList)
                {
                    if (!srch.getResultsFile().IsNullOrWhiteSpace() &&
                        PurifierSearchStatusList.getSearch(srch.getTaskId()) == null)
                    {
                        /*and we don't have a search with this id in status file
                         * it is a crashed search, try to pull out a full set of results*/
                        string resultsFile = Path.Combine(ProjectCachePath,
                            Path.GetFileName(srch.getResultsFile()));

                        string tmpResultsFile = resultsFile + ".tmp";
                        // If only the compressed copy (the results path plus ".tmp") exists, it is
                        // gunzipped to the results path. If that fails, the .tmp path itself is
                        // tried instead.
                        if (File.Exists(tmpResultsFile) && !File.Exists(resultsFile))
                        {
                            try
                            {
                                FileUtils.DecompressGZipFile(
                                     tmpResultsFile, resultsFile);
                            }
                            catch (Exception ex)
                            {
                                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.source_api, true);
                                /*possible no present in cache, fall back on using the original
                                 * location*/
                                resultsFile = tmpResultsFile;
                            }
                        }

                        if (File.Exists(resultsFile))
                        {/*likely to be much the same as rorpp but
                              * we don't give the security token*/
                            if (PurifierApiExtensionMethods.PurifierApiExtensionMethods.AddExistingSearchDetails(
                                    this, srch,
                                    resultsFile))
                            {
                                if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(
                                        ms_loggingmonitor.Level_e.log_status))
                                {
                                    EnumerationExtensions.LogMessage(
                                            ErrorCodes_e.DB1_RECOVERING_SEARCH_RESULT,
                                        ms_loggingmonitor.Source_e.source_api,
                                        new object[] { srch.getTitle(), Title });
                                }
                            }
                            else
                            {
                                if (this.PurifierSearchStatusList.getSearch(srch.getTaskId()) == null)
                                {
                                    // Results that could not be added are collected for the stash,
                                    // keeping their results file path, unless the project status
                                    // already knows the task id.
                                    if (crashedSubProjectSrchStatus.AddSearchStatus(
                                         srch.getTaskId(),
                                         srch.getTitle(),
                                         srch.getServer(),
                                         DateTime.Parse(srch.getSubmitTime()),
                                        0))
                                    {
                                        PurifierSearchStatus status =
                                            crashedSubProjectSrchStatus.getSearch(srch.getTaskId());
                                        if (status != null)
                                        {
                                            status.SetResultsFile(srch.getResultsFile());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                /*if there are missing searches in the srchstatus file save them to stash file*/
                if (crashedSubProjectSrchStatus.getNumSearches() > 0)
                {
                    // An existing stash is deleted and rewritten; a stash created for the first
                    // time is registered for deletion with the manager or the environment instead.
                    if (File.Exists(stashed_status))
                    {
                        File.Delete(stashed_status);
                    }
                    else if (ProjectManager is ProjectManager)
                    {
                        ((ProjectManager)ProjectManager).TemporaryFiles.Add(stashed_status);
                    }
                    else
                    {
                        PurifierApiEnvironment.RegisterTemporaryFileForDeletion(stashed_status);
                    }
                    crashedSubProjectSrchStatus.SaveXmlFile(stashed_status);
                }
                else
                {
                    // With nothing left to recover, any stash is removed.
                    if (File.Exists(stashed_status))
                    {
                        File.Delete(stashed_status);
                    }
                }
                //tmp file could be deleteted on Unload
                PurifierApiEnvironment.RegisterTemporaryFileForDeletion(status_file);
            }
        }

        #endregion

        /// <summary>
        /// Subscribed in the PeakLists getter and removed in Dispose. It filters for Loaded
        /// notifications from the current set only.
        /// </summary>
        private void peakLists__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == PeakLists)
            {
                if (e.PropertyName == "Loaded")
                {
                    if (PeakLists.Loaded)
                    {

                    }
                }
            }
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event with the property name as a string, such as "Index" or "PeakLists".
        /// Nothing happens without subscribers, and Dispose clears every subscriber.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
