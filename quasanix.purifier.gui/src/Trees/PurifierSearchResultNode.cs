/*
 * Represents one Mascot search result as a tree node. The node can stand for a single submitted
 * search, a subsearch that belongs to a collation, or a master collation search that builds one
 * child node for each subsearch. Each constructor fills whichever sources apply: the submitted
 * status, the loaded Search, the distiller search, and the master search or subsearch. The label,
 * TaskId, Url, tooltip and node id then each take the first source that is present, in a fixed
 * order. Opening a master search in the browser queues a background worker, which reuses or
 * creates a fileset under a lock before it opens the merged result.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.events;
using quasanix.purifier_api;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using _msparser = quasanix.msparser;
using System.Text;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Trees {
    /// <summary>
    /// Class to handle the display and behaviour details of submited search result
    /// </summary>
    public class PurifierSearchResultNode : PurifierNode, INotifyPropertyChanged {
        /// <summary>
        /// Manager that owns this search. Titles, statuses, merged results and result URLs are all
        /// looked up through it. Every constructor sets it, and Dispose clears it.
        /// </summary>
        protected IProjectManager projectManager_;
        /// <summary>
        /// Lock object taken by doWork_OpenFileset, so the fileset check-and-create steps for this
        /// node run one worker at a time.
        /// </summary>
        protected object lock_;

        #region Properties
        /// <summary>
        /// Index of the master search
        /// </summary>
        internal int SearchIndex { get; set; }
        /// <summary>
        /// Details of the submitted search
        /// </summary>
        internal PurifierSearchStatus SubmittedSearchDetails { get; set; }

        /// <summary>
        /// Search result returned by Mascot
        /// </summary>
        internal Search PurifierSearchResult { get; set; }

        /// <summary>
        /// Master search if this is a collation search
        /// </summary>
        internal PurifierMasterSearch MultiFileMasterSearch { get; set; }

        /// <summary>
        /// Subsearch if this is a part of a collation search
        /// </summary>
        internal PurifierSubsearch MultiFileSubSearch { get; set; }

        /// <summary>
        /// SearchResult from DistillerProject
        /// </summary>
        internal _msparser.ms_distiller_data_search SearchResult { get; set; }
        /// <summary>
        /// These are the defaults for a result that is already finished: priority menu items are
        /// disabled and unchecked, and the cursor is the normal arrow. The setters discard their
        /// value, so writes from a binding change nothing. PurifierSearchSubmittedNode overrides
        /// these properties while a search is running.
        /// </summary>
        public virtual bool ArePriorityMenuItemsEnabled { get { return false; } set { } }
        public virtual bool IsPriority20Checked { get { return false; } set { } }
        public virtual bool IsPriority10Checked { get { return false; } set { } }
        public virtual bool IsPriority0Checked { get { return false; } set { } }
        public virtual bool IsPriorityMinus10Checked { get { return false; } set { } }
        public virtual bool IsPriorityMinus20Checked { get { return false; } set { } }
        public virtual Cursor Cursor { get { return Cursors.Arrow; } set { } }

        /// <summary>
        /// Is this a collation search
        /// </summary>
        public bool IsMultifileMasterSearch { get { return (this.MultiFileMasterSearch != null); } }
        /// <summary>
        /// Is this a part of a collation search
        /// </summary>
        public bool IsMultiFileSubSearch { get { return (this.MultiFileSubSearch != null); } }

        /// <summary>
        /// Indicates if the search is finished
        /// </summary>
        public virtual bool IsFinished { get { return true; } set { } }

        /// <summary>
        /// Indicates if the node can be deleted
        /// </summary>
        public virtual bool IsDeleteEnabled {
            get {
                // In viewer mode, deletion is refused even for finished nodes.
                if (PurifierGUISettings.IsViewerMode)
                    return false;

                return IsFinished;
            }
        }

        /// <summary>
        /// Task Id for this search - may be empty for some nodes
        /// </summary>
        public virtual string TaskId { 
            // Sources are tried in a fixed order: the loaded Search, then the submitted status,
            // then the distiller search, then the subsearch. For example, a master node whose
            // merged result came back null has none of these sources, so it returns an empty
            // string.
            get { 
                if(PurifierSearchResult != null)
                    return PurifierSearchResult.TaskId;
                if(SubmittedSearchDetails != null)
                    return SubmittedSearchDetails.getTaskId();
                if(SearchResult != null)
                    return SearchResult.getTaskId();
                if(MultiFileSubSearch != null)
                    return MultiFileSubSearch.getTaskId();
                return string.Empty;
            } 
        }

        /// <summary>
        /// Is this a valid Search?
        /// </summary>
        public virtual bool IsValid {
            // A node with no status details counts as valid, for example a master search node. Any
            // nonzero error code, whether negative or positive, makes the node invalid.
            get { return SubmittedSearchDetails == null || SubmittedSearchDetails.getError() == 0; }
            set { }
        }

        /// <summary>
        /// Retrieves the url for this search
        /// </summary>
        public string Url {
            // A URL is built only for a finished, valid node. With status details, the loaded
            // search from FindSearchResult is preferred. Otherwise a distiller search is built
            // from the default display settings, and the results file is used. Without status
            // details, this branch reads MultiFileMasterSearch, so it relies on the node being a
            // master search.
            get {
                if(IsFinished && IsValid) {
                    if(this.SubmittedSearchDetails != null) {
                        Search search = PurifierGUISettings.PurifierApplication.FindSearchResult(SubmittedSearchDetails);
                        if(search != null)
                            return projectManager_.MascotServer.GetResultURL(search, true, null);
                        else
                            return projectManager_.MascotServer.GetResultURL(this.projectManager_.DefaultSearchDisplaySettings.ToDistillerDataSearch(this.projectManager_.MascotServer, SubmittedSearchDetails.getTaskId(), false), SubmittedSearchDetails.getResultsFile(), true);
                    } else {
                        // A merged-result URL exists only after a fileset id has been stored,
                        // which the worker in doWork_OpenFileset does. Until then the getter falls
                        // through to an empty string.
                        if(!MultiFileMasterSearch.FilesetId.IsNullOrWhiteSpace())
                            return projectManager_.MascotServer.GetResultURL(projectManager_.GetMergedSearchResult(MultiFileMasterSearch), true, null);
                    }
                }

                return string.Empty;
            }
        }
        #endregion IProperties
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager">The Project manager that submitted the search</param>
        /// <param name="status">The submitted search details</param>
        /// <param name="search">The distiller search object - used in certain instances where PurifierSearchResult cannot be used. i.e. for subsearches</param>
        public PurifierSearchResultNode(IProjectManager manager, PurifierSearchStatus status, _msparser.ms_distiller_data_search search = null) : base() {
            lock_ = new Object();
            projectManager_ = manager;
            SubmittedSearchDetails = status;
            if (search != null)
                SearchResult = search;
            // The label is chosen in this order. An error status shows its status message.
            // Otherwise a non-blank status title is used. Failing that, the loaded search's title
            // is used, or the results file if that title is blank. For independent multifile
            // managers, the code looks for a matching subsearch title. In any other case the
            // results file is used.
            if (status != null) {
                if(status.getError() != 0) {
                    this[0] = status.getStatusMessage();
                } else {
                    if(status.getTitle().IsNullOrWhiteSpace()) {
                        if(manager.GetSearch(status.getTaskId()) != null) {
                            if(manager.GetSearch(status.getTaskId()).Title.IsNullOrWhiteSpace())
                                this[0] = SubmittedSearchDetails.getResultsFile();
                            else 
                                this[0] = manager.GetSearch(status.getTaskId()).Title;
                        }
                        else if(manager.IsIndependentMultifile) {
                            // All projects are scanned for a subsearch with the same task id. If
                            // none matches, this[0] is left unset by this constructor.
                            foreach(IProject project in manager.Projects) {
                                bool found = false;
                                if(project.HasSubSearches) {
                                    // Subsearch indexes run from 1 to the count inclusive. With
                                    // three subsearches, for example, the loop visits 1, 2 and 3.
                                    for(int subSearchCount = 1; subSearchCount <= project.GetSubSearchesCount(); subSearchCount++) {
                                        Search search2 = project.GetSubSearch(subSearchCount);
                                        if(search2.TaskId == status.getTaskId()) {
                                            if(!search2.Title.IsNullOrWhiteSpace())
                                                this[0] = search2.Title;
                                            else
                                                this[0] = status.getResultsFile();
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                                // The inner break exits only the subsearch loop, so this flag is
                                // needed to stop scanning the remaining projects.
                                if(found)
                                    break;
                            }
                        }
                        else {
                            this[0] = status.getResultsFile();
                        }
                    } else {
                        this[0] = status.getTitle();
                    }
                }
            }
            ImageId = 12;
            // The loaded Search is attached when there is a status and either the search toolbox
            // is active or the manager holds a loadable search for the task id. Otherwise it stays
            // null, and TaskId falls back to the status.
            if(status != null && (PurifierGUISettings.IsSearchToolbox || (manager.GetSearch(status.getTaskId()) != null && manager.GetSearch(status.getTaskId()).CanLoad)))
                PurifierSearchResult = manager.GetSearch(status.getTaskId());
        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal PurifierSearchResultNode(IProjectManager manager) : base() {
            // This bare constructor leaves every search source null. The subclass supplies its own
            // task id, status and label.
            this.lock_ = new Object();
            projectManager_ = manager;
            ImageId = 12;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager">The Project manager that contains the search</param>
        /// <param name="masterSearch">The master search</param>
        internal PurifierSearchResultNode(IProjectManager manager, PurifierMasterSearch masterSearch) : base() {
            lock_ = new Object();
            projectManager_ = manager;
            MultiFileMasterSearch = masterSearch;
            // The merged result may be null. SearchResult and the title assignment that follows
            // are both guarded.
            PurifierSearchResult = manager.GetMergedSearchResult(masterSearch);
            if (PurifierSearchResult != null)
                SearchResult = PurifierSearchResult.DataSearch;

            // The master id is kept for the tooltip, which formats it into IDS_MASTER_SEARCH.
            SearchIndex = masterSearch.getId();
            ImageId = 12;
            if (PurifierSearchResult != null)
                this[0] = PurifierSearchResult.Title;
            // Subsearches are numbered from 1, and those with a blank task id get no child node.
            // When no status is stored for a subsearch, a placeholder status with error -1 is
            // made. The child then takes the error branch of its constructor: its label becomes
            // "Status Missing" and IsValid is false.
            for(int counter = 1; counter <= masterSearch.getNumSubsearches(); counter++) {
                PurifierSubsearch subsearch = masterSearch.GetSubSearch(counter);
                if(!subsearch.getTaskId().IsNullOrWhiteSpace()) {
                    PurifierSearchStatus status = manager.GetSearchStatus(subsearch.getTaskId());
                    if(status == null)
                        status = new PurifierSearchStatus(-1, subsearch.getTaskId(), "Status Missing", manager.MascotServer.Server, DateTime.Now);
                    PurifierSearchResultNode node = new PurifierSearchResultNode(manager, status, projectManager_.GetSubSearchDetails(subsearch));
                    // This is set after construction, so the child's constructor runs without it.
                    // Afterwards, the child's IsMultiFileSubSearch, tooltip and node id use the
                    // subsearch.
                    node.MultiFileSubSearch = subsearch;
                    AddChildNode(node);
                }
            }
            // Starts expanded so the subsearch children are visible at once.
            Expanded = true;
        }

        #endregion
        #region GetTooltip
        /// <summary>
        /// Return the tooltip for the node
        /// </summary>
        /// <returns></returns>
        public override object GetTooltip() {
            StringBuilder tooltip = new StringBuilder();
            if(IsValid) {
                // The source is checked in this order: subsearch, master search, submitted status.
                // A finished, valid node with none of these gets an empty tooltip.
                if(IsFinished) {
                    if(MultiFileSubSearch != null) {
                        tooltip.Append(MultiFileSubSearch.getTitle());
                        tooltip.Append("\n");
                        tooltip.Append(MultiFileSubSearch.getResultsFile());
                    }
                    else if(MultiFileMasterSearch != null) {
                        tooltip.AppendFormat(resources.Trees.IDS_MASTER_SEARCH, SearchIndex);
                    }
                    else if(SubmittedSearchDetails != null) {
                        tooltip.Append(SubmittedSearchDetails.getTitle());
                        tooltip.Append("\n");
                        // This mirrors the Url property but passes false instead of true to
                        // GetResultURL, and true instead of false to ToDistillerDataSearch.
                        Search search = PurifierGUISettings.PurifierApplication.FindSearchResult(SubmittedSearchDetails);
                        if(search != null)
                            tooltip.Append(projectManager_.MascotServer.GetResultURL(search, false, null));
                        else
                            tooltip.Append(projectManager_.MascotServer.GetResultURL(projectManager_.DefaultSearchDisplaySettings.ToDistillerDataSearch(projectManager_.MascotServer, SubmittedSearchDetails.getTaskId(), true), SubmittedSearchDetails.getResultsFile(), false));
                    }
                } else {
                    // Search still running
                    tooltip.Append(this[0]);
                }
            } else {
                // Something is wrong with this one (invalid datfile or something unexpected)
                tooltip.Append(this[0]);
            }

            return tooltip.ToString();
        }
        #endregion GetTooltip

        /// <summary>
        /// Called when the node is expanded
        /// </summary>
        /// <param name="args"></param>
        public override void DoExpandNode(TreeNodeExpansionEventArgs args) {
        }

        /// <summary>
        /// Called when the node is collapsed
        /// </summary>
        /// <param name="args"></param>
        public override void DoCollapseNode(TreeNodeExpansionEventArgs args) {
        }

        /// <summary>
        /// Check if node is from a particular manager
        /// </summary>
        /// <param name="manager"></param>
        /// <returns></returns>
        public override bool IsNodeFromProjectManager(IProjectManager manager) {
            return (projectManager_ == manager);
        }

        /// <summary>
        /// Return a string to uniquely identify this node
        /// </summary>
        /// <returns></returns>
        public override string GetNodeId() {
            // Status nodes are keyed by task id and server, for example "<taskid> <server>".
            // Subsearch nodes are keyed by task id and results file. Master nodes fall through to
            // the label followed by the tooltip text.
            if(SubmittedSearchDetails != null)
                return string.Format("{0} {1}", SubmittedSearchDetails.getTaskId(), SubmittedSearchDetails.getServer());
            if(MultiFileSubSearch != null)
                return string.Format("{0} {1}", MultiFileSubSearch.getTaskId(), MultiFileSubSearch.getResultsFile());

            return this[0] + " " + GetTooltip(); // Not worth doing anything fancy as this is an edge case
        }

        /// <summary>
        /// Open the results in the browser
        /// </summary>
        internal void OpenResultInBrowser() {
            // Master searches need a fileset on the server, so opening one is moved to a
            // background job. Subsearches and plain searches open directly on the calling thread.
            if(MultiFileMasterSearch != null) {
                Worker worker = new Worker(true, false);
                worker.DoWork += doWork_OpenFileset;
                // The job is queued on the default queue with a count of 1, the name
                // "OpeningFileset", and the background and page-protected thread settings.
                WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(new WorkerJob(worker, null, 1, "OpeningFileset", WorkerJob.ThreadSettings.BACKGROUND | WorkerJob.ThreadSettings.PAGEPROTECTED));
            } else if(IsMultiFileSubSearch) {
                // Look for corresponding search in projects
                Search search = null;
                // The outer loop stops once a match is found, and the inner break stops the
                // current project. If no project holds the task id, nothing is opened.
                for(int i = 0; i < projectManager_.Projects.Count && search == null; i++) {
                    IProject project = projectManager_.Projects[i];
                    for(int subSearchCount = 1; subSearchCount <= project.GetSubSearchesCount(); subSearchCount++) {
                        Search search2 = project.GetSubSearch(subSearchCount);
                        if(search2.TaskId == MultiFileSubSearch.getTaskId()) {
                            search = search2;
                            break;
                        }
                    }
                }
                if(search != null)
                    MascotServerExtensionMethods.OpenResultsInBrowser(projectManager_.MascotServer, search);
            } else {
                // This should be a saved search or one present in the search log DAT file
                MascotServerExtensionMethods.OpenResultsInBrowser(projectManager_.MascotServer, SubmittedSearchDetails);
            }
        }

        private void doWork_OpenFileset(quasanix.purifier_api.tasks.Worker sender, DoWorkEventArgs args) {
            string fileSet = null;
            bool createNewFileset = true;
            // A job cancelled before it starts is marked cancelled and does nothing else.
            if(sender.IsCancelled) {
                args.Cancel = true;
                return;
            }
            sender.UpdateProgressIndeterminate("", ProgressStatus.UPDATE_UNSPECIFIED);
            lock(lock_) {
                // An existing fileset id is reused only when the server confirms it is still
                // valid. Otherwise a new fileset is created.
                if(!MultiFileMasterSearch.FilesetId.IsNullOrWhiteSpace() && projectManager_.MascotServer.IsFilesetValid(MultiFileMasterSearch.FilesetId)) {
                    fileSet = MultiFileMasterSearch.FilesetId;
                    createNewFileset = false;
                }

                if(createNewFileset) {
                    // The && means subsearches are appended only if creation succeeded. The new id
                    // is stored only when both steps succeed; otherwise an error naming the host
                    // and the last logged error is reported.
                    if(projectManager_.MascotServer.CreateFileset(out fileSet)
                        && projectManager_.MascotServer.AppendSubsearchesToFileset(MultiFileMasterSearch, fileSet, sender.ProgressJobId)) {
                        MultiFileMasterSearch.FilesetId = fileSet;
                    } else {
                        Application.ReportError(string.Format(ErrorMessagesGUI.ERR_CANNOT_CREATE_FILESET, projectManager_.MascotServer.Host, Application.LoggingController.LastErrorMessage));
                    }
                }
            }

            // Opening happens outside the lock and depends only on a fileset id being present on
            // the master search.
            if(!MultiFileMasterSearch.FilesetId.IsNullOrWhiteSpace())
                MascotServerExtensionMethods.OpenResultsInBrowser(projectManager_.MascotServer, projectManager_.GetMergedSearchResult(MultiFileMasterSearch));
        }

        #region PropertyChanged
        /// <summary>
        /// Notify when a property is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise the property changed event
        /// </summary>
        /// <param name="property"></param>
        protected void RaisePropertyChanged([CallerMemberName] string property = "") {
            // The event is raised only when at least one handler is attached.
            if(this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Once set, this makes any later Dispose call do nothing.
        /// </summary>
        private bool disposedValue = false;

        protected override void Dispose(bool disposing) {
            if(!this.disposedValue) {
                // The search references, the event handlers and the manager are released only on
                // explicit disposal. The base class is disposed in both cases.
                if(disposing) {
                    this.SubmittedSearchDetails = null;
                    this.PurifierSearchResult = null;
                    this.PropertyChanged = null;
                    this.MultiFileMasterSearch = null;
                    this.projectManager_ = null;
                }

                base.Dispose(disposing);
                this.disposedValue = true;
            }
        }
        #endregion IDisposable Support
    }
}
