/*
 * Shows a search submitted from this application that may still be running. The node keeps its own
 * task id, progress id, completion, validity and priority, and overrides the base defaults with
 * them. Progress comes from the default progress pump, attached either directly by progress id or
 * once a Worker publishes its ProgressJobId. Each update rewrites the label with the percentage
 * and queues a tree refresh on the UI dispatcher. Setting IsFinished to true reloads the status,
 * the loaded search and the distiller search by task id, relabels the node, and may open the
 * result URL. Priority and SearchPriorityBeingSet raise change notices for the menu-check and
 * cursor properties that depend on them.
 */
using System;
using quasanix.purifier_api.tasks;
using System.ComponentModel;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using _msparser = quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.events;
using System.Windows.Input;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Trees {
    /// <summary>
    /// A node in the tree for a search that has been submitted
    /// </summary>
    public class PurifierSearchSubmittedNode : PurifierSearchResultNode {
        #region attributes
        /// <summary>
        /// Task id fixed at construction. It is the only value the TaskId override returns.
        /// </summary>
        private string taskid_;
        /// <summary>
        /// Progress pump id. It stays 0 in the Worker constructor until the worker publishes its
        /// id.
        /// </summary>
        private Int64 progressId_;
        /// <summary>
        /// Backing field for IsFinished. DoExpandNode also reads it directly.
        /// </summary>
        private Boolean completed_;
        /// <summary>
        /// True while a priority request is pending. It disables the priority menu items and
        /// switches to the wait cursor.
        /// </summary>
        private Boolean searchPriorityBeingSet_;
        /// <summary>
        /// Local validity flag. IsValid combines it with the base class's status check.
        /// </summary>
        private Boolean isValid_;
        private SearchPriority_e priority_;
        #endregion attributes
        #region properties
        /// <summary>
        /// Access to the main window
        /// </summary>
        private IPurifierGUIApplication parentWindow_ { get { return PurifierGUISettings.PurifierApplication; } }

        /// <summary>
        /// Is a request currently running?
        /// </summary>
        internal Boolean SearchPriorityBeingSet {
            get { return searchPriorityBeingSet_; }
            // Notices for the two dependent properties are raised only on an actual change.
            set {
                if(this.searchPriorityBeingSet_ != value) {
                    this.searchPriorityBeingSet_ = value;
                    this.RaisePropertyChanged("ArePriorityMenuItemsEnabled");
                    this.RaisePropertyChanged("Cursor");
                }
            }
        }

        /// <summary>
        /// Indicates if the search is finished
        /// </summary>
        public override Boolean IsFinished {
            get { return completed_; }
            set {
                if(this.completed_ != value) {
                    completed_ = value;
                    // Refreshing happens only on the change to true, and is skipped for
                    // independent multifile managers. The status is read from project 1's status
                    // list, and the loaded search and distiller search are read from the manager,
                    // all by this node's task id.
                    if(completed_ && !projectManager_.IsIndependentMultifile) {
                        this.SubmittedSearchDetails = projectManager_.GetProject(1).PurifierSearchStatusList.getSearch(this.TaskId);
                        this.PurifierSearchResult = projectManager_.GetSearch(this.TaskId);
                        this.SearchResult = projectManager_.DistillerData.GetSearch(this.TaskId);
                        if(this.SubmittedSearchDetails != null) {
                            if(SubmittedSearchDetails.getError() != 0) {
                                // A negative error shows the raw status message. A positive error
                                // is wrapped in the Mascot search error template.
                                if(SubmittedSearchDetails.getError() < 0) {
                                    this[0] = SubmittedSearchDetails.getStatusMessage();
                                } else {
                                    this[0] = string.Format(ErrorMessagesGUI.ERR_MASCOT_SEARCH_ERROR, SubmittedSearchDetails.getStatusMessage());
                                }
                            } else {
                                if(!IsValid) {
                                    // Reached when the status has no error but isValid_ was
                                    // cleared. The label then shows the server's error string for
                                    // code -2.
                                    this[0] = projectManager_.MascotServer.GetErrorString(-2);
                                } else {
                                    if(SubmittedSearchDetails.getTitle().IsNullOrWhiteSpace()) {
                                        this[0] = SubmittedSearchDetails.getResultsFile();
                                    } else {
                                        this[0] = SubmittedSearchDetails.getTitle();
                                    }
                                }
                            }
                        }

                        // Url is empty unless the search is both finished and valid. Invalid or
                        // unbuilt URLs therefore never launch anything, and the search toolbox
                        // never opens a browser at all.
                        if(!PurifierApiEnvironment.IsSearchToolbox && !Url.IsNullOrWhiteSpace()) {
                            System.Diagnostics.Process.Start(this.Url);
                        }
                    }
                    // Raised for every change, including a change back to false, even though the
                    // refresh above runs only for true.
                    this.RaisePropertyChanged("IsFinished");
                }
            }
        }

        public override string TaskId {
            get {
                // Returns the stored id rather than the base class's fallback chain, so a task id
                // exists before any status is loaded.
                return (this.taskid_);
            }
        }

        /// <summary>
        /// Is the returned search valid?
        /// </summary>
        public override Boolean IsValid {
            get {
                // Both conditions must hold. For example, isValid_ true but a status with error 3
                // gives false.
                if(!isValid_)
                    return false;

                return base.IsValid;
            }
            set {
                this.isValid_ = value;
                // The base setter discards its value, so only isValid_ actually changes.
                base.IsValid = value;
            }
        }

        /// <summary>
        /// One can directly change the priority of a search submitted within this application to 
        /// tell Mascot to allocate more/less resources to the search. Mascot essentially works 
        /// through a priority queue, and a user can set the priority of sections of work as high,
        /// medium/normal, or low
        /// </summary>
        public SearchPriority_e Priority {
            get { return (this.priority_); }
            set {
                if(this.priority_ != value) {
                    this.priority_ = value;

                    // All five check properties are raised, so the menu drops the old check and
                    // shows the new one.
                    this.RaisePropertyChanged("IsPriority20Checked");
                    this.RaisePropertyChanged("IsPriority10Checked");
                    this.RaisePropertyChanged("IsPriority0Checked");
                    this.RaisePropertyChanged("IsPriorityMinus10Checked");
                    this.RaisePropertyChanged("IsPriorityMinus20Checked");
                }
            }
        }

        public override Boolean ArePriorityMenuItemsEnabled {
            // The priority can be changed only while the search runs and no priority request is
            // pending.
            get { return (!IsFinished && !SearchPriorityBeingSet); }
            set { }
        }
        public override Boolean IsPriority20Checked {
            get {
                return Priority == SearchPriority_e.SEARCH_PRIORITY_20;
            }
            set {
            }
        }
        public override Boolean IsPriority10Checked {
            get {
                return Priority == SearchPriority_e.SEARCH_PRIORITY_10;
            }
            set {
            }
        }
        public override Boolean IsPriority0Checked {
            get {
                return Priority == SearchPriority_e.SEARCH_PRIORITY_0;
            }
            set {
            }
        }
        public override Boolean IsPriorityMinus10Checked {
            get {
                return Priority == SearchPriority_e.SEARCH_PRIORITY_MINUS_10;
            }
            set {
            }
        }
        public override Boolean IsPriorityMinus20Checked {
            get {
                return Priority == SearchPriority_e.SEARCH_PRIORITY_MINUS_20;
            }
            set {
            }
        }
        public override Cursor Cursor {
            get {
                // The wait cursor appears whenever the menu items are disabled. That covers a
                // pending priority request and also a finished search.
                if(this.ArePriorityMenuItemsEnabled)
                    return Cursors.Arrow;
                return Cursors.Wait;
            }
            set {
            }
        }
        /// <summary>
        /// Return the progress id of the search
        /// </summary>
        public Int64? ProgressId {
            get {
                // Null once finished, so callers stop using a progress id that belongs to a
                // completed task.
                if(!IsFinished)
                    return this.progressId_;
                return null;
            }
        }
        #endregion Properties
        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager">The Project manager that submitted the search</param>
        /// <param name="taskid">The task Id of the search</param>
        /// <param name="progressId">The progress Id of the submitted task</param>
        public PurifierSearchSubmittedNode(IProjectManager manager, String taskid, Int64 progressId) : base(manager) {
            this.isValid_ = true;
            this.taskid_ = taskid;
            this.progressId_ = progressId;
            this.Priority = SearchPriority_e.SEARCH_PRIORITY_0;
            // Listens for the project document's "Searches" change so the loaded Search can be
            // attached once it appears.
            this.parentWindow_.GetProjectDocument(manager).PropertyChanged += this.projectDocument_PropertyChanged;
            // The first project whose status list holds this task id provides the status details.
            foreach(IProject project in manager.Projects) {
                PurifierSearchStatus status = (project as Project).PurifierSearchStatusList.getSearch(taskid);
                if(status != null) {
                    this.SubmittedSearchDetails = status;
                    break;
                }
            }
            // The handler is attached only for an id the pump recognises. An
            // IndexOutOfRangeException from attaching is reported instead of being thrown.
            if(PurifierProgressPump.GetDefaultProgressPump().IsProgressIdValid(this.progressId_)) {
                try {
                    PurifierProgressPump.GetDefaultProgressPump().AddProgressChangedEventHandlerToTask(this.progressId_, this.searchProgressUpdated);
                } catch(IndexOutOfRangeException except) {
                    this.parentWindow_.ReportException(except);
                }
            }
            // The label starts at 0 percent until the first progress update arrives.
            this[0] = string.Format(Purifier.TXT_SEARCH_PROGRESS, 0);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager">The Project manager that submitted the search</param>
        /// <param name="taskid">The task Id of the search</param>
        /// <param name="worker">A worker thread that can provide the progress id of the submitted task</param>
        public PurifierSearchSubmittedNode(IProjectManager manager, String taskid, Worker worker) : base(manager) {
            this.isValid_ = true;
            this.taskid_ = taskid;
            this.Priority = SearchPriority_e.SEARCH_PRIORITY_0;
            this.parentWindow_.GetProjectDocument(manager).PropertyChanged += this.projectDocument_PropertyChanged;
            foreach(IProject project in manager.Projects) {
                PurifierSearchStatus status = (project as Project).PurifierSearchStatusList.getSearch(taskid);
                if(status != null) {
                    this.SubmittedSearchDetails = status;
                    break;
                }
            }
            this[0] = string.Format(Purifier.TXT_SEARCH_PROGRESS, 0);
            // When the worker has no progress job id yet, this waits for its ProgressJobId change
            // and attaches the progress handler then; a set id is attached at once the same way.
            if(worker.IsProgressJobIdSet)
                this.reconnectionWorker_PropertyChanged(worker, new PropertyChangedEventArgs("ProgressJobId"));
            else
                worker.PropertyChanged += this.reconnectionWorker_PropertyChanged;
        }
        #endregion constructors
        #region privateMethods
        /// <summary>
        /// Once the manager returns a search for this task id, the handler detaches itself, so
        /// later "Searches" changes are ignored.
        /// </summary>
        private void projectDocument_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(e.PropertyName.Equals("Searches")) {
                if(this.PurifierSearchResult == null) {
                    this.PurifierSearchResult = (sender as GUIProjectDocument).ProjectManager.GetSearch(this.TaskId);
                    if(this.PurifierSearchResult != null) {
                        (sender as GUIProjectDocument).PropertyChanged -= this.projectDocument_PropertyChanged;
                    }
                }
            }
        }

        private void reconnectionWorker_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            this.parentWindow_.LogMessage("Property changed on worker: " + e.PropertyName, _msparser.ms_loggingmonitor.Level_e.LEVEL_LOWDETAIL);
            // Only ProgressJobId changes from a Worker matter. An id the pump does not recognise
            // is logged and no handler is attached.
            if((sender is Worker) && (e.PropertyName.Equals("ProgressJobId"))) {
                this.progressId_ = (sender as Worker).ProgressJobId;
                if(PurifierProgressPump.GetDefaultProgressPump().IsProgressIdValid(this.progressId_)) {
                    try {
                        PurifierProgressPump.GetDefaultProgressPump().AddProgressChangedEventHandlerToTask(this.progressId_, this.searchProgressUpdated);
                    } catch(IndexOutOfRangeException except) {
                        this.parentWindow_.ReportException(except);
                    }
                } else {
                    this.parentWindow_.LogMessage("Progress id " + this.progressId_ + " is not valid", _msparser.ms_loggingmonitor.Level_e.LEVEL_LOWDETAIL);
                }
            }
        }

        private void searchProgressUpdated(Object sender, ProgressEventArgs args) {
            // Updates with FINISHED status are ignored, so the label keeps the last percentage
            // until IsFinished relabels the node.
            if(args.Status == ProgressStatus.FINISHED)
                return;

            // The label is set on the pump's calling thread. The tree refresh is queued on the
            // window's dispatcher at Render priority. If the application object is not a
            // UIElement, nothing is updated.
            if(this.parentWindow_ is System.Windows.UIElement) {
                this[0] = string.Format(Purifier.TXT_SEARCH_PROGRESS, args.TaskPercentageComplete);

                (this.parentWindow_ as System.Windows.UIElement).Dispatcher.BeginInvoke((Action)(() => {
                    this.parentWindow_.ExplorerTreesManager.SearchResultsTree.Refresh();
                }), System.Windows.Threading.DispatcherPriority.Render);
            }
        }
        #endregion PrivateMethods

        /// <summary>
        /// Node expanded so retrieve the results
        /// </summary>
        /// <param name="args"></param>
        public override void DoExpandNode(TreeNodeExpansionEventArgs args) {
            // Expansion is passed to the base class only after completion has been recorded.
            if(this.completed_)
                base.DoExpandNode(args);
        }
    }
}
