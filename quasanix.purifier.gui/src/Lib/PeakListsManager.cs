/*
 * Runs peak detection for the projects of a GUI project document and keeps the per-document scan
 * range that the peak lists were made over. DoPeakDetectionPurifierApi first calls
 * HandleExistingPeakLists, which compares existing peak lists with the current processing options
 * and range and, after asking the user, deletes the ones that do not match. It then queues a
 * Worker whose DoWork handler processes each project's scans into temp peak list files, either one
 * by one or on chained PeakDetectionThreads. When the worker completes, the handler loads those
 * temp files back on the UI dispatcher and raises PeakDetectionFinished. The aggregate progress_
 * and bass_ fields are shared by the start method, the progress adjust handler, the worker and the
 * completion handler.
 */
namespace quasanix.purifier.gui.Lib
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using Alphaleonis.Win32.Filesystem;
    using quasanix.msparser;
    using quasanix.msquantlib;
    using quasanix.purifier_api;
    using quasanix.purifier_api.errors;
    using quasanix.purifier_api.Events;
    using quasanix.purifier_api.internalclasses;
    using quasanix.purifier_api.progress;
    using quasanix.purifier_api.tasks;
    using quasanix.purifier_api.Utils;
    using quasanix.purifier.gui.events;
    using quasanix.purifier.gui.resources;
    using quasanix.purifier.gui.settings;
    using quasanix.purifier.gui.Utilities;
    using mdroapi;
    using PurifierApiExtensionMethods;

    public partial class PeakListsManager
    {
        #region Fields

        /// <summary>
        /// Aggregate progress for one detection run, created in DoPeakDetectionPurifierApi and
        /// disposed and set to null in DoWork_PeakDetectionWorkerCompleted. While it is non-null,
        /// the sequential worker path and ProcessScans skip their own sender.UpdateProgress calls,
        /// and the workers poll it for cancel requests.
        /// </summary>
        private PurifierAggregatingProgressWrapper progress_;

        /// <summary>
        /// Per-document record of the last processed range as (start scan, end scan, units). It is
        /// created lazily on the first SetPeaklistsProcessingRange call, so every reader must
        /// handle null. Entries are removed by DeletePeakLists and
        /// ClearProjectDocumentProcessRange.
        /// </summary>
        private Dictionary<GUIProjectDocument, System.Tuple<int, int, mdroUnits_e>> peakListsProcessRange_;

        /// <summary>
        /// Running base percentage used by doPeakDetectionPurifierApi_AdjustPercentageCompleted. It
        /// grows by one quarter of a project's share each time a peak-search sub-task reaches 100,
        /// and is reset to 0 at the start of each run.
        /// </summary>
        private double bass_;

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised on the UI dispatcher once for each project whose temp peak lists loaded, with the
        /// 1-based project index and a COMPLETED or CANCELLED status.
        /// </summary>
        public event PeakDetectionCompletedHandler PeakDetectionFinished;

        #endregion Events

        #region Properties

        public IPurifierGUIApplication Application { get; private set; }

        /// <summary>
        /// Read through the application on every access, so the worker and completion handlers act
        /// on whichever document is active when they run, not the one that was active when
        /// detection started.
        /// </summary>
        public GUIProjectDocument ActiveProjectDocument
        {
            get
            {
                return this.Application.ActiveProjectDocument;
            }
        }

        public IProjectManager ActiveProjectManager
        {
            get
            {
                return this.Application.ActiveProjectManager;
            }
        }

        #endregion Properties

        #region Constructors and Destructors

        public PeakListsManager(IPurifierGUIApplication application)
        {
            this.Application = application;
        }

        #endregion Constructors and Destructors

        #region Methods

        /// <summary>
        /// Replaces any earlier range stored for the document and pushes the same scan range to
        /// every project that already has peak lists. Projects without peak lists are left
        /// untouched. The detection workers call it only after a run that succeeded and was not
        /// cancelled.
        /// </summary>
        internal void SetPeaklistsProcessingRange(GUIProjectDocument document, int startScan, int endScan, mdroUnits_e units)
        {
            if (this.peakListsProcessRange_ == null)
            {
                this.peakListsProcessRange_ = new Dictionary<GUIProjectDocument, System.Tuple<int, int, mdroUnits_e>>();
            }

            this.peakListsProcessRange_[document] = new System.Tuple<int, int, mdroUnits_e>(startScan, endScan, units);

            // The range is stored per document, but the scan range also has to be set on each
            // project's peak lists so that the project itself records what was processed.
            foreach (IProject p in document.ProjectManager.Projects)
            {
                if (p.HasPeaklists)
                {
                    p.PeakLists.SetProcessedScanRange(startScan, endScan);
                }
            }
        }

        /// <summary>
        /// Returns null when no range has been stored for the document. DoProjectPeaklistsMatch
        /// treats that as a full extraction that never matches.
        /// </summary>
        internal mdroUnits_e? GetPeaklistsProcessingRangeUnits(GUIProjectDocument document)
        {
            mdroUnits_e? result = null;

            if (this.peakListsProcessRange_ != null && this.peakListsProcessRange_.ContainsKey(document))
            {
                result = this.peakListsProcessRange_[document].Item3;
            }

            return result;
        }

        /// <summary>
        /// Null when nothing is stored for the document, which callers turn into -1, meaning all
        /// scans.
        /// </summary>
        internal int? GetPeaklistsProcessingRangeStart(GUIProjectDocument document)
        {
            int? result = null;

            if (this.peakListsProcessRange_ != null && this.peakListsProcessRange_.ContainsKey(document))
            {
                result = this.peakListsProcessRange_[document].Item1;
            }

            return result;
        }

        /// <summary>
        /// Null when nothing is stored for the document, so callers can tell "no range" apart from
        /// any real scan number.
        /// </summary>
        internal int? GetPeaklistsProcessingRangeEnd(GUIProjectDocument document)
        {
            int? result = null;

            if (this.peakListsProcessRange_ != null && this.peakListsProcessRange_.ContainsKey(document))
            {
                result = this.peakListsProcessRange_[document].Item2;
            }

            return result;
        }

        /// <summary>
        /// Only DeletePeakLists calls this, after it has built the temp file names from the range.
        /// Removing the entry earlier would leave those file names impossible to derive.
        /// </summary>
        private void removePeaklistsProcessingRangeDetails(GUIProjectDocument document)
        {
            if (this.peakListsProcessRange_ != null && this.peakListsProcessRange_.ContainsKey(document))
            {
                this.peakListsProcessRange_.Remove(document);
            }
        }

        /// <summary>
        /// Returns true only when the project has peak lists, its processing options are identical
        /// to procOpts, and the requested scan range equals the stored one. For example, with a
        /// stored range of 100..500 a request for 100..400 returns false. Without a project-level
        /// range the document-level record is used, and it must be in scan-number units.
        /// </summary>
        internal bool DoProjectPeaklistsMatch(Project project, IProcessingOptions procOpts, int startScan, int endScan)
        {
            if (!project.HasPeaklists)
            {
                return false;
            }

            GUIProjectDocument doc = this.Application.GetProjectDocument(project.ProjectManager);

            // Different options make a mismatch immediately, whatever the scan range is.
            if (project.ProjectProcessingOptions.AreProcessingOptionsIdentical(procOpts))
            {
                // check scan ranges first if any were defined
                if (project.ProjectSettings.ProcessedScanRange != null)
                {
                    // A project-level ProcessedScanRange takes precedence, and both ends must
                    // match exactly.
                    if (startScan != project.ProjectSettings.ProcessedScanRange.Value.MinScanNumber ||
                        endScan != project.ProjectSettings.ProcessedScanRange.Value.MaxScanNumber)
                    {
                        return false;
                    }
                }
                else
                {
                    // With no project range, the document-level record decides. A missing record
                    // or non-scan-number units count as a mismatch, so a full-range request (-1,
                    // -1) never matches through this branch.
                    mdroUnits_e? units = this.GetPeaklistsProcessingRangeUnits(doc);

                    // if units were not defined it was a full peaklist extraction
                    if (units == null || units.Value != mdroUnits_e.mdroUnitsScanNumber)
                    {
                        return false;
                    }

                    int? startScanOfExistingPeakLists = this.GetPeaklistsProcessingRangeStart(doc);

                    if (startScanOfExistingPeakLists == null || startScanOfExistingPeakLists.Value != startScan)
                    {
                        return false;
                    }

                    int? endScanOfExistingPeakLists = this.GetPeaklistsProcessingRangeEnd(doc);

                    if (endScanOfExistingPeakLists == null || endScanOfExistingPeakLists.Value != endScan)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// With no document given, the active one is used. If there is none, the method only
        /// toggles the cursor. The cursor is restored in finally, so it also comes back after an
        /// exception.
        /// </summary>
        internal void DeletePeakLists(GUIProjectDocument document = null)
        {
            this.Application.UseWaitCursor();

            try
            {
                using (WFHLongWaitHelper wfhLongWaitHelper = new WFHLongWaitHelper(this.Application))
                {
                    if (document == null)
                    {
                        document = this.ActiveProjectDocument;
                    }

                    if (document != null)
                    {
                        // Open Mascot search clients for this document are closed before the peak
                        // lists they may rely on are removed.
                        if (this.Application.MascotSearchManager.HasSubmittedSearches(document))
                        {
                            this.Application.MascotSearchManager.CloseSearchClients(document);
                        }

                        if (document.ProjectManager.HasPeakLists)
                        {
                            // The stored range is read before it is removed because
                            // GetTempPeakListsFilename needs the same start and end scans that
                            // produced the files. Without a stored range, no temp files are
                            // collected for deletion.
                            int? startScan = this.GetPeaklistsProcessingRangeStart(document);
                            int? endScan = this.GetPeaklistsProcessingRangeEnd(document);
                            List<string> tempPeakListsToDelete = new List<string>();

                            if (startScan != null && endScan != null)
                            {
                                foreach (Project project in document.ProjectManager.Projects)
                                {
                                    string filename = project.GetTempPeakListsFilename(startScan.Value, endScan.Value);

                                    tempPeakListsToDelete.Add(filename);
                                }

                                // The range record is dropped so that a later
                                // DoProjectPeaklistsMatch no longer sees the deleted peak lists'
                                // range.
                                this.removePeaklistsProcessingRangeDetails(document);
                            }

                            document.ProjectManager.DeletePeakLists();

                            // Temp files are deleted after the in-memory peak lists. Files that
                            // are already gone are skipped, so duplicate or missing names do no
                            // harm.
                            foreach (string file in tempPeakListsToDelete)
                            {
                                if (File.Exists(file))
                                {
                                    File.Delete(file);
                                }
                            }

                            // A tree selection that points at a peak list source would refer to
                            // deleted data, so it is cleared.
                            if (document.LastSelectedTreeNode != null && document.LastSelectedTreeNode is IPeakListSource)
                            {
                                document.LastSelectedTreeNode = null;
                            }
                        }
                    }
                }
            }
            finally
            {
                this.Application.UseStandardCursor();
            }
        }

        /// <summary>
        /// Passes straight through to the project manager's export while the application is marked
        /// busy. projectIndex -1 and peakListIndex 0 are forwarded unchanged for the manager to
        /// interpret.
        /// </summary>
        internal bool DoExportPeakLists(GUIProjectDocument document, string filename, PeakListFormatOptions options, int projectIndex = -1, int peakListIndex = 0)
        {
            using (new ApplicationBusyLock())
            {
                using (new WFHLongWaitHelper(this.Application.ScanViewManager, this.Application.ExplorerTreesManager))
                {
                    return document.ProjectManager.ExportPeakLists(filename, options, projectIndex, peakListIndex);
                }
            }
        }

        /// <summary>
        /// Async void entry point for a detection run over startScan..endScan, where -1 means
        /// open-ended. The busy lock and the disabled UI both last across the await until the
        /// worker has finished. The UI is re-enabled in finally even when HandleExistingPeakLists
        /// stops the run early.
        /// </summary>
        internal async void DoPeakDetectionPurifierApi(int startScan = -1, int endScan = -1, GUIProjectDocument doc = null, bool disableUI = true)
        {
            using (ApplicationBusyLock busyLock = new ApplicationBusyLock())
            {
                if (disableUI)
                {
                    this.Application.SetIsEnabled(false);
                }

                try
                {
                    GUIProjectDocument document = doc != null ? doc : this.ActiveProjectDocument;

                    IProjectManager manager = document.ProjectManager;

                    // Each run starts its progress accumulation from zero, because bass_ carries
                    // over from the previous run otherwise.
                    this.bass_ = 0;

                    this.progress_ = new ProcessIDMRedirectingProgressWrapper(manager.GetNumberOfProjects(), TaskNames.TASK_PEAKDETECTION, "", true, manager.IsIndependentMultifile,
                                                                              PurifierGUISettings.PurifierApplication,
                                                                              new string[] { TaskNames.TASK_OPENINGDATASOURCES.ToResourceMessage(), TaskNames.TASK_OPENINGDATASOURCES, "Saving peak lists", TaskNames.TASK_SAVEPEAKLISTS });

                    // Each project gets an equal share of 100. For example, 4 projects give 25
                    // each, and that share is set on the wrapper and on one child progress item
                    // per project.
                    double percentagePerProject = 100d / manager.GetNumberOfProjects();

                    (this.progress_ as ProcessIDMRedirectingProgressWrapper).PercentagePerProject = percentagePerProject;

                    for (int i = 0; i < manager.GetNumberOfProjects(); i++)
                    {
                        this.progress_.AddChildProgressInformation(TaskNames.TASK_PROCESSSCANS, percentagePerProject);
                    }

                    // The handler below reshapes the aggregate percentage so that the peak-search
                    // phases advance the bar in steps of a quarter project.
                    this.progress_.AdjustChildTotalPercentageHandler = new AdjustTotalPercentageHandler(doPeakDetectionPurifierApi_AdjustPercentageCompleted);

                    using (new WFHLongWaitHelper(this.Application.ScanViewManager, this.Application.ExplorerTreesManager))
                    using (new WaitCursor())
                    {
                        // If any have been generated and the current settings
                        // conflict then prompt to delete the existing peak lists
                        if (manager != null && manager.IsValid)
                        {
                            using (new TaskTimer("Checking for existing peaklists",
                                                                ErrorCodes_e.PeakDetectionCheckingpeaklists))
                            {
                                bool match = document.HasPeaklists;
                            }

                            using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1,
                                                                                          TaskNames.TASK_VERIFYINGPROJECTSETTINGS))
                            {
                                // A false result means either every project already matches or the
                                // user declined deletion. In both cases the new progress_ is
                                // disposed and no worker is queued.
                                if (!this.HandleExistingPeakLists(document, null, startScan, endScan, progress))
                                {
                                    if (this.progress_ != null)
                                    {
                                        this.progress_.Dispose();
                                    }

                                    return;
                                }
                            }

                            using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, TaskNames.TASK_PEAKDETECTION))
                            {
                                // The worker reads these keys back. start_scan and end_scan feed
                                // ProcessScans and the stored range. Peak lists may be kept for MS
                                // and MS/MS projects, and MRM projects are auto-saved.
                                Dictionary<string, object> parameters = new Dictionary<string, object>();
                                parameters["start_scan"] = startScan;
                                parameters["end_scan"] = endScan;
                                parameters["can_keep_peaklists"] = manager.ProjectType ==
                                                             QuantlibProject.PRJ_TYPE.PRJ_MS ||
                                                         manager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_MSMS;
                                parameters["autosave"] = manager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_MRM;

                                // The handlers are attached before queueing because the queue may
                                // start the worker at once. The completion handler does the final
                                // loading and cleanup.
                                Worker peakDetectionWorker = new Worker(true, false);
                                peakDetectionWorker.DoWork += this.DoWork_PeakDetectionWorker;
                                peakDetectionWorker.RunWorkerCompleted += this.DoWork_PeakDetectionWorkerCompleted;

                                // Both branches queue the same job and differ only in the thread
                                // setting passed to WorkerJob.
                                if (PurifierApiEnvironment.IsMDRONTA == true)
                                {
                                    WorkerJobQueue.GetDefaultWorkerJobQueue()
                                        .QueueWorker(new WorkerJob(peakDetectionWorker, parameters,
                                                             (6 * manager.Projects.Count),
                                                             TaskNames.TASK_PROCESSSCANS,
                                                             WorkerJob.ThreadSettings.STANummberAsLogicalCPUs));
                                }
                                else
                                {
                                    WorkerJobQueue.GetDefaultWorkerJobQueue()
                                        .QueueWorker(new WorkerJob(peakDetectionWorker, parameters,
                                                             (6 * manager.Projects.Count),
                                                             TaskNames.TASK_PROCESSSCANS,
                                                             WorkerJob.ThreadSettings.STANummberAsCPUs));
                                }

                                // The blocking wait runs on a thread-pool thread through Task.Run,
                                // so the calling thread is not blocked while the worker runs and
                                // the busy lock is released only afterwards.
                                await Task.Run(() => peakDetectionWorker.WaitForWorkerToFinish());
                            }
                        }
                    }
                }
                finally
                {
                    if (disableUI)
                    {
                        this.Application.SetIsEnabled(true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when detection should go ahead and false when it should not, either because
        /// all projects already match or because the user declined. Outside the MDRONTA environment
        /// it must run on the UI thread because it may show a message box. When it stops, it
        /// disposes progress_ if that is the progress passed in, and asks the given worker to
        /// cancel.
        /// </summary>
        internal bool HandleExistingPeakLists(GUIProjectDocument document, Worker worker = null, int startScan = -1,
                                              int endScan = -1,
                                              PurifierProgressWrapper progress = null)
        {
            if ((PurifierApiEnvironment.IsMDRONTA != true) && !GUIUtils.IsUIThread)
            {
                this.Application.DisplayWarningMessage("Trying to call HandleExistingPeakLists from the wrong thread");

                return false;
            }

            IProjectManager manager = document.ProjectManager;

            bool match = false;

            using (TaskTimer task = new TaskTimer("Checking for existing peaklists",
                                                  ErrorCodes_e
                                                      .PeakDetectionCheckingpeaklists))
            {
                match = document.HasPeaklists;
            }

            if (match)
            {
                // In independent multifile mode, each project is judged on its own and only the
                // mismatching ones are deleted. Otherwise any existing peak lists lead to a prompt
                // and a full delete.
                if (manager.IsIndependentMultifile)
                {
                    int matches = 0;
                    int mismatches = 0;
                    short progressValue = 0;
                    // Truncated to a short, so 3 projects give 33 per step and the loop ends at
                    // 99. The final 100 is reported only in the all-match case.
                    short deltaProgress = (short)(100d / manager.GetNumberOfProjects());

                    foreach (Project project in manager.Projects)
                    {
                        if (project.HasPeaklists)
                        {
                            if (this.DoProjectPeaklistsMatch(project, manager.GetProcessingOptions(), startScan, endScan))
                            {
                                matches++;
                            }
                            else
                            {
                                mismatches++;
                            }
                        }

                        progressValue += deltaProgress;

                        if (progress != null)
                        {
                            progress.UpdateProgress(1, progressValue, 0, false,
                                                    TaskNames.TASK_VERIFYINGPROJECTSETTINGS, ProgressStatus.OK);
                        }
                    }

                    // Every project already matches, so nothing has to be detected. This false
                    // means "skip", not a failure, and no worker cancellation is requested.
                    if (matches == manager.GetNumberOfProjects())
                    {
                        if (progress != null)
                        {
                            progress.UpdateProgress(1, 100, 100, false,
                                                    TaskNames.TASK_VERIFYINGPROJECTSETTINGS, ProgressStatus.OK);

                            if (this.progress_ == progress)
                            {
                                this.progress_.Dispose();
                            }
                        }

                        return false;
                    }

                    // If there are no mismatches but some projects have no peak lists yet, the
                    // method goes on without asking. Only those projects will then be processed.
                    if (mismatches > 0)
                    {
                        // prompt only when there is a mismatch
                        if (document.QuestionDeletePeakLists() != MessageBoxResult.OK)
                        {
                            if (progress != null && progress == this.progress_)
                            {
                                this.progress_.Dispose();
                            }

                            if (worker != null)
                            {
                                worker.RequestCancellation();
                            }

                            return false;
                        }
                    }

                    // deleting mismatches
                    foreach (Project project in manager.Projects)
                    {
                        // The same match check runs again so that only the mismatching peak lists
                        // are removed and matching ones are kept.
                        if (project.HasPeaklists &&
                            !this.DoProjectPeaklistsMatch(project, manager.GetProcessingOptions(), startScan, endScan))
                        {
                            project.DeletePeakLists();
                        }
                    }

                    // delete searches if any are present
                    if (manager.HasSearches)
                    {
                        // Existing searches are deleted here because the peak lists they were
                        // based on may have changed.
                        manager.DeleteProjectManagerSearches();
                    }
                }
                else
                {
                    // When the user confirms, DeletePeakLists removes every peak list in the
                    // document, its stored range and the temp files.
                    if (document.QuestionDeletePeakLists() != MessageBoxResult.OK)
                    {
                        if (progress == this.progress_ && this.progress_ != null)
                        {
                            this.progress_.Dispose();
                        }

                        if (worker != null)
                        {
                            worker.RequestCancellation();
                        }

                        return false;
                    }

                    // delete
                    this.DeletePeakLists(document);
                }
            }

            return true;
        }

        /// <summary>
        /// Called with sender and e both null to read the current base. For the three peak-search
        /// messages it returns bass_ plus a quarter of the project's share, scaled by the task
        /// percentage. For example, with 2 projects the share is 50 and a is 12.5, so 40% gives
        /// bass_ + 5. At 100 the base moves up by 12.5. Any other message returns the base
        /// unchanged.
        /// </summary>
        private double doPeakDetectionPurifierApi_AdjustPercentageCompleted(PurifierAggregatingProgressWrapper source, PurifierProgressItem sender, ProgressEventArgs e)
        {
            if (sender == null && e == null)
            {
                return this.bass_;
            }

            if (source is ProcessIDMRedirectingProgressWrapper)
            {
                if (e.Message == "Searching for peaks" || e.Message == "Searching for precursor peaks" || e.Message == "Collecting precursor information")
                {
                    double a = (((source as ProcessIDMRedirectingProgressWrapper).PercentagePerProject) / 4.0);
                    double c = this.bass_ + ((a / 100.0) * e.TaskPercentageComplete);

                    // Only a finished sub-task advances the base, so the next phase starts from
                    // the level this one reached.
                    if (e.TaskPercentageComplete == 100)
                    {
                        this.bass_ = c;
                    }

                    return c;
                }
            }

            return this.bass_;
        }

        /// <summary>
        /// Runs on worker completion and reports errors, or schedules the loading of the returned
        /// temp files. The finally block always puts the default progress pump back on the manager
        /// and disposes progress_ and sets it to null. It also finishes progress tasks and closes
        /// the dialog on cancellation.
        /// </summary>
        internal void DoWork_PeakDetectionWorkerCompleted(Worker sender, RunWorkerCompletedEventArgs args)
        {
            IProjectManager manager = this.ActiveProjectManager;

            GUIProjectDocument document = this.Application.GetProjectDocument(manager);

            try
            {
                // A thrown error is reported and logged. The early return still passes through
                // finally, so the cleanup happens anyway.
                if (args.Error != null)
                {
                    this.Application.ReportError(args.Error.Message);

                    Application.LoggingMonitor.LogException(args.Error, quasanix.msparser.ms_loggingmonitor.Source_e.ALL, PurifierGlobals.LogExceptionStackTrace());

                    return;
                }

                if (!args.Cancelled)
                {
                    if (this.progress_ != null && this.progress_.IsCancelRequested())
                    {
                        return;
                    }

                    // The worker can also fail through its own error code without throwing, and
                    // that case is reported here.
                    if ((ErrorCodes_e)sender.Error != ErrorCodes_e.SUCCESS)
                    {
                        this.Application.ReportError(sender.ErrorMessage);

                        return;
                    }
                    else
                    {
                        // In independent multifile mode the master project is saved before the
                        // sub-projects' peak lists are loaded.
                        if (manager.IsIndependentMultifile)
                        {
                            manager.Multiproject.AutoSaveMasterProject();
                        }

                        // The list is indexed like manager.Projects, because both workers add an
                        // empty string for each skipped project to keep the positions in step.
                        List<string> aTempFiles = args.Result as List<string>;

                        // The loading is queued to the dispatcher and therefore runs after the
                        // finally block below has already set progress_ to null.
                        this.Application.GetDispatcher().BeginInvoke(
                            new Action(() =>
                                           {
                                               bool ok = true;

                                               for (int i = 0; i < aTempFiles.Count; i++)
                                               {
                                                   if (!aTempFiles[i].IsNullOrWhiteSpace())
                                                   {
                                                       int? processedStartScanNumber =
                                                           GetPeaklistsProcessingRangeStart(document);
                                                       int? processedEndScanNumber =
                                                           GetPeaklistsProcessingRangeEnd(document);

                                                       // Projects that already have peak lists are not
                                                       // reloaded. Because ok is combined with &=, one
                                                       // failed load stops the event from being raised for
                                                       // all later projects, while their loads still run.
                                                       ok &= manager.Projects[i].HasPeaklists ||
                                                             (manager.Projects[i] as Project).LoadPeakListsFromTempFile(
                                                                                                                      aTempFiles[i],
                                                                                                                      processedStartScanNumber != null
                                                                                                                          ? processedStartScanNumber.Value
                                                                                                                          : -1,
                                                                                                                      processedEndScanNumber != null
                                                                                                                          ? processedEndScanNumber.Value
                                                                                                                          : -1,
                                                                                                                      true);
                                                       if (ok && this.PeakDetectionFinished != null)
                                                       {
                                                           PeakDetectionCompletedEventArgs.PeakListCompletionStatus_e peakListCompletionStatus =
                                                               ((sender.CancellationPending || sender.IsCancelled)
                                                                    ? PeakDetectionCompletedEventArgs.PeakListCompletionStatus_e.CANCELLED
                                                                    : PeakDetectionCompletedEventArgs.PeakListCompletionStatus_e.COMPLETED);
                                                           // The index is reported as 1-based to match the
                                                           // progress steps.
                                                           this.PeakDetectionFinished(this,
                                                                                      new PeakDetectionCompletedEventArgs(
                                                                                                                          manager,
                                                                                                                          peakListCompletionStatus,
                                                                                                                          i + 1));
                                                       }
                                                   }
                                               }

                                               if (!ok)
                                               {
                                                   this.Application.ReportError(manager, false);
                                               }
                                           }), DispatcherPriority.Render, new object[0]);
                    }
                }
            }
            finally
            {
                // On cancellation the job is completed on both the default pump and the manager's
                // pump so that no progress item stays open. Failures there are ignored so that the
                // cleanup that follows still runs.
                if (sender.CancellationPending || sender.IsCancelled)
                {
                    try
                    {
                        PurifierProgressPump.GetDefaultProgressPump().CompleteTask(sender.ProgressJobId);
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        // complete the individual project progress pump for IM
                        manager.ProgressPump.CompleteTask(sender.ProgressJobId);
                    }
                    catch (Exception)
                    {
                    }

                    if (this.Application.ProgressDialog != null && this.Application.ProgressDialog.IsVisible)
                    {
                        this.Application.ProgressDialog.RequestClose();
                    }
                }

                this.Application.LogMessage("Resetting ProgressPump on ProjectManager", ms_loggingmonitor.Level_e.INFO);

                // The worker put its own redirecting pump on the manager. Restoring the default
                // pump stops later progress from being routed to a finished worker.
                manager.ProgressPump = PurifierProgressPump.GetDefaultProgressPump();

                if (this.progress_ != null)
                {
                    // The child items are completed before dispose so that the aggregate progress
                    // ends in a finished state.
                    this.progress_.CompleteChildProgressItems();
                    this.progress_.Dispose();
                    this.progress_ = null;
                }
            }
        }

        /// <summary>
        /// Worker body for a run. In independent multifile mode with more than one project lacking
        /// peak lists, it hands over to the threaded path. For example, with 3 projects where 2
        /// lack peak lists the threaded path runs, while with only 1 the sequential loop below
        /// runs. The result is a list of temp file names, one per project.
        /// </summary>
        internal void DoWork_PeakDetectionWorker(Worker sender, DoWorkEventArgs args)
        {
            IProjectManager manager = this.ActiveProjectManager;

            GUIProjectDocument document = this.ActiveProjectDocument;

            if (manager.IsIndependentMultifile)
            {
                int noNeedFlagging = 0;

                foreach (IProject project in manager.Projects)
                {
                    if (!project.HasPeaklists)
                    {
                        noNeedFlagging++;
                    }
                }

                if (noNeedFlagging > 1)
                {
                    this.doWork_PeakDetectionWorkerIM(sender, args);
                    return;
                }
            }

            // The dictionary built in DoPeakDetectionPurifierApi. start_scan and end_scan are
            // unboxed as int below, so they must be present as boxed ints.
            Dictionary<string, object> parameters = args.Argument as Dictionary<string, object>;

            List<string> tempFilenames = new List<string>();

            // Each project's starting total is increment × index. For example, with 4 projects the
            // increment is 25, so the third project (index 2) starts at 50.
            short taskPercentageIncrement = (short)(100d / manager.GetNumberOfProjects());
            short totalPercentage = 0;
            int projectIndex = 0;

            // hook up sub projects progress pump to worker
            PurifierProgressPump pump = new PurifierProgressPump();
            // A fresh pump forwards the projects' progress through the worker. The completion
            // handler restores the default pump.
            pump.ProgressItemRaised += sender.Redirecting_ProgressItemRaised;
            manager.ProgressPump = pump;

            foreach (Project project in manager.Projects)
            {
                // Cancellation can come from the worker or from the aggregate progress. In either
                // case the worker is flagged so that its completion reports a cancel.
                if (sender.IsCancelled || (this.progress_ != null && this.progress_.IsCancelRequested()))
                {
                    args.Cancel = true;

                    if (!sender.CancellationPending)
                    {
                        sender.RequestCancellation();
                    }

                    return;
                }

                totalPercentage = (short)(taskPercentageIncrement * projectIndex);

                if (this.progress_ == null)
                {
                    sender.UpdateProgress(projectIndex + 1, 0, totalPercentage, false, string.Format(PurifierApiResources.TXT_PROCESSING,
                                                            project.Title),
                                                            ProgressStatus.OK);
                }

                sender.SetJobInfo(string.Format(PurifierApiResources.TXT_PROCESSING, project.Title));

                // Each project gets its own progress item, which is marked 100 whether the project
                // was processed or skipped.
                using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, TaskNames.TASK_PEAKDETECTION_PROJECT, true, false, null))
                {
                    // Do not do this scan in IM mode if peaklists have already been extracted
                    if (manager.IsIndependentMultifile && project.HasPeaklists)
                    {
                        progress.UpdateProgress(1, 100, 100, false, string.Empty, ProgressStatus.NONE);

                        // An empty placeholder keeps tempFilenames aligned with manager.Projects
                        // for the completion handler.
                        tempFilenames.Add(string.Empty);
                        projectIndex++;

                        continue;
                    }

                    // Do not make this scan asynchronous
                    string filename = this.ProcessScans(sender, project, projectIndex, taskPercentageIncrement,
                                                        args, parameters);

                    // An empty name from ProcessScans, meaning cancelled or no output, is stored
                    // as it is. The completion handler skips blank entries.
                    tempFilenames.Add(filename);

                    progress.UpdateProgress(1, 100, 100, false, string.Empty, ProgressStatus.NONE);

                    projectIndex++;

                    if (progress.IsCancelRequested())
                    {
                        sender.RequestCancellation();
                    }
                }
            }

            // The range is recorded only after a successful, uncancelled run, so a partial run
            // leaves the previous record in place.
            if ((ErrorCodes_e)sender.Error == ErrorCodes_e.SUCCESS && !args.Cancel)
            {
                this.SetPeaklistsProcessingRange(document, (int)parameters["start_scan"],
                                       (int)parameters["end_scan"], mdroUnits_e.mdroUnitsScanNumber);
            }

            args.Result = tempFilenames;
        }

        /// <summary>
        /// Threaded worker body for independent multifile mode. It creates one PeakDetectionThread
        /// per project without peak lists and runs them in project order, each linked to the next
        /// through NextThread. It optionally loads, auto-saves and exports each result as soon as
        /// that project finishes. On any empty result or cancel, it waits for the next thread to
        /// end and then returns.
        /// </summary>
        internal void doWork_PeakDetectionWorkerIM(Worker sender, DoWorkEventArgs args)
        {
            Dictionary<string, object> parameters = args.Argument as Dictionary<string, object>;

            List<string> tempFilenames = new List<string>();

            IProjectManager manager = this.ActiveProjectManager;

            GUIProjectDocument document = this.ActiveProjectDocument;

            int projectIndex = manager.Multiproject.CurrentProjectIndex;

            short taskPercentageIncrement = (short)(100d / manager.GetNumberOfProjects());
            short totalPercentage = 0;

            // Optional keys let other callers supply their own progress wrapper and the load,
            // autosave and MGF export choices. Without them it uses progress_ and false.
            PurifierProgressWrapper progress = parameters.ContainsKey("progress") ? (PurifierProgressWrapper)parameters["progress"] : this.progress_;

            bool loadPeakListsAsCompleted = parameters.ContainsKey("load_as_completed") ? (bool)parameters["load_as_completed"] : false;
            bool autoSave = parameters.ContainsKey("autosave") ? (bool)parameters["autosave"] : false;
            bool autoExportMGF = parameters.ContainsKey("autoexportmgf") ? (bool)parameters["autoexportmgf"] : false;

            // hook up sub projects progress pump to worker
            PurifierProgressPump pump = new PurifierProgressPump();
            // Same redirecting pump set-up as the sequential path, and it is undone by the
            // completion handler.
            pump.ProgressItemRaised += sender.Redirecting_ProgressItemRaised;
            manager.ProgressPump = pump;

            List<Project> projects = new List<Project>();
            List<PeakDetectionThread> threads = new List<PeakDetectionThread>();

            // create peak detector tasks
            int idx = 0;
            // The threads list holds only the projects without peak lists, in project order, so
            // the processing loop consumes it with its own index.
            foreach (Project project in manager.Projects)
            {
                projects.Add(project);

                if (!project.HasPeaklists)
                {
                    PeakDetectionThread threadJob = new PeakDetectionThread(this, sender, project, idx,
                                                                            taskPercentageIncrement, args, parameters);

                    // Threads are set to STA except in the MDRONTA environment.
                    if (PurifierApiEnvironment.IsMDRONTA != true)
                    {
                        threadJob.SetApartmentState(ApartmentState.STA);
                    }

                    threads.Add(threadJob);
                }
                else
                {
                    // Projects that already have peak lists get a progress item that is completed
                    // straight away, so the overall totals still add up.
                    using (PurifierProgressWrapper progressWrapper = new PurifierProgressWrapper(1, TaskNames.TASK_PEAKDETECTION_PROJECT, true, false, null))
                    {
                        progressWrapper.UpdateProgress(1, 100, 100, false, string.Empty, ProgressStatus.NONE);
                    }
                }

                ++idx;
            }

            // process peak detector tasks
            PeakDetectionThread currentThread = null;
            int workerThreadIndex = 0;

            for (int i = 0; i < projects.Count; ++i)
            {
                // Cancellation is checked once per project, before the project's thread is waited
                // on.
                if (sender.IsCancelled || (progress != null && progress.IsCancelRequested()))
                {
                    args.Cancel = true;
                    return;
                }

                totalPercentage = (short)(taskPercentageIncrement * i);

                if (progress != null)
                {
                    progress.UpdateProgress(i + 1, 0, totalPercentage, false,
                                            string.Format(PurifierApiResources.TXT_PROCESSING, projects[i].Title),
                                            ProgressStatus.OK);
                }
                else
                {
                    sender.UpdateProgress(i + 1, 0, totalPercentage, false,
                                          string.Format(PurifierApiResources.TXT_PROCESSING, projects[i].Title),
                                          ProgressStatus.OK);
                }

                sender.SetJobInfo(string.Format(PurifierApiResources.TXT_PROCESSING, projects[i].Title));

                if (projects[i].HasPeaklists)
                {
                    // Do not do this scan in IM mode if peaklists have already been extracted
                    tempFilenames.Add(string.Empty);
                }
                else
                {
                    // Make this scan asynchronous
                    PeakDetectionThread thread = threads[workerThreadIndex];
                    thread.IsActiveThread = true;

                    // A thread may already be running, so it is started only if it has not been.
                    if (!thread.IsStarted)
                    {
                        thread.Start();
                    }

                    workerThreadIndex++;

                    if (workerThreadIndex < threads.Count)
                    {
                        // Linking the next thread lets the running one hand over to it. The link
                        // is left unset for the last thread.
                        thread.NextThread = threads[workerThreadIndex];
                    }


                    // Polls every 100 ms until the thread reports that it has finished.
                    while (!thread.IsFinished)
                    {
                        Thread.Sleep(100);
                    }

                    string filename = thread.Filename;

                    // An empty file name means the thread failed or was cancelled. The loop stops
                    // here, and later projects are not processed.
                    if (filename.IsNullOrWhiteSpace() || args.Cancel)
                    {
                        // Cancelling - wait for the next thread to switch back to main thread
                        if (thread.NextThread != null)
                        {
                            // The message shows a plain pending cancel only when the run was
                            // cancelled without an error code. Otherwise it shows the worker's
                            // error text.
                            sender.UpdateProgressIndeterminate(args.Cancel && (ErrorCodes_e)sender.Error == ErrorCodes_e.SUCCESS
                                                                   ? Purifier.TXT_CANCEL_PENDING
                                                                   : string.Format(Purifier.TXT_ERROR_CANCEL_PENDING, sender.ErrorMessage),
                                                               ProgressStatus.SEVERE_ERROR);

                            if (thread.NextThread.IsAlive)
                            {
                                while (thread.NextThread.IsAlive)
                                {
                                    Thread.Sleep(100);
                                }
                            }
                        }

                        // thread had some error, detect that situation and exit
                        if ((ErrorCodes_e)sender.Error != ErrorCodes_e.SUCCESS)
                        {
                            // On an error, args.Cancel is left unset so that the completion
                            // handler reports the worker's error code and does not treat the run
                            // as a cancel.
                            return;
                        }

                        // if cancelled, bail out
                        args.Cancel = true;
                        return;
                    }

                    tempFilenames.Add(filename);

                    // With load_as_completed, the peak lists are loaded at once, so the completion
                    // handler sees HasPeaklists and does not load them again.
                    if (loadPeakListsAsCompleted)
                    {
                        // Load the temp file data back in to finish the IM processing
                        projects[i].LoadPeakListsFromTempFile(filename,
                                                              (int)parameters["start_scan"],
                                                              (int)parameters["end_scan"]);
                    }

                    // only autosave if peaklists were loaded from thread and not cancelled
                    if (!filename.IsNullOrWhiteSpace() &&
                        autoSave)
                    {
                        // Auto-save needs the peak lists in memory, so they are loaded here if
                        // they were not loaded just above.
                        if (!loadPeakListsAsCompleted)
                        {
                            projects[i].LoadPeakListsFromTempFile(filename,
                                                                  (int)parameters["start_scan"],
                                                                  (int)parameters["end_scan"]);
                        }

                        try
                        {
                            // Sub-projects are saved by 1-based index. Save or export failures are
                            // logged and do not stop the remaining projects.
                            projects[i].ProjectManager.Multiproject.AutoSaveSubProject(i + 1, false);

                            if (autoExportMGF)
                            {
                                this.ExportPeakListsMGF(
                                                        this.Application.GetProjectDocument(
                                                                                             projects[i].ProjectManager),
                                                        projects[i]);
                            }
                        }
                        catch (Exception e2)
                        {
                            PurifierApiEnvironment.LoggingMonitor.LogException(e2, ms_loggingmonitor.Source_e.PEAK_MODULE, PurifierApiEnvironment.IsLogExceptionStackTrace);
                        }
                    }
                }
            }

            // Same rule as the sequential path: the range is recorded only for a successful,
            // uncancelled run.
            if ((ErrorCodes_e)sender.Error == ErrorCodes_e.SUCCESS && !args.Cancel)
            {
                this.SetPeaklistsProcessingRange(document, (int)parameters["start_scan"],
                                                 (int)parameters["end_scan"], mdroUnits_e.mdroUnitsScanNumber);
            }

            args.Result = tempFilenames;
        }

        /// <summary>
        /// Forgets the stored range for a document. It does nothing when there is no record or no
        /// dictionary yet.
        /// </summary>
        internal void ClearProjectDocumentProcessRange(GUIProjectDocument document)
        {
            if (this.peakListsProcessRange_ != null && this.peakListsProcessRange_.ContainsKey(document))
            {
                this.peakListsProcessRange_.Remove(document);
            }
        }

        /// <summary>
        /// Runs the peak detection of one project over the processing range held in the worker's
        /// parameters ("start_scan", "end_scan"; -1 for every scan) and writes the peak lists to the
        /// project's temp peak list file. Returns that file's name, or an empty string when the
        /// processing was cancelled or gave no peak lists.
        /// </summary>
        internal string ProcessScans(Worker sender, Project project, int projectIndex, short percentPerProject,
                                     DoWorkEventArgs args, Dictionary<string, object> parameters)
        {
            // Missing keys mean -1, the full range, and the same pair is used both for processing
            // and for the temp file name.
            int startScan = parameters.ContainsKey("start_scan") ? (int)parameters["start_scan"] : -1;
            int endScan = parameters.ContainsKey("end_scan") ? (int)parameters["end_scan"] : -1;

            mdroProcessingStatus_e status;
            PeakLists peakLists = project.ProcessScans(out status, startScan, endScan, sender);
            // A null result or any cancellation produces an empty name, which the callers treat as
            // "no output" for this project.
            if (peakLists == null || sender.IsCancelled || args.Cancel)
            {
                return string.Empty;
            }

            string filename = project.GetTempPeakListsFilename(startScan, endScan);
            // The name is passed by ref, so the name returned is the one the export left in the
            // variable.
            if (!peakLists.ExportTempFile(ref filename))
            {
                return string.Empty;
            }

            // The project's task is complete and the total reaches the end of its share. As in the
            // callers, the worker reports only when there is no aggregate progress_.
            if (this.progress_ == null)
            {
                // For example, with a share of 25 and projectIndex 1, the total reported is 50.
                sender.UpdateProgress(projectIndex + 1, 100, (short)(percentPerProject * (projectIndex + 1)), false,
                                      string.Format(PurifierApiResources.TXT_PROCESSING, project.Title), ProgressStatus.OK);
            }
            return filename;
        }

        /// <summary>
        ///     Required for creating file names per project
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string getProjectTempPeakListsFilename(params object[] parameters)
        {
            // Expects a Project followed by two boxed ints. A wrong type, a null project or too
            // few items falls into the catch and gives an empty string.
            try
            {
                Project project = parameters[0] as Project;
                int startScanNumber = (int)parameters[1];
                int endScanNumber = (int)parameters[2];
                return project.GetTempPeakListsFilename(startScanNumber, endScanNumber);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Expects the document, the project and an optional bool that allows the MGF ion-mobility
        /// parameter. It returns the exported file name, or an empty string when the project has no
        /// peak lists.
        /// </summary>
        internal string ExportPeakListsMGF(params object[] parameters)
        {
            GUIProjectDocument document = parameters[0] as GUIProjectDocument;
            Project project = parameters[1] as Project;

            // by default AddMGFIonMobility is always false so we dont need to touch this unless it's an IM project
            bool autoCheckAddMGFIonMobility = false;

            // optional parameter to signal a autosave from folder IM workflow
            if (parameters.Length > 2)
            {
                autoCheckAddMGFIonMobility = (bool)parameters[2];
            }

            // The format is forced to MGF on the options object taken from the document before the
            // export.
            IPeakListFormatOptions PeakListFormatOptions = document.PeakListFormatOptions;

            // When exporting just ensure this is an MGF format option
            if (PeakListFormatOptions.Format != mdroPeakListFormat_e.mdroPeakListFormatMGF)
            {
                PeakListFormatOptions.Format = mdroPeakListFormat_e.mdroPeakListFormatMGF;
            }

            // The ion-mobility parameter is cleared when the document's MascotServer is older than
            // version 2.7, and an unavailable-export code is logged.
            if (autoCheckAddMGFIonMobility && (PeakListFormatOptions as IPeakListFormatOptions7).AddMGFIonMobilityParameter)
            {
                if (!document.ProjectManager.MascotServer.IsNewerThanOrSame(2, 7, -1))
                {
                    // MGF to be exported in 2D (drift MS data removed) if the MascotServer does not support MGF 3D
                    (PeakListFormatOptions as IPeakListFormatOptions7).AddMGFIonMobilityParameter = false;

                    EnumerationExtensions.LogMessage(ErrorCodes_e.PeakDetectionMgfIonMobilityExportUnavailable, ms_loggingmonitor.Source_e.ALL);
                }
            }

            // This check runs after the options have been changed, so the MGF format is set even
            // when nothing is exported.
            if (!project.HasPeaklists)
            {
                this.Application.LogMessage(string.Format("Project {0} does not have peaklists", project.Title), ms_loggingmonitor.Level_e.WARNING);

                return string.Empty;
            }

            // Perform the actual export
            return project.ExportPeakListsToFile(PeakListFormatOptions, this.Application, mdroPeakListFormat_e.mdroPeakListFormatMGF);
        }

        /// <summary>
        /// Expects the document, the worker, two boxed ints for start and end scan, and a progress
        /// wrapper, in that order. The ints are unboxed directly, so any other type throws. The
        /// result is that of HandleExistingPeakLists.
        /// </summary>
        internal bool CheckExistingPeaklists(params object[] parameters)
        {
            GUIProjectDocument document = parameters[0] as GUIProjectDocument;
            Worker worker = parameters[1] as Worker;
            int startScan = (int)parameters[2];
            int endScan = (int)parameters[3];
            PurifierProgressWrapper progress = parameters[4] as PurifierProgressWrapper;

            return this.HandleExistingPeakLists(document, worker, startScan, endScan, progress);
        }

        #endregion Methods
    }
}
