/*
 * Submits searches for project documents to a search server and follows them until they finish.
 * Each submission pairs a MascotSearchClient with a Worker queued on the default WorkerJobQueue.
 * Both are recorded per document in searchClients and searchWorkers, and the completion handlers
 * remove them again. Independent multifile projects take a separate path: it reuses matching
 * existing searches, prepares cached per-project MGF files, merges results when nothing new is
 * needed, and otherwise blocks until the submission worker ends. Kill and priority requests go to
 * the client that owns a task id and run on their own silent workers. Loaded search results are
 * handed to the UI thread before the proteins tree is filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Alphaleonis.Win32.Filesystem;
using quasanix.msparser;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.Events;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;
using IPeakListFormatOptions = mdroapi.IPeakListFormatOptions;
using IPeakListFormatOptions7 = mdroapi.IPeakListFormatOptions7;
using DoWorkEventArgs = System.ComponentModel.DoWorkEventArgs;
using RunWorkerCompletedEventArgs = System.ComponentModel.RunWorkerCompletedEventArgs;

namespace quasanix.purifier.gui.Lib
{
    /// <summary>
    /// Only the task-name counter is guarded by lock_. The two maps are changed by the submit
    /// methods and by the completion handlers without any lock taken in this class.
    /// </summary>
    public class MascotSearchManager
    {
        /// <summary>
        /// Status codes compared against the value from ms_http_client_search.getStatus in
        /// DoSetSearchPriority. Queued and searching mean keep waiting. Finished with a zero query
        /// count is also treated as still searching after a failed priority change.
        /// </summary>
        private const int ASC_QUEUED = 1;
        private const int ASC_SEARCHING = 2;
        private const int ASC_FINISHED = 3;

        /// <summary>
        /// Supplies the trees, menu state, dispatcher, enable and disable calls, logging and error
        /// reporting used by every method here.
        /// </summary>
        private IPurifierGUIApplication application { get; set; }

        /// <summary>
        /// Last number handed out by getSearchTaskNameOffset. It is read and written only inside
        /// lock_, starts at zero, so the first job name gets 1.
        /// </summary>
        private long searchTaskOffset;

        /// <summary>
        /// Workers per document. Each submit path adds one, Worker_SearchCompleted removes it when
        /// it finishes, and CloseSearchClients cancels and drops all of a document's workers at
        /// once.
        /// </summary>
        private MultiMap<GUIProjectDocument,Worker> searchWorkers { get; set; }
        /// <summary>
        /// Clients per document. HasSubmittedSearches counts them, and KillSearch and
        /// SetSearchPriority scan them for the client that owns a task id.
        /// </summary>
        private MultiMap<GUIProjectDocument,MascotSearchClient> searchClients { get; set; }
        private object lock_;

        public MascotSearchManager(IPurifierGUIApplication application)
        {
            this.application = application;
            searchWorkers = new MultiMap<GUIProjectDocument,Worker>();
            searchClients = new MultiMap<GUIProjectDocument,MascotSearchClient>();
            lock_ = new Object();
        }

        #region Public Methods
        /// <summary>
        /// Asks every worker of the document to cancel, then forgets both its workers and its
        /// clients. The clients themselves receive no kill request, so searches already on the
        /// server are not stopped here.
        /// </summary>
        public void CloseSearchClients(GUIProjectDocument document)
        {
            // The gate is the document's own HasSubmittedSearches flag, not this class's method of
            // the same name. When the flag is false, nothing is cancelled or removed even if the
            // maps still hold entries.
            if (document.HasSubmittedSearches)
            {
                if (searchWorkers.ContainsKey(document))
                {
                    List<Worker> workers = searchWorkers[document];
                    if (workers != null)
                    {
                        foreach (Worker worker in workers)
                        {
                            // Only cancellation is requested. The worker keeps running until it
                            // notices, and by then its map entry is gone, so
                            // Worker_SearchCompleted finds nothing left to remove for this
                            // document.
                            worker.RequestCancellation();
                        }
                    }
                }
                // Both entries are removed even when the document had no worker list. Removal
                // happens right after the cancellation requests, without waiting for the workers
                // to end.
                searchWorkers.Remove(document);
                searchClients.Remove(document);
            }
        }

        /// <summary>
        /// True while at least one client is registered for the document. A client stays registered
        /// until SearchClient_SearchCompleted sees AllSearchesCompleted, or until
        /// CloseSearchClients drops it.
        /// </summary>
        public bool HasSubmittedSearches(GUIProjectDocument document)
        {
            return searchClients.GetNumberOfEntries(document) > 0;
        }

        public bool TryGetSearchClients(GUIProjectDocument document, out List<MascotSearchClient> clients)
        {
            return searchClients.TryGetValue(document, out clients);
        }

        /// <summary>
        /// Returns true only when a priority job was queued; the change itself happens later in
        /// DoSetSearchPriority. A blank task id, or no registered client associated with the id,
        /// gives false and queues nothing.
        /// </summary>
        internal bool SetSearchPriority(String taskid, SearchPriority_e priority,
                                        GUIProjectDocument document, PurifierSearchSubmittedNode srchNode = null)
        {
            if (!taskid.IsNullOrWhiteSpace())
            {
                List<MascotSearchClient> clients;
                Boolean clientFound = false;
                if (TryGetSearchClients(document, out clients))
                {
                    foreach (MascotSearchClient client in clients)
                    {
                        // One associated client is enough to proceed. The job goes to the server
                        // through the project's MascotServer, not through the client found here.
                        if (client.IsTaskIdAssociated(taskid))
                        {
                            clientFound = true;
                            break;
                        }
                    }
                }
                if (clientFound)
                {
                    Worker worker = new SilentWorker();
                    worker.DoWork += DoSetSearchPriority;
                    // The job's arguments travel in a dynamic-field bag that DoSetSearchPriority
                    // reads back by the same names. SRCHNODE is stored only when a node was
                    // passed, which is why the reader tests for its presence first.
                    IDynamicFields dynamicFields = DynamicFieldsImp.GetDynamicFields();
                    dynamicFields.SetDynamicFieldValue(DynamicFieldNames.TASKID, taskid);
                    if (srchNode != null)
                    {
                        dynamicFields.SetDynamicFieldValue(DynamicFieldNames.SRCHNODE, srchNode);
                    }
                    dynamicFields.SetDynamicFieldValue(DynamicFieldNames.DOCUMENT, document);
                    dynamicFields.SetDynamicFieldValue(DynamicFieldNames.PRIORITY, priority);
                    WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(new WorkerJob(worker, dynamicFields, 1,
                        "SetSearchPriority", WorkerJob.ThreadSettings.NoLogging_ReportProgress_ShowUIWindow));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The request is logged before the task id is checked, so even a blank id is logged. It
        /// returns true once a kill job is queued for the first client associated with the id. The
        /// server's answer ends up in that job's Result, not in this return value.
        /// </summary>
        internal bool KillSearch(String taskid, GUIProjectDocument document)
        {
            application.LogMessage(
                "Sending Kill Search request for " + taskid,
                ms_loggingmonitor.Level_e.ms_loginfo_);
            List<MascotSearchClient> clients;
            if (!taskid.IsNullOrWhiteSpace() && TryGetSearchClients(document, out clients))
            {
                foreach (MascotSearchClient client in clients)
                {
                    if (client.IsTaskIdAssociated(taskid))
                    {
                        Worker worker = new SilentWorker();
                        worker.DoWork += DoWork_KillSearch;
                        WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(new WorkerJob(worker,
                            new Tuple<String, MascotSearchClient>(taskid, client), 1, "KillSearch",
                            WorkerJob.ThreadSettings.NoLogging_ReportProgress_ShowUIWindow));
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Attaches to a search already on the server, using its task id. It builds the same
        /// client, worker and handler wiring as a fresh submission, but runs
        /// DoWork_ReconnectToSubmittedSearch. The returned node is built around the same worker and
        /// is given to the caller; it is not added to a tree here.
        /// </summary>
        internal PurifierSearchSubmittedNode ReconnectToSubmittedSearch(GUIProjectDocument projectDocument, String taskid)
        {
            // Set before the job is queued; Worker_SearchCompleted clears it when the worker
            // finishes.
            application.MenuHelper.IsSearchSubmitted = true;

            MascotSearchClient searchClient = new MascotSearchClient(projectDocument.ProjectManager.MascotServer);
            // Handler order matters on completion. The tree helper's SearchCompleted runs before
            // this class's handler, which may drop the client from searchClients. The temp-file
            // tidy-up runs before Worker_SearchCompleted removes the worker.
            searchClient.SearchSubmitted += SearchClient_SearchSubmitted;
            searchClient.SearchSubmitted += application.ExplorerTreesManager.SearchResultsTreeBindingHelper.SearchClient_SearchSubmitted;
            searchClient.SearchCompleted += application.ExplorerTreesManager.SearchResultsTreeBindingHelper.SearchClient_SearchCompleted;
            searchClient.SearchCompleted += SearchClient_SearchCompleted;
            searchClients.Add(projectDocument, searchClient);

            MascotSearchArguments searchArgs = new MascotSearchArguments(taskid, projectDocument.ProjectManager);

            Worker worker = new Worker(true, false);
            worker.DoWork += searchClient.DoWork_ReconnectToSubmittedSearch;
            worker.RunWorkerCompleted += searchClient.RunWorkerCompleted_SearchCompletedTidyUpTempFiles;
            worker.RunWorkerCompleted += Worker_SearchCompleted;
            searchWorkers.Add(projectDocument, worker);

            PurifierSearchSubmittedNode newSearchNode =
                new PurifierSearchSubmittedNode(projectDocument.ProjectManager, taskid, worker);
            // The counter keeps job names distinct; the third job started would be named with the
            // task name followed by " 3".
            WorkerJob searchJob = new WorkerJob(worker, searchArgs, 1, 
                TaskNames.TASK_SUBMITMASCOTSEARCH + " " + getSearchTaskNameOffset(),
                 WorkerJob.ThreadSettings.NoLogging_ReportProgress_ShowUIWindow);
            WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(searchJob);

            return newSearchNode;
        }

        /// <summary>
        /// Exports one peak list to a temporary MGF file and submits it as a single search. When
        /// the export fails, it clears the submitted flag and reports the project manager's errors
        /// instead of queuing anything.
        /// </summary>
        internal void SubmitPeakList(Dictionary<String, String> searchOptions, PeakListTreePeakListNode peaklistNode)
        {
            if (peaklistNode.ProjectManager.IsIndependentMultifile)
            {
                application.DisplayMessage("@TODO: Independent multifile project handling");
                return;
            }
            using (new ApplicationBusyLock())
            {
                application.MenuHelper.IsSearchSubmitted = true;
                GUIProjectDocument document = peaklistNode.GetProjectDocumentNode().ProjectDocument;

                IPeakListFormatOptions options = document.PeakListFormatOptions;

                // The options object is the document's own PeakListFormatOptions. Forcing MGF here
                // leaves the document set to MGF for later exports as well.
                if (options.Format != mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF)
                {
                    // we are doing MS1 search with whole file so exporting only what is required
                    options.Format = mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF;
                }

                // When ion mobility output is requested but the server is not at least version
                // 2.7, the flag is cleared on the document's options and an error code is logged.
                // The search still goes ahead without that parameter.
                if ((options as IPeakListFormatOptions7).AddMGFIonMobilityParameter
                    && !document.ProjectManager.MascotServer.IsNewerThanOrSame(2, 7))
                {
                    (options as IPeakListFormatOptions7).AddMGFIonMobilityParameter = false;
                    ErrorCodes_e.IDS_PEAKS_LACK_1OVERK0_NEW_MASCOT.LogMessage(ms_loggingmonitor.Source_e.ms_loggingmonitor_internal_);
                }

                // The temp file name is taken before export and becomes the search's peak list
                // input. RunWorkerCompleted_SearchCompletedTidyUpTempFiles is wired to run when
                // the worker finishes.
                String tempFile = document.ProjectManager.GetTempFileName();
                Boolean submitsearch = false;
                using (new WaitCursor())
                {
                    // Project.Index is passed less one and PeakList.Index as is. The whole-file
                    // export in SubmitAllPeakLists passes -1 and 0, and the cached per-project
                    // export passes i - 1 and 0.
                    submitsearch = application.PeakListsManager.DoExportPeakLists(document, tempFile,
                        options as mdroapi.PeakListFormatOptions, peaklistNode.Project.Index - 1, peaklistNode.PeakList.Index);
                }
                if (submitsearch)
                {
                    // The results panel is made visible only when it is neither collapsed nor
                    // closed. ProcessUITasks then lets the window apply the change before the job
                    // is queued.
                    if (application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility != Visibility.Collapsed
                        && !application.ExplorerTreesManager.SearchResultsTreeBindingHelper.Panel.IsClosed)
                    {
                        application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility = Visibility.Visible;
                        application.ApplicationMainWindow.ProcessUITasks();
                    }

                    MascotSearchClient searchClient = new MascotSearchClient(document.ProjectManager.MascotServer);
                    searchClient.SearchSubmitted += SearchClient_SearchSubmitted;
                    searchClient.SearchSubmitted += application.ExplorerTreesManager.SearchResultsTreeBindingHelper.SearchClient_SearchSubmitted;
                    searchClient.SearchCompleted += application.ExplorerTreesManager.SearchResultsTreeBindingHelper.SearchClient_SearchCompleted;
                    searchClient.SearchCompleted += SearchClient_SearchCompleted;
                    // The client is registered before the worker is queued, so KillSearch and
                    // SetSearchPriority can find it as soon as it is associated with a task id.
                    searchClients.Add(document, searchClient);

                    MascotSearchArguments searchArgs = new MascotSearchArguments(tempFile, searchOptions, peaklistNode.ProjectManager);

                    Worker worker = new Worker(true, false);
                    worker.DoWork += searchClient.DoWork_SubmitSearch;
                    worker.RunWorkerCompleted += searchClient.RunWorkerCompleted_SearchCompletedTidyUpTempFiles;
                    worker.RunWorkerCompleted += Worker_SearchCompleted;
                    searchWorkers.Add(document, worker);

                    WorkerJob searchJob = new WorkerJob(worker, searchArgs, 1,
                        TaskNames.TASK_SUBMITMASCOTSEARCH + " " + getSearchTaskNameOffset(),
                        WorkerJob.ThreadSettings.NoLogging_ReportProgress_ShowUIWindow);
                    WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(searchJob);
                }
                else
                {
                    application.MenuHelper.IsSearchSubmitted = false;
                    application.ReportError(peaklistNode.ProjectManager, false);
                }
            }
        }

        /// <summary>
        /// Disables the application, runs SubmitAllPeakLists on a thread-pool thread and re-enables
        /// in the finally block even if that call throws. Because the work runs off the UI thread,
        /// the blocking wait in the independent multifile path sleeps a second per pass and does
        /// not pump window tasks.
        /// </summary>
        internal async void SubmitAllPeakListsAsync(Dictionary<String, String> searchOptions,
            GUIProjectDocument document = null)
        {
            application.SetIsEnabled(false);
            try
            {
                await Task.Run(() => SubmitAllPeakLists(searchOptions, document));
            }
            finally
            {
                application.SetIsEnabled(true);
            }
        }

        /// <summary>
        /// Submits every peak list of a document, defaulting to the active document. Ordinary
        /// projects export all peak lists into one temp file and queue one search. Independent
        /// multifile projects are handled per project and, when new searches are needed, this call
        /// blocks until the submission worker completes.
        /// </summary>
        internal void SubmitAllPeakLists(Dictionary<String, String> searchOptions, GUIProjectDocument document = null)
        {
            using (new ApplicationBusyLock())
            {
                IProjectManager manager;

                if (document == null)
                {
                    document = application.ActiveProjectDocument;
                }

                manager = document.ProjectManager;
                bool isEnabledChanged = false;
                if (manager.IsIndependentMultifile)
                {
                    // Finds the first project whose first source is loaded and remembers its index
                    // and whether its peak lists were loaded, so that state can be restored
                    // afterwards. If no project is loaded, loadedIndex stays 1 and peaklistsLoaded
                    // stays false.
                    int loadedIndex = 1;
                    bool peaklistsLoaded = false;
                    for (int i = 1; i <= manager.GetNumberOfProjects(); i++)
                    {
                        if (manager.GetProject(i).Sources.First().IsLoaded)
                        {
                            loadedIndex = i;
                            if (!manager.GetProject(i).HasPeaklists)
                            {
                                break;
                            }
                            peaklistsLoaded = manager.GetProject(i).PeakLists.Loaded;
                            break;
                        }
                    }
                    try
                    {
                        application.MenuHelper.IsSearchSubmitted = true;

                        IPeakListFormatOptions options = document.PeakListFormatOptions;

                        if (options.Format != mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF)
                        {
                            // we are doing MS1 search with whole file so exporting only what is required
                            options.Format = mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF;
                        }

                        if ((options as IPeakListFormatOptions7).AddMGFIonMobilityParameter
                            && !document.ProjectManager.MascotServer.IsNewerThanOrSame(2, 7))
                        {
                            (options as IPeakListFormatOptions7).AddMGFIonMobilityParameter = false;
                            ErrorCodes_e.IDS_PEAKS_LACK_1OVERK0_NEW_MASCOT.LogMessage(ms_loggingmonitor.Source_e.ms_loggingmonitor_internal_);
                        }

                        // The window is disabled through its own IsEnabled on the UI thread and
                        // through SetIsEnabled elsewhere. isEnabledChanged records that this call
                        // did it, so the finally block re-enables only what it disabled.
                        if (GUIUtils.IsUIThread)
                        {
                            if (application.ApplicationMainWindow.IsEnabled)
                            {
                                application.ApplicationMainWindow.IsEnabled = false;
                                isEnabledChanged = true;
                            }
                        }
                        else if (application.GetIsEnabled())
                        {
                            application.SetIsEnabled(false);
                            isEnabledChanged = true;
                        }
                        // Progress is scaled as three units per project, so this loop fills about
                        // a third of the bar. With 4 projects proJob is 12, onePercent is about
                        // 8.33, and after the fourth project perc is 33.3, shown as 33.
                        int proJob = manager.Projects.Count * 3;
                        int job = 0;
                        double onePercent = 100.0 / proJob;

                        using (PurifierRedirectingProgressWrapper progress =
                            new PurifierRedirectingProgressWrapper(proJob, TaskNames.TASK_SUBMITMASCOTSEARCH))
                        {
                            List<String> peaklistFiles = new List<String>();
                            int searchesToDo = 0;
                            for (int i = 1; i <= manager.GetNumberOfProjects(); i++)
                            {
                                // Returning inside the using and try still runs the finally block,
                                // which restores the loaded project and the window's enabled
                                // state.
                                if (progress.IsCancelRequested())
                                {
                                    return;
                                }

                                IProject searchProject = manager.GetProject(i);
                                // A project that already has a sub-search with the same options
                                // reuses it. Its TaskId goes into peaklistFiles instead of a file
                                // path, and it does not count toward searchesToDo.
                                bool isMatchingSearchNotAvailable = true;
                                if (searchProject.HasSubSearches)
                                {
                                    Search matchingSearch;
                                    if (searchProject.TryFindMatchingSearch(searchOptions, out matchingSearch, progress))
                                    {
                                        isMatchingSearchNotAvailable = false;
                                        peaklistFiles.Add(matchingSearch.TaskId);
                                    }
                                    else if (progress.IsCancelRequested())
                                    {
                                        return; 
                                    }
                                }

                                if (isMatchingSearchNotAvailable)
                                {
                                    searchesToDo++;
                                    if (searchProject.HasPeaklists)
                                    {
                                        // The options are pushed onto the project's peak lists
                                        // before the cache name is computed, so the cached MGF
                                        // file corresponds to these settings.
                                        searchProject.PeakLists.PeakListFormatOptions = options as mdroapi.PeakListFormatOptions;

                                        String peaklistFile = Path.Combine(searchProject.ProjectCachePath,
                                            searchProject.PeakLists.GetCacheFileName(
                                            mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF));

                                        // An existing cached MGF file is reused as is. Otherwise
                                        // the first source may need loading, and the export goes
                                        // to a temp file first.
                                        if (!File.Exists(peaklistFile))
                                        {
                                            progress.SetJobInfo("Preparing peaklists for " + searchProject.Sources.First().GetCleanRawFileName());
                                            String tempFile = searchProject.GetTempFileName();
                                            if (!searchProject.Sources.First().IsLoaded)
                                            {
                                                using (new WFHLongWaitHelper(application.ScanViewManager, application.ExplorerTreesManager))
                                                {
                                                    using (new PurifierProgressWrapper(1, TaskNames.TASK_OPENINGDATASOURCES, true, false, null, false))
                                                    {
                                                        // A progress monitor is attached only when the
                                                        // manager is independent multifile and the data
                                                        // source collection has none. It is detached again
                                                        // afterwards, so a monitor set by other code is left
                                                        // in place.
                                                        bool weStartedProgressMonitor =
                                                            searchProject.ProjectManager.IsIndependentMultifile && searchProject.MdroDataSourceCollection.ProgressMonitor == null;
                                                        if (weStartedProgressMonitor)
                                                        {
                                                            searchProject.MdroDataSourceCollection.ProgressMonitor = searchProject.ProjectManager.MdroProgressMonitor;
                                                        }
                                                        using (PurifierMdroProgressPump progressPump =
                                                            new PurifierMdroProgressPump(PurifierProgressPump.GetDefaultProgressPump(), searchProject.MdroDataSourceCollection.ProgressMonitor,
                                                            TaskNames.TASK_OPENINGDATASOURCES, false, 1, false, true, false, false, false))
                                                        {
                                                            if (searchProject.Sources.First() is Source)
                                                            {
                                                                (searchProject.Sources.First() as Source).SilentLoad();
                                                            }
                                                        }
                                                        if (weStartedProgressMonitor)
                                                        {
                                                            searchProject.MdroDataSourceCollection.ProgressMonitor = null;
                                                        }
                                                    }
                                                }
                                            }
                                            // The temp file is moved into the cache path only
                                            // after a successful export, so the cache name never
                                            // points at a half-written export from this step.
                                            if (application.PeakListsManager.DoExportPeakLists(document, tempFile, options as mdroapi.PeakListFormatOptions, (i - 1), 0))
                                            {
                                                File.Move(tempFile, peaklistFile);
                                                peaklistFiles.Add(peaklistFile);
                                            }
                                            else
                                            {
                                                // On export failure any cache file at that path is
                                                // deleted, the manager's errors are reported, and
                                                // the whole submission ends before any search is
                                                // queued.
                                                if (File.Exists(peaklistFile))
                                                {
                                                    File.Delete(peaklistFile);
                                                }
                                                application.ReportError(manager, false);
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            peaklistFiles.Add(peaklistFile);
                                        }
                                        job++;
                                        double perc = onePercent * job;
                                        progress.UpdateProgress(job, 100, (short)perc, false, "", ProgressStatus.Continue);
                                    }
                                    else
                                    {
                                        // A project that needs a new search but has no peak lists
                                        // ends the method here. Nothing is queued, and the finally
                                        // block still restores state.
                                        return;
                                    }
                                }
                                else
                                {
                                    job++;
                                    double perc = onePercent * job;
                                    progress.UpdateProgress(job, 100, (short)perc, false, "", ProgressStatus.Continue);
                                }
                            }

                            // searchesToDo is zero only when every project matched an existing
                            // search. In that case peaklistFiles holds exactly one task id per
                            // project, in project order, and no server search is needed.
                            if (searchesToDo == 0)
                            {
                                // yeah!, nothing to do just e.g. quantitate
                                String[] searchResults = new String[peaklistFiles.Count];
                                for (int i = 0; i < peaklistFiles.Count; i++)
                                {
                                    // Only the text before the first semicolon is kept; an entry
                                    // "a;b" yields "a", and an entry without a semicolon is used
                                    // whole.
                                    searchResults[i] = peaklistFiles[i].Split(';')[0];
                                }
                                Search merged;
                                // If a merged search over exactly these sub-searches already
                                // exists, the progress jumps to 98 and that search is selected in
                                // the results tree through the dispatcher.
                                if (manager.TryFindExistingSearch(out merged, searchResults))
                                {
                                    progress.UpdateProgress(2, 95, 98, false, "", ProgressStatus.Age);
                                    application.GetDispatcher().BeginInvoke(new Action(() =>
                                    {
                                        application.ExplorerTreesManager.ActiveTree = application.ExplorerTreesManager.SearchResultsTree;
                                        application.ExplorerTreesManager.SearchResultsTree.SelectNode(
                                            application.ExplorerTreesManager.SearchResultsTree.GetSearchTreeNode(merged));
                                    }), DispatcherPriority.Render);
                                }
                                else
                                {
                                    progress.UpdateProgress(2, 75, 86, false, "", ProgressStatus.Age);
                                    List<Search> subSearches = new List<Search>();
                                    bool ms1Quant = false;
                                    for (int i = 0; i < peaklistFiles.Count; i++)
                                    {
                                        String subTaskId = peaklistFiles[i].Split(';')[0];
                                        // Entry i maps to project i + 1 because, on this path,
                                        // each project added one entry in order. Its sub-searches
                                        // are scanned for the matching task id, and the first
                                        // match is taken.
                                        IProject subProject = manager.GetProject(i + 1);
                                        for (int j = 1; j <= subProject.GetSubSearchesCount(); j++)
                                        {
                                            Search subSearch = subProject.GetSubSearch(j);
                                            if (subSearch.TaskId == subTaskId)
                                            {
                                                subSearches.Add(subSearch);
                                                // Any MS1 quantitation method among the matched
                                                // sub-searches switches the merge progress scale to
                                                // the longer step count below.
                                                if (subSearch.QuantitationMethod != null && subSearch.QuantitationMethod.IsMS1QuantMethod())
                                                {
                                                    ms1Quant = true;
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    int subtaskid = 1;
                                    int lasttaskid = 1;
                                    long? lastProgressItemId = null;
                                    // Maps child progress during the merge into the 86 to 99 range
                                    // set by the UpdateProgress call above. subtaskid advances
                                    // whenever the task id or the progress item changes.
                                    // lastProgressItemId starts null, so the first report already
                                    // counts as a new step.
                                    progress.AdjustChildTotalPercentageHandler += (source, progressItem, progressArgs) =>
                                    {
                                        if (lasttaskid != progressArgs.TaskId || lastProgressItemId != progressItem.Id)
                                        {
                                            lasttaskid = progressArgs.TaskId;
                                            lastProgressItemId = progressItem.Id;
                                            subtaskid++;
                                        }
                                        // Indeterminate reports, and the quantitation-loading
                                        // message, keep the current overall percentage instead of
                                        // moving the bar.
                                        if (progressArgs.Indeterminate || progressArgs.Message == "Loading subsearch quantitation results")
                                        {
                                            return source.GetPercentageCompleted();
                                        }
                                        // Example with 2 projects and no MS1 quantitation:
                                        // totalSteps is 23 and stepPercentage is about 1.043. At
                                        // subtaskid 2 and a task 50% done, mergePerc is 86 + 1.043
                                        // + 0.52, about 87.56, reported as 87.
                                        double totalSteps = ms1Quant
                                            ? 40 + 4 * manager.GetNumberOfProjects()
                                            : 15 + 4 * manager.GetNumberOfProjects();
                                        double stepPercentage = 24.0 / totalSteps;
                                        double percentPerTaskPercent = stepPercentage / 100.0;
                                        double mergePerc = stepPercentage * (subtaskid - 1);
                                        mergePerc += percentPerTaskPercent * progressArgs.TaskPercentageComplete;
                                        mergePerc += 86.0;
                                        // Anything above 100 is pulled back to 99, so the merge
                                        // never reports completion itself.
                                        if (mergePerc > 100.0)
                                        {
                                            mergePerc = 99.0;
                                        }
                                        return (short)mergePerc;
                                    };
                                    progress.UpdateProgressIndeterminate(TaskNames.TASK_MERGE_MASCOT_RESULTS, ProgressStatus.Age, -1);
                                    // The merged search is added and shown only when the merge
                                    // succeeds, is not cancelled and yields a search. Tree work is
                                    // posted to the dispatcher at Render priority because this
                                    // method may be running off the UI thread.
                                    if (manager.Multiproject.AddNewMergedSearch(subSearches, searchOptions, progress, out merged, 1, false)
                                        && !progress.IsCancelRequested()
                                        && merged != null)
                                    {
                                        application.GetDispatcher().BeginInvoke(new Action(() =>
                                        {
                                            application.ExplorerTreesManager.SearchResultsTree.AddSearchToTree(merged);
                                            if (merged != null)
                                            {
                                                application.ExplorerTreesManager.SearchResultsTree.SelectSearchResultNode(merged);
                                                application.ExplorerTreesManager.ActiveTree = application.ExplorerTreesManager.SearchResultsTree;
                                            }

                                            application.ExplorerTreesManager.SearchResultsTree.Refresh();

                                            application.GetProjectDocument(merged.ProjectManager).PopulateProteinsTree(merged);

                                            // for independentmultifile, the protein tree has merged view only and the peaklist tree project node decorations are not populated
                                            // so some addinitional handling is required
                                            if (merged.ProjectManager.IsIndependentMultifile)
                                            {
                                                // Only the first project node whose source is loaded
                                                // gets its peak-list match decorations; the loop
                                                // stops after that one.
                                                IProjectDocumentNode projDocNode = application.ExplorerTreesManager.GetProjectDocumentNode(TreeType_e.PeakList, application.GetProjectDocument(merged.ProjectManager));
                                                if (projDocNode != null)
                                                {
                                                    foreach (IPurifierTreeNode node in projDocNode.GetNodes())
                                                    {
                                                        if (node is PeakListTreeProjectNode && (node as PeakListTreeProjectNode).Source.IsLoaded)
                                                        {
                                                            application.InvokeOnUIThread(() => application.GetProjectDocument(merged.ProjectManager).PopulatePeakListMascotMatches(node, merged));
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }), DispatcherPriority.Render);
                                    }
                                    // Any errors collected on the manager during the merge are
                                    // reported once and then cleared, so they are not reported
                                    // again later.
                                    if (!manager.IsValid)
                                    {
                                        PurifierGUISettings.PurifierApplication.ReportError(manager, false);
                                        manager.clearAllErrors();
                                    }
                                }

                                // No worker is queued on this path, so the flag is cleared here
                                // instead of by Worker_SearchCompleted.
                                application.MenuHelper.IsSearchSubmitted = false;
                            }
                            else
                            {
                                // The handler replaces any earlier one and rescales submission
                                // progress into the upper half of the bar.
                                // IndependentMultifile_CorrectSearchSubmissionPercentageCompleted
                                // shows the mapping.
                                progress.AdjustChildTotalPercentageHandler = IndependentMultifile_CorrectSearchSubmissionPercentageCompleted;
                                MascotSearchClient searchClient = new MascotSearchClient(manager.MascotServer);
                                searchClient.SearchSubmitted += SearchClient_SearchSubmitted;
                                searchClient.SearchCompleted += SearchClient_SearchCompleted;
                                // Only this class's handlers are attached. Both skip tree updates
                                // for independent multifile managers and only drop the client once
                                // all searches complete. The merged search reaches the tree
                                // through Worker_IndependentMultifileSearchesCompleted.
                                searchClients.Add(document, searchClient);

                                // The list mixes task ids of reused searches with MGF paths of
                                // projects that need a search, one entry per project in project
                                // order.
                                MascotSearchArguments searchArgs = new MascotSearchArguments(peaklistFiles, searchOptions, manager);

                                // Errors gathered so far are reported and cleared, but the search
                                // is still queued.
                                if (!manager.IsValid)
                                {
                                    PurifierGUISettings.PurifierApplication.ReportError(manager, false);
                                    manager.clearAllErrors();
                                }

                                Worker worker = new Worker(true, false);
                                worker.DoWork += searchClient.DoWork_SubmitSearch;
                                worker.RunWorkerCompleted += searchClient.RunWorkerCompleted_SearchCompletedTidyUpTempFiles;
                                worker.RunWorkerCompleted += Worker_SearchCompleted;
                                // Restores the originally loaded project as soon as the worker
                                // completes, doing the same work as the finally block. The
                                // IsLoaded test turns whichever runs second into a no-op.
                                RunWorkerCompletedEventHandler bridge =
                                    (_s, _e) =>
                                    {
                                        if (manager == application.ActiveProjectManager && !application.ActiveProjectManager.GetProject(loadedIndex).Sources.First().IsLoaded)
                                        {
                                            using (new WFHLongWaitHelper(application.ScanViewManager, application.ExplorerTreesManager))
                                            {
                                                application.ActiveProjectManager.GetProject(loadedIndex).Sources.First().IsLoaded = true;
                                                if (peaklistsLoaded)
                                                {
                                                    application.ActiveProjectManager.GetProject(loadedIndex).PeakLists.LoadPeaklists();
                                                }
                                            }
                                        }
                                    };
                                worker.RunWorkerCompleted += bridge;
                                worker.RunWorkerCompleted += Worker_IndependentMultifileSearchesCompleted;
                                searchWorkers.Add(document, worker);

                                Dictionary<string, object> dictionary;
                                // The argument becomes a dictionary with "srchArgs" and "autosave"
                                // keys when the active manager is independent multifile. Otherwise
                                // the bare MascotSearchArguments is passed. The job's work count
                                // is searchesToDo.
                                dictionary = application.ActiveProjectManager.IsIndependentMultifile ? new Dictionary<string, object>() : null;
                                if (dictionary != null)
                                {
                                    dictionary["srchArgs"] = searchArgs;
                                    dictionary["autosave"] = true;
                                }
                                WorkerJob searchJob = new WorkerJob(worker, dictionary != null ? dictionary : searchArgs, searchesToDo,
                                    TaskNames.TASK_SUBMITMASCOTSEARCH + " " + getSearchTaskNameOffset(),
                                    WorkerJob.ThreadSettings.NoLogging_ReportProgress_ShowUIWindow);
                                WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(searchJob);
                                // This waits until the search worker completes, polling once a
                                // second; on the UI thread it polls every tenth of a second and
                                // runs the window's pending work, so the window does not freeze.
                                // While cancellation is pending, the cancellation and kill
                                // requests are sent on every pass until a kill has been queued.
                                bool killQueued = false;
                                while (!worker.IsCompleted)
                                {
                                    application.ApplicationMainWindow.RequestRefresh();
                                    if ((progress.IsCancelRequested() || worker.IsCancelled) && !killQueued)
                                    {
                                        worker.RequestCancellation();
                                        killQueued = KillSearch(searchClient.CurrentTaskId,document);
                                    }
                                    application.ApplicationMainWindow.RequestRefresh();
                                    if (GUIUtils.IsUIThread)
                                    {
                                        application.ApplicationMainWindow.ProcessUITasks();
                                    }
                                    Thread.Sleep(GUIUtils.IsUIThread ? 100 : 1000);
                                }
                                // A worker error is shown to the user only for independent
                                // multifile project types; other errors rely on the completion
                                // handlers.
                                if (worker.Error != 0
                                        && manager.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.prjIndependentMultifile)
                                {
                                    application.ReportError(worker.ErrorMessage);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions are reported as fatal and not rethrown, so callers such as
                        // SubmitAllPeakListsAsync see a normal return.
                        application.ReportException(e, ms_loggingmonitor.Source_e.ms_fatal_exception_);
                    }
                    finally
                    {
                        // Reloads the project that was loaded at the start if it is no longer
                        // loaded, and reloads its peak lists when they had been loaded. This keeps
                        // the active view on the same project after the per-project loads above.
                        if (manager == application.ActiveProjectManager && !application.ActiveProjectManager.GetProject(loadedIndex).Sources.First().IsLoaded)
                        {
                            using (new WFHLongWaitHelper(application.ScanViewManager, application.ExplorerTreesManager))
                            {
                                application.ActiveProjectManager.GetProject(loadedIndex).Sources.First().IsLoaded = true;
                                if (peaklistsLoaded)
                                {
                                    application.ActiveProjectManager.GetProject(loadedIndex).PeakLists.LoadPeaklists();
                                }
                            }
                        }
                        // Re-enables through the same route used to disable, and only when this
                        // call did the disabling.
                        if (GUIUtils.IsUIThread && isEnabledChanged)
                        {
                            application.ApplicationMainWindow.IsEnabled = true;
                        }
                        else if (isEnabledChanged)
                        {
                            application.SetIsEnabled(true);
                        }
                    }
                }
                else
                {
                    application.MenuHelper.IsSearchSubmitted = true;

                    IPeakListFormatOptions options = document.PeakListFormatOptions;

                    if (options.Format != mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF)
                    {
                        // we are doing MS1 search with whole file so exporting only what is required
                        options.Format = mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF;
                    }

                    if ((options as IPeakListFormatOptions7).AddMGFIonMobilityParameter
                        && !document.ProjectManager.MascotServer.IsNewerThanOrSame(2, 7))
                    {
                        (options as IPeakListFormatOptions7).AddMGFIonMobilityParameter = false;
                        ErrorCodes_e.IDS_PEAKS_LACK_1OVERK0_NEW_MASCOT.LogMessage(ms_loggingmonitor.Source_e.ms_loggingmonitor_internal_);
                    }

                    // All peak lists of the document are exported into one temp file; the -1 and 0
                    // indices ask DoExportPeakLists for the whole set.
                    String tempFile = manager.GetTempFileName();
                    Boolean submitsearch = false;
                    using (new WaitCursor())
                    {
                        application.LogMessage(
                            string.Format("Exporting peak lists to temporary file {0}", tempFile),
                            ms_loggingmonitor.Level_e.ms_loginfo_);
                        submitsearch = application.PeakListsManager.DoExportPeakLists(document, tempFile,
                            options as mdroapi.PeakListFormatOptions, -1, 0);
                        application.LogMessage("Exported peak lists", ms_loggingmonitor.Level_e.ms_loginfo_);
                    }
                    if (submitsearch)
                    {
                        // The results panel check runs through InvokeOnUIThread because this
                        // method can be reached from a pool thread via SubmitAllPeakListsAsync.
                        PurifierGUISettings.PurifierApplication.InvokeOnUIThread(openresults_changefocus);

                        MascotSearchClient searchClient = new MascotSearchClient(manager.MascotServer);
                        searchClient.SearchSubmitted += SearchClient_SearchSubmitted;
                        searchClient.SearchSubmitted += application.ExplorerTreesManager.SearchResultsTreeBindingHelper.SearchClient_SearchSubmitted;
                        searchClient.SearchCompleted += application.ExplorerTreesManager.SearchResultsTreeBindingHelper.SearchClient_SearchCompleted;
                        searchClient.SearchCompleted += SearchClient_SearchCompleted;
                        searchClients.Add(document, searchClient);

                        MascotSearchArguments searchArgs = new MascotSearchArguments(tempFile, searchOptions, manager);

                        // Errors collected during export are reported and cleared, but submission
                        // continues because the export itself succeeded.
                        if (!manager.IsValid)
                        {
                            PurifierGUISettings.PurifierApplication.ReportError(manager, false);
                            manager.clearAllErrors();
                        }

                        Worker worker = new Worker(true, false);
                        worker.DoWork += searchClient.DoWork_SubmitSearch;
                        worker.RunWorkerCompleted += searchClient.RunWorkerCompleted_SearchCompletedTidyUpTempFiles;
                        worker.RunWorkerCompleted += Worker_SearchCompleted;
                        searchWorkers.Add(document, worker);

                        WorkerJob searchJob = new WorkerJob(worker, searchArgs, 1,
                            TaskNames.TASK_SUBMITMASCOTSEARCH + " " + getSearchTaskNameOffset(),
                            WorkerJob.ThreadSettings.NoLogging_ReportProgress_ShowUIWindow);
                        WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(searchJob);
                    }
                    else
                    {
                        application.MenuHelper.IsSearchSubmitted = false;
                        application.ReportError(manager, true);
                    }
                }
            }
        }

        /// <summary>
        /// Submits a search that needs no peak list export, using the document's MascotServer, with
        /// the same client, worker and handler wiring as SubmitPeakList. A null document falls back
        /// to the active one.
        /// </summary>
        internal void SubmitSequenceQuery(Dictionary<String, String> searchOptions, GUIProjectDocument document)
        {
            using (new ApplicationBusyLock())
            {
                if (document == null)
                {
                    document = application.ActiveProjectDocument;
                }

                IProjectManager manager = document.ProjectManager;

                if (application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility != Visibility.Collapsed
                    && !application.ExplorerTreesManager.SearchResultsTreeBindingHelper.Panel.IsClosed)
                {
                    application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility = Visibility.Visible;
                    application.ApplicationMainWindow.ProcessUITasks();
                }

                MascotSearchClient searchClient = new MascotSearchClient(document.ProjectManager.MascotServer);
                searchClient.SearchSubmitted += SearchClient_SearchSubmitted;
                searchClient.SearchSubmitted += application.ExplorerTreesManager.SearchResultsTreeBindingHelper.SearchClient_SearchSubmitted;
                searchClient.SearchCompleted += application.ExplorerTreesManager.SearchResultsTreeBindingHelper.SearchClient_SearchCompleted;
                searchClient.SearchCompleted += SearchClient_SearchCompleted;
                searchClients.Add(document, searchClient);

                MascotSearchArguments searchArgs = new MascotSearchArguments("", searchOptions, manager);

                Worker worker = new Worker(true, false);
                worker.DoWork += searchClient.DoWork_SubmitSearch;
                worker.RunWorkerCompleted += searchClient.RunWorkerCompleted_SearchCompletedTidyUpTempFiles;
                worker.RunWorkerCompleted += Worker_SearchCompleted;
                searchWorkers.Add(document, worker);

                WorkerJob searchJob = new WorkerJob(worker,
                    searchArgs,
                    1,
                    TaskNames.TASK_SUBMITMASCOTSEARCH + " " + getSearchTaskNameOffset(),
                    WorkerJob.ThreadSettings.NoLogging_ReportProgress_ShowUIWindow);
                WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(searchJob);
            }
        }

        #endregion Public Methods

        /// <summary>
        /// Returns the next job-name number under lock_, so concurrent submissions never get the
        /// same value. After long.MaxValue it wraps to 0, and that 0 is returned.
        /// </summary>
        private long getSearchTaskNameOffset()
        {
            lock (lock_)
            {
                if (searchTaskOffset < long.MaxValue)
                {
                    searchTaskOffset++;
                }
                else
                {
                    searchTaskOffset = 0;
                }
                return searchTaskOffset;
            }
        }

        #region Private Methods
        /// <summary>
        /// Keeps the aggregated percentage unchanged while the named load, save, download or submit
        /// steps report. All other child progress is mapped into the upper half. For example,
        /// TotalPercentageComplete 40 gives 50 + 20 = 70, and 100 gives 100.
        /// </summary>
        internal double IndependentMultifile_CorrectSearchSubmissionPercentageCompleted(
            PurifierAggregatingProgressWrapper source, PurifierProgressItem sender, ProgressEventArgs e)
        {
            if (sender.Name == PurifierApiResources.IDS_SUBMIT_MASCOTSEARCH
                || sender.Name == TaskNames.TASK_DOWNLOADRESULTFILE
                || sender.Name == TaskNames.TASK_OPENINGDATASOURCES
                || sender.Name == TaskNames.TASK_LOADPEAKLISTS
                || sender.Name == TaskNames.TASK_SAVEIDMPROJECT
                || sender.Name == TaskNames.TASK_SAVEPEAKLISTS
                || sender.Name == TaskNames.TASK_SAVEPROJECT
                || sender.Name == TaskNames.TASK_SAVE_DENOVO
                || sender.Name == TaskNames.TASK_SAVE_PROJECTCONFIG
                || sender.Name == TaskNames.TASK_SAVE_PROJECT_STREAM
                || sender.Name == TaskNames.TASK_SAVE_SEARCH_RESULT)
            {
                return source.GetPercentageCompleted();
            }
            return 50 + e.TotalPercentageComplete / 2.0;
        }

        /// <summary>
        /// Adds a submitted-search node and refreshes the results tree for ordinary projects,
        /// posted to the dispatcher at Render priority. Independent multifile submissions add no
        /// node here.
        /// </summary>
        internal void SearchClient_SearchSubmitted(object sender, MascotSearchSubmittedEventArgs args)
        {
            if (!args.ProjectManager.IsIndependentMultifile)
            {
                application.GetDispatcher().BeginInvoke(new Action(() =>
                    {
                        application.ExplorerTreesManager.SearchResultsTree.AddSubmittedSearchToTree(
                            args.ProjectManager,  args.TaskId, args.ProgressId);
                        application.ExplorerTreesManager.SearchResultsTree.Refresh();
                    }), DispatcherPriority.Render);
            }
        }

        /// <summary>
        /// Marks the submitted node finished with the search's validity. Once AllSearchesCompleted
        /// is set, the sending client is removed from every document that holds it, which is what
        /// makes HasSubmittedSearches turn false.
        /// </summary>
        internal void SearchClient_SearchCompleted(object sender, MascotSearchSubmittedEventArgs args)
        {
            if (!args.ProjectManager.IsIndependentMultifile && !args.TaskId.IsNullOrWhiteSpace())
            {
                // The node is looked up on the calling thread, and only the property changes and
                // refresh are posted to the dispatcher. A node that is not a
                // PurifierSearchSubmittedNode is left untouched.
                PurifierSearchResultNode node = application.ExplorerTreesManager.SearchResultsTree.GetSearchTreeNode(args.ProjectManager, args.TaskId);

                if (node != null && node is PurifierSearchSubmittedNode)
                {
                    application.GetDispatcher().BeginInvoke(new Action(() =>
                        {
                            node.IsValid = args.IsValid;
                            node.IsFinished = true;
                            application.ExplorerTreesManager.SearchResultsTree.Refresh();
                        }), DispatcherPriority.Render);
                }
            }

            if (args.AllSearchesCompleted)
            {
                foreach (GUIProjectDocument document in searchClients.GetKeysForValue(sender as MascotSearchClient))
                {
                    searchClients.RemoveValue(document, sender as MascotSearchClient);
                }
            }
        }

        /// <summary>
        /// Runs on every search worker's completion. It clears the submitted flag, reports any
        /// exception from the worker as fatal, and removes the worker from every document that
        /// lists it. After CloseSearchClients the removal finds nothing.
        /// </summary>
        internal void Worker_SearchCompleted(Worker sender, RunWorkerCompletedEventArgs args)
        {
            application.MenuHelper.IsSearchSubmitted = false;

            if (args.Error != null)
            {
                application.ReportException(args.Error, ms_loggingmonitor.Source_e.ms_fatal_exception_);
            }

            foreach (GUIProjectDocument document in searchWorkers.GetKeysForValue(sender))
            {
                searchWorkers.RemoveValue(document, sender);
            }
        }

        /// <summary>
        /// Adds the merged search to the results tree when the completion arguments carry a
        /// NewSearchDetails parameter for an independent multifile manager. Any other result, or a
        /// missing parameter, is ignored.
        /// </summary>
        internal void Worker_IndependentMultifileSearchesCompleted(Worker sender, RunWorkerCompletedEventArgs args)
        {
            if (args is PurifierRunWorkerCompletedEventArgs)
            {
                object newSearch = null;
                if ((args as PurifierRunWorkerCompletedEventArgs).TryGetParameterValue("NewSearchDetails", out newSearch))
                {
                    if (newSearch != null && newSearch is NewSearchDetails)
                    {
                        if ((newSearch as NewSearchDetails).ProjectManager.IsIndependentMultifile)
                        {
                            PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() =>
                                {
                                    application.ExplorerTreesManager.SearchResultsTree.AddNewMergedSearchToTree((NewSearchDetails)newSearch, application);
                                    application.ExplorerTreesManager.SearchResultsTree.Refresh();
                                });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unpacks the task id and owning client packed by KillSearch and stores the client's kill
        /// result as the worker's Result.
        /// </summary>
        internal void DoWork_KillSearch(Worker sender, DoWorkEventArgs args)
        {
            String taskid = (args.Argument as Tuple<String, MascotSearchClient>).Item1;
            MascotSearchClient client = (args.Argument as Tuple<String, MascotSearchClient>).Item2;
            args.Result = client.KillSearch(taskid);
        }

        /// <summary>
        /// Reads the fields packed by SetSearchPriority, then polls the server once a second while
        /// the search is queued or searching, for up to 600 passes. Once the status is anything
        /// else, it asks the server to change the priority.
        /// </summary>
        internal void DoSetSearchPriority(Worker sender, DoWorkEventArgs args)
        {
            IDynamicFields dynamicFields = args.Argument as IDynamicFields;
            String taskid = dynamicFields.GetDynamicFieldValue<String>(DynamicFieldNames.TASKID);
            PurifierSearchSubmittedNode srchNode = dynamicFields.IsDynamicFieldPresent(DynamicFieldNames.SRCHNODE) ?
                dynamicFields.GetDynamicFieldValue<PurifierSearchSubmittedNode>(DynamicFieldNames.SRCHNODE) : null;
            GUIProjectDocument document = dynamicFields.GetDynamicFieldValue<GUIProjectDocument>(DynamicFieldNames.DOCUMENT);
            SearchPriority_e priority = dynamicFields.GetDynamicFieldValue<SearchPriority_e>(DynamicFieldNames.PRIORITY);

            if (srchNode != null)
            {
                // The node's flag is set for the whole attempt and cleared in the finally block,
                // whatever path ends the loop.
                srchNode.SearchPriorityBeingSet = true;
            }

            try
            {
                ms_http_client_search clientSrch = document.ProjectManager.MascotServer.GetClientSearch(taskid);
                int startSearchStatus = 0;
                int qWaitCnt = 0;
                int tempQueryNumb = 0;

                do
                {
                    if (clientSrch.getStatus(out startSearchStatus, out tempQueryNumb))
                    {

                        if (startSearchStatus == ASC_SEARCHING ||
                            startSearchStatus == ASC_QUEUED)
                        {
                            qWaitCnt++;
                            Thread.Sleep(1000);
                        }
                        else
                        {
                            args.Result =
                                document.ProjectManager.MascotServer.SetSearchPriority(taskid, priority);
                            // A failed change on a search reporting finished with zero queries is
                            // treated as still searching. That keeps the loop alive for another
                            // try after a one-second wait.
                            if (!(bool)args.Result 
                                && (startSearchStatus == ASC_FINISHED 
                                    && tempQueryNumb == 0))
                            {
                                startSearchStatus = ASC_SEARCHING;
                                qWaitCnt++;
                                Thread.Sleep(1000);
                            }
                        }
                    }
                    else
                    {
                        // A search the server cannot report on is logged with its task id and
                        // abandoned; the finally block still clears the node's flag.
                        ErrorCodes_e.IDS_SETSEARCHPRIORITYNOTONSERVER.LogMessage(
                            ms_loggingmonitor.Source_e.ms_loggingmonitor_internal_, clientSrch.getSearchTaskID());
                        return;
                    }

                    if (startSearchStatus != ASC_SEARCHING
                        && startSearchStatus != ASC_QUEUED)
                    {
                        break;
                    }

                } while (qWaitCnt < 600);

            }
            finally
            {
                // The node's priority is updated only when Result holds true. If all 600 passes
                // run out with no attempt, Result stays null and the node keeps its old priority.
                if (srchNode != null)
                {
                    srchNode.SearchPriorityBeingSet = false;
                    if (args.Result is bool && (bool) args.Result)
                    {
                        srchNode.Priority = priority;
                    }
                }
            }
        }

        /// <summary>
        /// Worker entry that reads "document" and "search_options" from a dictionary argument and
        /// runs SubmitAllPeakLists through RunOnUIThread, waiting for it to return.
        /// </summary>
        internal void DoWork_SubmitAllPeakListsFromOtherThread(Worker sender, DoWorkEventArgs args)
        {
            Dictionary<String, object> searchParameters = args.Argument as Dictionary<String, object>;
            GUIProjectDocument document = searchParameters["document"] as GUIProjectDocument;
            Dictionary<string, string> searchOptions = searchParameters["search_options"] as Dictionary<string, string>;

            RunOnUIThread<bool>.Run(application,
                new UIMethod<bool>(delegate_SubmitAllPeakListsFromOtherThread),
                new object[] { document, searchOptions });
        }

        /// <summary>
        /// Searches each project of an independent multifile document as soon as its peak lists
        /// exist. Passes repeat until every project is done, or the worker is cancelled or errors.
        /// A project already matching a search is reused. When every project has a result, one
        /// overall search is built from them, added to the manager and returned.
        /// </summary>
        internal void DoWork_SubmitAllPeakListsAsAvailableIM(Worker sender, DoWorkEventArgs args)
        {
            Dictionary<String, object> searchParameters = args.Argument as Dictionary<String, object>;
            GUIProjectDocument document = searchParameters["document"] as GUIProjectDocument;
            IProjectManager manager = document.ProjectManager;

            Dictionary<String, String> searchOptions = (searchParameters["search_options"]) as Dictionary<String, String>;

            // autosave is optional in the argument dictionary and defaults to false when absent.
            bool autoSave = searchParameters.ContainsKey("autosave")
                ? (bool) searchParameters["autosave"]
                : false;

            // searchProjDone holds the 1-based numbers of projects already handled. searchList
            // holds, per project, the project number, status id, task id, first result file (empty
            // when there is none) and percolator file.
            HashSet<int> searchProjDone = new HashSet<int>();
            Dictionary<int, Tuple<int, int, String, String, String>> searchList = new Dictionary<int, Tuple<int, int, String, String, string>>();

            bool isDone = false;
            // Each project adds an equal integer share of progress. With 3 projects perc is 33, so
            // the bar ends at 99 rather than 100.
            short perc = (short)(100.0 / document.ProjectManager.GetNumberOfProjects());
            short currPerc = 0;

            while (!isDone)
            {
                bool isSearchingLeft = false;
                sender.SetProgressMetaData(DynamicFieldNames.COMPLETEDSEARCHES, searchProjDone.Count.ToString());
                document.SetDynamicFieldValue(DynamicFieldNames.COMPLETEDSEARCHES, searchProjDone.Count);
                for (int proj = 1; proj <= document.ProjectManager.GetNumberOfProjects(); proj++)
                {

                    if (!searchProjDone.Contains(proj))
                    {
                        IProject subProj = document.ProjectManager.GetProject(proj);
                        // A project whose peak lists are not yet available is skipped this pass
                        // and retried on the next one.
                        if (subProj.HasPeaklists)
                        {
                            application.LogMessage(
                                "Project " + subProj.Title + " has peaklists",
                                ms_loggingmonitor.Level_e.ms_loginfo_);
                            if (subProj.GetSubSearchesCount() > 0)
                            {
                                application.LogMessage(
                                    "Project " + subProj.Title + " has " + subProj.GetSubSearchesCount() + " searches",
                                    ms_loggingmonitor.Level_e.ms_loginfo_);
                            }
                            else
                            {
                                application.LogMessage(
                                    "Project has no searches",
                                    ms_loggingmonitor.Level_e.ms_loginfo_);
                            }
                            if (subProj.GetSubSearchesCount() > 0)
                            {
                                Search search = null;

                                if (subProj.TryFindMatchingSearch(searchOptions, out search))
                                {
                                    searchProjDone.Add(proj);
                                    searchList[proj] = new Tuple<int, int, string, string, string>(proj, search.Statuses.First().getId(), search.TaskId,
                                        search.GetResultFile(1) != null ? search.GetResultFile(1) : String.Empty,
                                        search.GetPercolatorFile());
                                    currPerc += perc;

                                    sender.SetProgressMetaData(DynamicFieldNames.COMPLETEDSEARCHES, searchProjDone.Count.ToString());
                                    sender.UpdateProgress(proj, 100, currPerc, false, "Completed search " + proj + "/" + document.ProjectManager.GetNumberOfProjects(), ProgressStatus.Continue);
                                    continue;
                                }
                            }
                            isSearchingLeft = true;
                            String peaklistFile = null;

                            // The MGF export runs through RunOnUIThread. A blank returned path is
                            // treated as an export failure for this project.
                            peaklistFile = RunOnUIThread<string>.Run(application,
                                new UIMethod<string>(application.PeakListsManager.ExportPeakListsMGF),
                                new object[] { document, subProj, true });

                            if (!peaklistFile.IsNullOrWhiteSpace())
                            {
                                searchProjDone.Add(proj);

                                MascotSearchClient searchClient = new MascotSearchClient(manager);
                                searchClient.SearchSubmitted += SearchClient_SearchSubmitted;
                                searchClient.SearchCompleted += SearchClient_SearchCompleted;
                                searchClients.Add(document, searchClient);

                                // The sqfile option is overwritten in the shared searchOptions
                                // dictionary with the file name of the project's first source. The
                                // caller's dictionary and the final overall search see the last
                                // value written.
                                searchOptions[SearchMimeNames_e.sqfile.ToString()] = Path.GetFileName(subProj.Sources.First().Path);

                                MascotSearchArguments searchArgs = new MascotSearchArguments(
                                                peaklistFile, 
                                                searchOptions, 
                                                manager
                                            );

                                DoWorkEventArgs subSearchArgs = new DoWorkEventArgs(
                                    new Tuple<int, MascotSearchArguments>(proj, searchArgs));

                                try
                                {
                                    // The search runs synchronously on this worker thread. The
                                    // client is dropped from searchClients right afterwards, even
                                    // if the call throws.
                                    searchClient.DoWork_SubmitSingleSearch(sender, subSearchArgs);
                                }
                                finally
                                {
                                    searchClients.RemoveValue(document, searchClient);
                                }

                                if (sender.Error == 0 && !sender.IsCancelled)
                                {
                                    // The submission's result tuple is expected in
                                    // subSearchArgs.Result, in the same five-field layout used for
                                    // reused searches.
                                    searchList[proj] = subSearchArgs.Result as Tuple<int, int, String, String, String>;

                                    currPerc += perc;
                                    sender.SetProgressMetaData(DynamicFieldNames.COMPLETEDSEARCHES, searchProjDone.Count.ToString());
                                    document.SetDynamicFieldValue(DynamicFieldNames.COMPLETEDSEARCHES, searchProjDone.Count);
                                    sender.UpdateProgress(proj, 100, currPerc, false, "Completed search " + proj + "/" + document.ProjectManager.GetNumberOfProjects(), ProgressStatus.Continue);

                                    // With autosave, the new sub-search is saved against its
                                    // project straight away, using its task id, first result file,
                                    // status id and percolator file.
                                    if (autoSave)
                                    {
                                        NewSearchDetails searchDetails = new NewSearchDetails(
                                            document.ProjectManager,
                                            new List<string> { 
                                                searchList[proj].Item3
                                            },
                                            new List<string> { 
                                                searchList[proj].Item4
                                            },
                                            new List<string> { 
                                                searchList[proj].Item5
                                            },
                                            null);
                                        NewSearchDetails subSearchResult = new NewSearchDetails(
                                            document.ProjectManager,
                                            searchList[proj].Item3,
                                            searchDetails.ResultFiles[0],
                                            searchList[proj].Item2,
                                            searchList[proj].Item5);
                                        document.ProjectManager.Multiproject.AutoSaveSubSearch(proj, subSearchResult, false);
                                    }

                                }
                                else
                                {
                                    // A cancelled worker marks the DoWork arguments cancelled. Any
                                    // other error leaves the worker's error in place, and both end
                                    // the method without building an overall search.
                                    if (sender.IsCancelled)
                                    {
                                        args.Cancel = true;
                                    }

                                    return;
                                }
                            }
                            else
                            {
                                // A failed export sets the worker's error with the project's title
                                // and stops the whole run.
                                sender.SetError((int)ErrorCodes_e.IDS_HARVESTEREXPORTPEAKLISTS, 
                                    ErrorCodes_e.IDS_HARVESTEREXPORTPEAKLISTS.GetErrorString(subProj.Title));
                                return;
                            }
                            if (sender.IsCancelled || sender.Error != 0)
                            {
                                break;
                            }
                        }
                    }
                }
                sender.SetJobInfo("");

                if (searchProjDone.Count == document.ProjectManager.GetNumberOfProjects())
                {
                    isDone = true;
                }

                if (sender.IsCancelled)
                {
                    isDone = true;
                }
                if (sender.Error != 0)
                {
                    isDone = true;
                }

                // A pass that submitted nothing waits half a second before polling again, so
                // projects still waiting for peak lists do not spin the thread.
                if (!isSearchingLeft && !isDone)
                {
                    Thread.Sleep(500);
                }
            }

            // The overall search is built only when every project has an entry. The lists follow
            // project order 1 to N, matching the per-project tuples.
            if (searchList.Count == document.ProjectManager.GetNumberOfProjects())
            {
                List<String> srchTasks = new List<String>();
                List<String> resultFiles = new List<string>();
                List<String> percolatorFiles = new List<string>();

                for (int proj = 1; proj <= document.ProjectManager.GetNumberOfProjects(); proj++)
                {
                    srchTasks.Add(searchList[proj].Item3);
                    resultFiles.Add(searchList[proj].Item4);
                    percolatorFiles.Add(searchList[proj].Item5);
                }

                NewSearchDetails overallSearch = new NewSearchDetails(
                                    document.ProjectManager,
                                    srchTasks,
                                    resultFiles,
                                    percolatorFiles,
                                    searchOptions);

                overallSearch.ProjectManager.AddNewSearch(overallSearch, true);

                args.Result = overallSearch;
            }
        }

        /// <summary>
        /// Reports the worker's own error message when the completed work raised an exception.
        /// </summary>
        internal void DoWork_SearchPeakListsAsAvailableIMCompleted(Worker sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Error != null)
            {
                application.ReportError(sender.ErrorMessage);
            }
        }

        /// <summary>
        /// Adapter for RunOnUIThread; it always returns true, whatever SubmitAllPeakLists did.
        /// </summary>
        private bool delegate_SubmitAllPeakListsFromOtherThread(params Object[] parameters)
        {
            GUIProjectDocument document = parameters[0] as GUIProjectDocument;
            Dictionary<string, string> searchOptions = parameters[1] as Dictionary<string, string>;
            SubmitAllPeakLists(searchOptions, document);
            return true;
        }

        /// <summary>
        /// Loads the Search passed as the argument on the UI thread: directly when already there,
        /// otherwise through RunOnUIThread. The load is timed. A failed load copies the search's
        /// last error onto the worker.
        /// </summary>
        internal void DoWork_LoadSearchResult(Worker sender, DoWorkEventArgs args)
        {
            Boolean workCompletedSuccessfully = false;

            using (new TaskTimer("Loading search result"))
            {
                if (GUIUtils.IsUIThread)
                {
                    workCompletedSuccessfully = LoadSearch_UIMethod(sender, args);
                }
                else
                {
                    workCompletedSuccessfully = RunOnUIThread<bool>.Run(application, new UIMethod<bool>(LoadSearch_UIMethod), new object[] { sender, args });
                }
            }

            if (!workCompletedSuccessfully)
            {
                sender.SetError((args.Argument as Search).getLastError(), (args.Argument as Search).getLastErrorString());
            }
        }

        /// <summary>
        /// Loads the search on the worker's own thread without switching to the UI thread.
        /// </summary>
        internal void DoWork_LoadSearchResultsDoNotWait(Worker sender, DoWorkEventArgs args)
        {
            loadSearchResult(sender, args);
        }
    
        /// <summary>
        /// Loads the Search in args.Argument under a busy lock with progress redirected to the
        /// worker's job. The quantitation flag comes from the search's ISLOADQUANT field,
        /// defaulting to false. Result is set to the same Search on success, on an invalid load and
        /// after an exception, so completion handlers can inspect it.
        /// </summary>
        private void loadSearchResult(Worker sender, DoWorkEventArgs args)
        {
            using (new ApplicationBusyLock())
            {
                using (PurifierRedirectingProgressWrapper progress = new PurifierRedirectingProgressWrapper(sender.ProgressJobId))
                {
                    Boolean isLoadQuant = (args.Argument as Search).IsDynamicFieldPresent(DynamicFieldNames.ISLOADQUANT)
                        ? (args.Argument as Search).GetDynamicFieldValue<Boolean>(DynamicFieldNames.ISLOADQUANT) : false;

                    progress.SetJobInfo(String.Format(resources.Purifier.IDS_OPENING, (args.Argument as Search).GetTitle()));

                    bool newQuant = false;
                    try
                    {
                        (args.Argument as Search).Load(out newQuant, isLoadQuant);
                        if (!(args.Argument as Search).IsValid)
                        {
                            sender.SetError((args.Argument as Search).getLastError(), (args.Argument as Search).getLastErrorString());
                        }
                        args.Result = args.Argument;
                    }
                    catch (Exception mde)
                    {
                        // Any exception is turned into a PurifierApiInternalException, and its
                        // code and message become the worker's error instead of propagating.
                        PurifierApiInternalException pae = mde.ToPurifierException();
                        sender.SetError((int)pae.ErrorCode, pae.Message);
                        args.Result = args.Argument;
                    }
                }
            }
        }

        /// <summary>
        /// Runs loadSearchResult under a wait cursor and returns whether the search ended up
        /// loaded. The worker and DoWork arguments arrive as positional parameters from
        /// RunOnUIThread.
        /// </summary>
        internal bool LoadSearch_UIMethod(params Object[] arguments)
        {
            Worker worker = arguments[0] as Worker;
            DoWorkEventArgs startupArgs = arguments[1] as DoWorkEventArgs;

            // requires only search single threading
            using (new WaitCursor())
            {
                loadSearchResult(worker, startupArgs);
            }
            return (startupArgs.Argument as Search).Loaded;
        }

        /// <summary>
        /// A load counts as successful only without an exception, without cancellation, with a
        /// valid result and with the search loaded. An invalid result has its errors reported and
        /// then cleared.
        /// </summary>
        internal void Worker_LoadSearchResultCompleted(Worker sender, RunWorkerCompletedEventArgs args)
        {
            bool searchresultcompletedsuccessfully = true;
            if (args.Error != null)
            {
                searchresultcompletedsuccessfully = false;
                PurifierGUISettings.PurifierApplication.ReportException(args.Error, ms_loggingmonitor.Source_e.ms_fatal_exception_);
            }
            else if (args.Cancelled)
            {
                searchresultcompletedsuccessfully = false;
            }
            else if (args.Result != null && args.Result is Search && !(args.Result as Search).IsValid)
            {
                searchresultcompletedsuccessfully = false;
                PurifierGUISettings.PurifierApplication.ReportError(args.Result as ErrorHandler, false);
                (args.Result as ErrorHandler).clearAllErrors();
            }
            else if (!(args.Result as Search).Loaded)
            {
                searchresultcompletedsuccessfully = false;
            }

            // The progress job is marked done at 100 on every path, including failures, so the
            // progress display always closes.
            PurifierProgressPump.GetDefaultProgressPump().UpdateProgress(sender.ProgressJobId, 1, 100, 100, false, "", ProgressStatus.Done);

            if (searchresultcompletedsuccessfully)
            {
                // The proteins tree is filled through RunOnUIThread, and only for a successful
                // load.
                RunOnUIThread<bool>.Run(application, new UIMethod<bool>(doPopulateProteinsTree), new object[] { args });
            }
        }

        /// <summary>
        /// Disables the application while the proteins tree is filled and re-enables it in finally.
        /// It checks the completion arguments again before using the Search result and always
        /// returns true.
        /// </summary>
        private bool doPopulateProteinsTree(params Object[] arguments)
        {
            RunWorkerCompletedEventArgs args = arguments[0] as RunWorkerCompletedEventArgs;
            try
            {
                application.SetIsEnabled(false);
                if (args.Error == null
                    && !args.Cancelled
                    && args.Result != null
                    && args.Result is Search)
                {
                    application.GetProjectDocument((args.Result as Search).ProjectManager).PopulateProteinsTree(args.Result as Search);
                }
            }
            finally
            {
                application.SetIsEnabled(true);
            }

            return true;
        }

        /// <summary>
        /// Makes the search results panel visible, unless it is collapsed or closed, and processes
        /// pending window work. SubmitAllPeakLists runs it through InvokeOnUIThread.
        /// </summary>
        void openresults_changefocus()
        {
            if (application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility != Visibility.Collapsed
                && !application.ExplorerTreesManager.SearchResultsTreeBindingHelper.Panel.IsClosed)
            {
                application.ExplorerTreesManager.SearchResultsTreeBindingHelper.PanelVisibility = Visibility.Visible;
                application.ApplicationMainWindow.ProcessUITasks();
            }
        }

        #endregion Private Methods
    }
}
