using System;
using System.ComponentModel;
using System.Linq;

using System.Threading.Tasks;

using PurifierApiExtensionMethods;

using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.tasks;

using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Utilities;

using GUIUtils = quasanix.purifier.gui.Utilities.GUIUtils;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Represents a Project level node in the PeakListTree
    /// </summary>
    internal class PeakListTreeProjectNode : PurifierNode
    {
        private IProject project_;
        private ISource source_;
        /// <summary>
        /// Gets the project represented by this node
        /// </summary>
        public IProject Project
        {
            get
            {
                return project_;
            }
        }

        /// <summary>
        /// Gets the ProjectManager containing the project this node represents
        /// </summary>
        public IProjectManager ProjectManager
        {
            get { return project_.ProjectManager; }
        }

        /// <summary>
        /// Gets the source representing the project this node represents
        /// </summary>
        public ISource Source
        {
            get
            {
                return source_;
            }
        }

        /// <summary>
        /// Constructs a peaklist tree node that represents the project param
        /// </summary>
        /// <param name="project">the project to represent</param>
        public PeakListTreeProjectNode(IProject project)
            : base()
        {
            project_ = project;

            ISource rawSource;
            // Only the first source is used; First() throws if the project has no sources, so a
            // project must carry at least one.
            rawSource = project.Sources.First();
            source_ = rawSource;

            this[0] = source_.GetRawFileName();

            // Three load states, checked in this order: peak lists loaded, raw source loaded only,
            // nothing loaded. Loaded peak lists always mean children exist, while a loaded source
            // only has children when the project reports peak lists.
            if (Project.PeakLists.Loaded == true)
            {
                ImageId = project_.Sources.First().GetSourceIconIndex();

                HasChildren = true;
            }
            else if (source_.IsLoaded == true)
            {
                ImageId = source_.GetSourceIconIndex();
                HasChildren = Project.HasPeaklists;
            }
            else
            {
                // Icon index 40 marks an unloaded project; the unload handler sets the same value,
                // so both places must stay in step.
                ImageId = 40;
                HasChildren = false;
            }

            // expand children if existing, e.g. in case of merged projects.
            if (HasChildren)
            {
                Expanded = NodesCount > 0;
            }

            // Subscribed for the node's lifetime; Dispose removes this handler so the source does
            // not keep the node alive.
            source_.PropertyChanged += source_PropertyChanged;
        }

        /// <summary>
        /// Determines if the provided IProjectManager is the same as the one contained
        /// by this node
        /// </summary>
        /// <param name="manager">The IProjectManager to check</param>
        /// <returns>True if this node contains manager, false otherwise</returns>
        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return ProjectManager == manager;
        }

        /// <summary>
        /// Retrieves the node id for this node which is the project title
        /// </summary>
        /// <returns>the project title</returns>
        public override string GetNodeId()
        {
            return Project.Title;
        }

        /// <summary>
        /// Gets the tooltip for this node
        /// </summary>
        /// <returns>the tooltip for this node which is the project title</returns>
        public override object GetTooltip()
        {
            return Project.Title;
        }

        /// <summary>
        /// Determines how to respond to PropertyChanged events invoked
        /// on a Source object
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsLoaded changes on this node's own source are handled; every other property
            // change is ignored.
            if (sender == source_ && e.PropertyName == "IsLoaded")
            {
                if (source_.IsLoaded == true)
                {
                    Action updateFn = () =>
                    {
                        HasChildren = Project.HasPeaklists;
                        ImageId = source_.GetSourceIconIndex();
                        // expand children if existing, e.g. in case of merged projects.
                        Expanded = NodesCount > 0;
                    };

                    // Load state can change on a worker thread, so node properties are only
                    // touched on the UI thread; on the UI thread the update runs inline.
                    if (!GUIUtils.IsUIThread)
                    {
                        RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication,
                                                                updateFn, false);

                    }
                    else
                    {
                        updateFn();
                    }
                }
                else
                {
                    Action updateFn = () =>
                    {
                        // Layout is suspended so collapsing, clearing children and resetting the
                        // icon redraw once instead of after each step.
                        Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.PeakList);

                        // Collapsed before the children are cleared so the tree is not left
                        // expanded over nodes that no longer exist.
                        Expanded = false;

                        ClearChildNodes(false);
                        HasChildren = false;
                        ImageId = 40;

                        Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.PeakList);
                    };

                    if (!GUIUtils.IsUIThread)
                    {
                        RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication,
                                                         updateFn, false);
                    }
                    else
                    {
                        updateFn();
                    }

                    // The peak lists are unloaded after the node update is dispatched; peak-list
                    // data without its raw source is dropped too.
                    if (Project.PeakLists.Loaded == true)
                    {
                        Project.PeakLists.Unload(false);
                    }
                }

                // The document refresh runs for both load and unload, and only when an application
                // and a project document exist.
                if (Application != null)
                {
                    GUIProjectDocument gpdoc = Application.GetProjectDocument(source_.Project.ProjectManager);

                    if (gpdoc != null)
                    {
                        gpdoc.RaiseGUIRefreshRequest();
                    }
                }
            }
        }

        /// <summary>
        /// Called when a node is expanded
        /// </summary>
        public override async void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            Worker worker;

            using (TaskTimer tt = new TaskTimer(string.Format(resources.Purifier.TXT_EXPANDING_NODE, "PeakListTreeProjectNode")))
            using (var wfhLongWaitHelper = new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            {
                // An existing node set is kept as is; a PeakListNodeSorter handler is cleared so
                // the request changes nothing, and no repopulation is queued.
                if (NodesCount > 0)
                {
                    // Nodes already exist. Perhaps it's a new asc order request.
                    if (args.SortHandler != null && args.SortHandler is PeakListNodeSorter)
                    {
                        args.SortHandler = null;
                    }
                    return;
                }

                // This path applies only to a mouse click on the last clicked node whose project
                // has peak lists that are not loaded yet.
                if (args != null
                    && args.IsFromMouseClick
                    && ReferenceEquals(Application.ExplorerTreesManager.LastClickedNode, this)
                    && Project.HasPeaklists
                    && !Project.PeakLists.Loaded)
                {

                    using (var appBusyLock = new ApplicationBusyLock())
                    {
                        // The node has PeakLists but these are not loaded. This is because the
                        // user expanded the node with a single click prior to loading the
                        // peak lists. Simplest solution seems to be to load the Peak lists
                        // and wait to complete before populating the Peak Lists Tree

                        bool wasEnabled = PurifierGUISettings.PurifierApplication.GetIsEnabled();

                        bool havePeaklists = false;

                        if (wasEnabled)
                        {
                            PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
                        }

                        try
                        {
                            // Prepare for load peak lists operation.
                            await Task.Run(() =>
                            {
                                var n = Project.PeakLists.Count;
                                havePeaklists = n > 0;

                            }).ConfigureAwait(true);
                        }
                        catch (Exception)
                        {
                            // The load job below reads the peak lists again and reports any
                            // error itself.
                            havePeaklists = true;
                        }
                        finally
                        {
                            if (wasEnabled)
                            {
                                PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
                            }
                        }

                        // No peak lists after loading means nothing to populate, so no worker is
                        // queued.
                        if (!havePeaklists)
                        {
                            return;
                        }
                    }
                }

                // Population runs through the shared worker queue; doExpandNodeImpl fills the
                // nodes and doFinishExpandNode completes the expansion.
                worker = new Worker(true, false);
                worker.DoWork += doExpandNodeImpl;
                worker.RunWorkerCompleted += doFinishExpandNode;
                WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(new WorkerJob(worker, args, 2, TaskNames.TASK_LOADPEAKLISTS, WorkerJob.ThreadSettings.MultiThreaded));
            }
        }

        /// <summary>
        /// Internal implementation of the expandNode work
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="dwea"></param>
        private void doExpandNodeImpl(Worker worker, DoWorkEventArgs dwea)
        {
            TreeNodeExpansionEventArgs tneea =
                dwea.Argument as TreeNodeExpansionEventArgs;

            // With no explicit sort handler and scan-ID order off, the tree's current sort order
            // is used; with scan-ID order on, the handler stays null.
            if (tneea.SortHandler == null && !PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree.IsSortByScanID)
            {
                tneea.SortHandler = PurifierGUISettings.
                    PurifierApplication.ExplorerTreesManager.
                    PeakListsTree.SortOrder.ToIComparer();
            }

            TreeUtils.PopulatePeakListNodes(worker, Project, this, tneea);
        }

        /// <summary>
        /// Called when the worker has finished
        /// </summary>
        /// <param name="results"></param>
        private void doFinishExpandNode(Worker worker, RunWorkerCompletedEventArgs args)
        {
            TreeUtils.FinishExpandingPeakListsParentNode(worker, args, this);
        }

        /// <summary>
        /// Called when a node is collapsed
        /// </summary>
        public override void DoCollapseNode(TreeNodeExpansionEventArgs args)
        {
        }

        /// <summary>
        /// DISPOSE METHODS
        /// </summary>
        #region IDisposable Members

        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// IDisposable dispose implementation
        /// </summary>
        /// <param name="disposing">true if disposing, false otherwise</param>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The handler is only removed on an explicit Dispose; on the finalizer path only
                // the references are dropped.
                if (disposing && source_ != null)
                {
                    source_.PropertyChanged -= new PropertyChangedEventHandler(source_PropertyChanged);
                }

                source_ = null;
                project_ = null;

                base.Dispose(disposing);

                // note disposing has been done.
                disposedValue = true;
            }
        }

        #endregion IDisposable Members
    }
}
