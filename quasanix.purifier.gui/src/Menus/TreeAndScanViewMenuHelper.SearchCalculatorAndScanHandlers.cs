/*
 * Handles the context-menu clicks for the explorer trees (searches, digests and fragmentations in
 * the calculator tree) and for the scan viewer (panes, peaks, sequence-tag segments, summed scans
 * and TIC views). Each handler reads the clicked MenuItem's CommandParameter and casts it to the
 * node, tuple or object it expects. Some handlers check that type first and do nothing on a
 * mismatch; others cast it directly. After changing the model, most handlers look up the project's
 * ScanViewerPane through ScanViewManager.GetScanViewer and call RefreshPanels only if one is open.
 * Handlers that edit or delete calculator entries also call MarkAsModified on the project
 * document.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using quasanix.msparser;
using quasanix.purifier.gui.Trees;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.Fragment;
using quasanix.purifier_api.errors;
using mdroapi;
using Scan = quasanix.purifier_api.Scan;
using quasanix.purifier.gui.Dialogs;
using static quasanix.purifier.gui.Lib.MSBlastServerExtensions;
using AxScanViewLib;
using quasanix.purifier.gui.resources;
using DevExpress.Xpf.Docking;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Menus
{
    public static partial class TreeAndScanViewMenuHelper
    {
        #region menuitem event handlers

        /// <summary>
        /// Deletes a search only after QuestionDeleteSearch returns OK. A multi-file master search
        /// is deleted through its MultiFileMasterSearch object, and any other search through its
        /// SubmittedSearchDetails. The search results tree is then rebuilt from the project
        /// manager.
        /// </summary>
        private static void deleteSearch_Click(object sender, RoutedEventArgs e)
        {
            // The type check makes the handler ignore any click whose CommandParameter is not a
            // (tree, search node) pair.
            if (sender is MenuItem && (sender as MenuItem).CommandParameter != null && (sender as MenuItem).CommandParameter is Tuple<IPurifierTree, PurifierSearchResultNode>)
            {
                Tuple<IPurifierTree, PurifierSearchResultNode> searchResultsNode = (sender as MenuItem).CommandParameter as Tuple<IPurifierTree, PurifierSearchResultNode>;
                if (searchResultsNode.Item2.GetProjectDocumentNode().ProjectDocument.QuestionDeleteSearch() == MessageBoxResult.OK)
                {
                    if (searchResultsNode.Item2.PurifierSearchResult != null && searchResultsNode.Item2.PurifierSearchResult.Loaded) { }

                    if (searchResultsNode.Item2.IsMultifileMasterSearch)
                    {
                        searchResultsNode.Item2.GetProjectDocumentNode().ProjectDocument.DeleteSearch(searchResultsNode.Item2.MultiFileMasterSearch);
                    }
                    else
                    {
                        searchResultsNode.Item2.GetProjectDocumentNode().ProjectDocument.DeleteSearch(searchResultsNode.Item2.SubmittedSearchDetails);
                    }

                    // Only PurifierSearchResultsTree has UpdateProjectSearches, so any other tree
                    // type is left unrefreshed here.
                    if (searchResultsNode.Item1 is PurifierSearchResultsTree)
                    {
                        (searchResultsNode.Item1 as PurifierSearchResultsTree).UpdateProjectSearches(searchResultsNode.Item2.GetProjectDocumentNode().ProjectDocument.ProjectManager);
                    }
                }
            }
        }

        /// <summary>
        /// The CommandParameter carries the tree, the node and the priority that the menu item
        /// stands for.
        /// </summary>
        private static void menuPriority_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem && (sender as MenuItem).CommandParameter != null && (sender as MenuItem).CommandParameter is Tuple<IPurifierTree, PurifierSearchResultNode, SearchPriority_e>)
            {
                Tuple<IPurifierTree, PurifierSearchResultNode, SearchPriority_e> searchResultsNode = (sender as MenuItem).CommandParameter as Tuple<IPurifierTree, PurifierSearchResultNode, SearchPriority_e>;

                // Only submitted searches have a Priority, so other result nodes are skipped.
                if (searchResultsNode.Item2 is PurifierSearchSubmittedNode)
                {
                    // The request goes to the search manager only when the priority changes. For
                    // example, choosing the node's current priority again sends nothing.
                    if (searchResultsNode.Item3 != (searchResultsNode.Item2 as PurifierSearchSubmittedNode).Priority)
                    {
                        GUIProjectDocument projectDocumentNode = searchResultsNode.Item2.GetProjectDocumentNode().ProjectDocument;
                        projectDocumentNode.Application.MascotSearchManager.SetSearchPriority(searchResultsNode.Item2.TaskId, searchResultsNode.Item3, projectDocumentNode, (searchResultsNode.Item2 as PurifierSearchSubmittedNode));
                    }
                }
            }
        }

        /// <summary>
        /// Asks the search manager to stop the search identified by the submitted node's TaskId.
        /// </summary>
        private static void killSearch_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem && (sender as MenuItem).CommandParameter != null && (sender as MenuItem).CommandParameter is Tuple<IPurifierTree, PurifierSearchResultNode>)
            {
                Tuple<IPurifierTree, PurifierSearchResultNode> searchResultsNode = (sender as MenuItem).CommandParameter as Tuple<IPurifierTree, PurifierSearchResultNode>;

                // Only a PurifierSearchSubmittedNode has a task to kill; other nodes fall through
                // with no action.
                if (searchResultsNode.Item2 is PurifierSearchSubmittedNode)
                {
                    PurifierSearchSubmittedNode searchResultNode = searchResultsNode.Item2 as PurifierSearchSubmittedNode;

                    try
                    {
                        searchResultNode.GetProjectDocumentNode().ProjectDocument.Application.MascotSearchManager.KillSearch(searchResultNode.TaskId, searchResultNode.GetProjectDocumentNode().ProjectDocument);
                    }
                    catch (Exception ex)
                    {
                        // A failure while killing is reported through the window that owns the
                        // tree, tagged MC_KILLED, so the exception does not escape the click
                        // handler.
                        searchResultsNode.Item1.TreeUIElement.FindParentWindow().ReportException(ex, ms_loggingmonitor.Source_e.MC_KILLED);
                    }
                }
            }
        }

        /// <summary>
        /// Hands the selected result node to its own OpenResultInBrowser. The tree part of the
        /// tuple is not used.
        /// </summary>
        private static void openResults_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem && (sender as MenuItem).CommandParameter != null && (sender as MenuItem).CommandParameter is Tuple<IPurifierTree, PurifierSearchResultNode>)
            {
                Tuple<IPurifierTree, PurifierSearchResultNode> searchResultsNode = (sender as MenuItem).CommandParameter as Tuple<IPurifierTree, PurifierSearchResultNode>;

                searchResultsNode.Item2.OpenResultInBrowser();
            }
        }

        /// <summary>
        /// Downloads the Percolator files for the Search in CommandParameter without blocking the
        /// UI. This is an async void handler because WPF event handlers must return void.
        /// </summary>
        private static async void getPercolator_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem && (sender as MenuItem).CommandParameter != null && (sender as MenuItem).CommandParameter is Search)
            {
                Search srch = (sender as MenuItem).CommandParameter as Search;
                ErrorHandler errors = null;

                CancellationTokenSource ctSource = new CancellationTokenSource();
                CancellationToken ct = ctSource.Token;
                ct.ThrowIfCancellationRequested();
                ctSource = quasanix.purifier_api.progress.PurifierProgressPump.GetDefaultProgressPump().CreateLinkedCancellationTokenSource(ct);

                // The download runs as a task. The await resumes on the UI thread's
                // synchronization context, so the message or error display below runs on that
                // thread.
                bool res = await Task.Factory.StartNew<bool>(() =>
                {
                    // errors is assigned through the out parameter inside the lambda and is read
                    // only after the await has completed.
                    return srch.DownloadPercolatorFiles(out errors);
                }, ct);
                // On a true result, a confirmation message is shown.
                if (res)
                {
                    GUIUtils.DisplayMessage(Purifier.IDS_PERCOLATORFILE_DOWNLOADED, true);
                }
                else
                {
                    // On a false result, errors are reported only when isValid() returns false on
                    // the handler filled in by the download.
                    if (!errors.isValid())
                    {
                        GUIUtils.ReportError(errors, true);
                    }
                }
            }
        }

        /// <summary>
        /// The tuple holds a charge index, the DigestT that the menu belongs to, and the project
        /// document that owns the digest.
        /// </summary>
        private static void digestChargeState_Checked(object sender, RoutedEventArgs e)
        {
            Tuple<int, quasanix.purifier_api.distillerdata.DigestT, quasanix.purifier.gui.Lib.GUIProjectDocument> digestState = (sender as MenuItem).CommandParameter as Tuple<int, quasanix.purifier_api.distillerdata.DigestT, quasanix.purifier.gui.Lib.GUIProjectDocument>;

            // Writes the menu item's new check state into the DefaultCharge flag at that index on
            // the document's digest for this DigestT.
            digestState.Item3.GetDigest(digestState.Item2).DefaultCharge[digestState.Item1] = (sender as MenuItem).IsChecked;
            // The charge string is read back after the flag is set, so DigestT.Charge matches the
            // flags as they now are.
            digestState.Item2.Charge = digestState.Item3.GetDigest(digestState.Item2).ChargeAsString;

            // The scan viewer is refreshed only if one is open for this project's manager. If none
            // is open, svPane stays null.
            ScanViewerPane svPane;
            digestState.Item3.Application.ScanViewManager.GetScanViewer(digestState.Item3.ProjectManager, out svPane);
            if (svPane != null)
            {
                svPane.RefreshPanels(digestState.Item3);
            }
        }

        /// <summary>
        /// Opens the digest dialog for the clicked calculator node and applies the result only when
        /// the dialog returns true.
        /// </summary>
        private static void editDigest_Click(object sender, RoutedEventArgs e)
        {
            PurifierCalculatorTreeDigestNode node = (sender as MenuItem).CommandParameter as PurifierCalculatorTreeDigestNode;

            DigestSequenceDlg digestSeqDlg = new DigestSequenceDlg();
            digestSeqDlg.Owner = PurifierGUISettings.PurifierApplication.ApplicationMainWindow;
            // The dialog gets the node's digest, the project's default server and the project
            // document.
            digestSeqDlg.Digest = node.Digest;
            digestSeqDlg.MascotServer = node.ProjectManager.DistillerData.DefaultMascotServer;
            digestSeqDlg.Document = PurifierGUISettings.PurifierApplication.GetProjectDocument(node.ProjectManager);

            bool? okDlg = digestSeqDlg.BusyShowDialog();
            // A null result, such as a dialog closed without a choice, counts the same as false.
            if ((okDlg.HasValue) && (okDlg.Value == true))
            {
                // CopyFrom puts the edited values into the node's existing Digest object, so the
                // node keeps the same instance.
                node.Digest.CopyFrom(digestSeqDlg.Digest);
                node.RefreshNode();

                // ProteinSource is set to null and then back to the same node. This way the
                // protein table receives the node again as a new assignment.
                node.Application.ProteinViewTable.ProteinSource = null;
                node.Application.ProteinViewTable.ProteinSource = node;

                digestSeqDlg.Document.MarkAsModified();
            }
        }

        /// <summary>
        /// Opens the preferences dialog at the tab matching the clicked node. A fragmentations node
        /// selects the MS/MS fragmentation tab, and any other node selects the digest tab.
        /// </summary>
        private static void defaultOptions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursor wait = new WaitCursor())
                {
                    IPurifierTreeNode node = (sender as MenuItem).CommandParameter as IPurifierTreeNode;
                    // The project document comes from the node cast as a digests node if it is
                    // one, and otherwise from the node cast as a fragmentations node.
                    GUIProjectDocument doc = (node is PurifierCalculatorTreeDigestsNode) ? (node as PurifierCalculatorTreeDigestsNode).GetProjectDocumentNode().ProjectDocument : (node as PurifierCalculatorTreeFragmentationsNode).GetProjectDocumentNode().ProjectDocument;
                    PreferencesDlg preferencesDlg = new PreferencesDlg(doc);
                    // The wait cursor is paused once the dialog has been built, so the user does
                    // not see it while working in the modal dialog.
                    wait.PauseWait();

                    preferencesDlg.Owner = PurifierGUISettings.PurifierApplication.ApplicationMainWindow;
                    if (node is PurifierCalculatorTreeFragmentationsNode)
                    {
                        preferencesDlg.SelectMSMSFragmentationTab();
                    }
                    else
                    {
                        preferencesDlg.SelectDigestTab();
                    }

                    bool? okDlg = preferencesDlg.BusyShowDialog();
                    if ((okDlg.HasValue) && (okDlg.Value == true))
                    {
                        // New preferences replace the project's DistillerData only when the dialog
                        // returns true and its ReturnAction is OK.
                        if (preferencesDlg.ReturnAction == PreferencesDlg.SelectedAction.OK)
                        {
                            doc.ProjectManager.DistillerData = preferencesDlg.Preferences;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from building, showing or applying the dialog is reported by the
                // application rather than thrown from the handler.
                PurifierGUISettings.PurifierApplication.ReportException(ex, ms_loggingmonitor.Source_e.MASCOT_PARSER);
            }
        }

        /// <summary>
        /// Flags the digest with Delete = true instead of removing it from the model. It then
        /// removes the node from the calculator tree on the UI thread.
        /// </summary>
        private static void deleteDigestNode_Click(object sender, RoutedEventArgs e)
        {
            PurifierCalculatorTreeDigestNode node = (sender as MenuItem).CommandParameter as PurifierCalculatorTreeDigestNode;
            GUIProjectDocument document = node.GetProjectDocumentNode().ProjectDocument;
            node.Digest.Delete = true;

            // Everything that touches the tree, the scan viewer and the document runs inside
            // InvokeOnUIThread. Only the Delete flag is set before it.
            PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() =>
            {
                // Layout is suspended while the child node is removed, then resumed and
                // recalculated.
                PurifierGUISettings.PurifierApplication.ExplorerTreesManager.CalculatorTree.SuspendLayout();
                node.ParentNode.RemoveChildNode(node);
                PurifierGUISettings.PurifierApplication.ExplorerTreesManager.CalculatorTree.ResumeLayout();
                PurifierGUISettings.PurifierApplication.ExplorerTreesManager.CalculatorTree.RecalcLayout();

                ScanViewerPane sc;
                PurifierGUISettings.PurifierApplication.ScanViewManager.GetScanViewer(document.ProjectManager, out sc);
                if (sc != null)
                {
                    sc.RefreshPanels(document);
                }

                document.MarkAsModified();
            });
        }

        /// <summary>
        /// Works like editDigest_Click, but for a fragmentation node: it edits node.Fragmentation
        /// in the peptide dialog and copies the result back on OK.
        /// </summary>
        private static void editFragmentation_Click(object sender, RoutedEventArgs e)
        {
            PurifierCalculatorTreeFragmentationNode node = (sender as MenuItem).CommandParameter as PurifierCalculatorTreeFragmentationNode;

            GUIProjectDocument document = node.GetProjectDocumentNode().ProjectDocument;

            FragmentPeptideDlg fragmentationDlg = new FragmentPeptideDlg();
            fragmentationDlg.Owner = PurifierGUISettings.PurifierApplication.ApplicationMainWindow;
            fragmentationDlg.MascotServer = document.ProjectManager.DistillerData.DefaultMascotServer;
            fragmentationDlg.Fragmentation = node.Fragmentation;
            fragmentationDlg.Document = document;
            bool? okDlg = fragmentationDlg.BusyShowDialog();
            if ((okDlg.HasValue) && (okDlg.Value == true))
            {
                node.Fragmentation.CopyFrom(fragmentationDlg.Fragmentation);

                node.RefreshNode();

                // Setting PeptideSource to null and then back to the node hands the MS/MS
                // fragmentation table the node again as a new assignment.
                node.Application.MSMSFragmentationTable.PeptideSource = null;
                node.Application.MSMSFragmentationTable.PeptideSource = node;

                document.MarkAsModified();
            }
        }

        /// <summary>
        /// The tuple holds the fragmentation node and the C-terminal charge that the menu item
        /// stands for.
        /// </summary>
        private static void fragmentationCTermLadder_Click(object sender, RoutedEventArgs e)
        {
            Tuple<PurifierCalculatorTreeFragmentationNode, int> fragmentationNode = (sender as MenuItem).CommandParameter as Tuple<PurifierCalculatorTreeFragmentationNode, int>;

            // The charge is written to both the GUI fragmentation settings and the model's
            // Fragmentation, so the two stay in step. The scan viewer is redrawn afterwards.
            fragmentationNode.Item1.GUIMSMSFragmentation.CTermCharge = fragmentationNode.Item2;
            fragmentationNode.Item1.Fragmentation.CTermCharge = fragmentationNode.Item2;

            ScanViewerPane sc;
            PurifierGUISettings.PurifierApplication.ScanViewManager.GetScanViewer(fragmentationNode.Item1.GetProjectDocumentNode().ProjectDocument.ProjectManager, out sc);
            if (sc != null)
            {
                sc.RefreshPanels(fragmentationNode.Item1.GetProjectDocumentNode().ProjectDocument);
            }
        }

        /// <summary>
        /// Works like fragmentationCTermLadder_Click, but sets the N-terminal ladder charge in both
        /// the GUI settings and the model.
        /// </summary>
        private static void fragmentationNTermLadder_Click(object sender, RoutedEventArgs e)
        {
            Tuple<PurifierCalculatorTreeFragmentationNode, int> fragmentationNode = (sender as MenuItem).CommandParameter as Tuple<PurifierCalculatorTreeFragmentationNode, int>;

            fragmentationNode.Item1.GUIMSMSFragmentation.NTermCharge = fragmentationNode.Item2;
            fragmentationNode.Item1.Fragmentation.NTermCharge = fragmentationNode.Item2;

            ScanViewerPane sc;
            PurifierGUISettings.PurifierApplication.ScanViewManager.GetScanViewer(fragmentationNode.Item1.GetProjectDocumentNode().ProjectDocument.ProjectManager, out sc);
            if (sc != null)
            {
                sc.RefreshPanels(fragmentationNode.Item1.GetProjectDocumentNode().ProjectDocument);
            }
        }

        /// <summary>
        /// Adds or removes one ion series, following the menu item's check state. SelectedIons in
        /// the GUI settings and IonsSeries in the model are kept in step.
        /// </summary>
        private static void miSeriesFragmentation_Click(object sender, RoutedEventArgs e)
        {
            Tuple<PurifierCalculatorTreeFragmentationNode, PurifierIonSeries> fragmentationNode = (sender as MenuItem).CommandParameter as Tuple<PurifierCalculatorTreeFragmentationNode, PurifierIonSeries>;

            if ((sender as MenuItem).IsChecked)
            {
                // The InSet check stops a second copy of a series from being added when the item
                // is checked and the series is already selected.
                if (!fragmentationNode.Item1.GUIMSMSFragmentation.SelectedIons.InSet(fragmentationNode.Item2))
                {
                    fragmentationNode.Item1.GUIMSMSFragmentation.SelectedIons.AppendIon(fragmentationNode.Item2);
                    // The model stores series by number, so the series' MascotIonSeries value is
                    // cast to int.
                    fragmentationNode.Item1.Fragmentation.AddIonsSeries((int)fragmentationNode.Item2.MascotIonSeries);
                }
            }
            else
            {
                // When unchecking, both collections are changed only if the series is currently
                // selected.
                if (fragmentationNode.Item1.GUIMSMSFragmentation.SelectedIons.InSet(fragmentationNode.Item2))
                {
                    fragmentationNode.Item1.GUIMSMSFragmentation.SelectedIons.RemoveIon(fragmentationNode.Item2);
                    fragmentationNode.Item1.Fragmentation.IonsSeries.Remove((int)fragmentationNode.Item2.MascotIonSeries);
                }
            }

            // The scan viewer is refreshed even when neither collection changed.
            ScanViewerPane sc;
            PurifierGUISettings.PurifierApplication.ScanViewManager.GetScanViewer(fragmentationNode.Item1.GetProjectDocumentNode().ProjectDocument.ProjectManager, out sc);
            if (sc != null)
            {
                sc.RefreshPanels(fragmentationNode.Item1.GetProjectDocumentNode().ProjectDocument);
            }
        }

        /// <summary>
        /// Works like deleteDigestNode_Click for a fragmentation: it sets Delete = true on the
        /// model, then removes the tree node, refreshes and marks the document modified on the UI
        /// thread.
        /// </summary>
        private static void deleteFragmentationNode_Click(object sender, RoutedEventArgs e)
        {
            PurifierCalculatorTreeFragmentationNode node = (sender as MenuItem).CommandParameter as PurifierCalculatorTreeFragmentationNode;
            GUIProjectDocument document = node.GetProjectDocumentNode().ProjectDocument;
            node.Fragmentation.Delete = true;
            PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() =>
            {
                PurifierGUISettings.PurifierApplication.ExplorerTreesManager.CalculatorTree.SuspendLayout();
                node.ParentNode.RemoveChildNode(node);
                PurifierGUISettings.PurifierApplication.ExplorerTreesManager.CalculatorTree.ResumeLayout();
                PurifierGUISettings.PurifierApplication.ExplorerTreesManager.CalculatorTree.RecalcLayout();

                ScanViewerPane sc;
                PurifierGUISettings.PurifierApplication.ScanViewManager.GetScanViewer(document.ProjectManager, out sc);
                if (sc != null)
                {
                    sc.RefreshPanels(document);
                }

                document.MarkAsModified();
            });
        }

        /// <summary>
        /// The tuple holds a charge index and the ScanPane whose menu was opened.
        /// </summary>
        private static void proteinChargeState_Checked(object sender, RoutedEventArgs e)
        {
            Tuple<int, ScanPane> digestState = (sender as MenuItem).CommandParameter as Tuple<int, ScanPane>;

            // Nothing happens if the pane or its EnzymeDigest is null.
            if ((digestState.Item2 != null) && (digestState.Item2.EnzymeDigest != null))
            {
                // Changes the charge flag on the pane's own EnzymeDigest, not on a document
                // digest, then redraws that pane's protein match.
                digestState.Item2.EnzymeDigest.DefaultCharge[digestState.Item1] = (sender as MenuItem).IsChecked;

                digestState.Item2.RedisplayProteinMatch();
            }
        }

        /// <summary>
        /// The right-click event arguments in the tuple say which pane was clicked, and only that
        /// pane is deleted.
        /// </summary>
        private static void deleteScanPane_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem && (sender as MenuItem).CommandParameter != null && (sender as MenuItem).CommandParameter is Tuple<ScanViewerPane, AxScanViewLib._IScanViewerEvents_MouseRUpEvent>)
            {
                Tuple<ScanViewerPane, AxScanViewLib._IScanViewerEvents_MouseRUpEvent> s = (sender as MenuItem).CommandParameter as Tuple<ScanViewerPane, AxScanViewLib._IScanViewerEvents_MouseRUpEvent>;

                s.Item1.DeletePane(s.Item2.pane);
            }
        }

        /// <summary>
        /// Keeps the right-clicked pane and asks the viewer to delete every other pane.
        /// </summary>
        private static void deleteOthersScanPanes_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem && (sender as MenuItem).CommandParameter != null && (sender as MenuItem).CommandParameter is Tuple<ScanViewerPane, AxScanViewLib._IScanViewerEvents_MouseRUpEvent>)
            {
                Tuple<ScanViewerPane, AxScanViewLib._IScanViewerEvents_MouseRUpEvent> s = (sender as MenuItem).CommandParameter as Tuple<ScanViewerPane, AxScanViewLib._IScanViewerEvents_MouseRUpEvent>;

                s.Item1.DeleteAllOtherPanes(s.Item2.pane);
            }
        }

        /// <summary>
        /// Processes the clicked spectrum while a wait cursor is shown. Only a Scan is processed;
        /// any other ISpectrumSource is ignored.
        /// </summary>
        private static void processScan_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem && (sender as MenuItem).CommandParameter != null && (sender as MenuItem).CommandParameter is Tuple<int, ISpectrumSource>)
            {
                using (WaitCursor w = new WaitCursor())
                {
                    Tuple<int, ISpectrumSource> s = (sender as MenuItem).CommandParameter as Tuple<int, ISpectrumSource>;

                    if (s.Item2 is Scan)
                    {

                        // In a loaded quantitation project, a source not yet flagged as loaded is
                        // marked loaded before its scan is processed.
                        if ((((!(s.Item2 as Scan).Source.IsLoaded)) && ((s.Item2 as Scan).Source.Project.ProjectManager.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.Quantitation) && (s.Item2 as Scan).Source.Project.ProjectManager.IsLoaded))
                        {
                            (s.Item2 as Scan).Source.IsLoaded = true;
                        }

                        mdroProcessingStatus_e status;
                        quasanix.purifier_api.PeakLists peakLists = (s.Item2 as Scan).ProcessScan(out status);

                        // Success requires a Completed status together with a non-null, non-empty
                        // result.
                        if ((status == mdroProcessingStatus_e.mdroProcessingStatusCompleted) && (peakLists != null) && (peakLists.Count > 0))
                        {
                            (sender as MenuItem).FindParentWindow().PeakListTable.PurifierPeakList = peakLists[1, 1];
                            // The scan viewer is looked up through the project manager of the
                            // scan's source, as in the other handlers.
                            ScanViewerPane sc;
                            (sender as MenuItem).FindParentWindow().ScanViewManager.GetScanViewer((s.Item2 as Scan).GetSource().Project.ProjectManager, out sc);
                            if (sc != null)
                            {
                                sc.ShowPeakList(peakLists[1, 1], s.Item2);
                            }
                        }
                        else
                        {
                            (sender as MenuItem).FindParentWindow().ReportError((s.Item2 as Scan).GetSource().Project.ProjectManager as ErrorHandler, false);
                            ((s.Item2 as Scan).GetSource().Project.ProjectManager as ErrorHandler).clearAllErrors();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the right-clicked peak as ignored. The tuple holds the viewer wrapper and the
        /// viewer's IPeak.
        /// </summary>
        private static void scanViewDeletePeak_Click(object sender, RoutedEventArgs e)
        {
            Tuple<ScanViewAxWrapper, IPeak> p = (sender as MenuItem).CommandParameter as Tuple<ScanViewAxWrapper, IPeak>;

            // When the peak list table is visible, the peak is first looked up there, so that the
            // table's own Peak can be flagged as well.
            if (PurifierGUISettings.PurifierApplication.PeakListTable.IsVisible)
            {
                quasanix.purifier_api.Peak peak = PurifierGUISettings.PurifierApplication.PeakListTable.GetPeak(p.Item2);

                if (peak != null)
                {
                    // A matching table peak gets ignore = true, and the viewer's peak is flagged
                    // too if it is not already. No SetRecalc call is made in this branch.
                    peak.ignore = true;

                    if (!p.Item2.Ignore)
                    {
                        p.Item2.Ignore = true;
                    }
                }
                else
                {// off peak
                    // For a peak the table does not hold, the viewer's peak is flagged and the
                    // viewer is told to recalculate, but only on the first ignore.
                    if (!p.Item2.Ignore)
                    {
                        p.Item2.Ignore = true;
                        p.Item1.ScanViewer.SetRecalc(true);
                    }
                }
            }
            else
            {
                // With the table hidden, the handler does the same as the off-peak case: it flags
                // the peak and calls SetRecalc if the peak was not already ignored.
                if (!p.Item2.Ignore)
                {
                    p.Item2.Ignore = true;
                    p.Item1.ScanViewer.SetRecalc(true);
                }
            }
        }

        /// <summary>
        /// Selects the clicked peak in the peak list table. The peak is Item2.Peaks[Item3].
        /// </summary>
        private static void scanViewPeakProperties_Click(object sender, RoutedEventArgs e)
        {
            bool peakFound = false;
            Tuple<ScanViewAxWrapper, IPeakList, int> p = (sender as MenuItem).CommandParameter as Tuple<ScanViewAxWrapper, IPeakList, int>;

            // The first attempt looks for the peak in the peak list the table already shows.
            quasanix.purifier_api.Peak peak = PurifierGUISettings.PurifierApplication.PeakListTable.GetPeak(p.Item2.Peaks[p.Item3]);

            if (peak != null)
            {
                PurifierGUISettings.PurifierApplication.PeakListTable.SelectedPeak = peak;
                peakFound = true;
            }
            else
            {
                // If that fails, the handler searches the loaded peak lists of every project under
                // the active project manager for the clicked IPeakList, while a wait cursor is
                // shown.
                using (WFHLongWaitHelper metalhelper = new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                {
                    using (WaitCursor w = new WaitCursor())
                    {
                        foreach (IProject projectView in PurifierGUISettings.PurifierApplication.ActiveProjectManager.Projects)
                        {
                            Project p2 = projectView as Project;
                            if ((p2.HasPeaklists) && (p2.PeakLists.Loaded))
                            {
                                int? index = p2.PeakLists.MdroPeakListCollection.IndexOf(p.Item2);

                                if ((index != null) && (index.HasValue))
                                {
                                    // When a project contains the list, that list is loaded into
                                    // the table and the peak lookup is tried again.
                                    PurifierGUISettings.PurifierApplication.PeakListTable.PurifierPeakList = new quasanix.purifier_api.PeakList(p2.PeakLists, index.Value, 1);
                                    peak = PurifierGUISettings.PurifierApplication.PeakListTable.GetPeak(p.Item2.Peaks[p.Item3]);

                                    if (peak != null)
                                    {
                                        PurifierGUISettings.PurifierApplication.PeakListTable.SelectedPeak = peak;
                                        peakFound = true;
                                    }
                                    // The search stops at the first project that contains the
                                    // list, whether or not the peak was then found in it.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (peakFound)
            {
                // After a successful selection, FirePeakListTreeNodeChanged is raised only when
                // the peak list pane is closed or not visible.
                if ((PurifierGUISettings.PurifierApplication.PanePeakListTable.IsClosed) || (PurifierGUISettings.PurifierApplication.PanePeakListTable.Visibility != Visibility.Visible))
                {
                    PurifierGUISettings.PurifierApplication.PeakListTable.FirePeakListTreeNodeChanged();
                }
            }
        }

        /// <summary>
        /// Marks the sequence-tag segment as selected and pushes the changed segment back to the
        /// scan viewer. The int in the tuple is not used.
        /// </summary>
        private static void selectSequenceTagSegment_Click(object sender, RoutedEventArgs e)
        {
            Tuple<RoverLibLib.IRoverSeqTagSegment, ScanViewAxWrapper, int> segment = (sender as MenuItem).CommandParameter as Tuple<RoverLibLib.IRoverSeqTagSegment, ScanViewAxWrapper, int>;

            segment.Item1.State = RoverLibLib.SegmentState.ssSelected;

            segment.Item2.ScanViewer.UpdateSeqSegment(segment.Item1);
        }

        /// <summary>
        /// Marks the segment as deleted and sends it to UpdateSeqSegment so the viewer can redraw
        /// it.
        /// </summary>
        private static void deleteSequenceTagSegment_Click(object sender, RoutedEventArgs e)
        {
            Tuple<RoverLibLib.IRoverSeqTagSegment, ScanViewAxWrapper, int> segment = (sender as MenuItem).CommandParameter as Tuple<RoverLibLib.IRoverSeqTagSegment, ScanViewAxWrapper, int>;

            segment.Item1.State = RoverLibLib.SegmentState.ssDeleted;

            segment.Item2.ScanViewer.UpdateSeqSegment(segment.Item1);
        }

        /// <summary>
        /// Sets the segment's state to extended and passes it back to the same viewer.
        /// </summary>
        private static void extendSequenceTagSegment_Click(object sender, RoutedEventArgs e)
        {
            Tuple<RoverLibLib.IRoverSeqTagSegment, ScanViewAxWrapper, int> segment = (sender as MenuItem).CommandParameter as Tuple<RoverLibLib.IRoverSeqTagSegment, ScanViewAxWrapper, int>;

            RoverLibLib.IRoverSeqTagSegment s = segment.Item1;
            s.State = RoverLibLib.SegmentState.ssExtended;

            segment.Item2.ScanViewer.UpdateSeqSegment(s);
        }

        /// <summary>
        /// Deletes a summed scan from its source. It first clears any selection or display of that
        /// scan in the window that owns the menu.
        /// </summary>
        private static void deleteSummedScan_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem && (sender as MenuItem).CommandParameter != null && (sender as MenuItem).CommandParameter is SummedScan)
            {
                SummedScan summedscan = (sender as MenuItem).CommandParameter as SummedScan;
                IPurifierGUIApplication purifierGUIApplication = (sender as MenuItem).FindParentWindow();

                if (purifierGUIApplication != null)
                {
                    // The explorer's selected summed scan is cleared only if it is this scan.
                    if (purifierGUIApplication.ExplorerTreesManager.SelectedSummedScan == summedscan)
                    {
                        purifierGUIApplication.ExplorerTreesManager.SelectedSummedScan = null;
                    }

                    // The raw scan viewer's panel is closed only when it is showing this summed
                    // scan.
                    if (purifierGUIApplication.RawScanViewer.CurrentSpectrum == summedscan)
                    {
                        purifierGUIApplication.RawScanViewer.LayoutPanel.Closed = true;
                    }
                }

                // The deletion still takes place when no parent window is found, in which case the
                // UI cleanup above is skipped.
                summedscan.Source.DeleteSummedScan(summedscan);
            }
        }
        
        /// <summary>
        /// Sets which TIC the multi-TIC view displays, using the index carried by the menu item.
        /// </summary>
        private static void displayTic_Checked(object sender, RoutedEventArgs e)
        {
            Tuple<PurifierMultiTICView, int> ticIndex = (sender as MenuItem).CommandParameter as Tuple<PurifierMultiTICView, int>;

            ticIndex.Item1.DisplayTICIndex = ticIndex.Item2;
        }
        

        #endregion
    }
}
