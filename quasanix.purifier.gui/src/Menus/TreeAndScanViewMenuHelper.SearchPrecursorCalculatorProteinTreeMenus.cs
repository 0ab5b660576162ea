/*
 * Builds the right-click context menus for four kinds of trees: searches, precursors, calculator
 * and proteins. Each setup method reads the tree's HitNode, returns with the menu untouched when
 * it is null, and otherwise branches on the node's runtime type to append MenuItems to the
 * supplied ContextMenu. Each item carries its target in CommandParameter, either the bare node or
 * a Tuple holding the tree, the node and sometimes a priority or sort value, and most are wired to
 * a Click handler. Several search items bind IsChecked, IsEnabled or Cursor to the node, so they
 * follow its state while the menu is open. Project-level nodes in the searches tree, in the
 * calculator and proteins trees, and in most precursor cases are all handed to
 * setupProjectNodeMenu.
 */
using DevExpress.Xpf.Docking;
using quasanix.msparser;
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Trees;
using quasanix.purifier_api;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Digest;
using quasanix.purifier.gui.Menus;
using quasanix.purifier_api.Peptide;
using ScanViewAx;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Menus
{
    public static partial class TreeAndScanViewMenuHelper
    {
        #region Trees

        /// <summary>
        /// Fills the searches-tree menu. A project-manager node gets the shared project menu, and a
        /// search-result node gets Percolator, report, kill, priority and delete items depending on
        /// its state and multifile role.
        /// </summary>
        private static void setupSearchesTreeMenu(ContextMenu menu, IPurifierTree tree)
        {
            if (tree.HitNode == null) return;
            var hit_node = tree.HitNode;
            if (hit_node is PurifierSearchResultsTreeProjectManagerNode)
            {
                setupProjectNodeMenu(menu, tree);
            }
            else if (hit_node is PurifierSearchResultNode)
            {
                var sr = (hit_node as PurifierSearchResultNode);
                var percolator_menu = new MenuItem() { Header = resources.Purifier.IDM_CTX_MS_LOADPERCOLATOR };
                // Percolator can be loaded only when it is not yet available for this result and
                // the result file has already been downloaded.
                percolator_menu.IsEnabled = sr.PurifierSearchResult.IsPercolatorAvailable() == false && sr.PurifierSearchResult.IsResultFileDownloaded;
                percolator_menu.CommandParameter = sr.PurifierSearchResult;
                percolator_menu.Click += getPercolator_Click;
                menu.Items.Add(percolator_menu);

                var open_results = new MenuItem() { Header = resources.Purifier.IDM_OPEN_REPORT_BROWSER };

                // The report browser opens only for a search that is both finished and valid; a
                // running or invalid search shows the item greyed out.
                open_results.IsEnabled = (hit_node as PurifierSearchResultNode).IsFinished && (hit_node as PurifierSearchResultNode).IsValid;

                // The tree travels with the node so the click handler can act on the tree as well
                // as on the search.
                open_results.CommandParameter = new Tuple<IPurifierTree, PurifierSearchResultNode>(tree, hit_node as PurifierSearchResultNode);
                open_results.Click += openResults_Click;
                menu.Items.Add(open_results);

                menu.Items.Add(new Separator());

                // Multifile master searches and multifile sub-searches get neither the kill item
                // nor the priority submenu; only standalone searches can be killed or
                // reprioritised here.
                if (!sr.IsMultifileMasterSearch && !sr.IsMultiFileSubSearch)
                {
                    var kill_search = new MenuItem() { Header = resources.Purifier.IDM_KILL_SEARCH };
                    // Kill stays enabled while the search has not finished; once it has, there is
                    // nothing to stop.
                    kill_search.IsEnabled = !((hit_node as PurifierSearchResultNode).IsFinished);
                    kill_search.CommandParameter = new Tuple<IPurifierTree, PurifierSearchResultNode>(tree, hit_node as PurifierSearchResultNode);
                    kill_search.Click += killSearch_Click;
                    menu.Items.Add(kill_search);

                    var priority_menu = new MenuItem() { Header = Purifier.IDM_SEARCH_PRIORITY };

                    menu.Items.Add(priority_menu);

                    // Produces five priority items for i = -20, -10, 0, 10, 20, from High down to
                    // Low. For example, i = -20 gives the High item bound to
                    // IsPriorityMinus20Checked.
                    for (int i = -20; i <= 20; i += 10)
                    {

                        var search_priority = new MenuItem();
                        search_priority.IsCheckable = true;

                        switch (i)
                        {
                            case -20:
                                search_priority.Header = resources.Purifier.IDS_HIGH;
                                search_priority.IsChecked = (hit_node as PurifierSearchResultNode).IsPriorityMinus20Checked;
                                // The binding keeps the check mark in step with the node, so if
                                // the priority changes while the menu is open the ticked item
                                // moves with it.
                                search_priority.SetBinding(MenuItem.IsCheckedProperty, new Binding("IsPriorityMinus20Checked") { Source = sr });
                                break;

                            case -10:
                                search_priority.Header = resources.Purifier.IDS_ABOVE_NORMAL;
                                search_priority.IsChecked = (hit_node as PurifierSearchResultNode).IsPriorityMinus10Checked;
                                search_priority.SetBinding(MenuItem.IsCheckedProperty, new Binding("IsPriorityMinus10Checked") { Source = sr });
                                break;

                            case 0:
                                search_priority.Header = resources.Purifier.IDS_NORMAL;
                                search_priority.IsChecked = (hit_node as PurifierSearchResultNode).IsPriority0Checked;
                                search_priority.SetBinding(MenuItem.IsCheckedProperty, new Binding("IsPriority0Checked") { Source = sr });
                                break;

                            case 10:
                                search_priority.Header = resources.Purifier.IDS_BELOW_NORMAL;
                                search_priority.IsChecked = (hit_node as PurifierSearchResultNode).IsPriority10Checked;
                                search_priority.SetBinding(MenuItem.IsCheckedProperty, new Binding("IsPriority10Checked") { Source = sr });
                                break;

                            case 20:
                                search_priority.Header = resources.Purifier.IDS_LOW;
                                search_priority.IsChecked = (hit_node as PurifierSearchResultNode).IsPriority20Checked;
                                search_priority.SetBinding(MenuItem.IsCheckedProperty, new Binding("IsPriority20Checked") { Source = sr });
                                break;
                        }



                        // The loop value is cast straight to SearchPriority_e, so the handler
                        // receives the enum member whose numeric value equals i, e.g. -10 for
                        // Above Normal.
                        search_priority.CommandParameter = new Tuple<IPurifierTree, PurifierSearchResultNode, SearchPriority_e>(tree, hit_node as PurifierSearchResultNode, (SearchPriority_e)i);
                        search_priority.IsEnabled = (hit_node as PurifierSearchResultNode).ArePriorityMenuItemsEnabled;
                        // Enablement is bound rather than fixed, so all five priority items enable
                        // or disable together as the node's ArePriorityMenuItemsEnabled changes.
                        search_priority.SetBinding(MenuItem.IsEnabledProperty, new Binding("ArePriorityMenuItemsEnabled") { Source = sr });
                        // ForceCursor makes the item show the node's Cursor instead of the one
                        // inherited from the menu, and the binding below lets that cursor change
                        // live with the node.
                        search_priority.ForceCursor = true;
                        search_priority.Cursor = (hit_node as PurifierSearchResultNode).Cursor;
                        search_priority.SetBinding(MenuItem.CursorProperty, new Binding("Cursor") { Source = sr });
                        search_priority.Click += menuPriority_Click;
                        priority_menu.Items.Add(search_priority);
                    }

                    // The submenu header follows the node's cursor too, so the cursor looks the
                    // same whether the pointer is on the header or on one of its children.
                    priority_menu.SetBinding(MenuItem.CursorProperty, new Binding("Cursor") { Source = sr });
                }

                // Delete is offered for standalone and master searches but not for sub-searches;
                // its enabled state comes only from the IsDeleteEnabled binding.
                if (!sr.IsMultiFileSubSearch)
                {
                    var m_delete = new MenuItem() { Header = resources.Purifier.IDM_DELETE };
                    m_delete.CommandParameter = new Tuple<IPurifierTree, PurifierSearchResultNode>(tree, hit_node as PurifierSearchResultNode);
                    m_delete.Click += deleteSearch_Click;
                    m_delete.SetBinding(MenuItem.IsEnabledProperty, new Binding("IsDeleteEnabled") { Source = sr });
                    menu.Items.Add(m_delete);
                }
            }
        }


        #endregion

        #region Trees [Precursor]

        /// <summary>
        /// Fills the precursor-tree menu. Project-manager nodes get either a save-peak-list item or
        /// the shared project menu, and every other node gets scan-processing and profile-export
        /// items.
        /// </summary>
        private static void setupPrecursorTreeMenu(ContextMenu menu, IPurifierTree tree)
        {
            if (tree.HitNode == null) return;
            // The parent window is looked up once and passed to the item factories that need it.
            var mw = menu.FindParentWindow();
            var hit_node = tree.HitNode;
            if (hit_node is PrecursorTreeProjectManagerNode)
            {
                // Only a project manager that has a source and is an independent multifile project
                // gets the single save-peak-list-collection item; any other project manager falls
                // back to the shared project menu.
                if ((hit_node as PrecursorTreeProjectManagerNode).HasSource && (hit_node as PrecursorTreeProjectManagerNode).ProjectManager.IsIndependentMultifile)
                {
                    menu.Items.Add(makeSavePeakListCollectionMenuItem(hit_node, mw));
                }
                else
                {
                    setupProjectNodeMenu(menu, tree);
                }
            }
            else
            {
                // Any node that is not a project manager gets these two items, with no further
                // type check.
                menu.Items.Add(makeProcessScanMenuItem(hit_node, mw));
                menu.Items.Add(makeExportProfileDataMenuItem(hit_node, mw));
            }
        }

        #endregion

        #region Trees [Calculator]

        /// <summary>
        /// Fills the calculator-tree menu. The project document node, the digests and
        /// fragmentations group nodes, single digest nodes and single fragmentation nodes each get
        /// their own set of items; any other node type leaves the menu empty.
        /// </summary>
        private static void setupCalculatorTreeMenu(ContextMenu menu, IPurifierTree tree)
        {
            if (tree.HitNode == null) return;
            // The application object is used only by the fragmentation branch's BLAST and MS-BLAST
            // items.
            var purifier_app = PurifierGUISettings.PurifierApplication;
            var hit_node = tree.HitNode;
            if (hit_node is PurifierCalculatorTreeProjectDocumentNode)
            {
                setupProjectNodeMenu(menu, tree);
                return;
            }

            else if (hit_node is PurifierCalculatorTreeDigestsNode || hit_node is PurifierCalculatorTreeFragmentationsNode)
            {
                // Both group nodes share one item that opens the default options, with the group
                // node as its parameter.
                menu.Items.Add(makeDefaultOptionsMenuItem(hit_node));
                return;
            }

            else if (hit_node is PurifierCalculatorTreeDigestNode)
            {
                // Editing and deleting a digest are disabled in viewer mode; the check is read
                // once, when the menu is built.
                var edit_mi = new MenuItem() { Header = resources.Purifier.IDM_EDIT };
                edit_mi.Click += editDigest_Click;
                edit_mi.CommandParameter = hit_node;
                edit_mi.IsEnabled = !(PurifierGUISettings.IsViewerMode);
                menu.Items.Add(edit_mi);
                menu.Items.Add(new Separator());

                // Appends the charge-state items for this digest between two separators.
                setupDigestChargeState(menu, hit_node as PurifierCalculatorTreeDigestNode);
                menu.Items.Add(new Separator());

                // A digest node is passed to the BLAST factory as a digest node here, while the
                // protein and peptide nodes below use other overloads.
                menu.Items.Add(makeBlastMenuItem(hit_node as PurifierCalculatorTreeDigestNode));
                menu.Items.Add(new Separator());

                var bt_delete_items = new MenuItem() { Header = resources.Purifier.IDM_DELETE };
                bt_delete_items.Click += deleteDigestNode_Click;
                bt_delete_items.CommandParameter = hit_node;
                bt_delete_items.IsEnabled = !(PurifierGUISettings.IsViewerMode);
                menu.Items.Add(bt_delete_items);

                // The node is cast with 'as' to IProteinSource, so a digest node that does not
                // implement it hands null to the factory.
                menu.Items.Add(makeCopyProteinToClipboardMenuItem(hit_node as IProteinSource));
                return;
            }

            else if (hit_node is PurifierCalculatorTreeFragmentationNode)
            {
                // The fragmentation branch mirrors the digest one: edit and delete are gated on
                // viewer mode, and its own context items sit in between.
                var edit_mi = new MenuItem() { Header = resources.Purifier.IDM_EDIT };
                edit_mi.Click += editFragmentation_Click;
                edit_mi.CommandParameter = hit_node;
                edit_mi.IsEnabled = !(PurifierGUISettings.IsViewerMode);
                menu.Items.Add(edit_mi);
                menu.Items.Add(new Separator());

                setupFragmentationContextMenu(menu, hit_node as PurifierCalculatorTreeFragmentationNode);

                menu.Items.Add(new Separator());

                // Both BLAST variants here receive the application object, whereas the peptide
                // branch of the proteins tree passes the parent window instead.
                menu.Items.Add(makeBlastMenuItem(hit_node as IPeptideSource, purifier_app));
                menu.Items.Add(makeMSBlastMenuItem(hit_node as IPeptideSource, purifier_app));

                menu.Items.Add(new Separator());

                var bt_delete_items = new MenuItem() { Header = resources.Purifier.IDM_DELETE };
                bt_delete_items.Click += deleteFragmentationNode_Click;
                bt_delete_items.CommandParameter = hit_node;
                bt_delete_items.IsEnabled = !(PurifierGUISettings.IsViewerMode);
                menu.Items.Add(bt_delete_items);
                menu.Items.Add(makeCopyPeptideToClipboardMenuItem(hit_node as IPeptideSource));
                return;
            }
        }

        /// <summary>
        /// Returns an item that opens the default options, carrying the given node as its parameter
        /// for defaultOptions_Click.
        /// </summary>
        private static MenuItem makeDefaultOptionsMenuItem(IPurifierTreeNode node)
        {
            var bt_defaults = new MenuItem() { Header = resources.Purifier.IDM_DEFAULT_OPTIONS };
            bt_defaults.Click += defaultOptions_Click;
            bt_defaults.CommandParameter = node;
            return bt_defaults;
        }

        #endregion

        #region Trees [Proteins]

        /// <summary>
        /// Fills the proteins-tree menu. Project document, text, protein, peptide and unassigned
        /// nodes each get their own items, and any other node type leaves the menu empty.
        /// </summary>
        private static void setupProteinsTreeMenu(ContextMenu menu, IPurifierTree tree)
        {
            if (tree.HitNode == null) return;
            var mw = menu.FindParentWindow();
            var hit_node = tree.HitNode;
            if (hit_node is ProteinsTreeProjectDocumentNode)
            {
                setupProjectNodeMenu(menu, tree);
                return;
            }

            else if (hit_node is ProteinsTreeTextNode)
            {
                // A text node gets one Copy item with the copy icon, and the node itself is the
                // payload of the click.
                var item = new MenuItem();
                item.Header = resources.Purifier.IDM_COPY;
                item.CommandParameter = hit_node;
                item.SetCopyIcon();
                item.Click += copyProteinsTreeTextNode_Click;

                menu.Items.Add(item);
                return;
            }

            else if (hit_node is ProteinsTreeProteinNode)
            {
                // A protein node gets BLAST, protein view and copy-to-clipboard items, split by
                // separators.
                menu.Items.Add(makeBlastMenuItem(hit_node as IProteinSource));
                menu.Items.Add(new Separator());
                menu.Items.Add(makeProteinViewMenuItem(hit_node as IProteinSource));
                menu.Items.Add(new Separator());
                menu.Items.Add(makeCopyProteinToClipboardMenuItem(hit_node as IProteinSource));
                return;
            }

            else if (hit_node is ProteinsTreePeptideNode)
            {
                // A peptide node gets XIC calculation, both BLAST variants, a peptide table, a
                // peptide view and a copy item.
                menu.Items.Add(makeCalculateXICMenuItem(hit_node));
                menu.Items.Add(new Separator());
                menu.Items.Add(makeBlastMenuItem(hit_node as IPeptideSource, mw));
                menu.Items.Add(makeMSBlastMenuItem(hit_node as IPeptideSource, mw));
                menu.Items.Add(new Separator());
                menu.Items.Add(makeShowPeptideTableMenuItem(hit_node as IPeptideSource));
                menu.Items.Add(makePeptideViewMenuItem(hit_node as IPeptideSource, mw));
                menu.Items.Add(new Separator());
                menu.Items.Add(makeCopyPeptideToClipboardMenuItem(hit_node as IPeptideSource));
                return;
            }

            else if (hit_node is ProteinsTreeUnassignedNode)
            {
                MenuItem load_unassigned = new MenuItem() { Header = resources.Trees.IDM_LOAD_UNASSIGNED };
                // Loading unassigned peptides is disabled once the search's display settings say
                // they are already loaded. The handler and parameter are attached only when the
                // item is enabled.
                load_unassigned.IsEnabled = !(hit_node as ProteinsTreeUnassignedNode).Search.SearchDisplaySettings.IsLoadUnassigned;
                if (load_unassigned.IsEnabled)
                {
                    load_unassigned.Click += loadUnassigned_Click;
                    load_unassigned.CommandParameter = hit_node;
                }
                menu.Items.Add(load_unassigned);

                MenuItem denovo_unassigned = new MenuItem() { Header = Purifier.IDM_DENOVO_UNASSIGNED };
                // The de novo item uses a routed command whose binding is added on the item
                // itself, so the main window's CanExecute handler decides whether it is enabled.
                // This needs mw to expose both handlers.
                denovo_unassigned.Command = PurifierMainWindow.DenovoAllUnassignedCommand;
                denovo_unassigned.CommandBindings.Add(new CommandBinding(PurifierMainWindow.DenovoAllUnassignedCommand,
                    mw.DenovoAllUnassignedCommand_Executed, mw.CommandBinding_CanExecuteDenovoAllUnassigned));

                menu.Items.Add(denovo_unassigned);


                // A parent item for the three sort options; it has no handler of its own.
                MenuItem sortunassigned = new MenuItem() { Header = resources.Trees.IDM_SORT_UNASSIGNED };

                menu.Items.Add(sortunassigned);

                // Each sort option is checked when the search's current SortUnassigned equals the
                // sortBy value it carries. IsChecked is set once, not bound, so it shows the
                // setting as it was when the menu opened.
                MenuItem highestscore = new MenuItem()
                {
                    Header = resources.Trees.IDM_DECREASING_SCORE,
                    IsCheckable = true,
                    IsChecked = ((hit_node as ProteinsTreeUnassignedNode).Search.SearchDisplaySettings.SortUnassigned == ms_mascotresults.sortBy.IDS_SORTBYPEAK_ASCEND),
                    CommandParameter = new Tuple<ProteinsTreeUnassignedNode, ms_mascotresults.sortBy>(hit_node as ProteinsTreeUnassignedNode, ms_mascotresults.sortBy.IDS_SORTBYPEAK_ASCEND)
                };

                MenuItem lowestfirst = new MenuItem()
                {
                    Header = resources.Trees.IDM_INCREASING_QUERY,
                    IsCheckable = true,
                    IsChecked = ((hit_node as ProteinsTreeUnassignedNode).Search.SearchDisplaySettings.SortUnassigned == ms_mascotresults.sortBy.IDS_SORTBYPEAK_INCREASING),
                    CommandParameter = new Tuple<ProteinsTreeUnassignedNode, ms_mascotresults.sortBy>(hit_node as ProteinsTreeUnassignedNode, ms_mascotresults.sortBy.IDS_SORTBYPEAK_INCREASING)
                };

                MenuItem lowestsecond = new MenuItem()
                {
                    Header = resources.Trees.IDM_DECREASING_INTENSITY,
                    IsCheckable = true,
                    IsChecked = ((hit_node as ProteinsTreeUnassignedNode).Search.SearchDisplaySettings.SortUnassigned == ms_mascotresults.sortBy.IDS_SORTBYPEAKS_2ND_ASCEND),
                    CommandParameter = new Tuple<ProteinsTreeUnassignedNode, ms_mascotresults.sortBy>(hit_node as ProteinsTreeUnassignedNode, ms_mascotresults.sortBy.IDS_SORTBYPEAKS_2ND_ASCEND)
                };
                // All three options share one handler, which tells them apart by the sortBy value
                // in each tuple parameter.
                highestscore.Click += sortUnassigned_Click;
                lowestfirst.Click += sortUnassigned_Click;
                lowestsecond.Click += sortUnassigned_Click;

                sortunassigned.Items.Add(highestscore);
                sortunassigned.Items.Add(lowestfirst);
                sortunassigned.Items.Add(lowestsecond);
                return;
            }
        }
    }
}
#endregion
