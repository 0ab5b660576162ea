/*
 * Builds, finishes expanding and selects nodes in the explorer trees, reporting work through a
 * Worker and stopping early on either the worker's cancellation or the default progress pump's
 * token. Peak-list expansion runs in two phases that share one progress scale. The first phase
 * caches scan data and builds one node per precursor of every peak list, in parallel or
 * sequentially; it reports 0–50. The second phase attaches those nodes to the parent on the
 * calling thread and reports 50–100. The completion handler then silently expands each child. Tree
 * updates and layout are suspended before the build and resumed afterwards, so node changes are
 * not painted one by one.
 */
namespace quasanix.purifier.gui.Trees
{
    #region Using Directives

    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using mdroapi;

    using quasanix.msparser;
    using quasanix.purifier.gui.events;
    using quasanix.purifier.gui.resources;
    using quasanix.purifier.gui.settings;
    using quasanix.purifier.gui.Utilities;
    using quasanix.purifier_api;
    using quasanix.purifier_api.progress;
    using quasanix.purifier_api.tasks;
    using quasanix.purifier_api.settings;
    using quasanix.purifier_api.internalclasses;
    using quasanix.purifier_api.Utils;

    using PurifierApiExtensionMethods;

    #endregion

    /// <summary>
    /// Tree utility methods.
    /// </summary>
    public static class TreeUtils
    {
        #region Methods

        /// <summary>
        /// Rebuilds the children of a peak-list project-manager or project node from the project's
        /// peak list collection and marks args as cancelled if the user stops part-way.
        /// </summary>
        internal static void PopulatePeakListNodes(
            Worker worker,
            IProject project,
            IPurifierTreeNode parentNode,
            TreeNodeExpansionEventArgs args)
        {
            // An independent multifile project whose first source is not loaded gets no nodes;
            // returning here happens before the tree is suspended, so nothing needs resuming.
            if (project.ProjectManager.IsIndependentMultifile
                && !project.Sources.First().IsLoaded)
            {
                //nothing to do
                return;
            }

            // Existing children are cleared so that expanding again rebuilds the list rather than
            // appending duplicates.
            if (parentNode.NodesCount > 0)
            {
                parentNode.ClearChildNodes(true);
            }

            // Peak list positions in the collection are 1-based, so the loops below use i + 1 for
            // each of the count lists.
            var count = project.MdroPeakListCollection.Count;
            // The project-manager node is the parent itself, or the parent's parent when the
            // parent is a project node, and null otherwise.
            var pmNode = parentNode is PeakListTreeProjectManagerNode 
                         ? parentNode as PeakListTreeProjectManagerNode 
                         : parentNode is PeakListTreeProjectNode
                           ? parentNode.ParentNode as PeakListTreeProjectManagerNode 
                           : null;

            // Declared outside the action so the nodes it builds survive the task and can be
            // attached afterwards.
            List<PeakListTreePeakListNode> childNodes = new List<PeakListTreePeakListNode>();
            // The WinForms tree may be absent; BeginUpdate here is paired with CallEndUpdate at
            // the end only when it exists.
            var tree = parentNode.Application.ExplorerTreesManager.GetWinFormsTree(TreeType_e.PeakList);

            if (tree != null)
            {
                tree.BeginUpdate();
            }

            // Suspend paint operations and layout calculations.
            parentNode.Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.PeakList);

            // Shared by both phases and the monitor task, so a progress message is sent only when
            // the whole-number percentage changes.
            double dPreviousPercentage = 0;

            Action actionPopulateChildNodes = () =>
            {
                //if we're a multifile project then ensure we have all scan data loaded
                //in caches before trying to populate the nodes.

                var peakListNodes = new List<PeakListTreePeakListNode>();

                worker.UpdateProgressIndeterminate(
                    Purifier.IDS_CACHING_SCAN_DATA,
                    ProgressStatus.Running);

                
                // Scans of every loaded source are cached before any node is built; unloaded
                // sources are skipped, and either cancellation stops the caching loop.
                foreach (var source in pmNode.ProjectManager.GetAllSources())
                {
                    if (worker.CancellationPending)
                    {
                        break;
                    }

                    var ppump = PurifierProgressPump.GetDefaultProgressPump();

                    if (ppump.CancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    if (source.IsLoaded)
                    {
                        worker.UpdateProgressIndeterminate(
                            string.Format("{0} {1}"
                                          , Purifier.IDS_CACHING_SCAN_DATA
                                          , source.GetCleanRawFileName()),
                            ProgressStatus.Running);

                        source.CacheScans(worker);
                    }
                }


                // The parallel path is taken only when IsMDRONTA is true and more than one thread
                // is allowed; otherwise the sequential loop builds the same nodes.
                if (PurifierApiEnvironment.IsMDRONTA == true && PurifierApiEnvironment.MaxThreads > 1)
                {
                    // The token source is cancelled by the monitor task below and disposed once
                    // the parallel build and ordering are done.
                    using (var cts = new CancellationTokenSource())
                    {
                        // Collects nodes from all threads in no guaranteed order, which is why
                        // they may be sorted afterwards.
                        ConcurrentBag<PeakListTreePeakListNode> tempBag = new ConcurrentBag<PeakListTreePeakListNode>();

                        //setup the parallel options
                        var po = new ParallelOptions();
                        // Cancelling cts makes Parallel.For stop scheduling iterations and throw
                        // OperationCanceledException.
                        po.CancellationToken = cts.Token;
                        po.MaxDegreeOfParallelism = PurifierApiEnvironment.MaxThreads;

                        //Task to check if the progress pump has been cancelled and cancel the parallel execution
                        var finished = new LockableValue<bool>(false);
                        // One entry is added per fully built peak list; its count drives the
                        // monitor's progress figure.
                        ConcurrentBag<int> completedIndexes = new ConcurrentBag<int>();
                        // Monitor task that polls every 200 ms until finished is set. It cancels
                        // the parallel loop when the worker or pump is cancelled; otherwise it
                        // reports completed/count scaled to 50. For example, 50 of 200 done gives
                        // 12.5, sent as 12 and 6.
                        Task.Factory.StartNew(() =>
                        {
                            while (!finished.Value)
                            {
                                if (worker.IsCancelled || PurifierProgressPump.GetDefaultProgressPump().CancellationToken.IsCancellationRequested)
                                {
                                    cts.Cancel();
                                    return;
                                }

                                //Update the progress bar
                                var percentage = ((double)completedIndexes.Count / (double)count) * 50;
                                if ((short)(percentage) != (short)dPreviousPercentage)
                                {
                                    worker.UpdateProgress(
                                        1,
                                        (short) Math.Floor(percentage),
                                        (short) Math.Floor(percentage/2),
                                        false,
                                        string.Format(Purifier.TXT_POPULATING, "nodes"),
                                        ProgressStatus.Running);

                                    dPreviousPercentage = percentage;

                                }
                                Thread.Sleep(200);
                            }
                        });

                        try
                        {
                            // Iteration i builds the node for precursor 1 of peak list i + 1, then
                            // nodes for precursors 2 up to the precursor count.
                            Parallel.For(0, count, po, (i) =>
                            {
                                try
                                {
                                    PeakListTreePeakListNode pk = null;
                                    // Iterations that start after cancellation throw here instead
                                    // of building nodes.
                                    po.CancellationToken.ThrowIfCancellationRequested();

                                    //Lock critical section
                                    lock (project)
                                    {
                                        // Node construction is serialised on the project lock, so
                                        // only one thread builds a precursor-1 node at a time.
                                        pk = new PeakListTreePeakListNode(project, i + 1, 1, pmNode);
                                    }
                                    tempBag.Add(pk);
                                    // The precursor count comes from the peak list cast to
                                    // IPeakList5; for example, a count of 3 adds nodes for
                                    // precursors 2 and 3 after the one above.
                                    var ms = ((project.PeakLists.MdroPeakListCollection[i + 1]) as IPeakList5).Precursors.Count;
                                    if (ms > 1)
                                    {
                                        for (int j = 2; j <= ms; j++)
                                        {
                                            var pfpk = new PeakListTreePeakListNode(project, i + 1, j, pmNode);
                                            lock (project)
                                            {
                                                tempBag.Add(pfpk);
                                            }
                                        }
                                    }
                                    // Recorded only after every node of this peak list has been
                                    // added, so progress counts whole peak lists.
                                    completedIndexes.Add(i);
                                }
                                catch(Exception ex)
                                {
                                    // Every exception, including a cancellation thrown by the
                                    // token, is logged here and then rethrown to the catch blocks
                                    // around Parallel.For.
                                    PurifierApiEnvironment.LoggingMonitor.LogException(ex, msparser.ms_loggingmonitor.Source_e.purifier, PurifierApiEnvironment.IsLogExceptionStackTrace);
                                    //pass the exception on up to the outer calling block
                                    throw ex;
                                }
                                return;
                            }
                        );
                        }
                        catch (OperationCanceledException)
                        {
                            //do nothing
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is logged and reported to the application.
                            PurifierApiEnvironment.LoggingMonitor.LogException(ex, msparser.ms_loggingmonitor.Source_e.purifier, PurifierApiEnvironment.IsLogExceptionStackTrace);
                            PurifierGUISettings.PurifierApplication.ReportException(ex, msparser.ms_loggingmonitor.Source_e.purifier);
                            peakListNodes.Clear();
                            
                        }
                        // Stops the monitor task's loop at its next poll.
                        finished.Value = true;
                        //order the results if they are not ordered
                        if (args.SortHandler != null)
                        {
                            peakListNodes.AddRange(tempBag);
                        }
                        else
                        {
                            peakListNodes.AddRange(tempBag.OrderBy(node => node.PeakListIndex).ThenBy(node => node.PrecursorIndex));
                        }
                    }
                }
                else
                {
                    //Sequential (fallback)
                    for (int i = 0; i < count; i++ )
                    {
                        if (worker.IsCancelled)
                        {
                            break;
                        }

                        var ppump = PurifierProgressPump.GetDefaultProgressPump();

                        if (ppump.CancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        var pk = new PeakListTreePeakListNode(project, i + 1, 1, pmNode);
                        peakListNodes.Add(pk);
                        // Here the precursor count is read from the node's own PeakList.
                        var pkcount = pk.PeakList.PrecursorCount;
                        if (pkcount > 1)
                        {
                            for (var j = 2; j <= pkcount; j++)
                            {
                                peakListNodes.Add(new PeakListTreePeakListNode(project, i + 1, j, pmNode));
                            }
                        }

                        // For example, with 40 peak lists, i = 9 gives (10/40) * 50 = 12.5,
                        // reported as 12 overall and 6 for the second figure.
                        var percentage = (((i + 1f) / count) * 50);
                        if ((short)dPreviousPercentage != (short)percentage)
                        {
                            worker.UpdateProgress(
                                1,
                                (short)Math.Floor(percentage),
                                (short)Math.Floor(percentage / 2),
                                false,
                                string.Format(Purifier.TXT_POPULATING, pk[0]),
                                ProgressStatus.Running);

                            dPreviousPercentage = percentage;
                        }
                    }
                }

                // Returning leaves childNodes empty, so the attaching loop below adds nothing.
                if (worker.IsCancelled)
                {
                    return;
                }

                var appumpCancellationToken = PurifierProgressPump.GetDefaultProgressPump();

                if (appumpCancellationToken.CancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Only a PeakListNodeSorter reorders the nodes; it is then removed from args so
                // the args no longer carry it.
                if (args.SortHandler != null && args.SortHandler is PeakListNodeSorter)
                {
                    worker.UpdateProgressIndeterminate(
                        Purifier.IDS_SORTING_NODES
                        , ProgressStatus.Indeterminate);

                    childNodes.AddRange((args.SortHandler as PeakListNodeSorter).Order(peakListNodes));
                    args.SortHandler = null;
                }
                else
                {
                    // Any other handler, or none, keeps the order built above.
                    childNodes.AddRange(peakListNodes);
                }
            }; //end of actionPopulateChildNodes

            // In both branches the calling thread blocks until the action has finished, so
            // childNodes is complete before it is read.
            if (PurifierApiEnvironment.IsMDRONTA == true)
            {
                Task.Factory.StartNew(actionPopulateChildNodes).WaitForCompleted();
            }
            else
            {
                actionPopulateChildNodes();
            }

            // Second phase: nodes are attached one at a time, with progress mapped onto 50–100;
            // for example, 80 children with i = 39 gives 50 + (40/80) * 50 = 75.
            using (WFHLongWaitHelper wfh = new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            {
                for (int i = 0; i < childNodes.Count; i++)
                {

                    if (worker.CancellationPending)
                    {
                        break;
                    }

                    var progressPump = PurifierProgressPump.GetDefaultProgressPump();
                    if (progressPump.CancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    parentNode.AddChildNode(childNodes[i]);
                    var percentage = 50 + (((i + 1f)/childNodes.Count)*50);
                    if ((short)dPreviousPercentage != (short)percentage)
                    {
                        worker.UpdateProgress(
                            1,
                            (short) Math.Floor(percentage),
                            (short) Math.Floor(percentage/2),
                            false,
                            string.Format(Purifier.TXT_POPULATING, childNodes[i][0]),
                            ProgressStatus.Running);

                        dPreviousPercentage = percentage;
                    }
                }
            }

            // If either cancellation was requested, all nodes are removed and HasChildren keeps
            // the node expandable whenever the project has peak lists.
            if (worker.CancellationPending
                || PurifierProgressPump.GetDefaultProgressPump().CancellationToken.IsCancellationRequested)
            {
                // It's better to remove any nodes that have been added already.
                // The user can always expand the node again.
                parentNode.ClearChildNodes(true);

                parentNode.HasChildren = count > 0;
                args.Cancelled = true;
            }

            if (tree != null)
            {
                // Closing calls mirror the opening ones: the end of the tree update first, then
                // resuming the suspended layout.
                tree.CallEndUpdate();
            }

            parentNode.Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.PeakList);
        }

        /// <summary>
        /// Completion handler for the background expansion. An error is reported and a cancellation
        /// collapses the parent; both return without the final progress update.
        /// </summary>
        internal static void FinishExpandingPeakListsParentNode(
            Worker worker,
            RunWorkerCompletedEventArgs args,
            IPurifierTreeNode parentNode)
        {
            if (args.Error != null)
            {
                PurifierGUISettings.PurifierApplication.ReportError(args.Error.Message);
                return;
            }

            if (args.Cancelled)
            {
                parentNode.SetExpanded(false);
                return;
            }

            // If this method was executed asynchronously, we need to re-focus the selected node
            // because the user may have clicked on a different node while the background event was running.
            if (!PurifierGUISettings.IsExpandingAllCalled)
            {
                using (WFHLongWaitHelper wfh = new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                {
                    PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree.BeginUpdate();

                    var children = parentNode.GetNodes();

                    worker.UpdateProgressIndeterminate(
                        Purifier.IDS_BUILDING_INDEXES,
                        ProgressStatus.Indeterminate);

                    var i = 0;
                    // Length counts every child, including project nodes, so the percentage is a
                    // share of all children.
                    var length = parentNode.NodesCount;
                    short previousPercentage = 0;

                    foreach (var node in children)
                    {
                        if (worker.CancellationPending)
                        {
                            break;
                        }

                        if (worker.Progress.WasCancelRequested(worker.ProgressJobId))
                        {
                            break;
                        }

                        // Skip the top-level mgf file project tree node.
                        if (node is PeakListTreeProjectNode)
                        {
                            i++;
                        }
                        else
                        {
                            if (!node.Expanded)
                            {
                                node.SilentlyExpand();
                            }

                            i++;
                            // Only update progress when needed.
                            var percentage = (short) (((double) i/length)*100);
                            if (percentage != previousPercentage)
                            {
                                previousPercentage = percentage;
                                if (worker.Progress.IsProgressIdValid(worker.ProgressJobId))
                                {
                                    // Exceptions from progress updates are swallowed so that a
                                    // failed update does not stop the expansion.
                                    try
                                    {
                                        // Will show progress in both the Explorer tree and
                                        // Work window.
                                        short newProgress = (short) Math.Floor(percentage/2d + 50);
                                        worker.UpdateProgress(
                                            1,
                                            percentage,
                                            newProgress,
                                            false,
                                            "Expanding nodes",
                                            ProgressStatus.Running);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }

                    // The parent is marked expanded even after a break; on cancellation its
                    // children are then cleared and HasChildren is set from the original child
                    // count.
                    parentNode.SetExpanded(true);

                    if (worker.CancellationPending || worker.Progress.WasCancelRequested(worker.ProgressJobId))
                    {
                        parentNode.ClearChildNodes(true);

                        parentNode.HasChildren = length > 0;
                    }

                    PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree.CallEndUpdate();
                    // RecalcLayout follows CallEndUpdate so the tree is measured after all
                    // expansions.
                    PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree.RecalcLayout();
                }
            }

            // Runs after every path that was neither an error nor a cancellation, marking the job
            // completed when its id is still valid.
            if (worker.Progress.IsProgressIdValid(worker.ProgressJobId))
            {
                try
                {
                    worker.UpdateProgress(1, 100, 100, false, "", ProgressStatus.Completed);
                }
                catch
                {
                }                
            }
        }

        /// <summary>
        /// Selects a raw file node in this tree.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <param name="source">The raw file to select.</param>
        internal static void SelectSource(this IPurifierTree tree, ISource source)
        {
            // A null tree or a null source makes the call do nothing.
            if (tree == null)
            {
                return;
            }

            if (source != null)
            {
                // Only sources of the tree's active project manager are handled; any other source
                // throws.
                if (!ReferenceEquals(source.Project.ProjectManager, tree.ActiveProjectManager))
                {
                    throw new NotImplementedException("Switching projects");
                }

                // If the selected node(s) provide access to the given source, don't change anything.
                if (tree.SelectedNodes.Count > 0)
                {
                    // Selection is left unchanged when any selected node already refers to this
                    // exact source instance.
                    foreach (var node in tree.SelectedNodes)
                    {
                        // Even a single multifile node counts - it will select the correct source when focused.
                       if (node is IPurifierApiSourceNode && ReferenceEquals((node as IPurifierApiSourceNode).Source, source))
                        {
                            return;
                        }
                    }

                }

                // If the focused node provides access to the given source, suppress the event
                // and don't change the selection.
                if (tree.FocusedTreeNode != null)
                {
                    // Either the focus node represents the source or the node(s) which the source represents are collapsed.
                    if (tree.FocusedTreeNode is IPurifierApiSourceNode)
                    {
                        if (ReferenceEquals((tree.FocusedTreeNode as IPurifierApiSourceNode).Source, source))
                        {
                            return;
                        }
                    }
                    else if (tree.FocusedTreeNode as SourceTreeRawFileNode != null)
                    {
                        return;
                    }
                }

                // Always use the Source tree project node.
                var projectNode = tree.ActiveProjectDocument.SourceTreeProjectManagerNode;

                IPurifierTreeNode foundNode = null;
                if (projectNode != null)
                {
                    // Expand project manager node.
                    foreach (var child in projectNode.GetNodes())
                    {
                        // Collapsed children that are not source nodes are expanded first, so the
                        // depth-first search can reach the source nodes beneath them.
                        if (!child.Expanded && !(child is IPurifierApiSourceNode))
                        {
                            child.DoExpandNode(new TreeNodeExpansionEventArgs(child, true));
                        }
                    }

                    foundNode = projectNode.AsDepthFirst()
                        .Where(n => n is IPurifierApiSourceNode)
                        .Where(n => ReferenceEquals((n as IPurifierApiSourceNode).Source, source))
                        .FirstOrDefault();
                }

                // When no node refers to the source and the project node has one child, that child
                // is selected instead.
                if (foundNode == null &&
                     projectNode != null &&
                     projectNode.NodesCount == 1)
                {
                    foundNode = projectNode.Nodes.FirstNode as IPurifierTreeNode;
                }

                if (foundNode != null)
                {
                    tree.SelectedNodes.Clear();
                    tree.SelectedNodes.Add(foundNode);

                    // Expand all parent nodes.
                    IPurifierTreeNode parent = foundNode;
                    // Every collapsed ancestor of the found node is expanded silently so that the
                    // node can be shown.
                    while ((parent = parent.ParentNode) != null)
                    {
                        if (!parent.Expanded)
                        {
                            parent.SilentlyExpand();
                        }
                    }

                    tree.EnsureVisible(foundNode);
                    if (tree.FocusedTreeNode == null || !tree.FocusedTreeNode.Equals(foundNode))
                    {
                        // The after-select event is suppressed for source nodes, for projects with
                        // more than one child, and for existing project files; only the
                        // single-child fallback of a new project lets the event fire.
                        if (foundNode is IPurifierApiSourceNode ||
                            projectNode.NodesCount != 1 ||
                            projectNode.ProjectManager.IsExistingProjectFile)
                        {
                            tree.SuppressOnAfterSelect(foundNode);
                        }

                        tree.FocusedTreeNode = foundNode;
                    }

                    // Also need to call Refresh to get the tree to repaint the selection.
                    if (tree is IPurifierWinFormsTree)
                    {
                        (tree as IPurifierWinFormsTree).Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Checks by reference, first against the focused node and then against each selected node.
        /// </summary>
        internal static bool IsNodeSelected(this IPurifierTree tree, IPurifierTreeNode node)
        {
            if (tree.FocusedTreeNode != null && ReferenceEquals(tree.FocusedTreeNode, node))
            {
                return true;
            }
            if (tree.SelectedNodes.Count > 0)
            {
                foreach (var selectedNode in tree.SelectedNodes)
                {
                    if (ReferenceEquals(node, selectedNode))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Tree is null when the node is null or when the trees manager returns no tree for it; the
        /// result is true only when a tree was found.
        /// </summary>
        internal static bool GetTree(this IPurifierTreeNode node, out IPurifierTree tree)
        {
            tree = null;

            if (node != null)
            {
                tree = node.Application.ExplorerTreesManager.GetTreeForNode(node);
            }

            return tree != null;
        }

        #endregion
    }
}
