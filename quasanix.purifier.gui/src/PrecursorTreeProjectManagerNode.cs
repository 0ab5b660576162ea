/*
 * Represents a project, or one of its sources, as a node in the precursor tree, and fills its
 * children on demand with the MS/MS and SRM scan nodes of the source-tree project node it was
 * built from. Expanding the node queues a worker job. doExpandNodeImpl gathers those scan nodes
 * and sorts them by precursor m/z, then doFinishExpandNode wraps each one in a
 * PrecursorTreeScanNode while tree updates and layout are suspended. Collapsing throws the
 * children away and leaves the node expandable, so the next expansion fetches them again. A
 * per-source node follows its source's PropertyChanged event and resets its icon and expandability
 * when the load state changes; it unsubscribes on Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using CommonTools;
using quasanix.msparser;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using mdroapi;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Built either for a whole project manager, where source_ stays null and HasSource is false,
    /// or for a single source of an independent multifile project.
    /// </summary>
    public class PrecursorTreeProjectManagerNode : PurifierNode, IProjectDocumentNode
    {
        private ISource source_;
        /// <summary>
        /// Source-tree node this node mirrors. It supplies the project manager, the document, the
        /// tooltip, the node id and the scan nodes that become children here.
        /// </summary>
        private SourceTreeProjectManagerNode projectManagerNode_;

        internal bool HasSource
        {
            get { return Source != null; }
        }

        internal ISource Source
        {
            get { return source_; }
       }

        public IProjectManager ProjectManager
        {
            get { return projectManagerNode_.ProjectManager; }
        }

        /// <summary>
        /// Each source of an independent multifile project has its own project, so the project
        /// whose first source is this node's source is returned. In any other mode, or when no
        /// project matches, the manager's project with number 1 is used.
        /// </summary>
        public IProject Project
        {
            get 
            {
                if (ProjectManager.IsIndependentMultifile)
                {
                    foreach (var project in ProjectManager.Projects)
                    {
                        if (project.Sources.First() == source_)
                        {
                            return project;
                        }
                    }
                }
                return ProjectManager.GetProject(1);
            }
        }

        public GUIProjectDocument ProjectDocument
        {
            get { return projectManagerNode_.ProjectDocument; }
        }

        /// <summary>
        /// Whole-project node: it copies its icon and label from the source-tree node.
        /// </summary>
        public PrecursorTreeProjectManagerNode(SourceTreeProjectManagerNode manager)
        {
            projectManagerNode_ = manager;
            ImageId = projectManagerNode_.ImageId;
            this[0] = projectManagerNode_[0];
            // The node is expandable unless the project is not independent multifile and the first
            // source of its first project is a DIA experiment; DIA gets no precursor children.
            if (manager.ProjectManager.IsIndependentMultifile)
            {
                HasChildren = true;
            }
            else if (manager.ProjectManager.Projects[0].Sources.First().ExperimentType == mdroExperimentType_e.mdroExperimentTypeDIA)
            {
                HasChildren = false;
            }
            else
            {
                HasChildren = true;
            }
        }

        /// <summary>
        /// Per-source node, labelled with the raw file name.
        /// </summary>
        public PrecursorTreeProjectManagerNode(SourceTreeProjectManagerNode manager, ISource source)
        {
            projectManagerNode_ = manager;
            source_ = source;
            this[0] = source.GetRawFileName();
            // A loaded source gets its own icon and is expandable unless it is DIA. An unloaded
            // source shows image 40, has no expander and stays collapsed until
            // source_PropertyChanged sees it load.
            if (source.IsLoaded)
            {
                ImageId = source.GetSourceIconIndex();
                HasChildren = source.ExperimentType != mdroExperimentType_e.mdroExperimentTypeDIA;
            }
            else
            {
                ImageId = 40;
                HasChildren = false;
                Expanded = false;

            }
            // Dispose removes this subscription; until then the source keeps a reference to this
            // node through the event.
            source.PropertyChanged += source_PropertyChanged;
        }

        public override IProjectSourceTreeManager GetProjectDocumentSourceManager()
        {
            return projectManagerNode_.GetProjectDocumentSourceManager();
        }

        public override object GetTooltip()
        {
            return projectManagerNode_.GetTooltip();
        }


        #region AddMSMSScanNodes Functionality

        /// <summary>
        /// DoWork step of the expansion job. It fetches every child node of the source-tree project
        /// node through the worker, keeps only MS/MS and SRM scan nodes and orders them by
        /// precursor m/z, ascending. The result is a List&lt;SourceTreeScanNode&gt; for
        /// doFinishExpandNode.
        /// </summary>
        private void doExpandNodeImpl(Worker worker, DoWorkEventArgs dwea)
        {
            worker.UpdateProgressIndeterminate(string.Format(Purifier.TXT_FETCHING_SCANS,resources.Trees.IDS_SCANCLASS_MSMS),ProgressStatus.OPEN);
            TreeNodeExpansionEventArgs args =
                dwea.Argument as TreeNodeExpansionEventArgs;
            var sourceNodes =
                projectManagerNode_.FetchAllChildNodes(worker);

            // If cancellation was requested during the fetch, the expansion arguments passed as
            // the job argument are marked cancelled and no result is set.
            if (!worker.CancellationPending)
            {
                var result = new List<SourceTreeScanNode>();

                try
                {
                    using (
                        new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                    {
                        // The source-tree project node spans every source of an independent
                        // multifile project, so here only scans whose source is this node's source
                        // are kept.
                        if (ProjectManager.IsIndependentMultifile)
                        {
                            // Ascending order: scans with precursors 500.2 and 301.1 come out as
                            // 301.1 then 500.2.
                            var nodes = from a in sourceNodes
                                        where
                                            a is SourceTreeMSMSNode ||
                                            a is SourceTreeSRMNode
                                        where
                                            (a as SourceTreeScanNode).
                                            Scan.Source == Source
                                        orderby
                                            (a as SourceTreeScanNode).
                                            Scan.PrecursorMzRatio
                                        select a as SourceTreeScanNode;
                            result.AddRange(nodes);
                            dwea.Result = result;
                        }
                        else
                        {
                            var nodes = from a in sourceNodes
                                        where
                                            a is SourceTreeMSMSNode ||
                                            a is SourceTreeSRMNode
                                        orderby
                                            (a as SourceTreeScanNode).
                                            Scan.PrecursorMzRatio
                                        select a as SourceTreeScanNode;
                            result.AddRange(nodes);
                            dwea.Result = result;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure while filtering is logged and not rethrown.
                    PurifierApiEnvironment.LoggingMonitor.LogException(e, ms_loggingmonitor.Source_e.GUI_EXTERNAL, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }

                // The list is set as the result even after a logged failure, so the completion
                // handler receives a list that may be empty.
                dwea.Result = result;
            }
            else
            {
                args.Cancelled = true;
            }
        }

        /// <summary>
        /// Handler for when the thread has finished creating the tree nodes. Populates the tree with scan 
        /// nodes.
        /// </summary>
        /// <param name="worker">The worker that fetched the scan nodes.</param>
        /// <param name="args">Generic arguments for this event.</param>
        public void doFinishExpandNode(Worker worker, RunWorkerCompletedEventArgs args)
        {
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.Message);
                return;
            }
                
            // Only a run that was not cancelled and has a result fills the tree. The finally block
            // below, which restores layout and closes progress, belongs to this branch only.
            if(!args.Cancelled && args.Result != null)
            {
                IPurifierTree tree = null;
                try
                {
                    using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                    {
                        // Off the UI thread this logs a warning and then carries on.
                        if (!Thread.CurrentThread.IsUIThread())
                        {
                            MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Warning, ms_loggingmonitor.Source_e.GUI_EXTERNAL, (int)quasanix.purifier_api.errors.ErrorCodes_e.ERR_MDRO_WARNING, "Warning: Attempting action which will call MDRO on thread other than the main UI thread.  This may cause the application to freeze for a long period of time.", 0);
                        }
                            

                        // The return still passes through finally, so update mode and layout are
                        // restored and progress is closed.
                        if (worker.IsCancelled)
                        {
                            return;
                        }
                        
                        // BeginUpdate on a WinForms tree and the suspended precursor layout batch
                        // the redraw while nodes are added. Both are undone in finally, also when
                        // an exception is logged.
                        tree = PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PrecursorsTree;
                        if (tree is IPurifierWinFormsTree)
                            ((IPurifierWinFormsTree)tree).BeginUpdate();

                        Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.Precursor);
                        var nodes = args.Result as List<SourceTreeScanNode>;

                        if (nodes != null && nodes.Count > 0)
                        {
                            var i = 0;
                            var count = nodes.Count;
                            foreach (var node in nodes)
                            {
                                // Each child wraps the source-tree scan node, so it shares that
                                // node's label, icon, scan and id.
                                AddChildNode(new PrecursorTreeScanNode(node));
                                i++;
                                // The first value is the percent of nodes added; the second maps
                                // it onto the range 50 to 100. With 4 nodes, after the first node
                                // val = 25, which reports 25 and floor(62.5) = 62.
                                var val = (((double)i) / count) * 100.0;
                                worker.UpdateProgress(2, (short)Math.Floor(val),
                                            (short)Math.Floor((((val) / 2.0) + 50)), false,
                                            string.Format(Purifier.TXT_POPULATING, "tree"),
                                            ProgressStatus.POPULATING);
                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    PurifierApiEnvironment.LoggingMonitor.LogException(e, ms_loggingmonitor.Source_e.GUI_EXTERNAL, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
                finally
                {
                    // CallEndUpdate pairs with the BeginUpdate above, which ran only for an
                    // IPurifierWinFormsTree.
                    if (tree != null && tree is IPurifierWinFormsTree)
                    {
                        tree.CallEndUpdate();
                    }

                    Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Precursor);
                    // Progress is closed at 100 whether the loop finished, returned early or
                    // threw.
                    worker.UpdateProgress(2, 100, 100, false,
                                string.Format(Purifier.TXT_POPULATING, "tree"),
                                ProgressStatus.CLOSE);
                }
            }
        }

        #endregion

        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            // Children already present come from an earlier expansion, so nothing is fetched
            // again.
            if(NodesCount > 0)
            {
                return;
            }
                
            //Do everything on the UI thread if not we can potentially end up in a deadlock
            //Where the worker job needs the UI thread to complete but the UI thread cannot
            //continue because one of the UI handlers is waiting inside of a WaitForJobCompletionAtUIThread
            //function.
            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            {
                // The job runs doExpandNodeImpl and then doFinishExpandNode, and carries the
                // expansion arguments so that cancellation can be reported back through them.
                var worker = new Worker(true, false);
                worker.DoWork += doExpandNodeImpl;
                worker.RunWorkerCompleted += doFinishExpandNode;
                WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(
                    new WorkerJob(worker, args, 2,
                                  TaskNames.TASK_POPULATEPRECURSORS,
                                  WorkerJob.ThreadSettings.USE_SYNC_UI_CONTEXT));
            }
        }

        /// <summary>
        /// Collapsing removes the children and sets HasChildren back to true, so the expander stays
        /// visible. The next DoExpandNode then sees NodesCount 0 and fetches the children again.
        /// Layout is suspended around the removal.
        /// </summary>
        public override void DoCollapseNode(TreeNodeExpansionEventArgs args)
        {
            if (NodesCount > 0)
            {
                Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.Precursor);
                ClearChildNodes(true);
                HasChildren = true;
                Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Precursor);
            }
        }

        public override string GetNodeId()
        {
            // In independent multifile mode several of these nodes share one source-tree project
            // node, so the source's hash code tells them apart. In any other mode the project
            // node's id is reused.
            if (ProjectManager.IsIndependentMultifile)
            {
                return Source.GetHashCode().ToString();
            }
            return projectManagerNode_.GetNodeId();
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return ProjectManager == manager;
        }

        // handler for source PropertyChanged events
        private void source_PropertyChanged(object sender,
                                            PropertyChangedEventArgs e)
        {
            // Reacts only to an IsLoaded change on this node's own source.
            if (sender == source_)
            {
                Action delegateFunc = () =>
                    {
                        if (e.PropertyName == "IsLoaded")
                        {
                            // On load the icon and expandability are restored (not expandable for
                            // DIA) and the node stays collapsed. On unload the node is collapsed,
                            // its children are removed, expansion is disabled and image 40 is
                            // shown.
                            if (source_.IsLoaded)
                            {
                                base.HasChildren = source_.ExperimentType != mdroExperimentType_e.mdroExperimentTypeDIA;
                                ImageId = source_.GetSourceIconIndex();
                                Expanded = false;
                            }
                            else
                            {
                                Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.Precursor);
                                Expanded = false;
                                this.ClearChildNodes(false);
                                HasChildren = false;
                                ImageId = 40;
                                Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Precursor);
                            }

                            // In either case the document of the source's project manager is asked
                            // to refresh the GUI.
                            if (Application != null)
                            {
                                var doc = Application.GetProjectDocument(source_.Project.ProjectManager);
                                if (doc != null)
                                {
                                    doc.RaiseGUIRefreshRequest();
                                }
                            }
                        }
                    };
                
                // The work changes tree nodes, so it runs right away on the UI thread and is
                // marshalled there from any other thread.
                if (GUIUtils.IsUIThread)
                {
                    delegateFunc();
                }
                else
                {
                    Application.InvokeOnUIThread(delegateFunc);

                }

            }
        }

        #region IDisposable Members

        private bool disposedValue = false;

        /// <summary>
        /// Runs only once. When disposing is true it unsubscribes from the source, ignoring any
        /// exception from that, and drops both references before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposedValue) {
                if (disposing) {
                    if (source_ != null)
                    {
                        try
                        {
                            source_.PropertyChanged -= source_PropertyChanged;
                        }
                        catch
                        {
                        }
                    }
                    source_ = null;
                    projectManagerNode_ = null;
                }
                base.Dispose(disposing);
                disposedValue = true;
            }

        }


        #endregion
    }
}
