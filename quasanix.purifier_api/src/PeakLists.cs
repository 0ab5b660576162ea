/*
 * Wraps an mdroapi peak list collection for a project and exposes it through 1-based indexing,
 * counts and MS/MSMS presence flags. It loads the collection lazily, from a temporary peak list
 * file when one exists on disk and otherwise from the project's peak list stream. Most readers
 * call LoadPeaklists first, which either hands off to the project manager's LoadPeakLists handler
 * or runs DoLoadPeaklists; the bLoaded_ flag is the shared state that keeps these paths from
 * loading twice. The same data can be written out as a temp file, as an exported peak list file,
 * or into the project's peak list stream along with cached metadata. A lazily built lookup expands
 * peak lists with several precursor charges into one position per charge, and Unload and Dispose
 * drop the collection, caches and lookups and raise Loaded.
 */
using System;
using System.ComponentModel;
using System.Collections;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.resources;
using quasanix.msparser;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.distillerdata;
using System.Linq;
using System.Collections.Generic;
using Alphaleonis.Win32.Filesystem;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.progress;
using System.Collections.Concurrent;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Items are PeakList wrappers created on demand through the indexer, while enumeration yields
    /// the items of the underlying mdroapi collection. The constructor subscribes to the
    /// distiller's peak list preferences, so Dispose must run to remove that handler.
    /// </summary>
    public class PeakLists : DynamicFields, IEnumerable, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// ms_ and msms_ hold the results of one CheckPeakListCollection call, and msAndMsmsSet_
        /// records that the call has been made so both flags come from the same check.
        /// </summary>
        bool ms_;
        /// <summary>
        /// -1 means the count is not known yet; once Count stores a real value it is returned
        /// without touching the collection again.
        /// </summary>
        int count_ = -1;
        bool msms_;
        bool msAndMsmsSet_;
        /// <summary>
        /// True only when the object was built with neither a collection nor a file and the project
        /// already held a peak list stream; a non-saveAs save then skips rewriting that stream.
        /// </summary>
        bool fromProjectFile_;
        /// <summary>
        /// Keyed by (peak list index, precursor index); weak references let unused PeakList
        /// wrappers be collected, while repeated lookups of a live one return the same instance.
        /// </summary>
        Dictionary<StructPair<int, int>, WeakReference<PeakList>> cache_;
        /// <summary>
        /// Filled by GetPeakListsMetaData, kept until Unload(true) or Dispose, and written back by
        /// SaveMetaDataToProjectFile.
        /// </summary>
        mdroapi.IPeakListCollection5 metadata_;
        /// <summary>
        /// When set, loading is refused and the presence and HasPeaklists checks report false.
        /// </summary>
        bool delete_;
        mdroapi.PeakListCollection peakLists_;
        IProject project_;
        /// <summary>
        /// Path of a serialized peak list file; when it exists on disk it takes priority over the
        /// project stream for loading, metadata and saving.
        /// </summary>
        string peakListTempFile_;
        /// <summary>
        /// Set as soon as loading begins, and cleared again if loading throws or on Unload.
        /// </summary>
        bool bLoaded_;
        mdroapi.PeakListFormatOptions pklOptions_;
        /// <summary>
        /// Position 0 holds -1; each later position maps one expanded entry (one per precursor
        /// charge) back to its 1-based peak list index.
        /// </summary>
        List<int> peakListIndexOffsetLookup_;
        /// <summary>
        /// Maps each 1-based peak list index to the positions it occupies in
        /// peakListIndexOffsetLookup_.
        /// </summary>
        MultiMap<int, int> peakListIndexToResultIndexes_;
        bool disposedValue;

        public Events.LoadPeakListsHandler LoadPeakLists
        {
            get
            {
                // Read on each access, so a handler set on the project manager later is used by
                // the next load.
                return Project.ProjectManager.LoadPeakLists;
            }
        }

        public bool IsMSPresent
        {
            get
            {
                // A deleted collection reports no MS data without loading anything.
                if (IsDelete)
                    return false;

                if (!this.msAndMsmsSet_)
                {
                    // Reading MdroPeakListCollection loads the collection first if needed; this
                    // single call fills both flags, and IsMSMSPresent reuses them.
                    this.MdroPeakListCollection.CheckPeakListCollection(out this.ms_, out this.msms_);
                    this.msAndMsmsSet_ = true;
                }

                return this.ms_;
            }
        }

        public bool IsMSMSPresent
        {
            get
            {
                // Same lazy check as IsMSPresent; whichever property is read first performs it for
                // both.
                if (IsDelete)
                    return false;

                if (!this.msAndMsmsSet_)
                {
                    this.MdroPeakListCollection.CheckPeakListCollection(out this.ms_, out this.msms_);
                    this.msAndMsmsSet_ = true;
                }

                return this.msms_;
            }
        }

        public bool IsDelete
        {
            get
            {
                return this.delete_;
            }
            internal set
            {
                if (this.delete_ != value)
                {
                    this.delete_ = value;
                    // Raised only on a real change, so setting the same value twice notifies once.
                    this.RaisePropertyChanged("IsDelete");
                }
            }
        }

        public mdroapi.PeakListCollection MdroPeakListCollection
        {
            get
            {
                // Lazy load; the result can still be null if loading failed while the project
                // manager was invalid.
                if (!this.bLoaded_)
                    this.LoadPeaklists();

                return peakLists_;
            }
        }

        public IProject Project
        {
            get
            {
                return this.project_;
            }
        }

        public PeakList this[int index, int precursorIndex = 1]
        {
            get
            {
                if (!bLoaded_)
                    LoadPeaklists();

                // Indexes are 1-based and checked against Count, which loads the collection if
                // needed.
                if (index < 1 || index > this.Count)
                    throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_INVALID_PEAKLIST_INDEX, index, this.Count);

                // The default precursor index 1 skips this check. Any other value is checked
                // against the precursor count of the wrapper for precursor 1 of the same peak
                // list, read through this indexer; for example this[3, 2] needs
                // this[3].PrecursorCount of at least 2.
                if (precursorIndex != 1 && (precursorIndex < 1 || precursorIndex > this[index].PrecursorCount))
                    throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_INVALID_PRECURSOR_INDEX, ErrorMessages.ERR_INVALID_PRECURSOR_INDEX, precursorIndex, index);

                // Unload sets cache_ to null, so it is recreated here on the first access
                // afterwards.
                if (cache_ == null)
                    cache_ = new Dictionary<StructPair<int, int>, WeakReference<PeakList>>();

                var key = new StructPair<int, int>(index, precursorIndex);

                PeakList t = null;
                if (cache_.ContainsKey(key))
                {
                    WeakReference<PeakList> wkref = cache_[key];

                    // The entry exists but its wrapper was collected, so a fresh wrapper is stored
                    // in the same weak reference instead of adding a new entry.
                    if (!wkref.TryGetTarget(out t))
                    {
                        t = new PeakList(this, index, precursorIndex);
                        wkref.SetTarget(t);
                    }
                }
                else
                {
                    t = new PeakList(this, index, precursorIndex);
                    cache_[key] = new WeakReference<PeakList>(t);
                }

                return t;
            }
        }

        public bool Loaded
        {
            get { return bLoaded_; }
        }

        public int ContextId
        {
            get
            {
                if (!bLoaded_)
                    this.LoadPeaklists();

                return this.MdroPeakListCollection.ContextId;
            }
        }

        public int Count
        {
            get
            {
                // A cached count is returned even while the collection is not loaded, for example
                // after Unload.
                if (count_ > -1)
                    return count_;

                if (!bLoaded_)
                    LoadPeaklists();

                // When loading fails or is refused, bLoaded_ stays false and -1 is returned
                // without caching anything.
                if (!bLoaded_)
                    return -1;

                count_ = MdroPeakListCollection.Count;
                return count_;
            }
        }

        public int CountSeparateMultiPrecursorCharges
        {
            get
            {
                if (!bLoaded_)
                    LoadPeaklists();

                // Built on first use. With peak lists of 1, 3 and 1 precursor charges the list is
                // [-1, 1, 2, 2, 2, 3], so this returns 6, a count that includes the placeholder at
                // position 0.
                if (this.peakListIndexOffsetLookup_ == null)
                    this.buildPeakListIndexOffsetLookup();

                return this.peakListIndexOffsetLookup_.Count;
            }
        }

        public mdroapi.IProcessingOptions ProcessingOptions
        {
            get
            {
                // This and Status both read through MdroPeakListCollection and therefore load the
                // collection if needed.
                return MdroPeakListCollection.ProcessingOptions;
            }
        }

        public mdroapi.mdroProcessingStatus_e Status
        {
            get
            {
                return MdroPeakListCollection.Status;
            }
        }

        public mdroapi.PeakListFormatOptions PeakListFormatOptions
        {
            get
            {
                return this.pklOptions_;
            }
            set
            {
                // Options are replaced, not changed in place; PeakListPrefs_PropertyChanged
                // assigns a fresh object whenever the preferences change.
                if (this.pklOptions_ != value)
                {
                    this.pklOptions_ = value;
                }
            }
        }

        public bool HasPeaklists
        {
            get
            {
                // Checks three things in turn: whether the collection is already loaded, then
                // whether a temp file exists on disk, then whether the project has a peak list
                // stream. None of these checks loads anything.
                if (!this.IsDelete)
                {
                    if (this.Loaded)
                        return true;

                    if (!peakListTempFile_.IsNullOrWhiteSpace() && File.Exists(peakListTempFile_))
                        return true;

                    if (this.project_ != null && this.project_.MdroProject != null && project_.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmPeakLists))
                        return true;
                }
                return false;
            }
        }

        public PeakLists(IProject project,
                        mdroapi.PeakListCollection peakLists = null,
                        string peakListFile = null,
                        int startScan = -1,
                        int endScan = -1)
        {
            peakLists_ = peakLists;
            project_ = project;
            peakListTempFile_ = peakListFile;

            // A supplied collection counts as loaded. When its processing options differ from the
            // distiller's, the distiller takes them over so the two agree.
            if (peakLists_ != null)
            {
                bLoaded_ = true;

                if (peakLists.ProcessingOptions != null && !peakLists_.ProcessingOptions.AreProcessingOptionsIdentical(this.Project.ProjectManager.Distiller.ProcessingOptions))
                {
                    this.Project.ProjectManager.Distiller.ProcessingOptions = (mdroapi.ProcessingOptions)peakLists_.ProcessingOptions;
                }
            }

            PeakListFormatOptions = new mdroapi.PeakListFormatOptions();
            // Options are built from the current distiller data and rebuilt whenever the peak list
            // preferences raise PropertyChanged.
            PeakListFormatOptions.SetupPeakListFormatOptions(Project.ProjectManager.DistillerData, true);

            Project.ProjectManager.DistillerData.PeakListPrefs.PropertyChanged += PeakListPrefs_PropertyChanged;

            // The default -1, -1 leaves ProcessedScanRange null.
            this.SetProcessedScanRange(startScan, endScan);

            // Here Loaded is false and no temp file was given, so HasPeaklists tests only for an
            // existing project peak list stream.
            if (peakLists == null && peakListFile == null)
                fromProjectFile_ = this.HasPeaklists;

            cache_ = new Dictionary<StructPair<int, int>, WeakReference<PeakList>>();
        }

        /// <summary>
        /// The scan range the peak lists were made from; null when they cover every scan.
        /// </summary>
        public ProcessedScanRange? ProcessedScanRange { get; private set; }

        /// <summary>
        /// Records the scan range the peak lists were made from; -1 for both means every scan.
        /// </summary>
        internal void SetProcessedScanRange(int minScanNumber, int maxScanNumber)
        {
            // Only both values negative clear the range; (100, -1) still stores a range with a
            // maximum of -1.
            if (minScanNumber < 0 && maxScanNumber < 0)
                ProcessedScanRange = null;
            else
                ProcessedScanRange = new ProcessedScanRange(minScanNumber, maxScanNumber);
        }

        public IEnumerator GetEnumerator()
        {
            // Loads first, then enumerates the underlying mdroapi collection directly rather than
            // through PeakList wrappers.
            if (!bLoaded_)
                LoadPeaklists();

            return peakLists_.GetEnumerator();
        }

        public void LoadPeaklists()
        {
            // A deleted collection is never loaded, so bLoaded_ stays false.
            if (IsDelete) return;
            // When the project manager supplies a handler, loading is left entirely to it and
            // DoLoadPeaklists is not called here.
            if (LoadPeakLists != null)
            {
                LoadPeakLists(this);
                return;
            }

            DoLoadPeaklists();
        }

        public bool GetPeakListsMetaData(out mdroapi.IPeakListCollection5 metadata)
        {
            // Returns cached metadata when present. Otherwise it reads only the metadata, without
            // the peak lists themselves, from the temp file if it exists or else from the project.
            metadata = null;

            if (this.metadata_ != null)
                metadata = this.metadata_;
            else
            {
                mdroapi.IPeakListCollection5 collection = new mdroapi.PeakListCollection();

                mdroapi.CompositeMonitor monitors = this.Project.ProjectManager.MdroCompositeMonitor;

                monitors = new mdroapi.CompositeMonitor();
                monitors.LogMonitor = new mdroapi.Monitor();
                monitors.ProgressMonitor = new mdroapi.Monitor();

                // The first data source is marked loaded before metadata is read.
                if (!this.Project.Sources.First().IsLoaded)
                    this.Project.Sources.First().IsLoaded = true;

                if (!this.peakListTempFile_.IsNullOrWhiteSpace() && File.Exists(this.peakListTempFile_))
                {
                    var peakListStream = new stmobjapi.FileIOStream();
                    try
                    {
                        const int ReadOnly = 0x00000001;
                        peakListStream.Open(this.peakListTempFile_, ReadOnly);

                        // The progress pump reports the read under the load-peak-lists task and
                        // ends with it; the data source collection's monitors are cleared around
                        // the call.
                        using (new PurifierMdroProgressPump(Project.ProjectManager.ProgressPump, monitors.ProgressMonitor, TaskNames.TASK_LOADPEAKLISTS, false, IncrementType.WORK, false, true, false, false, false))
                        {
                            Project.MdroDataSourceCollection.LogMonitor = null;
                            Project.MdroDataSourceCollection.ProgressMonitor = null;

                            collection.LoadMetadataFromStream(peakListStream, Project.MdroDataSourceCollection);

                            Project.MdroDataSourceCollection.LogMonitor = null;
                            Project.MdroDataSourceCollection.ProgressMonitor = null;
                        }
                        // Cached only after a successful read; an exception leaves metadata_
                        // unset, closes the stream in finally and propagates to the caller.
                        this.metadata_ = collection;
                        metadata = this.metadata_;
                    }
                    finally
                    {
                        peakListStream.Close();
                    }
                }
                else
                {
                    // Without a temp file, metadata comes from the open project using the fresh
                    // composite monitor.
                    collection.LoadMetadataFromProject(this.Project.MdroProject, Project.MdroDataSourceCollection, monitors);
                    this.metadata_ = collection;
                    metadata = this.metadata_;
                }
            }

            // True whenever metadata was already cached or was read by this call.
            return metadata != null;
        }

        public void DoLoadPeaklists()
        {
            // Does nothing when already loaded. bLoaded_ is set before reading, so nested calls
            // that check it, such as MdroPeakListCollection, do not start a second load.
            if (!bLoaded_)
            {
                bLoaded_ = true;

                ErrorCodes_e.DB1_LOADING.LogMessage(ms_loggingmonitor.Source_e.LOG_SOURCE_HANDLER, "peaklists");

                try
                {
                    // A new collection replaces any previous one before the data is read into it.
                    peakLists_ = new mdroapi.PeakListCollection();

                    var monitors = Project.ProjectManager.MdroCompositeMonitor;

                    monitors = new mdroapi.CompositeMonitor();
                    monitors.LogMonitor = new mdroapi.Monitor();
                    monitors.ProgressMonitor = new mdroapi.Monitor();

                    //load from file seperately
                    if (!peakListTempFile_.IsNullOrWhiteSpace() && File.Exists(peakListTempFile_))
                    {
                        // The temp file is used in preference to the project stream.
                        var peakListStream = new stmobjapi.FileIOStream();
                        try
                        {
                            const int ReadOnly = 0x00000001;
                            peakListStream.Open(peakListTempFile_, ReadOnly);

                            // In independent multifile projects, only the first source is marked
                            // loaded before the temp file is read.
                            if (Project.ProjectManager.IsIndependentMultifile && !Project.Sources.First().IsLoaded)
                                Project.Sources.First().IsLoaded = true;

                            using (new PurifierMdroProgressPump(Project.ProjectManager.ProgressPump, monitors.ProgressMonitor, TaskNames.TASK_LOADPEAKLISTS, false, IncrementType.WORK, false, true, false, false, false))
                            {
                                peakLists_.LoadFromStream(peakListStream, this.Project.MdroDataSourceCollection, monitors);

                                Project.MdroDataSourceCollection.LogMonitor = null;
                            }
                            // Returning here still runs both finally blocks, so the stream is
                            // closed and Loaded is raised. The scan range below is not set from
                            // project settings on this path.
                            return;
                        }
                        finally
                        {
                            peakListStream.Close();
                        }
                    }
                    else // load from project
                    {
                        mdroapi.IMDROProjectIOStream peakListStream = null;
                        try
                        {
                            // Opens the project's peak list stream; if opening throws,
                            // peakListStream stays null and the finally skips Close.
                            peakListStream = Project.MdroProject.OpenStream(1, mdroapi.mdroProjectStm_e.mdroProjectStmPeakLists);
                            using (new PurifierMdroProgressPump(Project.ProjectManager.ProgressPump, monitors.ProgressMonitor, TaskNames.TASK_LOADPEAKLISTS, false, IncrementType.WORK, false, true, false, true, false))
                            {
                                // If the first source is not yet loaded, every source is marked
                                // loaded before the stream is read.
                                if (!Project.Sources.First().IsLoaded)
                                    foreach (var s in Project.Sources)
                                        s.IsLoaded = true;

                                peakLists_.LoadFromStream(peakListStream, Project.MdroDataSourceCollection, monitors);
                            }
                        }
                        finally
                        {
                            if (peakListStream != null)
                                peakListStream.Close();
                        }
                    }

                    //set the processed scan range.
                    if (this.Project.ProjectSettings.ProcessedScanRange.HasValue)
                    {
                        // Copies the scan range recorded in project settings; without one, the
                        // range is cleared to mean every scan.
                        ProcessedScanRange range = this.Project.ProjectSettings.ProcessedScanRange.Value;
                        SetProcessedScanRange(range.MinScanNumber, range.MaxScanNumber);
                    }
                    else
                        SetProcessedScanRange(-1,-1);
                }
                catch (Exception ex)
                {
                    PurifierApiInternalException purifierAPiEx = ex.ToPurifierException();
                    // Load errors are recorded on the project manager and logged, not thrown to
                    // the caller.
                    project_.ProjectManager.addError(purifierAPiEx.ErrorCode, ex.Message, ex.GetType().Name, ex.HResult);

                    string msg = ex.ToLogString(Environment.StackTrace);
                    project_.ProjectManager.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_LEVEL_ERROR, ms_loggingmonitor.Source_e.LOG_SOURCE_HANDLER, (int)purifierAPiEx.ErrorCode, msg, 0, "PeakLists.cs", 555);
                    // Clearing the flag lets a later access retry the load; peakLists_ keeps the
                    // collection created above unless the project manager is invalid.
                    bLoaded_ = false;
                }
                finally
                {
                    // An invalid project manager discards the collection. Otherwise Loaded is
                    // raised even after a caught failure, because peakLists_ is still set.
                    if (!project_.ProjectManager.IsValid && peakLists_ != null)
                        peakLists_ = null;

                    if (peakLists_ != null)
                        RaisePropertyChanged("Loaded");
                }
            }
        }

        public bool ExportTempFile(ref string filename, mdroapi.IMonitor monitor = null)
        {
            // Nothing is written while the project manager is not valid.
            if (!project_.ProjectManager.IsValid)
                return false;

            try
            {
                if (!peakListTempFile_.IsNullOrWhiteSpace() && File.Exists(peakListTempFile_))
                {
                    // With no filename requested, the existing temp file path is handed back
                    // through filename and no copy is made.
                    if (filename.IsNullOrWhiteSpace())
                    {
                        filename = peakListTempFile_;
                        return true;
                    }
                    else if (File.Exists(filename))
                        File.Delete(filename);

                    // Any existing target is deleted first so the copy does not fail on it.
                    File.Copy(peakListTempFile_, filename);
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(filename))
                    {
                        // The default name is the first source's file name plus ".peaklists.obj",
                        // placed in the project cache folder; a source named run1.raw gives
                        // run1.raw.peaklists.obj.
                        string sourcePklFileName = System.IO.Path.GetFileName(Project.Sources.First().Path) + ".peaklists.obj";
                        filename = System.IO.Path.Combine(Project.ProjectCachePath, sourcePklFileName);
                    }

                    if (System.IO.File.Exists(filename))
                        System.IO.File.Delete(filename);

                    // A loaded collection is serialized directly; otherwise the raw project stream
                    // is copied out. With neither available, the method returns false.
                    if (this.Loaded)
                    {
                        var fileStream = new stmobjapi.FileIOStream();

                        try
                        {
                            const int WriteOnly = 0x00000010 | 0x00000008 | 0x00000002;
                            fileStream.Open(filename, WriteOnly);
                            this.MdroPeakListCollection.SaveToStream(fileStream, monitor);
                            // The written file becomes the new temp file, so later loads and saves
                            // read from it.
                            this.peakListTempFile_ = filename;
                        }
                        finally
                        {
                            fileStream.Close();
                        }
                    }
                    else if (Project.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmPeakLists))
                    {
                        var peakListStream = Project.MdroProject.OpenStream(1, mdroapi.mdroProjectStm_e.mdroProjectStmPeakLists);

                        try
                        {
                            peakListStream.SaveToFile(filename, true);
                            this.peakListTempFile_ = filename;
                            // Files copied from the project stream are registered for deletion,
                            // and Dispose also registers whatever temp file is current.
                            PurifierApiEnvironment.RegisterTemporaryFileForDeletion(filename);
                            return true;
                        }
                        finally
                        {
                            peakListStream.Close();
                        }
                    }
                    else
                        return false;
                }
                // Success means the target file exists after the write or copy.
                return File.Exists(filename);
            }
            catch (Exception ex)
            {
                // Errors are recorded on the project manager and logged, and the method reports
                // false rather than throwing.
                PurifierApiInternalException purifierAPiEx = ex.ToPurifierException();

                project_.ProjectManager.addError(purifierAPiEx.ErrorCode, ex.Message, ex.GetType().Name, ex.HResult);

                string msg = ex.StackTrace;
                project_.ProjectManager.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_LEVEL_ERROR, ms_loggingmonitor.Source_e.LOG_SOURCE_HANDLER, (int)purifierAPiEx.ErrorCode, msg, 0, "PeakLists.cs", 650);
                return false;
            }
        }

        public bool ExportPeakListFile(string filename, mdroapi.PeakListFormatOptions options, int peakIndex = 0, mdroapi.IMonitor monitor = null)
        {
            try
            {
                // Loads the collection first; when a LoadPeakLists handler is set, the load is
                // left to that handler.
                if (!bLoaded_)
                    this.LoadPeaklists();

                if (project_.ProjectManager.IsValid)
                {
                    var peakListStream = new stmobjapi.FileIOStream();
                    try
                    {
                        const int WriteOnly = 0x00000010 | 0x00000008 | 0x00000002;
                        peakListStream.Open(filename, WriteOnly);

                        // A positive peakIndex exports just that 1-based peak list; zero or a
                        // negative value exports the whole collection.
                        if (peakIndex > 0)
                        {
                            if (peakIndex <= this.Count)
                            {
                                try
                                {
                                    this.MdroPeakListCollection[peakIndex].ExportPeakList(peakListStream, options, Project.ProjectManager.MdroCompositeMonitor);
                                }
                                catch (System.Runtime.InteropServices.COMException e)
                                {
                                    // This particular COM HResult is reported as insufficient peak
                                    // list information for a single peak list, and any other COM
                                    // error is reported as fatal. Both cases return false after
                                    // the finally closes the stream.
                                    if (e.HResult == -2147219368)
                                    {
                                        project_.ProjectManager.addError(ErrorCodes_e.ERR_INSUFFICIENT_PKL_INFORMATION, ErrorMessages.ERR_INSUFFICIENT_PKL_INFORMATION_SINGLE);
                                        Project.ProjectManager.getLoggingMonitor().LogException(e, ms_loggingmonitor.Source_e.LOG_SOURCE_PURIFIER_API, PurifierApiEnvironment.IsLogExceptionStackTrace);
                                        return false;
                                    }
                                    project_.ProjectManager.addError(ErrorCodes_e.ERR_FATAL, e.Message, e.GetType().Name, e.HResult);
                                    Project.ProjectManager.getLoggingMonitor().LogException(e, ms_loggingmonitor.Source_e.LOG_SOURCE_HANDLER, true);
                                    return false;
                                }

                            }
                            else
                            {
                                // An index above Count is reported as an invalid peak list index
                                // and nothing is exported, although the output file has already
                                // been opened.
                                project_.ProjectManager.addError(ErrorCodes_e.ERR_INVALID_PEAKLIST_INDEX, peakIndex, this.Count);
                                return false;
                            }
                        }
                        else
                            using (new PurifierMdroProgressPump(this.Project.ProjectManager.ProgressPump, monitor != null ? monitor as mdroapi.Monitor : this.Project.ProjectManager.MdroCompositeMonitor.ProgressMonitor, TaskNames.TASK_EXPORTPEAKLISTS, false, IncrementType.WORK, false, false, monitor == null, false, false))
                            {
                                // The whole-collection export uses the caller's monitor when one
                                // is given and otherwise the project manager's progress monitor;
                                // the progress pump around it makes the same choice.
                                this.MdroPeakListCollection.ExportPeakLists(peakListStream, options, monitor != null ? monitor as mdroapi.Monitor : this.Project.ProjectManager.MdroCompositeMonitor.ProgressMonitor);
                            }
                    }
                    finally
                    {
                        peakListStream.Close();
                    }
                    // Reached only after the stream has been closed without an exception.
                    return true;
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                // Errors from the outer steps, such as opening the file or the whole-collection
                // export, are mapped the same way: the known HResult becomes insufficient peak
                // list information and anything else is fatal.
                if (e is System.Runtime.InteropServices.COMException && (e as System.Runtime.InteropServices.COMException).HResult == -2147219368)
                {
                    project_.ProjectManager.addError(ErrorCodes_e.ERR_INSUFFICIENT_PKL_INFORMATION, EnumerationExtensions.GetErrorString(ErrorCodes_e.ERR_INSUFFICIENT_PKL_INFORMATION));
                    Project.ProjectManager.getLoggingMonitor().LogException(e, ms_loggingmonitor.Source_e.LOG_SOURCE_PURIFIER_API, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    return false;
                }
                project_.ProjectManager.addError(ErrorCodes_e.ERR_FATAL, e.Message, e.GetType().Name, e.HResult);
                Project.ProjectManager.getLoggingMonitor().LogException(e, ms_loggingmonitor.Source_e.LOG_SOURCE_HANDLER, PurifierApiEnvironment.IsLogExceptionStackTrace);
                return false;
            }
        }

        private void PeakListPrefs_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes from PeakListFormatPreferences rebuild the options, and they replace
            // the object instead of editing it.
            if (sender is PeakListFormatPreferences)
            {
                PeakListFormatOptions = new mdroapi.PeakListFormatOptions();
                PeakListFormatOptions.SetupPeakListFormatOptions(Project.ProjectManager.DistillerData, true);
            }
        }

        public int CorrectPeakListIndexForSeparateMultiPrecursorCharges(int index)
        {
            // The index is a position in the expanded lookup. With lookup [-1, 1, 2, 2, 2, 3],
            // passing 4 returns peak list index 2, passing 0 returns -1, and an index past the end
            // throws.
            if (this.peakListIndexOffsetLookup_ == null)
                this.buildPeakListIndexOffsetLookup();

            return this.peakListIndexOffsetLookup_[index];
        }

        public List<int> GetResultIndexesForPeakListIndex(int index)
        {
            if (this.peakListIndexOffsetLookup_ == null)
                this.buildPeakListIndexOffsetLookup();

            // Returns the expanded positions for a 1-based peak list index, or null when the map
            // has no such key; with the example above, 2 gives positions 2, 3 and 4.
            return this.peakListIndexToResultIndexes_.ContainsKey(index) ? peakListIndexToResultIndexes_[index] : null;
        }

        public int? GetPeakListIndexForResultIndex(int index)
        {
            if (this.peakListIndexOffsetLookup_ == null)
                this.buildPeakListIndexOffsetLookup();

            // Reverse lookup over the same map: position 3 in the example belongs to key 2, so 2
            // is returned, and a position absent from the map gives null.
            HashSet<int> hset = peakListIndexToResultIndexes_.GetKeysForValue(index);
            return hset != null && hset.Count > 0 ? hset.First() : (int?)null;
        }

        private void buildPeakListIndexOffsetLookup()
        {
            // Builds the lookup by walking every peak list once through Count and the indexer of
            // MdroPeakListCollection, which loads the collection if needed.
            ErrorCodes_e.DB1_BUILDING_INDEX.LogMessage(ms_loggingmonitor.Source_e.LOG_SOURCE_HANDLER, "peaklists index offset lookup");

            this.peakListIndexOffsetLookup_ = new List<int>();
            // The placeholder at position 0 keeps the lookup 1-based, like the peak list indexes.
            this.peakListIndexOffsetLookup_.Add(-1);
            this.peakListIndexToResultIndexes_ = new MultiMap<int, int>();

            int resultIndex = 1;
            for (int peakListIndex = 1; peakListIndex <= this.Count; peakListIndex++)
            {
                // Each peak list is read as IPeakList5 to get how many precursor charges it has.
                int prcCount = ((mdroapi.IPeakList5)this.MdroPeakListCollection[peakListIndex]).PrecursorChargeCount;

                // A peak list with several charges gets one position per charge, all pointing to
                // the same peak list index; zero or one charge gets a single position.
                if (prcCount > 1)
                {
                    for (int precursorChargeIndex = 0; precursorChargeIndex < prcCount; precursorChargeIndex++)
                    {
                        // The value added is the position about to be appended, so the map and the
                        // list stay in step.
                        peakListIndexToResultIndexes_.Add(resultIndex, this.peakListIndexOffsetLookup_.Count);
                        this.peakListIndexOffsetLookup_.Add(resultIndex);
                    }
                }
                else
                {
                    peakListIndexToResultIndexes_.Add(resultIndex, this.peakListIndexOffsetLookup_.Count);
                    this.peakListIndexOffsetLookup_.Add(resultIndex);
                }

                // resultIndex advances once per peak list, not per charge, so it always equals
                // peakListIndex.
                resultIndex++;
            }
        }

        public void Unload(bool clearMetaData = false)
        {
            // Does nothing when not loaded, so Loaded is raised only on a real unload.
            if (bLoaded_)
            {
                try
                {
                    bLoaded_ = false;

                    peakLists_ = null;

                    // Metadata survives a plain unload and is dropped only when clearMetaData is
                    // true.
                    if (clearMetaData)
                        metadata_ = null;

                    peakListIndexOffsetLookup_ = null;
                    peakListIndexToResultIndexes_ = null;
                    // Dropping the cache means the indexer creates new wrappers after the next
                    // load instead of reusing earlier ones.
                    cache_.Clear();
                    cache_ = null;

                    // Forces a full garbage collection after the references above are dropped.
                    GC.Collect();
                }
                catch (Exception ex)
                {
                    Project.ProjectManager.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_LEVEL_ERROR, ms_loggingmonitor.Source_e.LOG_SOURCE_HANDLER, ex.HResult, ex.Message, 0, "PeakLists.cs", 842);
                }
                finally
                {
                    // Raised in finally, so listeners are told even if clearing threw.
                    RaisePropertyChanged("Loaded");
                }
            }
        }

        internal void clearPeakListIndexLookups()
        {
            // The next call that needs the lookups rebuilds both from the current collection.
            this.peakListIndexOffsetLookup_ = null;
            this.peakListIndexToResultIndexes_ = null;
        }

        public bool SavePeakListCollectionToProject(mdroapi.MDROProject project = null, bool saveAs = false, long progressId = PurifierProgressPump.NO_PROGRESS_ID)
        {
            // Defaults to the project this object belongs to; a different project can be passed
            // for save-as.
            if (project == null)
                project = Project.MdroProject;

            try
            {
                using (var projectStreams = new MDROProjectStreamHelper(project))
                {
                    if (!saveAs)
                    {
                        // An unchanged peak list stream that came from this project is kept as is,
                        // and the finally still saves the metadata.
                        if (fromProjectFile_ && projectStreams.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmPeakLists))
                            return true;

                        // Otherwise the old peak list and metadata streams are removed before
                        // writing; a failure to delete the metadata stream is ignored.
                        if (projectStreams.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmPeakLists))
                            projectStreams.DeleteStream(mdroapi.mdroProjectStm_e.mdroProjectStmPeakLists);

                        if (projectStreams.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmPeakListsMetadata))
                            try { projectStreams.DeleteStream(mdroapi.mdroProjectStm_e.mdroProjectStmPeakListsMetadata); }
                            catch { }
                    }

                    // When the collection is not loaded but a temp file exists on disk, the file
                    // is copied into the stream without loading it.
                    if (!Loaded && !peakListTempFile_.IsNullOrWhiteSpace() && File.Exists(peakListTempFile_))
                    {
                        if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.LOG_LEVEL_INFO, ms_loggingmonitor.Source_e.LOG_SOURCE_HANDLER))
                            ErrorCodes_e.DB2_SAVING_PEAKLISTS_FROM_TEMP.LogMessage(ms_loggingmonitor.Source_e.LOG_SOURCE_HANDLER, peakListTempFile_, project.Path);

                        projectStreams.SaveFileToStream(peakListTempFile_, mdroapi.mdroProjectStm_e.mdroProjectStmPeakLists, 0, true, TaskNames.TASK_SAVEPEAKLISTS);
                    }
                    else
                    {
                        if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.LOG_LEVEL_INFO, ms_loggingmonitor.Source_e.LOG_SOURCE_HANDLER))
                            ErrorCodes_e.DB2_SAVING_PEAKLISTS_FROM_COLL.LogMessage(ms_loggingmonitor.Source_e.LOG_SOURCE_HANDLER, project.Path);

                        using (new PurifierMdroProgressPump(Project.ProjectManager.ProgressPump, this.Project.ProjectManager.MdroProgressMonitor, TaskNames.TASK_SAVEPEAKLISTS, false, IncrementType.WORK, false, true, false, true, false))
                        {
                            // Reading MdroPeakListCollection loads the collection if needed before
                            // it is saved.
                            projectStreams.SavePeakListCollection(this.MdroPeakListCollection, this.Project.ProjectManager.MdroProgressMonitor);

                            // If the project manager becomes invalid during the save, false is
                            // returned.
                            if (!Project.ProjectManager.IsValid)
                                return false;
                        }
                    }
                    return true;
                }
            }
            catch (Exception exception)
            {
                // Any error is wrapped, recorded on the project manager, logged and reported as
                // false.
                var ex = new PurifierApiInternalException(exception);

                this.Project.ProjectManager.addError(ex.ErrorCode, ex.Message);
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.LOG_SOURCE_HANDLER, PurifierApiEnvironment.IsLogExceptionStackTrace);
                return false;
            }
            finally
            {
                // Runs on every exit, including the early return and after errors, so cached
                // metadata goes to the same project.
                SaveMetaDataToProjectFile(project);
            }
        }

        internal void SaveMetaDataToProjectFile(mdroapi.MDROProject project = null)
        {
            if (project == null)
                project = Project.MdroProject;

            // Without cached metadata nothing is written. With it, the project is saved straight
            // afterwards, and errors are logged rather than thrown.
            if (metadata_ != null)
            {
                try
                {
                    metadata_.SaveMetadataToProject(project);
                    project.Save();
                }
                catch (Exception e)
                {
                    PurifierApiEnvironment.LoggingMonitor.LogException(e, ms_loggingmonitor.Source_e.LOG_SOURCE_HANDLER, true);
                }
            }
        }

        public bool SaveProcessingOptionsToProject(mdroapi.MDROProject project = null, bool saveAs = false, long progressId = PurifierProgressPump.NO_PROGRESS_ID)
        {
            // Reading ProcessingOptions loads the collection if needed; the result is whatever
            // SaveToProject returns for the given project or the owning one.
            return (this.ProcessingOptions as mdroapi.ProcessingOptions).SaveToProject(project ?? this.Project.MdroProject);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                // Handlers receive the property name, which in this class is "IsDelete" or
                // "Loaded".
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // After the first call, repeated calls do nothing.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        // Removes the subscription added in the constructor; any error here is
                        // ignored so the rest of disposal still runs.
                        Project.ProjectManager.DistillerData.PeakListPrefs.PropertyChanged -= PeakListPrefs_PropertyChanged;
                    }
                    catch
                    {
                    }

                    // Unloading with true also drops the metadata before the remaining references
                    // are cleared.
                    if (this.Loaded)
                        this.Unload(true);

                    this.PropertyChanged = null;
                    this.project_ = null;
                    this.peakLists_ = null;
                    this.pklOptions_ = null;
                    this.metadata_ = null;

                    // Clears the dynamic fields and their change handlers, then the expanded
                    // lookups.
                    this.ClearDynamicFields();
                    this.ClearDynamicPropertyChanged();
                    this.clearPeakListIndexLookups();

                    // The temp file is not deleted here; if it still exists, it is registered for
                    // later deletion.
                    if (!this.peakListTempFile_.IsNullOrWhiteSpace() && File.Exists(this.peakListTempFile_))
                        PurifierApiEnvironment.RegisterTemporaryFileForDeletion(this.peakListTempFile_);
                }

                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
