/*
 * Builds the source-tree nodes that sit under a source's TIC entry: the TIC node, scan nodes,
 * MS/MS function grouping nodes and summed-scan nodes. Expanding the TIC node queues a Worker. Its
 * DoWork handler walks scans 1..ScanCount and nests each scan under the most recently seen scan
 * whose id equals its precursor id, then appends one node per summed scan. Its completion handler
 * adds that list to the tree and expands every descendant. Progress for the two phases is reported
 * on a 0–50 and 50–100 overall scale. The TIC node also follows its source's PropertyChanged
 * events to keep summed-scan children and the loaded state in step, and unhooks itself on Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.Utils;

using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Trees;

using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// A node representing a source's TIC.
    /// </summary>
    public partial class SourceTreeTicNode : PurifierNode, IPurifierApiSourceNode
    {
        /// <summary>
        /// Set at the end of the first Dispose call, so the event unsubscribe and the clearing of
        /// Source happen only once; base.Dispose still runs on every call.
        /// </summary>
        private bool disposedValue_;

        /// <summary>
        /// The source whose TIC the node shows.
        /// </summary>
        public ISource Source { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="source">The <see cref="Source"/>.</param>
        public SourceTreeTicNode(ISource source)
            : base()
        {
            // Set the text of this node
            base[0] = "TIC";

            // Source must not be null, since it is dereferenced straight away to subscribe and to
            // read IsLoaded.
            Source = source;

            // The handler keeps summed-scan children and the image in step with the source;
            // Dispose removes it again.
            Source.PropertyChanged += source_PropertyChanged;

            // An unloaded source gets no expander here; HasChildren is set later by the IsLoaded
            // branch of source_PropertyChanged once the source loads.
            if (Source.IsLoaded)
            {
                // A loaded source with zero scans gets no expander, although a later SummedScans
                // change can still turn it on.
                if (Source.ScanCount > 0)
                {
                    HasChildren = true;
                }
                // The IsLoaded handler switches between the same two images when the loaded state
                // changes.
                base.ImageId = (int)PurifierNode.ImageIds.TIC;
            }
            else
            {
                base.ImageId = (int)ImageIds.TIC_UNLOADED;
            }
        }

        /// <summary>
        /// Indicates if this node is related to the specified manager.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <returns>If the node is related to the manager.</returns>
        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            // Both operands are interface references, so this is a reference comparison with the
            // source's owning manager.
            return Source.Project.ProjectManager == manager;
        }

        /// <summary>
        /// Returns a node id.
        /// </summary>
        /// <returns>The node id.</returns>
        public override string GetNodeId()
        {
            // The id is the text form of the underlying data source's Id, so it is shared by
            // anything keyed on that same data source.
            return Source.MdroDataSource.Id.ToString();
        }

        /// <summary>
        /// Note that this method is called asynchronously.
        /// 
        /// <p/><b>Note that this method must be explicitly called within a <see cref="TaskTimer"/>.</b>
        /// 
        /// <p/><b>Note that this method must be explicitly called within a try/catch.</b>
        /// </summary>
        /// <param name="args">Details the current status of expansion</param>
        /// <returns>All retrieved nodes to be added as a child to this node</returns>
        public override IEnumerable<IPurifierTreeNode> FetchChildNodes(TreeNodeExpansionEventArgs args)
        {
            // Lookup scans by precursor node id
            var precursorMap = new Dictionary<int, SourceTreeScanNode>();
            // Only scans with no known precursor go into this list; the others hang below their
            // precursor's node.
            var aChildren = new List<IPurifierTreeNode>();

            // Scan indexes are 1-based, so the loop runs from 1 to ScanCount inclusive, and zero
            // scans gives an empty list.
            var nScans = Source.ScanCount;
            
            // Scans are taken in index order, so a precursor only counts if it comes earlier. For
            // example, scans 1 (id 10, no precursor), 2 (id 11, precursor 10) and 3 (id 12,
            // precursor 11) give scan 1 at top level, 2 under 1 and 3 under 2.
            for (int i = 1; i <= nScans; i++)
            {
                var scan = Source.Scan(i);

                SourceTreeScanNode scanNode = scan.ToSourceTreeScanNode();

                int? precursorId = scan.PrecursorId;

                // A null precursor and the value -1 both mean the scan has no precursor and goes
                // to top level.
                if (precursorId == -1 || precursorId == null || !precursorId.HasValue)
                {
                    aChildren.Add(scanNode);
                } 
                else 
                {
                    // A precursor id that has not been registered yet, because it comes later or
                    // never appears, also leaves the scan at top level.
                    if (!precursorMap.ContainsKey(precursorId.Value))
                    {
                        aChildren.Add(scanNode);
                    } 
                    else
                    {
                        precursorMap[precursorId.Value].AddChildScan(i, scanNode);
                    }
                }
                
                // The scan is registered under its own id after it has been placed, so later scans
                // can attach to it; a repeated id overwrites the entry and later children attach
                // to the newest node.
                precursorMap[scan.MdroScan.Id] = scanNode;
            }

            return aChildren;
        }

        /// <summary>
        /// Do the work to expand a node.
        /// 
        /// <p/><b>Note that this is designed to be executed by a worker, so should not update the UI.</b>
        /// 
        /// <p/><b>Note that this method must be explicitly called within a <see cref="TaskTimer"/>.</b>
        /// </summary>
        /// <param name="worker">The <see cref="Worker"/>.</param>
        /// <param name="dwea">The <see cref="DoWorkEventArgs"/>.</param>
        private void doExpandNodeImpl(Worker worker, DoWorkEventArgs dwea)
        {
            // The TaskTimer covers the whole population pass, including the wait on the background
            // task in the MDRONTA branch.
            using (new TaskTimer(
                string.Format(Purifier.TXT_POPULATING, "TIC child nodes"), ErrorCodes_e.MASPURIFIER_UNCLASSIFIED_ERROR)
            )
            {
                // The as-cast yields null for any other argument type, and args is dereferenced
                // below, so the worker's argument must be a TreeNodeExpansionEventArgs. Its
                // Cancelled flag is the stop signal shared by the scan loop and the watcher task.
                var args = dwea.Argument as TreeNodeExpansionEventArgs;

                // Lookup scans by precursor node id
                var precursorMap = new Dictionary<int, SourceTreeScanNode>();
                var aChildren = new List<IPurifierTreeNode>();

                var nScans = Source.ScanCount;
                // Summed scans are counted in the progress denominator but not looped over. With
                // 90 scans and 10 summed scans, the last scan reports floor(90/100*100) = 90
                // rather than 100.
                var nSummedScans = Source.HasSummedScans ? Source.SummedScans.Count : 0;

                // Holds the last percentage sent, so UpdateProgress is called only when the
                // whole-number percentage changes.
                var previousTaskCompleted = (short)0;

                // The lambda writes its result into dwea.Result, so it must finish before
                // doExpandNodeImpl returns; both branches below run it to completion.
                Action mainLoop = () =>
                {
                    // In the first phase the bar is indeterminate while scan data may be cached
                    // ahead of the loop.
                    worker.UpdateProgressIndeterminate(Purifier.IDS_CACHING_SCAN_DATA, ProgressStatus.InProgress);
                    // Bulk caching runs only in MDRONTA mode with more than one thread allowed and
                    // more than one scan; otherwise each scan is read on demand by Source.Scan.
                    if (PurifierApiEnvironment.IsMDRONTA == true &&
                        PurifierApiEnvironment.MaxThreads > 1 &&
                        nScans > 1)
                    {
                        Source.CacheScans(worker);
                    }

                    // If the job was cancelled during caching, the node is marked unexpanded and
                    // the lambda returns before dwea.Result is set.
                    if (worker.IsCancelled || worker.CancellationPending)
                    {
                        Expanded = false;
                        args.Cancelled = true;
                        return;
                    }

                    // A lockable flag shared with the watcher task below, used to tell it the scan
                    // loop has finished.
                    var mainLoopFinished = new LockableValue<bool>(false);

                    // The watcher polls once a second for a cancel request and turns it into
                    // args.Cancelled. The for loop checks that flag before each scan, so a cancel
                    // stops the loop within about a second plus the time for one scan.
                    Task.Factory.StartNew(() =>
                    {
                        while (!mainLoopFinished.Value)
                        {
                            if (worker.CancellationPending)
                            {
                                Expanded = false;
                                args.Cancelled = true;
                                break;
                            }
                            System.Threading.Thread.Sleep(1000);
                        }
                    });

                    // The loop also ends as soon as the watcher has set args.Cancelled.
                    for (var i = 1; i <= nScans && !args.Cancelled; i++)
                    {
                        // The finally makes progress advance even when reading a scan throws; the
                        // exception still leaves the lambda and ends the loop.
                        try
                        {
                            var scan = Source.Scan(i);

                            SourceTreeScanNode scanNode = scan.ToSourceTreeScanNode();

                            int? precursorId = scan.PrecursorId;

                            if (precursorId == -1 || precursorId == null || !precursorId.HasValue)
                            {
                                aChildren.Add(scanNode);
                            }
                            else
                            {
                                if (!precursorMap.ContainsKey(precursorId.Value))
                                {
                                    aChildren.Add(scanNode);
                                }
                                else
                                {
                                    precursorMap[precursorId.Value].AddChildScan(i, scanNode);
                                }
                            }

                            // The same precursor mapping as in FetchChildNodes: this scan becomes
                            // the target for later scans that name its id as precursor.
                            precursorMap[scan.MdroScanId] = scanNode;
                        }
                        finally
                        {
                            // Worked example: with 200 scans and no summed scans, i = 1 gives
                            // floor(0.5) = 0 and i = 2 gives 1. This is a one-based count over all
                            // entries.
                            var percentageCompleted = (short)Math.Floor(i / ((double)(nScans + nSummedScans)) * 100.0);
                            if (previousTaskCompleted != percentageCompleted)
                            {
                                // This phase fills the first half of the overall bar, so 90% here
                                // shows as 45% overall; doFinishExpandNode reports 50–100.
                                var overallPercentageComplete = (short)(percentageCompleted / 2);
                                worker.UpdateProgress(1, percentageCompleted, overallPercentageComplete, false, "", ProgressStatus.InProgress);
                                previousTaskCompleted = percentageCompleted;
                            }
                        }
                    }

                    // Set only after the loop, so the watcher keeps polling until every scan has
                    // been placed or a cancel is seen.
                    mainLoopFinished.Value = true;

                    // Summed-scan nodes always come after all scan nodes, at top level, and are
                    // skipped once cancelled.
                    if (Source.HasSummedScans && !args.Cancelled)
                    {
                        foreach (var summedScan in Source.SummedScans)
                        {
                            aChildren.Add(new SourceTreeSummedScanNode(summedScan));
                        }
                    }

                    // On cancel the partial list is discarded, so the result is an empty list
                    // rather than null.
                    if (args.Cancelled)
                    {
                        aChildren.Clear();
                    }

                    dwea.Result = aChildren;
                };

                // In MDRONTA mode the application UI is disabled while the loop runs on a pool
                // task that is waited on. The finally re-enables it even when the loop throws.
                // Otherwise the loop runs inline on the worker's thread.
                if (PurifierApiEnvironment.IsMDRONTA == true)
                {
                    PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
                    try
                    {
                        Task.Factory.StartNew(mainLoop).WaitForCompleted(null);
                    }
                    finally
                    {
                        PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
                    }
                }
                else
                {
                    mainLoop();
                }
            }
        }

        /// <summary>
        /// <p/><b>Note that this must be called with the lock <see cref="SourceTreeRawFileNode.BusyLock"/>.</b>
        /// </summary>
        /// <param name="worker">The <see cref="Worker"/>.</param>
        /// <param name="args">The <see cref="RunWorkerCompletedEventArgs"/>.</param>
        private void doFinishExpandNode(Worker worker, RunWorkerCompletedEventArgs args)
        {
            // The finally below runs on every path, including the early returns for an error or a
            // cancel.
            try
            {
                if (args.Error != null)
                {
                    // A worker error is shown to the user and no children are added; the finally
                    // then closes the progress job.
                    MessageBox.Show(args.Error.Message);
                    return;
                }
                if (args.Cancelled)
                {
                    return;
                }

                // Result is the list built by doExpandNodeImpl; it stays null when the job was
                // cancelled before the scan loop started.
                if (args.Result != null)
                {
                    IPurifierTree tree = null;

                    // For a WinForms-based tree, layout and drawing are held off during the bulk
                    // add and resumed by the block after the TaskTimer.
                    if (TreeUtils.GetTree(this, out tree) 
                        && tree is IPurifierWinFormsTree)
                    {
                        (tree as IPurifierWinFormsTree).SuspendLayout();
                        (tree as IPurifierWinFormsTree).BeginUpdate();
                    }
                    using (new TaskTimer(string.Format(Purifier.TXT_EXPANDING_NODE, "TIC"), 
                        ErrorCodes_e.MASPURIFIER_UNCLASSIFIED_ERROR))
                    {
                        // The cast requires the worker result to be a List<IPurifierTreeNode>,
                        // which is what doExpandNodeImpl stores.
                        var aChildNodes = args.Result as List<IPurifierTreeNode>;

                        // curChild starts at 1 so that the last child yields exactly 100. An empty
                        // list never enters the loop, so there is no division by zero.
                        int curChild = 1;
                        int count = aChildNodes.Count;
                        double completed = 0;

                        foreach (var child in aChildNodes)
                        {
                            AddChildNode(child);
                            // Each top-level child is expanded together with its whole subtree, so
                            // precursor chains and function groups appear open.
                            expandChildNodes(child);

                            // Worked example with 4 children: done is 25, 50, 75 and 100. The
                            // overall values are floor(done/2)+50, which gives 62, 75, 87 and 100,
                            // the second half of the bar.
                            double done = (double)curChild / count * 100;
                            curChild++;
                            // An update is sent only when the whole-number part of done changes.
                            if ((short)completed != (short)done)
                            {
                                worker.UpdateProgress(2, (short)Math.Floor(done), (short)(Math.Floor(done / 2) + 50), false, string.Format(Purifier.TXT_POPULATING, "TIC"));
                                completed = done;
                            }
                        }

                        // Marks stage 2 complete whether or not any intermediate update was sent.
                        worker.UpdateProgress(2, 100, 100, false, "", ProgressStatus.Completed);
                    }
                    // This undoes the suspend and BeginUpdate done above; tree is non-null only
                    // when TreeUtils.GetTree found a tree.
                    if (tree != null 
                        && tree is IPurifierWinFormsTree)
                    {
                        tree.CallEndUpdate();
                        (tree as IPurifierWinFormsTree).ResumeLayout();
                        (tree as IPurifierWinFormsTree).RecalcLayout();
                    }
                }
            }
            finally
            {
                // After a cancel or an error, the progress job is completed and any visible
                // progress dialog is asked to close. Without this, the progress display would stay
                // open.
                if (worker.CancellationPending || worker.IsCancelled || args.Error != null)
                {
                    try
                    {
                        // Any exception from CompleteTask is swallowed so that closing the dialog
                        // still runs.
                        PurifierProgressPump.GetDefaultProgressPump().CompleteTask(worker.ProgressJobId);
                    }
                    catch (Exception ex)
                    { }
                    if (Application.ProgressDialog != null && 
                        Application.ProgressDialog.IsVisible)
                    {
                        Application.ProgressDialog.RequestClose();
                    }
                }
            }
        }

        /// <summary>
        /// Expands all child nodes.
        /// </summary>
        /// <param name="node">The node to catch all child nodes.</param>
        private void expandChildNodes(IPurifierTreeNode node) 
        {
            // Only nodes that have children and are not yet expanded are opened. An already
            // expanded node is skipped along with its whole subtree.
            if (node.HasChildren && !node.Expanded)
            {
                node.SilentlyExpand();

                // Recursion goes depth-first through the children that SilentlyExpand has made
                // available.
                foreach (IPurifierTreeNode child in node.GetNodes())
                {
                    expandChildNodes(child);
                }
            }
        }

        /// <summary>
        /// Expand this node and the scan.
        /// </summary>
        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            // Children are fetched only once; a populated node keeps its children until the source
            // unloads and ClearChildNodes empties it.
            if (NodesCount > 0)
            {
                return;
            }

            // Expanding an unloaded source does nothing; loading must be triggered elsewhere, and
            // the IsLoaded handler then enables the expander.
            if (!Source.IsLoaded)
            {
                // Note: Do not load the Source here.
                return;
            }

            // Do in background worker to lock UI
            using (new TaskTimer(
                string.Format(
                    Purifier.TXT_EXPANDING_NODE, string.Format("SourceTreeTicNode'{0}'", Source.GetRawFileName())
                ),
                ms_loggingmonitor.getDefaultMonitor(), ErrorCodes_e.MASPURIFIER_UNCLASSIFIED_ERROR)
            )
            {
                // The DoWork handler builds the child list off the UI path. The completion handler
                // then adds it to the tree and reports the second progress stage.
                var sw = new Worker(true, false);
                sw.DoWork += doExpandNodeImpl;
                sw.RunWorkerCompleted += doFinishExpandNode;
                // The expansion args are handed to the job; doExpandNodeImpl requires them as its
                // DoWork argument.
                WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(
                    new WorkerJob(
                        sw,
                        args, 2, TaskNames.TASK_POPULATETIC, WorkerJob.ThreadSettings.Foreground
                    )
                );
            }
        }        

        /// <summary>
        /// Do the working of collapsing this node.
        /// 
        /// <p/><b>Note that this method must be explicitly called within a <see cref="TaskTimer"/>.</b>
        /// </summary>
        /// <param name="args">An instance of <see cref="TreeNodeExpansionEventArgs"/> that details the current status of expansion</param>
        public override void DoCollapseNode(TreeNodeExpansionEventArgs args)
        {
        }

        #region Event Handlers
        /// <summary>
        /// Only SummedScans and IsLoaded changes from this node's own Source are acted on; all
        /// other properties are ignored.
        /// </summary>
        private void source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == Source)
            {
                if (e.PropertyName == "SummedScans")
                {
                    var bUpdateChildren = false;
                    if (Source.HasSummedScans)
                    {
                        // While the node has never been populated, no children are built; the
                        // expander is just turned on. A later expansion then picks up the summed
                        // scans through doExpandNodeImpl.
                        if (!Expanded && NodesCount == 0)
                        {
                            //  Not loaded, or new sources, etc. so do nothing, BUT make
                            //      sure the node can be expanded!
                            if (!HasChildren)
                            {
                                HasChildren = true;
                            }
                            return;
                        }

                        // Collects the summed scans that already have a node, so only missing ones
                        // are added. Matching uses SummedScan's equality and hashing.
                        var aCurrentDisplayedNodes = new HashSet<SummedScan>();

                        foreach (var node in GetNodes())
                        {
                            if (node is SourceTreeSummedScanNode)
                            {
                                aCurrentDisplayedNodes.Add((node as SourceTreeSummedScanNode).SummedScan);
                            }
                        }

                        // Becomes true once at least one summed-scan node has been added, which
                        // triggers the redisplay below.
                        var bInsertSpace = false;

                        // New summed-scan nodes are appended after the existing children, in the
                        // source's order.
                        foreach (var summedScan in Source.SummedScans)
                        {
                            if (!aCurrentDisplayedNodes.Contains(summedScan))
                            {
                                AddChildNode(new SourceTreeSummedScanNode(summedScan));
                                if (!bInsertSpace)
                                {
                                    bInsertSpace = true;
                                }
                            }
                        }

                        // Collapsing and re-expanding makes the newly added nodes show.
                        if (bInsertSpace)
                        {
                            Collapse();
                            Expand();
                        }

                        // The removal pass runs only when more summed scans are displayed, counted
                        // before the additions above, than the source now holds. For example,
                        // three displayed and two in the source starts it.
                        bUpdateChildren = aCurrentDisplayedNodes.Count > Source.SummedScans.Count;
                    }
                    else
                    {
                        // With no summed scans left, every summed-scan node is removed.
                        bUpdateChildren = true;
                    }

                    if (bUpdateChildren)
                    {
                        // Nodes to remove are collected first so the child collection is not
                        // changed while it is being enumerated.
                        var aNodesToRemove = new List<IPurifierTreeNode>();
                        foreach (var node in GetNodes())
                        {
                            if (node is SourceTreeSummedScanNode)
                            {
                                if (!Source.HasSummedScans || !Source.SummedScans.Contains((node as SourceTreeSummedScanNode).SummedScan))
                                {
                                    aNodesToRemove.Add(node);
                                }
                            }
                        }

                        if (aNodesToRemove.Count > 0)
                        {
                            IPurifierTreeNode nextNodeToEnsureVisible = null;

                            // When exactly one node goes, a neighbour is remembered so the tree
                            // can scroll to it; the older sibling is preferred.
                            if (aNodesToRemove.Count == 1)
                            {
                                nextNodeToEnsureVisible = aNodesToRemove[0].OlderSibling != null ? aNodesToRemove[0].OlderSibling : aNodesToRemove[0].YoungerSibling;
                            }

                            foreach (var node in aNodesToRemove)
                            {
                                RemoveChildNode(node);
                            }

                            // The node is redisplayed after removal, just as after additions.
                            Collapse();
                            Expand();

                            // The warning goes to the default logging monitor as a fixed text each
                            // time summed-scan nodes are removed.
                            ms_loggingmonitor.getDefaultMonitor().logMessage(
                                ms_loggingmonitor.Level_e.Warning, ms_loggingmonitor.Source_e.GUI_Framework,
                                0, "Remove any displayed ScanView for deleted summed scans nodes"
                            );

                            // Scrolling happens only when the main window implements
                            // IPurifierGUIApplication, through its source tree.
                            if (nextNodeToEnsureVisible != null && 
                                System.Windows.Application.Current.MainWindow != null &&
                                System.Windows.Application.Current.MainWindow is IPurifierGUIApplication)
                            {
                                (System.Windows.Application.Current.MainWindow as IPurifierGUIApplication).ExplorerTreesManager.SourceTree.EnsureVisible(nextNodeToEnsureVisible);
                            }
                        }
                    }
                }
                else if (e.PropertyName == "IsLoaded")
                {
                    // On load, the node gets the TIC image and an expander only if the source has
                    // scans.
                    if (Source.IsLoaded)
                    {
                        base.ImageId = (int)PurifierNode.ImageIds.TIC;
                        HasChildren = (Source.ScanCount > 0);

                        // The nearest SourceTreeProjectManagerNode ancestor, if there is one, has
                        // its child node lookups cleared once the source has loaded.
                        var parentNode = FindFirstParentNodeOfType<SourceTreeProjectManagerNode>();
                        if (parentNode != null)
                        {
                            parentNode.ClearChildNodeLookups();
                        }
                    }
                    else
                    {
                        // On unload, all children are dropped. NodesCount is then zero, so the
                        // next DoExpandNode after a reload populates the node again.
                        base.ImageId = (int)ImageIds.TIC_UNLOADED;
                        ClearChildNodes();
                        HasChildren = false;
                    }

                    // In both cases the project document for this source's manager is asked to
                    // refresh the GUI, if every link in that chain is non-null.
                    if (Application != null && 
                        Source != null && Source.Project != null && Source.Project.ProjectManager != null)
                    {
                        var midoc = Application.GetProjectDocument(Source.Project.ProjectManager);
                        if (midoc != null)
                        {
                            midoc.RaiseGUIRefreshRequest();
                        }
                    }
                }
            }
        }
        #endregion

        #region IDisposable Support

        /// <summary>
        /// The handler is removed only on an explicit dispose, but Source is cleared on both paths.
        /// Members that read Source, such as GetNodeId, must not be used afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                if (disposing)
                {
                    if (Source != null)
                    {
                        Source.PropertyChanged -= source_PropertyChanged;
                    }
                }

                Source = null;

                disposedValue_ = true;
            }

            base.Dispose(disposing);
        }
        #endregion
    }

    /// <summary>
    /// Node that represents a summed scan.
    /// </summary>
    public class SourceTreeSummedScanNode : PurifierNode, IPurifierApiSourceNode, ISpectrumSource
    {
        /// <summary>
        /// The wrapped summed scan.
        /// </summary>
        private SummedScan summedScan_;

        private bool disposedValue_;

        /// <summary>
        /// Null after Dispose, since Dispose clears the backing field.
        /// </summary>
        public SummedScan SummedScan
        {
            get { return summedScan_; }
        }

        /// <summary>
        /// Read from the summed scan each time, so it fails once Dispose has cleared summedScan_.
        /// </summary>
        public ISource Source
        {
            get { return summedScan_.GetSource(); }
        }

        /// <summary>
        /// The label is the resource format filled with the scan range's Start and End. The node is
        /// a leaf and is never expanded.
        /// </summary>
        public SourceTreeSummedScanNode(quasanix.purifier_api.SummedScan summedScan)
        {
            summedScan_ = summedScan;

            base.ImageId = (int)PurifierNode.ImageIds.SUMMED_SCAN;
            base[0] = string.Format(resources.Trees.IDS_SOURCE_SUMMED_SCAN_TEXT, SummedScan.Start, SummedScan.End);

            base.HasChildren = false;
        }

        #region ITagProvider overrides

        /// <summary>
        /// The tooltip uses the same text as the node label.
        /// </summary>
        public override object GetTooltip()
        {
            return string.Format(resources.Trees.IDS_SOURCE_SUMMED_SCAN_TEXT, 
                summedScan_.Start, 
                summedScan_.End
                );
        }
        #endregion

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            // As with the TIC node, this is a reference comparison with the owning source's
            // project manager.
            return Source.Project.ProjectManager == manager;
        }

        public override string GetNodeId()
        {
            // Summed-scan nodes are keyed by their summed scan, not by the source.
            return SummedScan.GetSummedScanSourceTreeId();
        }

        #region ISpectrumSource Members

        public Spectrum ToSpectrum()
        {
            // The node is a spectrum source by handing both calls to the wrapped summed scan.
            return SummedScan.ToSpectrum();
        }

        public ISource GetSource()
        {
            return SummedScan.GetSource();
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Only the reference to the summed scan is dropped; SummedScan and Source are unusable
        /// after this.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                summedScan_ = null;

                disposedValue_ = true;
            }

            base.Dispose(disposing);
        }
        #endregion
    }

    /// <summary>
    /// Node that represents a function.
    /// </summary>
    public class SourceTreeFunctionNode : PurifierNode
    {
        /// <summary>
        /// The function.
        /// </summary>
        private int function_;

        /// <summary>
        /// List of child scans.
        /// </summary>
        private List<int> childScans_;

        /// <summary>
        /// Used by SourceTreeScanNode.AddChildScan to find an existing group for a label function
        /// before creating a new one.
        /// </summary>
        internal int Function { get { return function_; } }

        /// <summary>
        /// The label is the function number put into the IDS_MSMS_FUNCTION resource format.
        /// </summary>
        public SourceTreeFunctionNode(int function)
        {
            function_ = function;
            // Set the text of this node
            base[0] = string.Format(resources.Trees.IDS_MSMS_FUNCTION, function_);
            base.ImageId = (int)PurifierNode.ImageIds.PARENT_SCAN_FUNCTION;
        }

        /// <summary>
        /// The list is created on first use. The scan node itself must be added by the caller
        /// through AddChildNode; this only records the index and turns on the expander.
        /// </summary>
        public void AddChildScan(int iScanIndex)
        {
            if (childScans_ == null)
            {
                childScans_ = new List<int>();
            }
            childScans_.Add(iScanIndex);
            if (!HasChildren)
            {
                HasChildren = true;
            }
        }

        public override string GetNodeId()
        {
            // The id is "fnc" followed by the function number; function 3 gives "fnc3".
            return "fnc" + function_;
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <param name="args"></param>
        public override void DoCollapseNode(TreeNodeExpansionEventArgs args)
        {
        }

        /// <summary>
        /// Returns the nearest SourceTreeScanNode ancestor. The climb stops at the first ancestor
        /// whose parent is not a PurifierNode and returns null if none is found.
        /// </summary>
        public SourceTreeScanNode FindParentScanNode()
        {
            if (Parent is SourceTreeScanNode)
            {
                return Parent as SourceTreeScanNode;
            }
            else
            {
                var parentNode = Parent;
                while (parentNode.Parent != null && parentNode.Parent is PurifierNode)
                {
                    parentNode = parentNode.Parent;
                    if (parentNode is SourceTreeScanNode)
                    {
                        return parentNode as SourceTreeScanNode;
                    }
                }
            }
            return null;
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            var parentScanNode = FindParentScanNode();

            // A function node with no scan ancestor belongs to no manager.
            return  parentScanNode != null &&parentScanNode.Scan.Source.Project.ProjectManager == manager;
        }
    }

    /// <summary>
    /// Node that represents a scan.
    /// </summary>
    public abstract partial class SourceTreeScanNode : PurifierNode
    {
        /// <summary>
        /// Holding the scan weakly lets it be collected; the Scan getter reloads it by index when
        /// that happens.
        /// </summary>
        private System.WeakReference<Scan> scan_;
        /// <summary>
        /// List of child scans.
        /// </summary>
        private List<int> childScans_;
        
        /// <summary>
        /// The wrapped scan.
        /// </summary>
        public Scan Scan { 
            // The getter returns null when no scan was ever set. It also returns null when the
            // scan has been collected and there is no SourceTreeRawFileNode ancestor to reload it
            // from.
            get
            {
                if (scan_ != null)
                {
                    Scan aScan = null;
                    if (!scan_.TryGetTarget(out aScan))
                    {
                        var parentRawFileNode = this.FindFirstParentNodeOfType<SourceTreeRawFileNode>();
                        if (parentRawFileNode != null)
                        {
                            // The reload uses the stored 1-based scan index against the raw file
                            // node's source and puts the new scan back into the same weak
                            // reference.
                            aScan = parentRawFileNode.Source.Scan(iScanIndex_);
                            scan_.SetTarget(aScan);
                        }
                    }
                    return aScan;
                }
                return null;
            }
            // The weak reference is created once and then retargeted, so later assignments keep
            // the same object.
            private set
            {
                if (scan_ == null)
                {
                    scan_ = new System.WeakReference<Scan>(value);
                }
                else
                {
                    scan_.SetTarget(value);
                }
            }
        }

        /// <summary>
        /// The scan index.
        /// </summary>
        private int iScanIndex_ = 0;

        /// <summary>
        /// The node id.
        /// </summary>
        private string id_ = string.Empty;

        /// <summary>
        /// The index is kept so the Scan getter can fetch the scan again after it has been
        /// collected.
        /// </summary>
        public SourceTreeScanNode(Scan scan, int iScanIndex)
            : base()
        {
            Scan = scan;
            iScanIndex_ = iScanIndex;
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return Scan.Source.Project.ProjectManager == manager;
        }

        /// <summary>
        /// Return a unique id/key for this instance
        /// </summary>
        public override string GetNodeId()
        {
            // The id comes from the scan itself, so it needs the Scan getter to return a value.
            return Scan.GetScanLookupId();
        }

        /// <summary>
        /// Adds a child scan.
        /// </summary>
        /// <param name="iChildScanIndex">The scan index of the new child scan.</param>
        /// <param name="childNode">The child scan node.</param>
        public void AddChildScan(int iChildScanIndex, SourceTreeScanNode childNode)
        {
            if (childScans_ == null)
            {
                childScans_ = new List<int>();
            }
            // The index is stored so that DoExpandNode can rebuild the children from the parent
            // source if the node has none.
            childScans_.Add(iChildScanIndex);
            if (!HasChildren)
            {
                HasChildren = true;
            }

            // A label function of -1 puts the child directly under this scan. Any other value
            // groups it under one function node per number. For children with label functions 2, 2
            // and -1, the result is one "2" node holding two scans plus one direct scan node.
            int iLabelFunction = childNode.Scan.LabelFunction;
            if (iLabelFunction == -1)
            {
                AddChildNode(childNode);
            }
            else
            {
                SourceTreeFunctionNode childFunctionNode = null;

                // An existing function node with the same number is reused, so each number gets at
                // most one group under this scan.
                if (NodesCount > 0)
                {
                    foreach (IPurifierTreeNode node in GetNodes())
                    {
                        if (node is SourceTreeFunctionNode && (node as SourceTreeFunctionNode).Function == iLabelFunction)
                        {
                            childFunctionNode = node as SourceTreeFunctionNode;
                            break;
                        }
                    }
                }

                if (childFunctionNode == null)
                {
                    childFunctionNode = new SourceTreeFunctionNode(iLabelFunction);
                    AddChildNode(childFunctionNode);
                    // A new group is flagged as expanded when it is created.
                    childFunctionNode.SetExpanded(true);
                }

                childFunctionNode.AddChildScan(iChildScanIndex);
                childFunctionNode.AddChildNode(childNode);
            }
        }

        /// <summary>
        /// Format this nodes tip.
        /// </summary>
        /// <returns>A formatted tip.</returns>
        public string FormatTip()
        {
            try
            {
                // If building the tooltip throws, the exception message is returned as the tip
                // text instead.
                return Scan.GetTreeToolTipText();
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Find the first parent source node of this node.
        /// </summary>
        /// <returns>The parent source node.</returns>
        public IPurifierApiSourceNode FindParentSourceNode()
        {
            // Returns the nearest IPurifierApiSourceNode ancestor, such as the TIC node, whose
            // Source supplies scans during expansion; it is null if there is none.
            IPurifierTreeNode parentNode = ParentNode;
            if (parentNode is IPurifierApiSourceNode)
            {
                return parentNode as IPurifierApiSourceNode;
            }
            while (parentNode.ParentNode != null)
            {
                parentNode = parentNode.ParentNode;
                if (parentNode is IPurifierApiSourceNode)
                {
                    return parentNode as IPurifierApiSourceNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Expanding this node so that child scans are added.
        /// 
        /// <p/><b>Note that this must be explicitly called with a lock to SourceTreeRawFileNode instance, that lock
        /// should exist while the instance of the TaskTimer associated with this call is in scope.</b>
        /// </summary>
        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            try
            {
                // Nodes already added by AddChildScan during the TIC expansion make this return
                // early. The rebuild runs only when the node has no children.
                if (NodesCount > 0)
                {
                    return;
                }

                var aChildNodes = new List<IPurifierTreeNode>();

                IPurifierApiSourceNode parentSourceNode = FindParentSourceNode();
                if (parentSourceNode != null)
                {
                    Action mainLoop = () =>
                    {
                        var source = parentSourceNode.Source;
                        if (source != null)
                        {
                            // Lookup scans by precursor node id
                            var lookup = new Dictionary<int, SourceTreeFunctionNode>();

                            if (childScans_ != null)
                            {
                                // Each recorded index is re-read from the parent source with
                                // Source.Scan, then placed directly or under its function group as
                                // in AddChildScan.
                                foreach (var iScan in childScans_)
                                {
                                    var scan = source.Scan(iScan);

                                    SourceTreeScanNode scanNode = scan.ToSourceTreeScanNode();
                                    var iLabelFunction = scan.LabelFunction;
                                    if (iLabelFunction == -1)
                                    {
                                        aChildNodes.Add(scanNode);
                                    }
                                    else
                                    {
                                        SourceTreeFunctionNode childScanFunctionNode = null;
                                        if (lookup.ContainsKey(iLabelFunction))
                                        {
                                            childScanFunctionNode = lookup[iLabelFunction];
                                        }
                                        else
                                        {
                                            childScanFunctionNode = new SourceTreeFunctionNode(iLabelFunction);
                                            childScanFunctionNode.AddChildScan(iScan);
                                            lookup[iLabelFunction] = childScanFunctionNode;
                                            aChildNodes.Add(childScanFunctionNode);
                                            childScanFunctionNode.SetExpanded(true);
                                        }

                                        childScanFunctionNode.AddChildScan(iScan);
                                        childScanFunctionNode.AddChildNode(scanNode);
                                    }
                                }
                            }
                        }
                    };

                    // In MDRONTA mode the rebuild runs on a pool task that is waited on; here the
                    // application UI is not disabled.
                    if (PurifierApiEnvironment.IsMDRONTA == true)
                    {
                        Task.Factory.StartNew(mainLoop).WaitForCompleted(null);
                    }
                    else
                    {
                        mainLoop();
                    }
                }

                // The nodes are added to the tree only after the list is complete. Each one that
                // has children and is not yet expanded is opened one level.
                foreach (var node in aChildNodes)
                {
                    AddChildNode(node);
                    if (node.HasChildren && !node.Expanded)
                    {
                        node.SilentlyExpand();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported through the application rather than thrown to the tree.
                Application.ReportException(ex);
            }
        }

        /// <summary>
        /// Nothing to collapse.
        /// </summary>
        /// <param name="args">The <see cref="TreeNodeExpansionEventArgs"/>.</param>
        public override void DoCollapseNode(TreeNodeExpansionEventArgs args)
        {
        }

        #region IDisposable Support
        /// <summary>
        /// Set on the first Dispose so the weak reference is dropped only once.
        /// </summary>
        private bool disposedValue_ = false; // To detect redundant calls

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                // With the weak reference gone, the Scan getter returns null, so GetNodeId and
                // IsNodeFromProjectManager must not be called after Dispose.
                scan_ = null;

                disposedValue_ = true;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
