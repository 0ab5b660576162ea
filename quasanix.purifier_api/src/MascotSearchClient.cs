/*
 * Runs search jobs against a remote search server for a background Worker. It submits peak list
 * files as multipart requests, polls each task's status until it ends and, in search toolbox mode,
 * downloads the result and percolator files into temporary files that become NewSearchDetails on
 * the project manager. Each DoWork_ entry point first copies the worker's cancel state into
 * Cancelled and hooks PropertyChanged, so later cancel requests reach the polling loop.
 * DoWork_SubmitSearch loops over the files and calls DoWork_SubmitSingleSearch, which calls
 * submitSearch, MonitorSearchProgress and the download helpers in that order. Task ids seen by the
 * instance are collected in taskIds_, which KillSearch checks, and temporary peak list paths build
 * up in tempFiles_ until the completion handler deletes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Events;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.web;
using PurifierApiExtensionMethods;
using Worker = quasanix.purifier_api.tasks.Worker;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Resources = quasanix.purifier_api.resources.PurifierRes;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;

namespace quasanix.purifier_api
{
    public class MascotSearchClient
    {

        /// <summary>
        /// Raised from DoWork_SubmitSingleSearch once the server has returned a task id and the
        /// project's search status list has accepted an entry for it. This happens before any
        /// polling, so listeners learn the task id while the search is still queued or running.
        /// </summary>
        public event MascotSearchSubmittedEventHandler SearchSubmitted;
        /// <summary>
        /// Raised when a task's monitoring ends, and also for each missing file in a multi-file
        /// submission. The fourth argument is false only on the monitoring-failure paths. On the
        /// normal completion path the fifth argument says whether this was the last file, or the
        /// only one.
        /// </summary>
        public event MascotSearchCompletedEventHandler SearchCompleted;

        /// <summary>
        /// Assigned by the constructors. DoWork_DownloadExistingResult replaces it with the project
        /// manager's server before any server call, so later calls on the same instance also go to
        /// that server.
        /// </summary>
        private MascotServer server_ = null;
        /// <summary>
        /// The id most recently added by addTaskId. It is updated only when the id was not already
        /// known. KillSearch compares against it to decide whether the running poll loop should be
        /// told to abort.
        /// </summary>
        private string taskId_ = null;
        /// <summary>
        /// Paths of peak list files handed to submission. It is created lazily and reset to null
        /// after tidy-up, so the next run starts with an empty set. The set keeps a file that
        /// appears again in a later submission from being listed twice.
        /// </summary>
        private HashSet<string> tempFiles_ = null;
        /// <summary>
        /// Every task id this instance has submitted, reconnected to or downloaded. It is created
        /// lazily and never cleared here. KillSearch refuses any id that is not in this list.
        /// </summary>
        private List<string> taskIds_ = null;

        /// <summary>
        /// Guards writes to killSearch_ through IsKillCurrentSearch. It is created in msInitialise,
        /// so both constructors provide it before the setter can run.
        /// </summary>
        private object lock_ = null;
        /// <summary>
        /// Abort request for the task being polled. KillSearch sets it, and so does the Cancelled
        /// setter in memory-efficient multifile mode. MonitorSearchProgress consumes it and resets
        /// it to false.
        /// </summary>
        private bool killSearch_ = false;
        private bool cancelled_ = false;
        /// <summary>
        /// Form field name sent in the submission body for parallel projects. Its value is the bare
        /// file name of the peak list being uploaded.
        /// </summary>
        internal const string DistillerIntermediateFile = "_DISTILLER_INTERMEDIATE_FILE";

        /// <summary>
        /// When true, DoWork_SubmitSearch calls WriteMGFHeaders on all peak list files before the
        /// first submission.
        /// </summary>
        private bool writeMgfHeadersBeforeSearch_ = false;

        /// <summary>
        /// Exposes taskId_. It is null until addTaskId records a first id, and afterwards it holds
        /// the latest new id, not necessarily the one most recently passed in.
        /// </summary>
        public string CurrentTaskId
        {
            get
            {
                return taskId_;
            }
        }
        /// <summary>
        /// The setter writes only under lock_ and only when the value actually changes. The getter
        /// reads the field directly, because the poll loop checks it once per second.
        /// </summary>
        private bool IsKillCurrentSearch
        {
            get
            {
                return killSearch_;
            }
            set
            {
                lock (lock_)
                {
                    if (killSearch_ != value)
                    {
                        killSearch_ = value;
                    }
                }
            }
        }
        /// <summary>
        /// The setter acts only on a change of value. When the value turns true and
        /// isMemoryEfficientMultifile is exactly true, it also raises the kill flag so
        /// MonitorSearchProgress aborts the server task. When the value turns false again, the kill
        /// flag is left as it is.
        /// </summary>
        private bool Cancelled
        {
            get
            {
                return cancelled_;
            }
            set
            {
                if (cancelled_ != value)
                {
                    cancelled_ = value;

                    if (Cancelled)
                    {
                        if (isMemoryEfficientMultifile == true)
                        {
                            IsKillCurrentSearch = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Null when the client was built from a MascotServer alone. Every test uses == true, so
        /// null behaves like false and cancellation then never raises the kill flag.
        /// </summary>
        private bool? isMemoryEfficientMultifile { get; set; }

        /// <summary>
        /// Leaves isMemoryEfficientMultifile null, so cancelling a search built this way stops
        /// polling without killing the server task.
        /// </summary>
        public MascotSearchClient(MascotServer server)
        {
            msInitialise(server);
        }

        /// <summary>
        /// Also records whether the manager runs independent multifile projects. This turns on the
        /// kill-on-cancel behaviour in Cancelled and in MonitorSearchProgress.
        /// </summary>
        public MascotSearchClient(IProjectManager manager)
        {
            msInitialise(manager.MascotServer);
            isMemoryEfficientMultifile = manager.IsIndependentMultifile;
        }

        /// <summary>
        /// Shared setup for both constructors. lock_ must exist before IsKillCurrentSearch is first
        /// written.
        /// </summary>
        private void msInitialise(MascotServer server)
        {
            server_ = server;
            lock_ = new object();
        }

        /// <summary>
        /// Re-attaches to an existing task and brings its results into the project. args.Argument
        /// must be a Dictionary holding "taskId" and "projectmanager". args.Result becomes true on
        /// success and false on any reported error. It is left unset when the run is cancelled, and
        /// also when an existing search reloaded itself. Independent multifile managers are
        /// rejected with ERR_OPERATION_NOT_SUPPORTED.
        /// </summary>
        public void DoWork_DownloadExistingResult(Worker sender, DoWorkEventArgs args)
        {
            Cancelled = sender.IsCancelled;
            // Removing the handler before adding it keeps exactly one subscription when the same
            // worker and client run several DoWork methods.
            sender.PropertyChanged -= worker_PropertyChanged;
            sender.PropertyChanged += worker_PropertyChanged;

            Dictionary<string, object> inargs = (args.Argument as Dictionary<string, object>);
            string taskid = inargs["taskId"] as string;
            IProjectManager projectManager = inargs["projectmanager"] as IProjectManager;

            ErrorCodes_e.LOG_DOWNLOADING_SEARCH.LogMessage(ms_loggingmonitor.Source_e.matrix_messenger, taskid);
            server_ = projectManager.MascotServer;

            List<string> taskIds = new List<string>();
            List<string> peaklistFiles = new List<string>();
            List<string> popFiles = new List<string>();
            List<int> searchids = new List<int>();

            taskIds.Add(taskid);
            // Registering the id lets KillSearch act on it while this download is being monitored.
            addTaskId(taskid);
            if (!projectManager.IsIndependentMultifile)
            {
                PurifierSearchStatus search = projectManager.GetSearchStatus(taskid);

                if (search != null)
                {
                    searchids.Add(search.getId());
                    // GetClientSearch returns null when login fails. If the connection is still
                    // valid in that case, MonitorSearchProgress receives null, records
                    // ERR_INVALID_PARAMETER_VALUE and returns false, so the error path below
                    // reports it.
                    ms_http_client_search clientsearch = GetClientSearch(taskid);

                    if (clientsearch == null && !server_.Connection.IsValid)
                    {
                        args.Result = false;
                        sender.SetError(server_.Connection.ErrorCode, server_.Connection.ErrorMessage);
                        return;
                    }

                    ms_http_helper_progress progress = new ms_http_helper_progress();
                    ErrorHandler handler = new ErrorHandlerImpl();
                    // MonitorSearchProgress blocks until the task ends. It returns true for DONE
                    // or a cancel, and false for a status-call failure, a server ERROR or
                    // CONTROLLER_ERROR, a kill, or a null search.
                    if (!MonitorSearchProgress(clientsearch, progress, handler))
                    {

                        if (clientsearch != null)
                        {
                            search.UpdateSearchStatus(clientsearch, server_);
                        }
                        sender.SetError(handler.getLastError(), handler.getLastErrorString());
                        args.Result = false;
                        return;
                    }

                    // A cancelled run returns without touching args.Result or the search status.
                    if (Cancelled)
                    {
                        return;
                    }

                    search.UpdateSearchStatus(clientsearch, server_);

                    // In toolbox mode the stored search is loaded first. Result and percolator
                    // files are downloaded only when no usable local copy can be loaded.
                    if (PurifierApiEnvironment.IsSearchToolbox)
                    {
                        var s = projectManager.GetSearch(taskid);
                        bool loadFailed = false;
                        if (s != null)
                        {
                            bool reloaded = false;
                            s.Load(out reloaded, true);
                            if (!s.isValid() || !s.Loaded)
                            {
                                loadFailed = true;
                            }
                            // When Load reports that the search was reloaded, progress is closed
                            // as Cancelled and nothing is downloaded or replaced.
                            if (reloaded)
                            {
                                sender.UpdateProgress(1, 0, 0, true, string.Empty, ProgressStatus.Cancelled);
                                return;
                            }
                        }
                        else
                        {
                            loadFailed = true;
                        }

                        if (sender.IsCancelled)
                        {
                            return;
                        }

                        if (loadFailed)
                        {
                            sender.UpdateProgressIndeterminate(TaskNames.TASK_DOWNLOADRESULTFILE.ToResourceMessage(), ProgressStatus.Running);

                            string tempfile = projectManager.GetTempFileName();

                            // A failed result download aborts with false before the percolator
                            // step. A failed percolator download only leaves popFiles empty.
                            if (!DownloadResults(tempfile, clientsearch, handler))
                            {
                                sender.SetError(handler.getLastError(), handler.getLastErrorString());
                                args.Result = false;
                                return;
                            }
                            else
                            {
                                peaklistFiles.Add(tempfile);
                            }

                            string popFile = projectManager.GetTempFileName();
                            if (DownloadPercolatorFiles(popFile, clientsearch, handler))
                            {
                                // DownloadPercolatorFiles is called here with its default
                                // addErrorIfNotAvailable of false, so it returns true even when
                                // the server sent only the "no POP files" marker. This first-line
                                // check is what throws that marker file away.
                                if (File.ReadLines(popFile).First().StartsWith(popFilesDontExistText_))
                                {
                                    File.Delete(popFile);
                                }
                                else
                                {
                                    popFiles.Add(popFile);
                                }
                            }

                            NewSearchDetails searchDetails = new NewSearchDetails(projectManager, taskIds, peaklistFiles, popFiles);
                            // searchids holds the single status id read above, so index 0 is
                            // always present on this path.
                            searchDetails.SearchId = searchids[0];

                            // An existing search is unloaded and cleared, and then takes the fresh
                            // details. With no search registered for the task id, a new one is
                            // added instead.
                            if (s != null)
                            {
                                s.Unload(false);
                                s.clearAllErrors();
                                s.NewSearchDetails = searchDetails;
                            }
                            else
                            {
                                projectManager.AddNewSearch(searchDetails, true);
                            }
                        }
                    }
                    else
                    {
                        // Outside toolbox mode nothing is downloaded. A search with empty file
                        // lists is registered only when the project does not already hold one for
                        // this task.
                        if (clientsearch != null && clientsearch.isValid())
                        {
                            if (projectManager.GetSearch(taskid) == null)
                            {
                                NewSearchDetails searchDetails = new NewSearchDetails(projectManager, taskIds, peaklistFiles, popFiles);
                                searchDetails.SearchId = searchids[0];
                                projectManager.AddNewSearch(searchDetails, true);
                            }
                        }
                        else
                        {
                            if (clientsearch != null)
                            {
                                // An invalid client search reports the parser's last error. A null
                                // client search sets no error text, only a false result.
                                sender.SetError((int)ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, (ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR.GetErrorString(clientsearch.getLastErrorString(), clientsearch.getLastError())));
                            }
                            args.Result = false;
                            return;
                        }
                    }
                }
                else
                {
                    args.Result = false;
                    // The task id has no search status in this project, so there is nothing to
                    // download.
                    sender.SetError((int)ErrorCodes_e.ERR_TASKID_NOT_ASSOCIATED, ErrorCodes_e.ERR_TASKID_NOT_ASSOCIATED.GetErrorString(taskid !=null ? taskid : ""));
                    return;
                }
            }
            else
            {
                args.Result = false;
                sender.SetError((int)ErrorCodes_e.ERR_OPERATION_NOT_SUPPORTED, "Downloading of results for independent multifile projects is not supported");
                return;
            }

            args.Result = true;
        }

        /// <summary>
        /// Deletes the temporary peak list files recorded during submission once the worker
        /// finishes. When the KeepTempFile registry value is 1 it returns at once, leaving both the
        /// files and tempFiles_ in place.
        /// </summary>
        public void RunWorkerCompleted_SearchCompletedTidyUpTempFiles(Worker sender, RunWorkerCompletedEventArgs args)
        {
            if (RegistryHelper.ReadInt("Settings", "KeepTempFile", 0, RegistryHelper.RegistryKey_e.Distiller) == 1)
            {
                return;
            }
            if (tempFiles_ != null)
            {
                foreach (string file in tempFiles_)
                {
                    if (!file.IsNullOrWhiteSpace())
                    {
                        // The deletion message is built and logged only when DEBUG3 is enabled for
                        // this source, which avoids the formatting cost otherwise.
                        if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.log_DEBUG3, ms_loggingmonitor.Source_e.matrix_messenger))
                        {
                            string msg = ErrorCodes_e.ERR_DEBUG3.GetErrorString(string.Format("Deleting temporary peak list file '{0}'", file), "PurifierAPI");
                            PurifierApiEnvironment.LoggingMonitor.LogMessage(
                                        msg,
                                        ms_loggingmonitor.Source_e.matrix_messenger,
                                        ms_loggingmonitor.Level_e.error,
                                        (int)ErrorCodes_e.ERR_DEBUG3);
                        }
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                    }
                }
                // Clearing the set means a second completion event, or the next run, cannot delete
                // the same paths again.
                tempFiles_ = null;
            }
        }

        /// <summary>
        /// Used when a submitted search needs to be reconnected to.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void DoWork_ReconnectToSubmittedSearch(Worker sender, DoWorkEventArgs args)
        {
            // The task id comes from SearchOptions["taskId"]. On success a reconnected search is
            // auto-saved. On a monitoring failure, Projects[0]'s status list records the error and
            // SearchCompleted reports failure.
            Cancelled = sender.IsCancelled;
            sender.PropertyChanged -= worker_PropertyChanged;
            sender.PropertyChanged += worker_PropertyChanged;

            MascotSearchArguments searchArguments = args.Argument as MascotSearchArguments;
            if (!searchArguments.ProjectManager.IsIndependentMultifile)
            {
                if (searchArguments.SearchOptions.ContainsKey("taskId"))
                {
                    string taskid = searchArguments.SearchOptions["taskId"];

                    List<string> taskIds = new List<string>();
                    List<string> peaklistFiles = new List<string>();
                    List<string> popFiles = new List<string>();
                    taskIds.Add(taskid);
                    addTaskId(taskid);

                    //report this taskid
                    sender.AddRunWorkerCompletedEventArgsParameters("taskid_1", taskid);

                    // Progress is reported as sub-task 1 of the worker's progress job, because a
                    // reconnect always covers a single task.
                    PurifierProgressIdHolder progressId = new PurifierProgressIdHolder(sender.ProgressJobId, 1);

                    ms_http_helper_progress progress = new ms_http_helper_progress();
                    ms_http_client_search clientsearch = GetClientSearch(taskid);

                    // Unlike DoWork_DownloadExistingResult, this overload passes the worker's
                    // progress pump, so queue and running percentages are shown to the user.
                    if (!MonitorSearchProgress(clientsearch, progress, searchArguments.ErrorHandler, sender.Progress, progressId))
                    {
                        //Also handle the going offline issue here
                        searchArguments.ProjectManager.Projects[0].PurifierSearchStatusList.UpdateSearchStatus(clientsearch, server_);
                        // The worker error comes from the same ErrorHandler that
                        // MonitorSearchProgress filled. It is also copied onto the stored search
                        // status so the status list shows why the task ended.
                        sender.SetError(searchArguments.ErrorHandler.getLastError(), searchArguments.ErrorHandler.getLastErrorString());
                        PurifierSearchStatus search = searchArguments.ProjectManager.Projects[0].PurifierSearchStatusList.getSearch(taskid);
                        if (search != null)
                        {
                            search.SetError(searchArguments.ErrorHandler.getLastError());
                            search.SetStatusMessage(searchArguments.ErrorHandler.getLastErrorString());
                        }

                        if (SearchCompleted != null)
                        {
                            SearchCompleted(this, new MascotSearchSubmittedEventArgs(searchArguments.ProjectManager, taskid, sender.ProgressJobId,
                                false, true));
                        }
                        return;
                    }

                    if (Cancelled)
                    {
                        return;
                    }

                    // The status entry is refreshed from the server before downloading, so it
                    // reflects the finished state even when the download then fails.
                    searchArguments.ProjectManager.Projects[0].PurifierSearchStatusList.UpdateSearchStatus(clientsearch, server_);

                    if (PurifierApiEnvironment.IsSearchToolbox)
                    {
                        sender.UpdateProgressIndeterminate("Downloading result files", ProgressStatus.Running);

                        string tempfile = searchArguments.ProjectManager.GetTempFileName();
                        // A failed result download sets the worker error but does not return. The
                        // percolator download is still attempted, and the auto-save below is
                        // skipped because sender.Error is non-zero.
                        if (!DownloadResults(tempfile, clientsearch, searchArguments.ErrorHandler))
                        {
                            sender.SetError(searchArguments.ErrorHandler.getLastError(), searchArguments.ErrorHandler.getLastErrorString());
                        }
                        else
                        {
                            peaklistFiles.Add(tempfile);
                        }

                        string popFile = searchArguments.ProjectManager.GetTempFileName();
                        if (DownloadPercolatorFiles(popFile, clientsearch, searchArguments.ErrorHandler))
                        {
                            if (File.ReadLines(popFile).First().StartsWith(popFilesDontExistText_))
                            {
                                File.Delete(popFile);
                            }
                            else
                            {
                                popFiles.Add(popFile);
                            }
                        }
                    }

                    // SearchCompleted is raised with success true before the error check, so
                    // listeners hear about completion even when the result download set an error.
                    if (SearchCompleted != null)
                    {
                        //Completed status. If the results were downloaded, then auto save
                        SearchCompleted(this, new MascotSearchSubmittedEventArgs(searchArguments.ProjectManager, taskid, sender.ProgressJobId,
                            true, true));
                    }

                    //Auto save new search
                    if (sender.Error == 0)
                    {
                        // The details take the task's status id from the project manager, and
                        // record the submitted options and WasReconnected for the saved search.
                        NewSearchDetails searchDetails = new NewSearchDetails(searchArguments.ProjectManager, taskIds, peaklistFiles, popFiles);
                        searchDetails.WasReconnected = true;
                        searchDetails.SubmittedSearchOptions = searchArguments.SearchOptions;
                        searchDetails.SearchId = searchArguments.ProjectManager.GetSearchStatus(taskid).getId();
                        searchArguments.ProjectManager.AddNewSearch(searchDetails, true);
                    }
                }
                else
                {
                    // Without a "taskId" option there is nothing to reconnect to. Only the worker
                    // error is set, and no event is raised.
                    sender.SetError((int)ErrorCodes_e.ERR_CANNOT_RECONNECT_TASKID, "Missing Taskid");
                    return;
                }
            }
            else
            {
                // Reconnection for independent multifile projects is rejected by throwing, not
                // through sender.SetError.
                throw new ArgumentException("Independent multifile submitted search reconnection");
            }
        }

        /// <summary>
        /// Returns false until some id has been recorded, because taskIds_ starts out null.
        /// </summary>
        public bool IsTaskIdAssociated(string taskid)
        {
            return taskIds_ != null && taskIds_.Contains(taskid);
        }

        /// <summary>
        /// Submits every peak list file in order, one server task per file, and then registers the
        /// combined NewSearchDetails. args.Argument is either a MascotSearchArguments, which means
        /// no auto-save, or a Dictionary with "srchArgs" and "autosave". args.Result is set to the
        /// task id list only when no error occurred and the run was not cancelled.
        /// </summary>
        public void DoWork_SubmitSearch(Worker sender, DoWorkEventArgs args)
        {
            Cancelled = sender.IsCancelled;
            sender.PropertyChanged -= worker_PropertyChanged;
            sender.PropertyChanged += worker_PropertyChanged;

            MascotSearchArguments searchArguments = args.Argument is MascotSearchArguments ? (args.Argument as MascotSearchArguments) : ((args.Argument as Dictionary<string, object>)["srchArgs"] as MascotSearchArguments);
            bool autoSave = (args.Argument is MascotSearchArguments) ? false : (bool)(args.Argument as Dictionary<string, object>)["autosave"];
            // Per-file auto-save is switched off for independent multifile projects outside
            // toolbox mode, so only the final AddNewSearch registers those results.
            if (autoSave && searchArguments.ProjectManager.IsIndependentMultifile && !PurifierApiEnvironment.IsSearchToolbox)
            {
                autoSave = false;
            }

            List<string> peaklistFiles = searchArguments.PeakListFiles;
            
            if (tempFiles_ == null)
            {
                tempFiles_ = new HashSet<string>();
            }
            tempFiles_.AddAll(peaklistFiles);

            List<string> taskIds = new List<string>();
            List<string> peaklistFilesSearch = new List<string>();
            List<string> popFiles = new List<string>();
            List<int> searchids = new List<int>();

            if (writeMgfHeadersBeforeSearch_)
            {
                searchArguments.WriteMGFHeaders(peaklistFiles);
            }
            
            // Positions in taskIds, peaklistFilesSearch and popFiles follow file positions.
            // Missing files insert placeholders so that, for example, files [a, b (missing), c]
            // give task ids [t1, "b", t3].
            for (int i = 0; i < peaklistFiles.Count; i++)            
            {
                if (Cancelled)
                {
                    return;
                }

                // Only with more than one file is a missing path skipped in place. A single
                // missing file goes on to submission and fails there.
                if (peaklistFiles.Count > 1 && !File.Exists(peaklistFiles[i]))
                {
                    taskIds.Add(peaklistFiles[i]);
                    peaklistFilesSearch.Add(string.Empty);
                    popFiles.Add(string.Empty);

                    if (SearchCompleted != null)
                    {
                        SearchCompleted(this, new MascotSearchSubmittedEventArgs(searchArguments.ProjectManager, peaklistFiles[i], sender.ProgressJobId, true, i + 1 == peaklistFiles.Count));
                    }
                    continue;
                }

                // With several files, each submission gets a COM title from the first source of
                // project i + 1. A single file keeps any COM title it already has, and gets one
                // from project 1 only when none is set.
                if (peaklistFiles.Count > 1 || !searchArguments.SearchOptions.ContainsKey(SearchMimeNames_e.COM.ToString()))
                {
                    searchArguments.SearchOptions[SearchMimeNames_e.COM.ToString()] =
                                Path.GetFileName(searchArguments.ProjectManager.GetProject(i + 1).Sources.First().Path);
                }


                var srchargs = new MascotSearchArguments(peaklistFiles[i], searchArguments.SearchOptions, searchArguments.ProjectManager);
                // The index i + 1 is one-based, matching GetProject numbering and the "taskid_N"
                // completion parameters.
                var args2 = new DoWorkEventArgs(new Tuple<int, MascotSearchArguments>(i + 1, srchargs));

                // The progress job's sub-task count is raised to the file count before the first
                // submission, so MonitorSearchProgress scales each file to its share. For example,
                // with 4 files each file gets 25 percent.
                if (sender.Progress.GetProgressItemNumberOfSubTasks(sender.ProgressJobId) < peaklistFiles.Count)
                {
                    sender.Progress.SetProgressItemNumberOfSubTasks(sender.ProgressJobId, peaklistFiles.Count);
                }

                DoWork_SubmitSingleSearch(sender, args2);

                // The single-search Result tuple holds index, status id, task id, downloaded
                // result file and percolator file. The last two may be null outside toolbox mode
                // and are stored as empty strings.
                if (sender.Error == 0 && !sender.IsCancelled)
                {
                    Tuple<int, int, string, string, string> searchResults = args2.Result as Tuple<int, int, string, string, string>;
                    searchids.Add(searchResults.Item2);
                    taskIds.Add(searchResults.Item3);
                    if (!searchResults.Item4.IsNullOrWhiteSpace())
                    {
                        peaklistFilesSearch.Add(searchResults.Item4);
                    }
                    else
                    {
                        peaklistFilesSearch.Add(string.Empty);
                    }
                    if (!searchResults.Item5.IsNullOrWhiteSpace())
                    {
                        popFiles.Add(searchResults.Item5);
                    }
                    else
                    {
                        popFiles.Add(string.Empty);
                    }

                    if (autoSave)
                    {
                        int autoSaveIndex = i + 1;
                        NewSearchDetails newSearchDetails = new NewSearchDetails(searchArguments.ProjectManager, new List<string>() { searchResults.Item3 }, new List<string>() { searchResults.Item4 }, new List<string>() { searchResults.Item5 });
                        // The second details object takes the result file path from the first
                        // one's ResultFiles[0]. It is handed to the multiproject as sub-search
                        // autoSaveIndex.
                        NewSearchDetails newSearchDetails2 = new NewSearchDetails(searchArguments.ProjectManager, searchResults.Item3, newSearchDetails.ResultFiles[0], searchResults.Item2, searchResults.Item5);
                        searchArguments.ProjectManager.Multiproject.AutoSaveSubSearch(autoSaveIndex, newSearchDetails2, false);
                    }
                }
                else
                {
                    // A cancel returns at once. Any other error breaks out, leaving later files
                    // unsubmitted, and the non-zero sender.Error also skips the final registration
                    // below.
                    if (sender.IsCancelled)
                    {
                        Cancelled = true;
                        return;
                    }

                    break;
                }
            }
            if (sender.Error == 0 && !sender.IsCancelled)
            {
                // Independent multifile results are added without a SearchId and not as a
                // single-project search. The master project is then auto-saved when auto-save is
                // on.
                if (searchArguments.ProjectManager.IsIndependentMultifile)
                {                    
                    NewSearchDetails newSearchDetails = new NewSearchDetails(searchArguments.ProjectManager, taskIds, peaklistFilesSearch, popFiles);
                    newSearchDetails.SubmittedSearchOptions = searchArguments.SearchOptions;
                    searchArguments.ProjectManager.AddNewSearch(newSearchDetails, false);

                    if (autoSave)
                    {
                        searchArguments.ProjectManager.Multiproject.AutoSaveMasterProject();
                    }
                    sender.AddRunWorkerCompletedEventArgsParameters("NewSearchDetails", newSearchDetails);
                }
                else
                {
                    NewSearchDetails newSearchDetails = new NewSearchDetails(searchArguments.ProjectManager, taskIds, peaklistFilesSearch, popFiles);
                    newSearchDetails.SubmittedSearchOptions = searchArguments.SearchOptions;
                    // For a standard project only the first file's status id is attached, because
                    // the combined details stand for one search.
                    newSearchDetails.SearchId = searchids[0];
                    searchArguments.ProjectManager.AddNewSearch(newSearchDetails, true);
                    sender.AddRunWorkerCompletedEventArgsParameters("NewSearchDetails", newSearchDetails);
                }
                args.Result = taskIds;
            }

        }

        /// <summary>
        /// Submits one peak list file, monitors its task and, in toolbox mode, downloads its
        /// results. args.Argument must be a Tuple of a one-based index and MascotSearchArguments.
        /// On success args.Result becomes Tuple(index, status id, task id, result file, percolator
        /// file). It is left unset whenever sender.Error is non-zero.
        /// </summary>
        public void DoWork_SubmitSingleSearch(Worker sender, DoWorkEventArgs args)
        {
            Cancelled = sender.IsCancelled;
            MascotSearchArguments searchArguments = null;
            sender.PropertyChanged -= worker_PropertyChanged;
            sender.PropertyChanged += worker_PropertyChanged;

            var peaklistFileSearchArgs = args.Argument as Tuple<int, MascotSearchArguments>;
            int index = peaklistFileSearchArgs.Item1;
            searchArguments = peaklistFileSearchArgs.Item2;

            List<string> peaklistFiles = searchArguments.PeakListFiles;

            if (tempFiles_ == null)
            {
                tempFiles_ = new HashSet<string>();
            }
            tempFiles_.AddAll(peaklistFiles);

            string peaklistFilename = null;
            string taskid = null;
            int searchid = -1;
            string popFile = null;

            // SearchOptions must already hold a COM entry here, because the dictionary indexer
            // throws when the key is absent. DoWork_SubmitSearch ensures that entry.
            sender.SetJobInfo(string.Format(Resources.IDS_MASCOT_SEARCH_JOBINFO, searchArguments.SearchOptions[SearchMimeNames_e.COM.ToString()]));
            sender.UpdateProgressIndeterminate(Resources.IDS_SUBMIT_MASCOTSEARCH, ProgressStatus.RunningHideCancel);

            if (Cancelled)
            {
                return;
            }

            ms_http_helper_progress progress;
            ms_http_client_search clientSearch;

            // A one-entry list submits its only file. Otherwise entry index - 1 is used. Parallel
            // projects pass the index as the project number for naming the upload, and all other
            // types pass 1.
            if (submitSearch(peaklistFiles.Count == 1 ? peaklistFiles[0] : peaklistFiles[index - 1], searchArguments, out progress, out clientSearch, searchArguments.ProjectManager.ProjectType == (QuantlibProject.PRJ_TYPE.PRJ_TYPE_PARALLEL) ? index : 1))
            {
                // The submission time is taken in UTC right after the server accepts the upload,
                // and is stored with the new status entry.
                DateTime submitted = DateTime.UtcNow;

                taskid = clientSearch.getSearchTaskID();
                // Each file's task id is published as "taskid_" plus its one-based index, for
                // example "taskid_2" for the second file.
                sender.AddRunWorkerCompletedEventArgsParameters("taskid_" + index, taskid);

                string matrix = searchArguments.SearchOptions.ContainsKey(SearchMimeNames_e.COM.ToString()) ? searchArguments.SearchOptions[SearchMimeNames_e.COM.ToString()] : "";

                string serverURL = server_.URL;

                // AddSearchStatus is retried with no delay until it accepts the entry. The
                // getSearch call that follows depends on the entry existing.
                do { } while (!searchArguments.ProjectManager.GetProject(index).PurifierSearchStatusList.AddSearchStatus(taskid, matrix, serverURL, submitted));

                searchid = searchArguments.ProjectManager.GetProject(index).PurifierSearchStatusList.getSearch(taskid).getId();

                if (SearchSubmitted != null)
                {
                    SearchSubmitted(this, new MascotSearchSubmittedEventArgs(searchArguments.ProjectManager, taskid, sender.ProgressJobId, true, true));
                }

                PurifierProgressIdHolder progressId = new PurifierProgressIdHolder(sender.ProgressJobId, index);


                // Polling reports into this file's slot of the worker's progress job, identified
                // by sender.ProgressJobId and index.
                if (!MonitorSearchProgress(clientSearch, progress, searchArguments.ErrorHandler, sender.Progress, progressId))
                {
                    //Also handle the going offline issue here
                    searchArguments.ProjectManager.GetProject(index).PurifierSearchStatusList.UpdateSearchStatus(clientSearch, server_);
                    sender.SetError(searchArguments.ErrorHandler.getLastError(), searchArguments.ErrorHandler.getLastErrorString());
                    PurifierSearchStatus search = searchArguments.ProjectManager.GetProject(index).PurifierSearchStatusList.getSearchById(searchid);
                    if (search != null)
                    {
                        search.SetError(searchArguments.ErrorHandler.getLastError());
                        search.SetStatusMessage(searchArguments.ErrorHandler.getLastErrorString());
                    }

                    if (SearchCompleted != null)
                    {
                        SearchCompleted(this, new MascotSearchSubmittedEventArgs(searchArguments.ProjectManager, taskid, sender.ProgressJobId,
                            false, true));
                    }
                    return;
                }

                // A cancelled task's status entry is marked for deletion, so the project does not
                // keep a search it never finished.
                if (Cancelled)
                {
                    PurifierSearchStatus search = searchArguments.ProjectManager.GetProject(index).PurifierSearchStatusList.getSearchById(searchid);
                    if (search != null)
                    {
                        search.SetDelete(true);
                    }
                    return;
                }

                searchArguments.ProjectManager.GetProject(index).PurifierSearchStatusList.UpdateSearchStatus(clientSearch, server_);

                if (PurifierApiEnvironment.IsSearchToolbox)
                {
                    // Any leftover error state on the client search is cleared. Otherwise
                    // DownloadResults would stop at its isValid check.
                    if (!clientSearch.isValid())
                    {
                        clientSearch.clearAllErrors();
                    }
                    sender.UpdateProgressIndeterminate("Downloading result files", ProgressStatus.Running);

                    string tempfile = searchArguments.ProjectManager.GetTempFileName();
                    string resultsFile;
                    // When the server names its result file, the download goes into the project
                    // cache as that name plus ".tmp". For example, a remote "F001.dat" becomes
                    // "F001.dat.tmp" in ProjectCachePath. The file is registered for deletion with
                    // the concrete ProjectManager if there is one, or with the environment
                    // otherwise.
                    if (clientSearch.getResultsFileName(out resultsFile))
                    {
                        tempfile = Path.Combine(searchArguments.ProjectManager.GetProject(index).ProjectCachePath, Path.GetFileName(resultsFile) + ".tmp");

                        if (searchArguments.ProjectManager is ProjectManager)
                        {
                            (searchArguments.ProjectManager as ProjectManager).TemporaryFiles.Add(tempfile);
                        }
                        else
                        {
                            PurifierApiEnvironment.RegisterTemporaryFileForDeletion(tempfile);
                        }
                    }

                    // A failed result download sets the worker error, which also suppresses
                    // args.Result at the end. The percolator download is still attempted.
                    if (!DownloadResults(tempfile, clientSearch, searchArguments.ErrorHandler))
                    {
                        sender.SetError(searchArguments.ErrorHandler.getLastError(), searchArguments.ErrorHandler.getLastErrorString());
                    }
                    else
                    {
                        peaklistFilename = tempfile;
                    }

                    string popFile2 = searchArguments.ProjectManager.GetTempFileName();
                    if (DownloadPercolatorFiles(popFile2, clientSearch, searchArguments.ErrorHandler))
                    {
                        if (File.ReadLines(popFile2).First().StartsWith(popFilesDontExistText_))
                        {
                            File.Delete(popFile2);
                        }
                        else
                        {
                            popFile = popFile2;
                        }
                    }
                }

                if (SearchCompleted != null)
                {
                    //Completed status. If the results were downloaded, then auto save
                    SearchCompleted(this, new MascotSearchSubmittedEventArgs(searchArguments.ProjectManager, taskid, sender.ProgressJobId,
                        true, index == peaklistFiles.Count || peaklistFiles.Count == 1));
                }

            }
            else
            {
                // The submission failed. The parser error is used when a client search object was
                // created, and a generic ERR_SEARCH_ERROR is used when login failed before one
                // existed.
                if (clientSearch != null)
                {
                    string error = (ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR.GetErrorString(clientSearch.getLastErrorString(), clientSearch.getLastError()));
                    sender.SetError((int)ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, error);
                }
                else
                {
                    sender.SetError((int)ErrorCodes_e.ERR_SEARCH_ERROR, ErrorCodes_e.ERR_SEARCH_ERROR.GetErrorString(ErrorCodes_e.ERR_FATAL));
                }
            }
            if (sender.Error == 0)
            {
                args.Result = new Tuple<int, int, string, string, string>(index, searchid, taskid, peaklistFilename, popFile);
            }
        }

        /// <summary>
        /// Logs in to the server on every call and wraps the session in a client search bound to
        /// the given task id. It returns null after logging ERR_FAILED_LOGIN_TO_MASCOT when login
        /// fails.
        /// </summary>
        public ms_http_client_search GetClientSearch(string taskId)
        {
            if (MascotConnection.Success(server_.LoginToServer()))
            {
                return new ms_http_client_search(server_.Connection.Session, taskId);
            }

            ms_loggingmonitor.getDefaultMonitor().logMessage(
                    ms_loggingmonitor.Level_e.error,
                    ms_loggingmonitor.Source_e.matrix_messenger,
                    (int)ErrorCodes_e.ERR_FAILED_LOGIN_TO_MASCOT,
                    "Failed to log into server " + server_.URL);
            return null;
        }

        /// <summary>
        /// Convenience overload that opens a fresh client search for the task id through
        /// GetClientSearch.
        /// </summary>
        internal bool DownloadResults(string filename, string taskId, ErrorHandler errorHandler)
        {
            return DownloadResults(filename, GetClientSearch(taskId), errorHandler);
        }


        /// <summary>
        /// Downloads a finished task's result file to filename and returns true on success. It
        /// first requires a valid client search with status DONE and a non-empty remote file name,
        /// recording a specific error for each failure. The transfer runs on a separate Task while
        /// this thread polls its progress every 200 ms and forwards cancel requests. Any exception
        /// is converted to PurifierApiInternalException, logged with its stack trace and reported
        /// as false.
        /// </summary>
        internal bool DownloadResults(string filename, ms_http_client_search search, ErrorHandler errorHandler)
        {
            try
            {
                if (!search.isValid())
                {
                    errorHandler.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, search.getLastErrorString(), search.getLastError());
                    return false;
                }

                using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, TaskNames.TASK_DOWNLOADRESULTFILE))
                {
                    progress.UpdateProgressIndeterminate("", ProgressStatus.Running);

                    int status;
                    int errNum;
                    if (search.getStatus(out status, out errNum))
                    {
                        // A task that is not DONE fails with an error matching its state:
                        // ERR_SEARCH_ERROR for ERROR, ERR_SEARCH_CONTROL_ERROR for
                        // CONTROLLER_ERROR, and ERR_SEARCH_NOT_COMPLETED for queued or running
                        // tasks.
                        if (status != (int)ms_http_client_search.SearchStatus.DONE)
                        {
                            if (status == (int)ms_http_client_search.SearchStatus.ERROR)
                            {
                                errorHandler.addError(ErrorCodes_e.ERR_SEARCH_ERROR, errNum);
                            }
                            else if (status == (int)ms_http_client_search.SearchStatus.CONTROLLER_ERROR)
                            {
                                errorHandler.addError(ErrorCodes_e.ERR_SEARCH_CONTROL_ERROR, errNum);
                            }
                            else
                            {
                                errorHandler.addError(ErrorCodes_e.ERR_SEARCH_NOT_COMPLETED);
                            }
                            return false;
                        }
                    }
                    else
                    {
                        errorHandler.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, search.getLastErrorString(), search.getLastError());
                        return false;
                    }
                    string remoteFileName;

                    if (!search.getResultsFileName(out remoteFileName) || string.IsNullOrWhiteSpace(remoteFileName))
                    {
                        errorHandler.addError(ErrorCodes_e.ERR_CANNOT_GET_RESULT_FILENAME, search.getSearchTaskID());
                        return false;
                    }

                    ErrorCodes_e.DB1_DOWNLOADING_REMOTE_FILE.LogMessage(ms_loggingmonitor.Source_e.matrix_messenger, remoteFileName, filename);

                    ms_http_helper_progress oProgress = new ms_http_helper_progress();

                    // Tries the download up to three times. Each failure increments attempts, and
                    // the third failure makes it 3, which exceeds 2, records ERR_DOWNLOAD_FAILED
                    // and returns false. The first two failures clear errors and wait one second.
                    Task<bool> task = new Task<bool>(() =>
                    {
                        bool downloaded = false;
                        int attempts = 0;
                        while (!downloaded)
                        {
                            if (search.downloadResultsFile(filename, oProgress))
                            {
                                return true;
                            }

                            attempts++;

                            if (attempts > 2)
                            {
                                errorHandler.addError(ErrorCodes_e.ERR_DOWNLOAD_FAILED, remoteFileName);
                                return false;
                            }

                            // Errors are cleared between attempts so the next downloadResultsFile
                            // call starts from a clean error state on the same client search.
                            search.clearAllErrors();
                            Thread.Sleep(1000);
                        }
                        return false;
                    }
                    );

                    string message = string.Format("{0} {1}", TaskNames.TASK_DOWNLOADRESULTFILE.ToResourceMessage(), remoteFileName);
                    progress.UpdateProgressIndeterminate(message, ProgressStatus.Running);
                    task.Start();

                    while (!task.IsCompleted)
                    {
                        if (progress.IsCancelRequested())
                        {
                            oProgress.setAbort();
                        }

                        // The proportion from the transfer is turned into a percentage. For
                        // example, 0.374 becomes 37 after the cast to short.
                        short percent = (short)(oProgress.getProportion() * 100);

                        progress.UpdateProgress(1, percent, percent, false,
                            message,
                            ProgressStatus.Running);
                        Thread.Sleep(200);
                    }
                    // A successful download whose client search still carries an error is cleared,
                    // so callers that test isValid afterwards continue.
                    if (task.Result && !search.isValid())
                    {
                        search.clearAllErrors();
                    }
                    return task.Result;
                }
            }
            catch (Exception ex)
            {
                PurifierApiInternalException exception = new PurifierApiInternalException(ex);
                errorHandler.addError(exception.ErrorCode, exception.Message);
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.error, ms_loggingmonitor.Source_e.matrix_messenger, (int)exception.ErrorCode, exception.Message);
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.error, ms_loggingmonitor.Source_e.matrix_messenger, (int)exception.ErrorCode, exception.StackTrace);
                return false;

            }
        }
        /// <summary>
        /// First line the server returns in place of percolator data when the task has none.
        /// Callers compare downloaded files against it.
        /// </summary>
        private static string popFilesDontExistText_ = "problem=POP files don't exist";

        /// <summary>
        /// This overload defaults addErrorIfNotAvailable to true, while the client-search overload
        /// defaults it to false. A missing-POP reply therefore counts as an error here unless the
        /// caller says otherwise.
        /// </summary>
        public bool DownloadPercolatorFiles(string filename, string taskid, ErrorHandler errorHandler, bool addErrorIfNotAvailable = true)
        {
            return DownloadPercolatorFiles(filename, GetClientSearch(taskid), errorHandler, addErrorIfNotAvailable);
        }

        /// <summary>
        /// Downloads a finished task's percolator file to filename. It runs the same validity and
        /// DONE checks as DownloadResults, and then transfers on a separate Task while polling
        /// every 100 ms. It returns true for a good file, and also for the missing-POP marker when
        /// addErrorIfNotAvailable is false. Callers must then inspect the first line themselves.
        /// </summary>
        public bool DownloadPercolatorFiles(string filename, ms_http_client_search search, ErrorHandler errorHandler, bool addErrorIfNotAvailable = false)
        {
            try
            {
                if (!search.isValid())
                {
                    errorHandler.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, search.getLastErrorString(), search.getLastError());
                    return false;
                }

                int status;
                int errNum;
                if (search.getStatus(out status, out errNum))
                {
                    if (status != (int)ms_http_client_search.SearchStatus.DONE)
                    {
                        if (status == (int)ms_http_client_search.SearchStatus.ERROR)
                        {
                            errorHandler.addError(ErrorCodes_e.ERR_SEARCH_ERROR, errNum);
                        }
                        else if (status == (int)ms_http_client_search.SearchStatus.CONTROLLER_ERROR)
                        {
                            errorHandler.addError(ErrorCodes_e.ERR_SEARCH_CONTROL_ERROR, errNum);
                        }
                        else
                        {
                            errorHandler.addError(ErrorCodes_e.ERR_SEARCH_NOT_COMPLETED);
                        }
                        return false;
                    }
                }
                else
                {
                    errorHandler.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, search.getLastErrorString(), search.getLastError());
                    return false;
                }

                ms_http_helper_progress oProgress = new ms_http_helper_progress();

                using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, TaskNames.TASK_DOWNLOADRESULTFILE))
                {
                    bool completed = false;

                    Task<bool> task = new Task<bool>(() =>
                {
                    return search.downloadPercolatorFile(filename, oProgress);
                }
                );

                    task.Start();

                    // The loop ends when the transfer reports itself complete or the Task has
                    // finished by any route. Until then a cancel request sets abort on the
                    // transfer and progress is updated once the transfer has started.
                    while (!completed)
                    {
                        if (oProgress.isComplete())
                        {
                            completed = true;
                        }
                        else if (oProgress.isStarted())
                        {
                            progress.UpdateProgress(1, (short)(oProgress.getProportion() * 100d), (short)(oProgress.getProportion() * 100d), false,
                                string.Empty, ProgressStatus.Running);
                        }

                        if (!completed && (task.IsCompleted || task.IsCanceled || task.IsFaulted))
                        {
                            completed = true;
                        }
                        else if (progress.IsCancelRequested())
                        {
                            oProgress.setAbort();
                        }

                        Thread.Sleep(100);
                    }
                    // When the loop ended because the transfer reported completion, the Task may
                    // still be finishing. It is waited on so that reading Result does not race the
                    // lambda.
                    if (!task.IsCompleted && !task.IsCanceled && !task.IsFaulted)
                    {
                        task.WaitForCompleted();
                    }

                    if (task.Result)
                    {
                        string line;
                        using (StreamReader streamReader = new StreamReader(filename))
                        {
                            line = streamReader.ReadLine() ?? "";
                        }

                        // Any "problem=" first line is an error, except the missing-POP marker
                        // when addErrorIfNotAvailable is false. That case returns true with the
                        // marker left in the file.
                        if (line.StartsWith("problem="))
                        {
                            if (!line.StartsWith(popFilesDontExistText_) || addErrorIfNotAvailable)
                            {
                                errorHandler.addError(ErrorCodes_e.ERR_DOWNLOAD_FAILED, line.Replace("problem=", ""));
                                return false;
                            }
                        }
                        return true;
                    }
                    // After a failed transfer that was not cancelled, the handler gets the
                    // parser's last error if it is already invalid, and otherwise
                    // ERR_PERCOLATOR_NOT_AVAILABLE for the task.
                    if (!progress.IsCancelRequested())
                    {
                        ErrorCodes_e.ERR_PERCOLATOR_NOT_AVAILABLE.LogMessage(ms_loggingmonitor.Source_e.matrix_messenger, search.getSearchTaskID());
                        if (!errorHandler.isValid())
                        {
                            errorHandler.addError(ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR, search.getLastErrorString(), search.getLastError());
                        }
                        else
                        {
                            errorHandler.addError(ErrorCodes_e.ERR_PERCOLATOR_NOT_AVAILABLE, search.getSearchTaskID());
                        }
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                PurifierApiInternalException exception = new PurifierApiInternalException(ex);
                errorHandler.addError(exception.ErrorCode, exception.Message);
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.error, ms_loggingmonitor.Source_e.matrix_messenger, (int)exception.ErrorCode, exception.Message);
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.error, ms_loggingmonitor.Source_e.matrix_messenger, (int)exception.ErrorCode, exception.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Builds the multipart text for a new search and uploads it through the server, returning
        /// true when the server accepts it. Options are written in the declared order of
        /// SearchMimeNames_e, followed by any extra keys and then the FILE part header. A
        /// background thread shows upload progress for the whole call. On success the new task id
        /// is added to taskIds_. The out values stay null if login fails.
        /// </summary>
        private bool submitSearch(string peaklistFilename, MascotSearchArguments srchArguments,
            out ms_http_helper_progress progress,
            out ms_http_client_search search,
            int projectIndex = 1)
        {
            long? progressId = null;
            bool uploadCompleted = false;
            Thread progressThread = null;
            Dictionary<string, string> searchArguments = srchArguments.SearchOptions;

            try
            {
                // A progress item of its own covers only the upload. The finally block completes
                // it whether the submission succeeds, fails or throws.
                progressId = PurifierProgressPump.GetDefaultProgressPump().AddProgressItem(1, Resources.IDS_SUBMIT_MASCOTSEARCH, true, false, true);     
                PurifierProgressPump.GetDefaultProgressPump().UpdateProgressIndeterminate(progressId.Value, "",
                    ProgressStatus.RunningHideCancel, -1);

                string thisBoundary = Resources.MASCOT_SEARCH_BOUNDARY;
                string contentType = "Content-Type: multipart/mixed; boundary=" + thisBoundary;
                string searchSpecifier = "Content-Disposition: form-data; name=\"{0}\"";
                string paramBoundaryFile = "Content-Disposition: form-data; name=\"FILE\"; filename=\"{0}\"";
                string trailingBoundary = "--" + thisBoundary + "--";

                progress = null;
                search = null;

                StringBuilder sbStart = new StringBuilder();
                HashSet<string> searchParamNames = new HashSet<string>();

                // When there is no peak list file, FILE is left out of the known names. A "FILE"
                // option key is then sent as an ordinary form field by the extra pass.
                if (!peaklistFilename.IsNullOrWhiteSpace())
                {
                    searchParamNames.Add("FILE");
                }

                string nl = "\r\n";

                foreach (string name in System.Enum.GetNames(typeof(SearchMimeNames_e)))
                {
                    if (searchArguments.ContainsKey(name))
                    {
                        // MODS, IT_MODS and DB may hold comma-separated lists. Each entry becomes
                        // its own form part with the same name, so a DB value of "A,B" produces
                        // two DB parts, "A" and "B".
                        if ((name.Equals(SearchMimeNames_e.MODS.ToString()) ||
                            name.Equals(SearchMimeNames_e.IT_MODS.ToString()) ||
                            name.Equals(SearchMimeNames_e.DB.ToString())) 
                            )
                        {
                            foreach (string fivalue in searchArguments[name].SplitCSV())
                            {
                                string value = fivalue;

                                // Entity text is turned back into angle brackets and then passed
                                // through RoverURLUnescape before being written as the part's
                                // value.
                                if (value.Contains("&gt;"))
                                {
                                    value = value.Replace("&gt;", ">");
                                }
                                if (value.Contains("&lt;"))
                                {
                                    value = value.Replace("&lt;", "<");
                                }
                                sbStart.AppendFormat("--{0}{1}", thisBoundary, nl);
                                sbStart.AppendFormat(searchSpecifier, name);
                                sbStart.Append(nl + nl);
                                sbStart.AppendFormat("{0}{1}", value.RoverURLUnescape(), nl);
                            }
                        }
                        else
                        {
                            if (name.Equals(SearchMimeNames_e.IT_MODS_STR.ToString()) ||
                                name.Equals(SearchMimeNames_e.MODS_STR.ToString()))
                            {
                                // For the *_STR options the entity replacement is written back
                                // into the SearchOptions dictionary itself. The caller's options
                                // keep the plain angle brackets after this call.
                                if (searchArguments[name].Contains("&gt;"))
                                {
                                    searchArguments[name] = searchArguments[name].Replace("&gt;", ">");
                                }

                                if (searchArguments[name].Contains("&lt;"))
                                {
                                    searchArguments[name] = searchArguments[name].Replace("&lt;", "<");
                                }
                            }
                            sbStart.AppendFormat("--{0}{1}", thisBoundary, nl);
                            sbStart.AppendFormat(searchSpecifier, name);
                            sbStart.Append(nl + nl);
                            sbStart.AppendFormat("{0}{1}", searchArguments[name], nl);
                        }
                    }
                    // Every enum name is marked as handled even when it is absent, so the extra
                    // pass below can never emit a key that matches a known name.
                    searchParamNames.Add(name);
                }

                // The extra pass runs when searchArguments holds any key that is not a known mime
                // name or FILE. Each such key is then added as a plain form-data part.
                if (searchArguments.Keys.Any(k => !searchParamNames.Contains(k))) //More than the filepath so need to check for
                {
                    foreach (var extra in searchArguments)
                    {
                        if (!searchParamNames.Contains(extra.Key))
                        {
                            string name = extra.Key;
                            sbStart.AppendFormat("--{0}{1}", thisBoundary, nl);
                            sbStart.AppendFormat(searchSpecifier, name);
                            sbStart.Append(nl + nl);
                            sbStart.AppendFormat("{0}{1}", extra.Value, nl);
                        }
                    }
                }

                // Parallel projects also send DistillerIntermediateFile with the peak list's bare
                // file name, ahead of the FILE part.
                if (!peaklistFilename.IsNullOrWhiteSpace())
                {
                    //Intermediate file
                    if (srchArguments.ProjectManager.ProjectType == (QuantlibProject.PRJ_TYPE.PRJ_TYPE_PARALLEL))
                    {
                        sbStart.AppendFormat("--{0}{1}", thisBoundary, nl);
                        sbStart.AppendFormat(searchSpecifier, DistillerIntermediateFile);
                        sbStart.Append(nl + nl);
                        sbStart.AppendFormat("{0}{1}", Path.GetFileName(peaklistFilename), nl);
                    }

                    sbStart.AppendFormat("--{0}{1}", thisBoundary, nl);
                    // The upload name falls back to "tempfile" only when there is no project
                    // manager. Otherwise it is the project title for DAT-to-MGF projects, or the
                    // source display name. A name containing a dot loses its last extension before
                    // ".temp.mgf" is added, so "sample.raw" becomes "sample.temp.mgf" and
                    // "a.b.raw" becomes "a.b.temp.mgf".
                    string fileName = "tempfile";
                    if (srchArguments.ProjectManager != null)
                    {
                        if (srchArguments.ProjectManager.ProjectType == (QuantlibProject.PRJ_TYPE.PRJ_TYPE_STANDARD_DAT_TO_MGF))
                        {
                            fileName = srchArguments.ProjectManager.Title;
                        }
                        else
                        {
                            fileName = srchArguments.ProjectManager.GetProject(projectIndex).GetProjectSourceDisplayName(projectIndex); 
                        }
                        if (fileName.IndexOf(".") > -1)
                        {
                            fileName = Path.GetFileNameWithoutExtension(fileName);
                        }
                        fileName += ".temp.mgf";
                    }
                    // The body text ends at the FILE part header. DoSubmitSearch receives the file
                    // path and the trailing boundary separately.
                    sbStart.AppendFormat(paramBoundaryFile, fileName);
                }

                sbStart.Append(nl + nl);
                // Login happens only after the body is built. A failure logs the login result's
                // enum name and returns false, with both out values still null.
                ms_http_client.LoginResultCode result = server_.LoginToServer();
                if (result != ms_http_client.LoginResultCode.LOGIN_OK)
                {
                    ms_loggingmonitor.getDefaultMonitor().logMessage(
                    ms_loggingmonitor.Level_e.error,
                    ms_loggingmonitor.Source_e.matrix_messenger,
                    (int)ErrorCodes_e.ERR_MSPARSER_FATAL_ERROR,
                    System.Enum.GetName(result.GetType(), result));
                    return false;
                }

                progress = new ms_http_helper_progress();

                // C# does not allow an out parameter inside a lambda, so the progress thread reads
                // this local copy.
                ms_http_helper_progress temp = progress;


                // The upload progress thread updates the pump every 200 ms while the upload runs
                // and the progress id stays valid. Exceptions from the update are swallowed so
                // they cannot stop the thread.
                progressThread = new Thread(() =>
                {
                    if (progressId != null)
                    {
                       Uri uri = new Uri(server_.URL);
                        while (!uploadCompleted && PurifierProgressPump.GetDefaultProgressPump().IsProgressIdValid(progressId.Value))
                        {
                            try
                            {
                                PurifierProgressPump.GetDefaultProgressPump().UpdateProgress(progressId.Value, 1,
                                    (short)(temp.getProportion() * 100), (short)(temp.getProportion() * 100), false,
                                    string.Format(Resources.TXT_SUBMIT_MASCOTSEARCH_TO_SERVER, uri.Host),
                                    ProgressStatus.RunningHideCancel);
                                Thread.Sleep(200);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }                    
                });
                progressThread.Start();

                // An empty task id creates an unbound client search. The server assigns the id
                // during DoSubmitSearch, and getSearchTaskID returns it afterwards.
                search = new ms_http_client_search(server_.Connection.Session, "");

                if (!search.isValid())
                {
                    return false;
                }

                ErrorCodes_e.LOG_SUBMITTED_SEARCH.LogMessage(ms_loggingmonitor.Source_e.matrix_messenger, server_.URL);
                bool done = server_.DoSubmitSearch(search, contentType, sbStart.ToString(), peaklistFilename, trailingBoundary, progress);

                if (done)
                {
                    // Adding the id lets KillSearch act on it. LOG_TASKID reads taskId_, which
                    // addTaskId has just set for a new id.
                    addTaskId(search.getSearchTaskID());
                    ErrorCodes_e.LOG_TASKID.LogMessage(ms_loggingmonitor.Source_e.matrix_messenger, taskId_);
                }
                return done;
            }
            finally
            {
                if (progressId != null)
                {
                    try
                    {
                        PurifierProgressPump.GetDefaultProgressPump().CompleteTask(progressId.Value);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        //thrown from CompleteTask, ignore this exception
                    }
                }
                // uploadCompleted ends the progress thread's loop. The join waits at most one
                // second, so a slow update cannot block the return.
                if (progressThread != null)
                {
                    uploadCompleted = true;
                    try
                    {
                        progressThread.Join(1000);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Polls the task's status once per second until it ends, updating the pump when one is
        /// given. It returns true for DONE or for a cancel of this client. It returns false for a
        /// null search, a status-call failure, ERROR, CONTROLLER_ERROR or a kill request, each with
        /// an error added to errorHandler. While RUNNING, errNum carries the server's percent
        /// complete, not an error number.
        /// </summary>
        public bool MonitorSearchProgress(ms_http_client_search search,
            ms_http_helper_progress progress,
            ErrorHandler errorHandler,
            PurifierProgressPump progressPump = null,
            PurifierProgressIdHolder progressId = null)
        {

            if (search == null)
            {
                errorHandler.addError(ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE, "null", "search");
                return false;
            }
            long actualProgressId = PurifierProgressPump.NO_PROGRESS_ID;

            bool progressIdIsNull = progressId == null;

            if (progressPump != null) 
            {
                if (progressId != null)
                {
                    actualProgressId = progressId.ProgressId;
                }
                else
                {
                    // With a pump but no id holder, a progress item of its own is created.
                    // progressIdIsNull makes sure that only such an item is removed again when the
                    // task ends.
                    actualProgressId= progressPump.AddProgressItem(1, "MascotSearch", true, false, true);
                }
            }

            int taskId = progressId != null ? progressId.TaskId : 1;

            int status;
            int errNum =0;
            bool searchCompleted = false;

            bool monitorSearch = true;

            int numberOfProgressItems = progressPump != null ? progressPump.GetProgressItemNumberOfSubTasks(actualProgressId) : 1;
            // Each sub-task owns an equal share of the bar. For example, with 4 sub-tasks and
            // taskId 3 the share is 25 and the start point is 50, so errNum 40 shows overall
            // progress of 50 + 0.4 × 25 = 60.
            double progressMultiFactor = 100.00 / numberOfProgressItems;
            double progressStartPoint = progressMultiFactor * (taskId - 1);

            while (!searchCompleted)
            {
                if (!search.getStatus(out status, out errNum))
                {
                    errorHandler.addError(ErrorCodes_e.ERR_CANNOT_CALL_GETSTATUS, search.getLastErrorString(), search.getLastError());
                    return false;
                }

                // A cancel of this client ends monitoring with true. In memory-efficient multifile
                // mode the server task is killed first and the kill flag reset, so a later search
                // does not see it.
                if (Cancelled)
                {
                    if (isMemoryEfficientMultifile == true)
                    {
                        KillSearch(search.getSearchTaskID());
                        IsKillCurrentSearch = false;
                    }
                    return true;
                }

                if (progressPump != null)
                {
                    // A cancel requested through the pump sets abort on the progress object once,
                    // and polling carries on until the server reports a final state.
                    if (progressPump.WasCancelRequested(actualProgressId) && !progress.isAbortSet())
                    {
                        ErrorCodes_e.LOG_ABORTING_SEARCH.LogMessage(ms_loggingmonitor.Source_e.matrix_messenger, search.getSearchTaskID());
                        progress.setAbort();
                    }
                }

                if (status == (int)ms_http_client_search.SearchStatus.NEW)
                {
                    searchCompleted = false;
                }
                else if (status == (int)ms_http_client_search.SearchStatus.NOT_STARTED_YET)
                {
                    if (progressPump != null)
                    {
                        progressPump.UpdateProgressIndeterminate(actualProgressId, Resources.SEARCH_NOT_STARTED,
                           ProgressStatus.RunningNoCancel);
                    }
                    searchCompleted = false;
                }
                else if (status == (int)ms_http_client_search.SearchStatus.QUEUED)
                {
                    if (progressPump != null)
                    {
                        progressPump.UpdateProgressIndeterminate(actualProgressId, Resources.SEARCH_QUEUED,
                           ProgressStatus.RunningNoCancel, 0);
                    }
                    searchCompleted = false;
                }
                else if (status == (int)ms_http_client_search.SearchStatus.RUNNING)
                {
                    if (progressPump != null)
                    {
                        double progressValue = progressStartPoint + ((double)errNum / 100) * progressMultiFactor;
                        // A running task that has not yet reported a percentage is shown as
                        // indeterminate "submitted" progress, not as 0 percent.
                        if (errNum > 0)
                        {
                            //Apply to single job
                            progressPump.UpdateProgress(actualProgressId, taskId, (short)errNum, (short)progressValue, false,
                           Resources.SEARCH_RUNNING,
                           ProgressStatus.Running);
                        }
                        else
                        {
                            //Apply to main job
                            progressPump.UpdateProgressIndeterminate(actualProgressId, Resources.SEARCH_SUBMITTED,
                           ProgressStatus.RunningNoCancel, 0);
                        }
                    }
                    searchCompleted = false;
                }
                else if (status == (int)ms_http_client_search.SearchStatus.DONE)
                {
                    // The pump task is completed only when this task is the last sub-task. It is
                    // removed only when this call created it.
                    if (progressPump!= null && taskId == progressPump.GetProgressItemNumberOfSubTasks(actualProgressId))
                    {
                        ErrorCodes_e.LOG_COMPLETED_ALL_SUBTASKS.LogMessage(ms_loggingmonitor.Source_e.matrix_messenger, progressPump.GetProgressItemDisplayName(actualProgressId), actualProgressId);
                        if (progressPump.CompleteTask(actualProgressId))
                        {
                            if (progressIdIsNull)
                            {
                                progressPump.RemoveProgressItem(actualProgressId);
                            }
                        }
                    }
                    searchCompleted = true;
                }
                else if (status == (int)ms_http_client_search.SearchStatus.ERROR)
                {
                    // For servers where IsNewerThanOrSame(2, 5) holds, the message comes from the
                    // task's last error, except when errNum is 327. In every other case it comes
                    // from the server's error string for errNum.
                    string text = server_.IsNewerThanOrSame(2, 5) && errNum != 327 ? server_.GetTaskLastError(search.getSearchTaskID()) : server_.GetErrorString(errNum);

                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.error, ms_loggingmonitor.Source_e.matrix_fulltext, errNum, text);
                    errorHandler.addError(ErrorCodes_e.ERR_SEARCH_ERROR, text);

                    if (progressPump != null && taskId == progressPump.GetProgressItemNumberOfSubTasks(actualProgressId))
                    {
                        if (progressPump.CompleteTask(actualProgressId))
                        {
                            if (progressIdIsNull)
                            {
                                progressPump.RemoveProgressItem(actualProgressId);
                            }
                        }
                    }
                    searchCompleted = true;
                    monitorSearch = false;
                }
                else if (status == (int)ms_http_client_search.SearchStatus.CONTROLLER_ERROR)
                {
                    errorHandler.addError(ErrorCodes_e.ERR_SEARCH_CONTROL_ERROR, errNum);
                    if (progressPump != null && taskId == progressPump.GetProgressItemNumberOfSubTasks(actualProgressId))
                    {
                        if (progressPump.CompleteTask(actualProgressId))
                        {
                            if (progressIdIsNull)
                            {
                                progressPump.RemoveProgressItem(actualProgressId);
                            }
                        }
                    }
                    monitorSearch = false;
                    searchCompleted = true;
                }
                // The kill flag is checked only while the task is still active. When it is set,
                // the upload or transfer is aborted, the flag is cleared and the loop ends with
                // false.
                if (monitorSearch && !searchCompleted)
                {
                    if (IsKillCurrentSearch)
                    {
                        ErrorCodes_e.LOG_ABORTING_SEARCH.LogMessage(ms_loggingmonitor.Source_e.matrix_messenger, search.getSearchTaskID());
                        progress.setAbort();
                        IsKillCurrentSearch = false;
                        monitorSearch = false;
                        errorHandler.addError(ErrorCodes_e.ERR_SEARCH_ERROR, server_.GetErrorString(-2));
                        break;
                    }
                }
                // A finished task returns without the one-second wait.
                if (!searchCompleted)
                {                    
                    Thread.Sleep(1000);
                }

            } //while


            return monitorSearch;
        }

        /// <summary>
        /// Asks the server to kill one of this instance's tasks and returns the server's answer, or
        /// false when the id is unknown or no kill was attempted. It waits one second at a time
        /// while the task is queued or not started, for at most 600 waits, which is about ten
        /// minutes. If the id is the current task, the kill flag is also raised so
        /// MonitorSearchProgress aborts.
        /// </summary>
        public bool KillSearch(string taskid)
        {
            bool done = false;

            if ( IsTaskIdAssociated(taskid))
            {
                ms_http_client_search search = server_.GetClientSearch(taskid);

                int status = 0;
                int number = 0;
                do
                {
                    int nErrNum;

                    if (search.getStatus(out status, out nErrNum))
                    {
                        if (status == (int)ms_http_client_search.SearchStatus.QUEUED ||
                            status == (int)ms_http_client_search.SearchStatus.NOT_STARTED_YET)
                        {
                            number++;
                            Thread.Sleep(1000);
                            // continue in a do-while jumps to the loop condition, so the 600-wait
                            // limit also applies to these waits.
                            continue;
                        }
                        else
                        {                            
                            done = server_.KillSearch(taskid);

                            // A RUNNING task that refused the kill and has reported no progress
                            // yet is treated as queued, so the loop waits and tries the kill
                            // again.
                            if (!done && status == (int)ms_http_client_search.SearchStatus.RUNNING)
                            {
                                if (nErrNum == 0) //No progress reported yet, so set it to queued, which will reperform this check again.
                                {
                                    status = (int)ms_http_client_search.SearchStatus.QUEUED;
                                    number++;
                                    Thread.Sleep(1000);
                                    continue;
                                }
                            }                                                        
                        }
                    }
                    else
                    {
                        // When the status cannot be read, the failure is logged and the loop
                        // stops. done stays false unless an earlier pass set it.
                        ErrorCodes_e.ERR_FAILED_TO_GET_STATUS.LogMessage(ms_loggingmonitor.Source_e.matrix_messenger, search.getSearchTaskID());
                        break;
                    }
                }
                while ((status == (int)ms_http_client_search.SearchStatus.QUEUED 
                    || status == (int)ms_http_client_search.SearchStatus.NOT_STARTED_YET) && number < 600);

                // Comparing with taskId_ means only the most recently added task can raise the
                // flag that the poll loop watches.
                if (taskId_ == taskid)
                {
                    IsKillCurrentSearch = true;
                }
            }
            return done;
        }

        /// <summary>
        /// Adds an id once. A repeated id changes neither the list nor taskId_.
        /// </summary>
        private void addTaskId(string taskid)
        {
            if (taskIds_ == null)
            {
                taskIds_ = new List<string>();
            }
            if (!taskIds_.Contains(taskid))
            {
                taskIds_.Add(taskid);
                taskId_ = taskid;
            }
        }

        /// <summary>
        /// Reacts only to the worker's "CancellationPending" change and copies the worker's
        /// IsCancelled into Cancelled. The Cancelled setter may then raise the kill flag.
        /// </summary>
        private void worker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CancellationPending"))
            {
                Cancelled = (sender as Worker).IsCancelled;
            }
        }

        /// <summary>
        /// Downloads the gzip result file of a known task and decompresses it to path, reporting
        /// errors on the project manager. It works only in search toolbox mode and fails with
        /// ERR_SEARCH_TOOLBOX_NOT_LICENSED otherwise. A task id is accepted only if a project with
        /// sub-searches holds it (multifile) or the manager has a status entry for it. A new client
        /// on the manager's server does the download on a Task, and this call waits for that Task.
        /// </summary>
        internal static bool DownloadResultFile(IProjectManager projectManager, string taskId, string path)
        {
            if (PurifierApiEnvironment.IsSearchToolbox)
            {
                if (projectManager.IsIndependentMultifile)
                {
                    bool found = false;
                    // The search stops at the first project with sub-searches whose settings hold
                    // the task id. Projects are numbered from 1.
                    for (int i = 1; i <= projectManager.GetNumberOfProjects() && !found; i++)
                    {
                        IProject project = projectManager.GetProject(i);
                        if (project.HasSubSearches && project.ProjectSettings.GetSearch(taskId) != null)
                        {
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        projectManager.addError(ErrorCodes_e.ERR_TASKID_NOT_ASSOCIATED, new object[] { taskId });
                        return false;
                    }
                }
                else
                {
                    if (projectManager.GetSearchStatus(taskId) == null)
                    {
                        projectManager.addError(ErrorCodes_e.ERR_TASKID_NOT_ASSOCIATED, new object[] { taskId });
                        return false;
                    }
                }

                MascotSearchClient client = new MascotSearchClient(projectManager.MascotServer);

                Task<bool> task = new Task<bool>(() =>
                {
                    // The compressed download goes into a TemporaryFile whose using block covers
                    // the download, the decompression and any error reading. The project manager
                    // itself serves as the ErrorHandler.
                    using (TemporaryFile file = new TemporaryFile(projectManager, ".tmp"))
                    {
                        bool downloaded = client.DownloadResults(file.FilePath, taskId, projectManager);
                        if (downloaded)
                        {
                            try
                            {
                                // A decompression failure usually means the server sent text in
                                // place of gzip data. A "problem=" body becomes
                                // ERR_CANNOT_DOWNLOAD_SEARCH with the text after the prefix, and
                                // any other body is reported as is.
                                FileUtils.DecompressGZipFile(file.FilePath, path);
                            }
                            catch (PurifierApiInternalException exception)
                            {
                                projectManager.addError(exception.ErrorCode, exception.Message);
                                if (File.Exists(file.FilePath))
                                {
                                    string content = File.ReadAllText(file.FilePath);
                                    if (content.StartsWith("problem="))
                                    {
                                        content = content.Replace("problem=", "");
                                        projectManager.addError(ErrorCodes_e.ERR_CANNOT_DOWNLOAD_SEARCH, new object[] { content });
                                    }
                                    else
                                    {
                                        projectManager.addError(exception.ErrorCode, content);
                                    }
                                }
                                ms_loggingmonitor.getDefaultMonitor().LogException(exception, ms_loggingmonitor.Source_e.matrix_messenger, PurifierApiEnvironment.IsLogExceptionStackTrace);
                                downloaded = false;
                            }
                        }
                        return downloaded;
                    }
                });
                task.Start();
                task.WaitForCompleted();
                return task.Result;
            }
            projectManager.addError(ErrorCodes_e.ERR_SEARCH_TOOLBOX_NOT_LICENSED, new object[] { });
            return false;
        }
    }
}
