/*
 * Handles the context-menu commands of the explorer trees and scan views. Each click handler reads
 * the clicked MenuItem's CommandParameter, which is a tree node, a provider interface or a Tuple,
 * and hands it to the project document, the application, a BLAST or Mascot server, the clipboard
 * or a table view. expandNode walks a subtree and expands it under a cancellable progress display.
 * While it runs it disables the application, sets the IsExpandingAllCalled flag and holds a
 * WinForms tree in update mode, and its finally block always undoes all three. collapseNode closes
 * loaded descendants silently before the one visible collapse of the chosen node. The remaining
 * handlers delete table or tag nodes from the model and the peak lists tree, switch sequence-tag
 * options from the menu's check state, and re-sort or load unassigned lists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using quasanix.purifier_api;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.sequencetags;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using mdroapi;
using System.Text;
using quasanix.purifier_api.progress;
using quasanix.msparser;
using System.Linq;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.denovo;

namespace quasanix.purifier.gui.Menus
{
    public static partial class TreeAndScanViewMenuHelper
    {
        #region ExpandAndCollapseAll

        #region ExpandAll
        // Expands a node and every expandable node beneath it
        private static void expandNode(IPurifierTreeNode node, IPurifierTree sender, bool silent = false)
        {
            // Nodes that do not allow expand-all are left untouched, and none of the application
            // state, flag or progress setup below happens for them.
            if (node.CanExpandAll)
            {
                // The application is disabled and IsExpandingAllCalled is raised before the try
                // block, so the finally block always has this state to restore, even after a
                // cancel return or an exception.
                PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
                PurifierGUISettings.IsExpandingAllCalled = true;

                // Running the refresh handler before the long walk gives the disabled state a
                // chance to show.
                if (PurifierApiEnvironment.ApplicationRefreshHandler != null) { PurifierApiEnvironment.ApplicationRefreshHandler(); }

                try
                {
                    //
                    // If the sender is a winforms control and we are expanding everything down below
                    // the current node then we really want to avoid redraw
                    if (sender is IPurifierWinFormsTree)
                    {
                        (sender as IPurifierWinFormsTree).SuspendLayout();
                        (sender as IPurifierWinFormsTree).BeginUpdate();
                    }

                    // Both helpers are disposed when their using blocks are left, and that
                    // includes the early return taken when the progress pump is cancelled.
                    using (WFHLongWaitHelper longWait = new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                    {
                        // The caption is built from the node's first column value. Progress starts
                        // as indeterminate because the number of nodes to expand is only known
                        // once the root has been expanded and its subtree listed.
                        using (PurifierProgressWrapper purifierProgress = new PurifierAggregatingProgressWrapper(1, string.Format(Purifier.TXT_EXPANDING_NODE, node[0]), true))
                        {
                            purifierProgress.UpdateProgressIndeterminate(string.Empty, ProgressStatus.PROGRESS_STANDARD);

                            // The root is expanded first so that its children are loaded before
                            // the depth-first listing is taken. The silent flag picks
                            // SilentlyExpand instead of Expand for this single step.
                            if (!node.Expanded)
                            {
                                if (silent) { node.SilentlyExpand(); }
                                else { node.Expand(); }
                            }

                            // Now call BeginUpdate again
                            if (sender is IPurifierWinFormsTree)
                            {
                                (sender as IPurifierWinFormsTree).BeginUpdate();
                            }

                            // The log messages mark the step between the root expansion and the
                            // subtree walk.
                            MsParserExtensionMethods.LogMessage(PurifierApiEnvironment.LoggingMonitor, "Expanded...");

                            // Go through them in a depth first manner
                            List<IPurifierTreeNode> nodeList = new List<IPurifierTreeNode>(node.AsDepthFirst(false).Where(n => n.CanExpandAll).Where(n => !n.Expanded));
                            // nodeList is a snapshot of the nodes that allowed expand-all and were
                            // collapsed when they were listed. Nodes loaded later by expanding one
                            // of them are not in it; the inner loop below handles those.
                            int nodeCount = nodeList.Count;

                            MsParserExtensionMethods.LogMessage(PurifierApiEnvironment.LoggingMonitor, "Have " + nodeCount + " child nodes....");

                            // Now iterate through and expand each node silently.
                            int processedCount = 0;
                            // Starting at -1 makes the first computed percentage, even 0, differ
                            // from it, so that the first value is always reported.
                            short progress = -1;

                            // Use a depth first traversal
                            foreach (IPurifierTreeNode nodeToExpand in nodeList)
                            {
                                //
                                // Check we've not been cancelled
                                if (purifierProgress.IsCancelRequested())
                                {
                                    // Cancelling from the progress display ends the walk and keeps
                                    // every node expanded so far. The finally block then restores
                                    // the UI.
                                    break;
                                }

                                // A cancel on the default progress pump returns at once. The
                                // finally block still re-enables the application and ends the tree
                                // update.
                                if (PurifierProgressPump.GetDefaultProgressPump().CancellationToken.IsCancellationRequested)
                                {
                                    return;
                                }

                                // The node is tested again because the inner loop of an earlier
                                // list item may already have expanded it.
                                if (!nodeToExpand.Expanded)
                                {
                                    // Nodes without children are still counted towards progress
                                    // but are not expanded.
                                    if (nodeToExpand.HasChildren)
                                    {
                                        // The expansion is silent so that the tree is not redrawn
                                        // for every node of a large subtree.
                                        nodeToExpand.SilentlyExpand();

                                        // Now call BeginUpdate again
                                        if (sender is IPurifierWinFormsTree)
                                        {
                                            (sender as IPurifierWinFormsTree).BeginUpdate();
                                        }

                                        // Also expand the descendents loaded by this expansion
                                        foreach (IPurifierTreeNode descendentNode in nodeToExpand.AsDepthFirst(false))
                                        {
                                            // This inner walk covers descendants that only exist
                                            // after this expansion, which the snapshot cannot
                                            // hold. It uses the same CanExpandAll test as the
                                            // snapshot filter, and it also requires children.
                                            if (descendentNode.HasChildren && !descendentNode.Expanded && descendentNode.CanExpandAll)
                                            {
                                                descendentNode.SilentlyExpand();

                                                // BeginUpdate is repeated after every silent
                                                // expansion, as it is after the root expansion, so
                                                // the tree stays in update mode.
                                                if (sender is IPurifierWinFormsTree)
                                                {
                                                    (sender as IPurifierWinFormsTree).BeginUpdate();
                                                }
                                            }
                                        }
                                    }
                                }

                                // The count grows for every listed node, whether it was expanded,
                                // skipped or already open.
                                ++processedCount;
                                // The percentage is processedCount / nodeCount * 100, computed in
                                // double so it does not truncate to 0. For example, the 250th of
                                // 1000 nodes gives 25. When nodeCount is 0 the loop body never
                                // runs, so no division happens.
                                short newProgress = (short)(((double)processedCount / nodeCount) * 100);
                                // Only a change of whole percent is reported, so 10000 nodes cause
                                // at most 101 progress updates instead of 10000.
                                if (newProgress != progress)
                                {
                                    progress = newProgress;

                                    // Update the progress
                                    purifierProgress.UpdateProgress(1, progress, progress, false, string.Empty, ProgressStatus.PROGRESS_STANDARD);
                                }

                                // Every 1000th node, for example the 1000th and the 2000th, runs
                                // the refresh handler so the application can process pending work
                                // during a long walk.
                                if ((processedCount >= 1000) && (processedCount % 1000 == 0))
                                {
                                    //
                                    // Refresh the application
                                    if (PurifierApiEnvironment.ApplicationRefreshHandler != null) { PurifierApiEnvironment.ApplicationRefreshHandler(); }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // These lines undo, in the finally block, the flag and disabled state set
                    // before the try. They run on normal completion, on either cancel and on
                    // exceptions.
                    PurifierGUISettings.IsExpandingAllCalled = false;
                    PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
                    if (sender is IPurifierWinFormsTree)
                    {
                        // A single CallEndUpdate closes the update mode. ResumeLayout and
                        // RecalcLayout then rebuild the tree's layout once for the whole
                        // expansion.
                        sender.CallEndUpdate();
                        (sender as IPurifierWinFormsTree).ResumeLayout();
                        (sender as IPurifierWinFormsTree).RecalcLayout();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Collapses a node and every loaded, expanded descendant. The descendants are collapsed
        /// silently and the root with a normal Collapse, so only one visible change reaches the
        /// tree, and the descendants are closed when the root is next opened.
        /// </summary>
        private static void collapseNode(IPurifierTreeNode node)
        {
            // GetAllLoadedDescendentNodes fills this list through the ref argument.
            List<IPurifierTreeNode> allOpenNestedNodes = new List<IPurifierTreeNode>();

            // Recursively collect up all the currently loaded nodes that are also expanded
            node.GetAllLoadedDescendentNodes(ref allOpenNestedNodes);

            // Silently collapse them all
            foreach (IPurifierTreeNode descendentNode in allOpenNestedNodes)
            {
                // Silent collapses avoid a redraw for each nested node. The visible update comes
                // from the final Collapse of the root.
                descendentNode.SilentlyCollapse();
            }

            // Now collapse the root node
            node.Collapse();
        }
        

        /// <summary>
        /// Expects CommandParameter to be a Tuple of the tree and the selected node. Any other
        /// sender or parameter is ignored.
        /// </summary>
        private static void collapseAll_Click(object sender, RoutedEventArgs e)
        {
            //
            // Pretty straight forward
            if ((sender is MenuItem) && ((sender as MenuItem).CommandParameter != null) && (((sender as MenuItem).CommandParameter) is Tuple<IPurifierTree, IPurifierTreeNode>))
            {
                // Item2 is the node to collapse and Item1 is the tree that shows it.
                IPurifierTreeNode selectedNode = ((sender as MenuItem).CommandParameter as Tuple<IPurifierTree, IPurifierTreeNode>).Item2;

                // Only an expanded node with children is collapsed. Otherwise nothing happens, not
                // even the layout suspension.
                if (selectedNode.HasChildren && selectedNode.Expanded)
                {
                    IPurifierTree senderTree = ((sender as MenuItem).CommandParameter as Tuple<IPurifierTree, IPurifierTreeNode>).Item1;
                    // Layout is suspended only for WinForms trees. The matching resume, recalc and
                    // refresh sit in the finally block, so a collapse that throws still leaves the
                    // tree laying itself out.
                    if (senderTree.IsWinForms()) { (senderTree as IPurifierWinFormsTree).SuspendLayout(); }

                    // The wait cursor covers the whole collapse and is reset when the using block
                    // is left.
                    using (WaitCursor longWait = new WaitCursor())
                    {
                        try
                        {
                            collapseNode(selectedNode);
                        }
                        finally
                        {
                            if (senderTree.IsWinForms())
                            {
                                (senderTree as IPurifierWinFormsTree).ResumeLayout();
                                (senderTree as IPurifierWinFormsTree).RecalcLayout();
                                (senderTree as IPurifierWinFormsTree).Refresh();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region SavePeakListCollection
        /// <summary>
        /// Expects CommandParameter to be a Tuple of a peak list format and a project. The parent
        /// window's menu helper does the saving.
        /// </summary>
        private static void savePeakListCollection_Clicked(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                Tuple<mdroPeakListFormat_e, IProject> plpf = (sender as MenuItem).CommandParameter as Tuple<mdroPeakListFormat_e, IProject>;
                // The application that performs the save is found from the window that contains
                // the clicked menu item.
                IPurifierGUIApplication app = (sender as MenuItem).FindParentWindow();

                // A project without peak lists is skipped without any message.
                if (plpf.Item2.HasPeaklists)
                {
                    // The project is passed on as its index within its manager's Projects list,
                    // together with that manager.
                    int selectedIndex = plpf.Item2.ProjectManager.Projects.IndexOf(plpf.Item2);
                    app.MenuHelper.DoSavePeakListCollection(plpf.Item1, plpf.Item2.ProjectManager, selectedIndex, 0);
                }
            }
        }
        #endregion

        #region MascotSearchPeakList
        /// <summary>
        /// Dispatches on the type of node in CommandParameter. A peak list node starts a search of
        /// that peak list, a sequence tag node starts a sequence tag search, and a de novo solution
        /// node starts a de novo tag search. Any other parameter does nothing.
        /// </summary>
        private static void mascotSrchPeaklist_Click(object sender, RoutedEventArgs e)
        {
            if ((sender is MenuItem) && ((sender as MenuItem).CommandParameter != null) && (((sender as MenuItem).CommandParameter) is PeakListTreePeakListNode))
            {
                (sender as MenuItem).FindParentWindow().MascotSearchSinglePeakList((sender as MenuItem).CommandParameter as PeakListTreePeakListNode);
            }
            else if ((sender is MenuItem) && ((sender as MenuItem).CommandParameter != null) && (((sender as MenuItem).CommandParameter) is PeakListTreeSequenceTagNode))
            {
                (sender as MenuItem).FindParentWindow().SubmitSequenceTagSearch(((sender as MenuItem).CommandParameter as ISequenceTagProvider).Yield());
            }
            else if ((sender is MenuItem) && ((sender as MenuItem).CommandParameter != null) && (((sender as MenuItem).CommandParameter) is PeakListTreeDeNovoSolutionNode))
            {
                (sender as MenuItem).FindParentWindow().SubmitDenovoTagSearch(((sender as MenuItem).CommandParameter as IDeNovoSolutionProvider).Yield());
            }
        }

        /// <summary>
        /// Scenario where a user just wants to submit all tags on the selected PeakList in
        /// a single search.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void mascotSrchAllTags_Click(object sender, RoutedEventArgs e)
        {
            // Only a peak list node is acted on. All of its tags from GetAllTags go into one
            // search, and the project document is looked up from the node's project manager.
            if ((sender is MenuItem) && ((sender as MenuItem).CommandParameter != null) && (((sender as MenuItem).CommandParameter) is PeakListTreePeakListNode))
            {
                PeakListTreePeakListNode node = (sender as MenuItem).CommandParameter as PeakListTreePeakListNode;
                (sender as MenuItem).FindParentWindow().SubmitSequenceTagSearch(node.PeakList.GetAllTags().Yield(), PurifierGUISettings.PurifierApplication.GetProjectDocument(node.ProjectManager));
            }
        }

        private static void denovoPeakList_Click(object sender, RoutedEventArgs e)
        {
            // CommandParameter is used as a peak list node with no type test.
            PeakListTreePeakListNode node = ((sender as MenuItem).CommandParameter as PeakListTreePeakListNode);

            // The long-wait helper stays active while DeNovoPeakList runs on the node's peak list
            // and is released when the call returns.
            using (WFHLongWaitHelper longWait = new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            {
                PurifierGUISettings.PurifierApplication.GetProjectDocument(node.ProjectManager).DeNovoPeakList(node.PeakList);
            }
        }

        private static void exportDeNovo_Click(object sender, RoutedEventArgs e)
        {
            PeakListTreePeakListNode node = ((sender as MenuItem).CommandParameter as PeakListTreePeakListNode);
            // The export goes through the project document of the node's manager. No long-wait
            // helper is used here.
            PurifierGUISettings.PurifierApplication.GetProjectDocument(node.ProjectManager).ExportDenovoSolutions(node.PeakList);
        }
        #endregion

        #region Blast
        private static void blast_Click(object sender, RoutedEventArgs e)
        {
            // The GUI is needed only by the protein branch, which passes it to GetSequenceGUISafe.
            IPurifierGUIApplication gui = (sender as MenuItem).FindParentWindow();

            // Branches are tried in order: peptide, protein, sequence tag, de novo. A parameter
            // that implements several of these interfaces takes the first branch that matches, and
            // an unmatched parameter does nothing.
            if ((sender as MenuItem).CommandParameter is IPeptideSource)
            {
                IPeptideSource peptideSourceNode = ((sender as MenuItem).CommandParameter as IPeptideSource);
                // The BLAST server is the default one in the BLAST preferences of the peptide's
                // own project manager.
                IProjectManager manager = peptideSourceNode.GetPeptideProjectManager();
                IPurifierPeptide peptide = peptideSourceNode.ToPeptide();

                // Do a peptide blast
                manager.DistillerData.BlastPrefs.DefaultServer.OpenPeptideBlast(peptide.Sequence);
            }
            else if ((sender as MenuItem).CommandParameter is IProteinSource)
            {
                IProteinSource proteinSourceNode = ((sender as MenuItem).CommandParameter as IProteinSource);
                IProjectManager manager = proteinSourceNode.ProjectManager;
                IPurifierProtein protein = proteinSourceNode.ToProtein();

                // Nothing is opened unless GetSequenceGUISafe returns true.
                if (protein.GetSequenceGUISafe(gui))
                {
                    // A PMF mixture opens one protein BLAST per component, so a mixture of three
                    // proteins opens three searches.
                    if (protein.IsPMFMixture())
                    {
                        List<PurifierProteinMascot> components = (protein as PurifierProteinMascot).GetPMFMixtureComponents();
                        foreach (PurifierProteinMascot component in components)
                        {
                            // Do a protein blast
                            manager.DistillerData.BlastPrefs.DefaultServer.OpenProteinBlast(component.Sequence);
                        }
                    }
                    else
                    {
                        // A single protein is searched with its own sequence.
                        manager.DistillerData.BlastPrefs.DefaultServer.OpenProteinBlast(protein.Sequence);
                    }
                }
            }
            else if ((sender as MenuItem).CommandParameter is ISequenceTagProvider)
            {
                // Blast the sequence tag
                ISequenceTagProvider provider = (ISequenceTagProvider)(sender as MenuItem).CommandParameter;
                // For a tag, the server is reached through the provider's project document, and
                // the whole provider is handed to LaunchTag.
                provider.GetProjectDocument().ProjectManager.DistillerData.BlastPrefs.DefaultServer.LaunchTag(provider);
            }
            else if ((sender as MenuItem).CommandParameter is IDeNovoSolutionProvider)
            {
                // Blast a whole DeNovo solution provider rather than just one
                // individual tag.
                IDeNovoSolutionProvider provider = (IDeNovoSolutionProvider)(sender as MenuItem).CommandParameter;
                // LaunchDenovo receives the provider itself, so the server decides which parts of
                // the solution to send.
                provider.Document.ProjectManager.DistillerData.BlastPrefs.DefaultServer.LaunchDenovo(provider);
            }
        }
        #endregion
        #region MSBlast
        /// <summary>
        /// The MS-BLAST launch is left to launchMSBlastSearch, which is not awaited here.
        /// </summary>
        private async static void msblast_Click(object sender, RoutedEventArgs e)
        {
            // Unlike most handlers here, this one tests only that the parameter is non-null.
            // Sender and event args are passed on unchanged.
            if ((sender is MenuItem) && ((sender as MenuItem).CommandParameter != null))
            {
                launchMSBlastSearch(sender, e);
            }
        }
        #endregion

        #region  PeptideView
        private static void peptideView_Click(object sender, RoutedEventArgs e)
        {
            // CommandParameter is used as a peptide source with no type test. The page opens on
            // the Mascot server of the peptide's project manager.
            IPeptideSource peptideSourceNode = ((sender as MenuItem).CommandParameter as IPeptideSource);
            peptideSourceNode.GetPeptideProjectManager().MascotServer.OpenPeptideViewInBrowser(peptideSourceNode);
        }
        #endregion

        #region copyPeptideSequence
        private static void copyPeptideSequence_Click(object sender, RoutedEventArgs e)
        {
            // The menu carries the peptide sequence itself as its string parameter.
            Clipboard.SetText((sender as MenuItem).CommandParameter as String);
        }
        #endregion

        #region ProteinView
        private static void proteinView_Click(object sender, RoutedEventArgs e)
        {
            IProteinSource proteinSourceNode = ((sender as MenuItem).CommandParameter as IProteinSource);
            // The protein page opens on the Mascot server of the source's project manager.
            proteinSourceNode.ProjectManager.MascotServer.OpenProteinViewInBrowser(proteinSourceNode);
        }
        #endregion

        #region copyProteinSequence
        private static void copyProteinSequence_Click(object sender, RoutedEventArgs e)
        {
            // First fetch the protein
            IPurifierProtein protein = ((sender as MenuItem).CommandParameter as IProteinSource).ToProtein();
            // The GUI is passed to GetSequenceGUISafe, which gates all of the copying below.
            IPurifierGUIApplication gui = (sender as MenuItem).FindPurifierApplication();

            if (protein.GetSequenceGUISafe(gui))
            {
                // The component sequences are joined only when the protein is a PMF mixture and
                // also a PurifierProteinMascot. Any other protein copies its own sequence.
                if (protein.IsPMFMixture() && (protein is PurifierProteinMascot))
                {
                    List<PurifierProteinMascot> components = (protein as PurifierProteinMascot).GetPMFMixtureComponents();
                    StringBuilder sb = new StringBuilder();

                    foreach (PurifierProteinMascot component in components)
                    {
                        // Put each component sequence on its own line.
                        if (sb.Length > 0)
                        {
                            // A newline goes only between sequences, so components A and B are
                            // copied as "A\nB" with no trailing newline.
                            sb.Append("\n");
                        }

                        sb.Append(component.Sequence);
                    }

                    Clipboard.SetText(sb.ToString());
                }
                else
                {
                    Clipboard.SetText(protein.Sequence);
                }
            }
        }
        #endregion

        #region copyProteinsTreeTextNode
        /// <summary>
        /// With children, copies the node's first column followed by the first column of each child
        /// that is also a text node, one per line. A leaf node copies only its own first column.
        /// </summary>
        private static void copyProteinsTreeTextNode_Click(object sender, RoutedEventArgs e)
        {
            ProteinsTreeTextNode node = (sender as MenuItem).CommandParameter as ProteinsTreeTextNode;
            StringBuilder sb = new StringBuilder();

            if (node.HasChildren)
            {
                // The own text comes first, and each child text is placed on a new line after it
                // by AppendLine.
                sb.Append(node[0] as string);

                // Add child nodes if they are actually ProteinsTreeTextNodes - take the first child column as the text
                foreach (IPurifierTreeNode child in node.GetNodes())
                {
                    // Children of other node types are left out of the copied text.
                    if (child is ProteinsTreeTextNode)
                    {
                        sb.AppendLine();
                        sb.Append(child[0] as string);
                    }
                }
            }
            else
            {
                // For a leaf, the first column is appended as an object rather than through a
                // string cast.
                sb.Append(node[0]);
            }

            Clipboard.SetText(sb.ToString());
        }
        #endregion

        #region PeptideTable
        /// <summary>
        /// Before the fragmentation table gets its peptide source, a Mascot peptide node in the
        /// peak lists tree gets a peptide table child node, and a proteins tree peptide node has
        /// its source marked as loaded.
        /// </summary>
        private static void showPeptideTable_Clicked(object sender, RoutedEventArgs e)
        {
            IPurifierGUIApplication gui = (sender as MenuItem).FindPurifierApplication();
            IPeptideSource peptideSource = ((sender as MenuItem).CommandParameter as IPeptideSource);

            // Add the peptide table node under the peptide node if needed
            if (peptideSource is PeakListTreeMascotPeptideNode)
            {
                ((PeakListTreeMascotPeptideNode)peptideSource).AddPeptideTableNode();
            }

            // Also if the peptide source is a proteins tree peptide node make sure its source is loaded
            if ((peptideSource is ProteinsTreePeptideNode) && (!(peptideSource as ProteinsTreePeptideNode).Source.IsLoaded))
            {
                (peptideSource as ProteinsTreePeptideNode).Source.IsLoaded = true;
            }

            // The table is pointed at the source last, after the node has been added and the
            // source loaded.
            gui.MSMSFragmentationTable.PeptideSource = peptideSource;
        }
        #endregion

        #region DeNovoTable

        /// <summary>
        /// Programmatically required to assign & create table view node if
        /// the denovo node selectcted does not have this as a child
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void showDeNovoTable_Clicked(object sender, RoutedEventArgs e)
        {
            // CommandParameter is used as a de novo provider with no type test. Only a solution
            // node from the peak lists tree gets a table node child.
            IDeNovoSolutionProvider denovoSource = ((sender as MenuItem).CommandParameter as IDeNovoSolutionProvider);

            if (denovoSource is PeakListTreeDeNovoSolutionNode)
            {
                ((PeakListTreeDeNovoSolutionNode)denovoSource).AddDeNovoTableNode();
            }

            // The grid used is the one on the global application, not the one found from the
            // menu's window.
            PurifierGUISettings.PurifierApplication.DenovoGrid.DenovoSource = denovoSource;
        }

        /// <summary>
        /// Delete denovo table is just deleting the view requested under the 
        /// peaklist (delete from model & tree just the view node - not the actual
        /// results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void deleteDenovoTable_Clicked(object sender, RoutedEventArgs e)
        {
            // Only the view node under a de novo solution node is removed, through its parent. Any
            // other parent leaves the tree unchanged.
            PeakListTreeDeNovoTableNode denovoViewNode = ((sender as MenuItem).CommandParameter as PeakListTreeDeNovoTableNode);
            if (denovoViewNode.Parent != null && denovoViewNode.Parent is PeakListTreeDeNovoSolutionNode)
            {
                (denovoViewNode.Parent as PeakListTreeDeNovoSolutionNode).DeleteDeNovoTableNode();
            }
        }

        /// <summary>
        /// Deletes all types of denovo solutions for this peaklist
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void deleteDeNovoSolutionsNode_Clicked(object sender, RoutedEventArgs e)
        {
            // The solutions are removed from the model first and then the node is removed from the
            // tree. Without a project document, neither step happens.
            PeakListTreeDeNovoSolutionsNode denovoSolutionsNode = ((sender as MenuItem).CommandParameter as PeakListTreeDeNovoSolutionsNode);

            // Lets delete the de novo solutions first from the model
            if (denovoSolutionsNode.ProjectDocument != null)
            {
                // Deletion covers every de novo solution of the node's peak list.
                denovoSolutionsNode.ProjectDocument.DeletePeakListDeNovoSolutions(denovoSolutionsNode.PeakList);

                // and then the tree node afterwards
                ((System.Windows.Forms.Control)denovoSolutionsNode.ProjectDocument.Application.ExplorerTreesManager.PeakListsTree).SuspendLayout();
                // The node is removed between SuspendLayout and ResumeLayout of the peak lists
                // tree, which is cast to a WinForms control. RecalcLayout then rebuilds the layout
                // once.
                denovoSolutionsNode.ParentNode.RemoveChildNode(denovoSolutionsNode);
                ((System.Windows.Forms.Control)denovoSolutionsNode.ProjectDocument.Application.ExplorerTreesManager.PeakListsTree).ResumeLayout();
                denovoSolutionsNode.ProjectDocument.Application.ExplorerTreesManager.PeakListsTree.RecalcLayout();
            }
        }

        #endregion
        #region ProteinTable
        private static void showProteinTable_Clicked(object sender, RoutedEventArgs e)
        {
            // The protein table is the one on the application found from the menu item.
            IPurifierGUIApplication gui = (sender as MenuItem).FindPurifierApplication();
            IProteinSource proteinSource = ((sender as MenuItem).CommandParameter as IProteinSource);

            // Add the protein view node under the protein node if needed
            if (proteinSource is PeakListTreeProteinNode)
            {
                ((PeakListTreeProteinNode)proteinSource).AddProteinViewNode();
            }

            // As with the peptide table, the source is set only after any protein view node has
            // been added.
            gui.ProteinViewTable.ProteinSource = proteinSource;
        }
        #endregion

        private static void deletePeptideTableNode_Clicked(object sender, RoutedEventArgs e)
        {
            PeakListTreePeptideTableNode peptideTable = ((sender as MenuItem).CommandParameter as PeakListTreePeptideTableNode);
            // The deletion is handed to the Mascot peptide node that owns the table node.
            peptideTable.MascotPeptideNode.DeletePeptideTableNode();
        }

        private static void deleteProteinViewNode_Clicked(object sender, RoutedEventArgs e)
        {
            PeakListTreeProteinViewNode peptideTable = ((sender as MenuItem).CommandParameter as PeakListTreeProteinViewNode);
            // The deletion is handed to the protein node that owns the view node, through its
            // DeletePeptideTableNode method.
            peptideTable.ProteinNode.DeletePeptideTableNode();
        }

        private static void loadUnassigned_Click(object sender, RoutedEventArgs e)
        {
            // CommandParameter is used as an unassigned node with no type test.
            ProteinsTreeUnassignedNode unassignedNode = ((sender as MenuItem).CommandParameter as ProteinsTreeUnassignedNode);

            //
            // Load it in its current state
            unassignedNode.Application.GetProjectDocument((unassignedNode.Search.ProjectManager)).LoadUnassignedList();
        }

        private static void sortUnassigned_Click(object sender, RoutedEventArgs e)
        {
            // Expects a Tuple of the unassigned node and the sort key to apply.
            Tuple<ProteinsTreeUnassignedNode, ms_mascotresults.sortBy> command = ((sender as MenuItem).CommandParameter as Tuple<ProteinsTreeUnassignedNode, ms_mascotresults.sortBy>);
            // reload and resetExpanded keep the list's state across the unload and reload, so a
            // list that was open and expanded comes back open and expanded in the new order.
            bool reload = false;
            bool resetExpanded = false;

            //
            // To sort just set sort for the search and then reload if it was loaded
            if (command.Item1.HasChildren)
            {
                // The expanded state is recorded before unloading, because unloading removes the
                // children it depends on.
                resetExpanded = command.Item1.Expanded;
                reload = true;

                // Unload
                command.Item1.Application.GetProjectDocument(command.Item1.Search.ProjectManager).UnloadUnassignedList();
            }

            // The sort is stored in the search's display settings. When the list was not loaded,
            // only this setting changes, and the new order applies at the next load.
            command.Item1.Search.SearchDisplaySettings.SortUnassigned = command.Item2;

            // Load
            if (reload)
            {
                // The reload passes the saved expanded state.
                command.Item1.Application.GetProjectDocument(command.Item1.Search.ProjectManager).LoadUnassignedList(resetExpanded);
            }
        }

        private static void deleteSequenceTagsNode_Clicked(object sender, RoutedEventArgs e)
        {
            // By default the node removed from the tree is the one that was clicked. The
            // single-tag branch may change this to the parent.
            IPurifierTreeNode nodeToBeDeleted = ((sender as MenuItem).CommandParameter as IPurifierTreeNode);

            // A whole collection node flags its entire tag set for deletion.
            if ((sender as MenuItem).CommandParameter is PeakListTreeSequenceTagsNode)
            {
                // We're deleting the entire collection so delete the whole lot!
                ((sender as MenuItem).CommandParameter as PeakListTreeSequenceTagsNode).SequenceTags.Delete = true;
            }
            else if ((sender as MenuItem).CommandParameter is PeakListTreeSequenceTagNode)
            {
                // Delete just the single sequence tag and if all the parent's sequence tags are deleted, delete the parent as well
                ((sender as MenuItem).CommandParameter as PeakListTreeSequenceTagNode).SequenceTag.IsDelete = true;
                // The parent is checked to be a tag collection node before its tags are examined.
                CommonTools.Node parent = ((sender as MenuItem).CommandParameter as PeakListTreeSequenceTagNode).Parent;

                if ((parent != null) && (parent is PeakListTreeSequenceTagsNode))
                {
                    ms_sequencetags tags = (parent as PeakListTreeSequenceTagsNode).SequenceTags;
                    // allDeleted starts true and is ANDed with each tag's IsDelete flag. Flags
                    // [true, false] give false and [true, true] give true. An empty collection
                    // leaves it true.
                    bool allDeleted = true;

                    foreach (ms_sequencetag tag in tags)
                    {
                        allDeleted &= tag.IsDelete;
                    }

                    if (allDeleted)
                    {
                        // Once every tag is flagged, the collection is flagged too, and the parent
                        // becomes the node to remove, so the collection node goes with its last
                        // tag.
                        tags.Delete = true;

                        // Reset the nodeToBeDeleted variable - serves the function of deleting the collection node
                        nodeToBeDeleted = parent as IPurifierTreeNode;
                    }
                }
            }

            // Remove the child node from the peaklists tree
            ((System.Windows.Forms.Control)PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree).SuspendLayout();

            // ParentNode of the node being removed is used, so it must be attached to the tree.
            // Removal is bracketed by suspend and resume of the peak lists tree's layout.
            nodeToBeDeleted.ParentNode.RemoveChildNode(nodeToBeDeleted);
            ((System.Windows.Forms.Control)PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree).ResumeLayout();

            // And then refresh the view
            PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree.RecalcLayout();
        }

        /// <summary>
        /// The menu item's IsChecked state becomes the setting. A sequence tag gets it as its
        /// error-tag flag and is refreshed; a de novo solution gets it through SetUseEtags. Any
        /// other parameter does nothing.
        /// </summary>
        private static void errorTolerantTag_Click(object sender, RoutedEventArgs e)
        {
            //
            // Pretty simple this one - controlling which tag to use during search projection
            if ((sender as MenuItem).CommandParameter is ISequenceTagProvider)
            {
                ISequenceTagProvider sequenceTagAdapter = ((sender as MenuItem).CommandParameter as ISequenceTagProvider);

                // Set the sequence tag to be error tolerant or not
                sequenceTagAdapter.ToSequenceTag().ErrorTag = (sender as MenuItem).IsChecked;
                // The provider refreshes the tag after its error-tag flag changes.
                sequenceTagAdapter.RefreshSequenceTag();
            }
            else if ((sender as MenuItem).CommandParameter is IDeNovoSolutionProvider)
            {
                IDeNovoSolutionProvider denovo = ((sender as MenuItem).CommandParameter as IDeNovoSolutionProvider);

                // Push the usage flag to the denovo solution
                denovo.DeNovoSolution.SetUseEtags((sender as MenuItem).IsChecked);
            }
        }

        private static void displayComplementary_Click(object sender, RoutedEventArgs e)
        {
            // CommandParameter is used as a tag provider with no type test. The check state sets
            // whether the complementary tag is shown.
            ISequenceTagProvider sequenceTagAdapter = ((sender as MenuItem).CommandParameter as ISequenceTagProvider);

            // Set whether the complementary sequence tag is shown
            sequenceTagAdapter.ToSequenceTag().ShowComp = (sender as MenuItem).IsChecked;
        }

        private static void allowMissed_Click(object sender, RoutedEventArgs e)
        {
            // The check state sets whether missed peaks are allowed on the provider's sequence
            // tag.
            ISequenceTagProvider sequenceTagAdapter = ((sender as MenuItem).CommandParameter as ISequenceTagProvider);

            // Set whether missed peaks are allowed
            sequenceTagAdapter.ToSequenceTag().MissedPeak = (sender as MenuItem).IsChecked;
        }

        #region CopySequenceTag
        /// <summary>
        /// Copies every displayable tag of the provider as an MFG query tag, one per line. Because
        /// AppendLine is used, the text ends with a newline, and an empty set copies an empty
        /// string.
        /// </summary>
        private static void copySequenceTag_Click(object sender, RoutedEventArgs e)
        {
            ISequenceTagProvider tagProvider = ((sender as MenuItem).CommandParameter as ISequenceTagProvider);
            StringBuilder sb = new StringBuilder();

            // Take all the displayable sequence tags as query tags
            foreach (PurifierSequenceTag displayTag in tagProvider.ToDisplayableSequenceTags())
            {
                sb.AppendLine(displayTag.ToMFGQueryTag());
            }

            // Just copy them to the clipboard for the moment
            Clipboard.SetText(sb.ToString());
        }
        #endregion
        #region CopyDenovoSolution
        private static void copyDeNovo_Click(object sender, RoutedEventArgs e)
        {
            // The whole solution sequence returned by GetFullSeq goes to the clipboard as one
            // string.
            IDeNovoSolutionProvider denovo = ((sender as MenuItem).CommandParameter as IDeNovoSolutionProvider);

            // Just copy them to the clipboard for the moment
            Clipboard.SetText(denovo.DeNovoSolution.GetFullSeq());
        }
        #endregion
    }
}
