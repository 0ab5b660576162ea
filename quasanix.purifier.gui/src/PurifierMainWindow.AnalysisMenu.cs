/*
 * Sets up the analysis menu and its report submenus, and handles the routed commands behind that
 * menu: XIC calculation, analysis info, de novo searches and their deletion, protein digest,
 * peptide fragmentation and search submission over all peak lists. setupAnalysisMenu gives each
 * item a caption and a 16 and 24 pixel glyph, then builds a nested tree of report-script submenus
 * keyed by each script's slash-separated Grouping path. Each command is a pair of Executed and
 * CanExecute handlers that act on ActiveProjectDocument, and every CanExecute handler tests that
 * document for null. Most handlers set e.Handled first so that a repeat delivery of the same
 * routed event is ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using System.IO.Compression;

using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;

using mdroapi;
using quasanix.msparser;
using PurifierApiExtensionMethods;

using quasanix.purifier_api;
using quasanix.purifier_api.Utils;
using static quasanix.purifier_api.Search;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.settings;

using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Interaction logic for the main window, whose layout InitializeComponent builds in code
    /// </summary>
    public partial class PurifierMainWindow : Window, IPurifierGUIApplication
    {
        void setupAnalysisMenu()
        {
            // Captions come from MenuHelper and the resources.Purifier strings. The integer passed
            // to GetWpfImage picks an image from the list. Related items share an index: 5 on the
            // peak-list image lists goes with the all-peaklists and all-tags items, and 4 goes
            // with the current-peaklist and current-tag items.
            dxMenuAnalysis_.Content = MenuHelper.AnalysisHeader;
            dxMenuMascotSearch_.Content = MenuHelper.MascotSearchHeader;
            dxMenuMascotAllPeaklists_.Content =
                MenuHelper.MascotSearchAllPeaklistsHeader;

            // Glyph is taken from the 16-pixel list and LargeGlyph from the 24-pixel list at the
            // same index, so the small and large displays of an item show the matching image.
            dxMenuMascotAllPeaklists_.Glyph = Peak16Images.GetWpfImage(5, Magenta).Source;
            dxMenuMascotAllPeaklists_.LargeGlyph = Peak24Images.GetWpfImage(5, Magenta).Source;

            dxMenuMascotCurrentPeaklist_.Content =
                MenuHelper.MascotSearchCurrentPeaklistHeader;
            dxMenuMascotCurrentPeaklist_.Glyph = Peak16Images.GetWpfImage(4, Magenta).Source;
            dxMenuMascotCurrentPeaklist_.LargeGlyph = Peak24Images.GetWpfImage(4, Magenta).Source;

            dxMenuMascotAllTags_.Content = Purifier.IDM_MASCOT_SEARCH_ALL_TAGS;
            dxMenuMascotAllTags_.Glyph = Peak16Images.GetWpfImage(5, Magenta).Source;
            dxMenuMascotAllTags_.LargeGlyph = Peak24Images.GetWpfImage(5, Magenta).Source;

            dxMenuMascotCurrentTag_.Content = Purifier.IDM_MASCOT_CURRENT_TAG;
            dxMenuMascotCurrentTag_.Glyph = Peak16Images.GetWpfImage(4, Magenta).Source;
            dxMenuMascotCurrentTag_.LargeGlyph = Peak16Images.GetWpfImage(4, Magenta).Source;

            dxMenuMascotPeaklistAllTags_.Content = Purifier.IDM_MASCOT_CURR_PEAKLIST_ALL_TAGS;
            dxMenuMascotPeaklistAllTags_.Glyph = Peak16Images.GetWpfImage(5, Magenta).Source;
            dxMenuMascotPeaklistAllTags_.LargeGlyph = Peak24Images.GetWpfImage(5, Magenta).Source;

            // Items that only get Content here, such as the de novo parent, unassigned,
            // delete-all, analysis-info and XIC entries, are given no glyph by this method.
            dxMenuDenovoSearch_.Content = Purifier.IDM_DENOVO_SEARCH;

            dxMenuDenovoTICRange_.Content = Purifier.IDS_TIC_RANGE;
            dxMenuDenovoTICRange_.Glyph = Search16Images.GetWpfImage(3, Magenta).Source;
            dxMenuDenovoTICRange_.LargeGlyph = Search24Images.GetWpfImage(3, Magenta).Source;

            dxMenuDenovoAll_.Content = Purifier.IDM_DENOVO_ALL_PEAKLISTS;
            dxMenuDenovoAll_.Glyph = Search16Images.GetWpfImage(4, Magenta).Source;
            dxMenuDenovoAll_.LargeGlyph = Search24Images.GetWpfImage(4, Magenta).Source;

            dxMenuDenovoPeakList_.Content = Purifier.IDM_MASCOT_SEARCH_CURRENT_PEAKLIST;
            dxMenuDenovoPeakList_.Glyph = Search16Images.GetWpfImage(2, Magenta).Source;
            dxMenuDenovoPeakList_.LargeGlyph = Search24Images.GetWpfImage(2, Magenta).Source;

            dxMenuDenovoUnassigned_.Content = Purifier.IDM_ALL_UNASSIGNED;

            dxMenuDeleteAllDenovo_.Content = Purifier.IDM_DELETE_ALL;

            dxMenuDisplayAnalysisInfo_.Content = Purifier.IDM_ANALYSIS_INFO;

            dxMenuCalculateXIC_.Content = Purifier.IDM_CALCULATE_XIC;

            dxMenuQuantitate_.Content = Purifier.IDM_QUANTITATE;
            dxMenuQuantitate_.Glyph = Quant16Images.GetWpfImage(0, Magenta).Source;
            dxMenuQuantitate_.LargeGlyph = Quant24Images.GetWpfImage(0, Magenta).Source;

            dxMenuDeleteQuantitation_.Content = Purifier.IDM_DELETE_QUANTITATION;

            dxMenuExportQuantitation_.Content = Purifier.IDM_EXPORT_QUANTITATION;
            dxMenuExportAbbriviatedQuantXML_.Content = Purifier.IDM_SAVE_ABBREVIATED;
            dxMenuExportFullQuantXML_.Content = Purifier.IDM_SAVE_COMPLETE;
            dxMenuExportStatsReport_.Content = Purifier.IDM_SAVE_STATS_REPORT;

            // The quantitate-range toolbar item reuses quant image 0, the same image as
            // dxMenuQuantitate_, while quantitate-all uses image 1.
            tbQuantRange_.Content = Purifier.IDS_QUANT_RANGE;
            tbQuantRange_.Glyph = Quant16Images.GetWpfImage(0, Magenta).Source;
            tbQuantRange_.LargeGlyph = Quant24Images.GetWpfImage(0, Magenta).Source;

            tbQuantAll_.Content = Purifier.IDS_QUANT_ALL;
            tbQuantAll_.Glyph = Quant16Images.GetWpfImage(1, Magenta).Source;
            tbQuantAll_.LargeGlyph = Quant24Images.GetWpfImage(1, Magenta).Source;

            dxMenuDigestProtein_.Content = MenuHelper.DigestProteinHeader;
            dxMenuDigestProtein_.Glyph = Search16Images.GetWpfImage(0, Magenta).Source;
            dxMenuDigestProtein_.LargeGlyph = Search24Images.GetWpfImage(0, Magenta).Source;

            dxMenuFragmentPeptide_.Content = MenuHelper.FragmentPeptideHeader;
            dxMenuFragmentPeptide_.Glyph = Search16Images.GetWpfImage(1, Magenta).Source;
            dxMenuFragmentPeptide_.LargeGlyph = Search24Images.GetWpfImage(1, Magenta).Source;

            #region Setup Reports menus

            // The reports menu is either disabled or filled with one button per script returned by
            // ReportScript.GetAllReportScripts, nested under submenus built from each script's
            // Grouping.
            dxMenuRunReport_.Content = resources.Purifier.IDM_REPORTS;

            {
                // The extra braces limit reportScripts and the group dictionary to this block. The
                // scripts are read once, when the menu is set up.
                var reportScripts = ReportScript.GetAllReportScripts(false);
                // With no scripts, the reports menu is disabled. The warning appears only in
                // search-toolbox or viewer mode, and only while the HKCU Settings value
                // DontDisplayReportsWarning reads as 0, with 0 passed as the fallback when the
                // value is absent.
                if (reportScripts.Count == 0)
                {
                    dxMenuRunReport_.IsEnabled = false;
                    if ((PurifierApiEnvironment.IsSearchToolbox || PurifierApiEnvironment.IsViewerMode) &&
                        RegistryHelper.ReadInt("Settings",
                                               "DontDisplayReportsWarning", 0,
                                               RegistryHelper.RegistryKey_e.HKCU) == 0
                        )
                    {
                        // The dialog is given the same name as the registry value tested above,
                        // opens at the screen centre and is set Topmost.
                        var dlg = new DismissableDlg(
                                "DontDisplayReportsWarning",
                                DismissableDlg.DismissableDlgMode_e.Ok)
                            {
                                WindowStartupLocation =
                                    WindowStartupLocation.CenterScreen,
                                Message = resources.ErrorMessagesGUI.WRN_NO_REPORTS_FOUND,
                                Topmost = true
                            };
                        dlg.DoShowDialog();
                    }
                }
                else
                {
                    // The dictionary maps each full group path, such as "A" or "A/B", to its
                    // BarSubItem. Each distinct path prefix therefore gets exactly one submenu,
                    // which every script under that prefix shares.
                    var reportGroupMenuItems = new Dictionary<string, BarSubItem>();
                    foreach (var reportScript in reportScripts)
                    {
                        // Each script becomes one button bound to RunReportCommand, with the
                        // script object itself as the CommandParameter. The tooltip shows the
                        // description for a valid script and the last error string for an invalid
                        // one, so invalid scripts still appear in the menu.
                        var mi = new BarButtonItem
                            {
                                Command = RunReportCommand,
                                CommandParameter = reportScript,
                                Content = reportScript.Title,
                                ToolTip = reportScript.isValid()
                                              ? reportScript.Description
                                              : reportScript.getLastErrorString()
                            };

                        BarSubItem groupMenuItem = null;
                        // A null, empty or whitespace Grouping puts the button directly under the
                        // reports menu.
                        if (!reportScript.Grouping.IsNullOrWhiteSpace())
                        {
                            // Only the full path is looked up. When it is present, every prefix
                            // already exists, because each prefix is registered as the chain is
                            // built.
                            if (!reportGroupMenuItems.ContainsKey(reportScript.Grouping))
                            {
                                // Worked example: Grouping "Quant/Labels" splits into ["Quant",
                                // "Labels"]. At i = 0 the key "Quant" is created or reused. At i =
                                // 1 the key "Quant/Labels" is created and added under the "Quant"
                                // submenu.
                                var reportGroups = reportScript.Grouping.Split('/');
                                var fullReportGroupName = new StringBuilder();
                                // The array holds the submenu found or created at each depth, so
                                // the next depth can attach its submenu to its parent.
                                var reportGroupMenuItemHierarchy = new BarSubItem[reportGroups.Length];
                                for (var i = 0; i < reportGroups.Length; i++)
                                {
                                    BarSubItem parentMenuItem = null;
                                    // Depth 0 has no parent. The top-level submenu is attached to
                                    // dxMenuRunReport_ after the loop.
                                    if (i > 0) parentMenuItem = reportGroupMenuItemHierarchy[i - 1];
                                    // The key is rebuilt with "/" separators so that it matches
                                    // the Grouping strings used for the later lookup.
                                    if (fullReportGroupName.Length > 0) fullReportGroupName.Append("/");
                                    fullReportGroupName.Append(reportGroups[i]);
                                    if (!reportGroupMenuItems.ContainsKey(fullReportGroupName.ToString()))
                                    {
                                        var barSubItem = new BarSubItem
                                            {
                                                Content = reportGroups[i]
                                            };
                                        var reportGroupMenuItem = barSubItem;
                                        reportGroupMenuItems[fullReportGroupName.ToString()] = reportGroupMenuItem;
                                        // A submenu is added to its parent only when it is first
                                        // created, so a shared parent such as "Quant" never
                                        // receives a duplicate child.
                                        if (parentMenuItem != null)
                                            parentMenuItem.Items.Add(reportGroupMenuItem);
                                        reportGroupMenuItemHierarchy[i] = reportGroupMenuItem;
                                    }
                                    else
                                        reportGroupMenuItemHierarchy[i] =
                                            reportGroupMenuItems[fullReportGroupName.ToString()];
                                }
                                // The top-level submenu may already be in the reports menu when
                                // another script with the same first segment but a new deeper path
                                // created it earlier. The Contains check keeps it from being added
                                // twice.
                                if (!dxMenuRunReport_.Items.Contains(reportGroupMenuItemHierarchy[0]))
                                    dxMenuRunReport_.Items.Add(reportGroupMenuItemHierarchy[0]);
                            }
                            // After the block above, the dictionary always holds the full Grouping
                            // key, so this lookup finds the leaf submenu.
                            groupMenuItem = reportGroupMenuItems[reportScript.Grouping];
                        }

                        if (groupMenuItem != null) groupMenuItem.Items.Add(mi);
                        else dxMenuRunReport_.Items.Add(mi);
                        
                        // Invalid scripts are still added to the menu, with their error as the
                        // tooltip. ReportError is then called for each one as the loop reaches it.
                        if (!reportScript.isValid())
                        {
                            ReportError(reportScript, false);
                        }
                    }
                }
            }

            #endregion Setup Reports menus
        }

        #region CalculateXICCommand

        /// <summary>
        /// The command does nothing when there is no active document, and otherwise it delegates to
        /// CalculateUserXIC.
        /// </summary>
        internal void CalculateXICCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // for some reason this event handler fires twice for
            // some mouse clicks but seems to display the dialog twice (sometimes)
            if (e.Handled) return;

            e.Handled = true;

            if (ActiveProjectDocument == null) return;

            ActiveProjectDocument.CalculateUserXIC();
        }

        /// <summary>
        /// Handled is set before the document is queried. If the query throws, the empty catch
        /// leaves CanExecute at its default of false.
        /// </summary>
        internal void CommandBinding_CanExecuteCalculateXIC(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;
            try
            {
                e.Handled = true;

                e.CanExecute = ActiveProjectDocument != null && ActiveProjectDocument.IsCalculateXICEnabled;
            }
                // IndexOutOfRange exception sometimes with listviewitems[0] check
            catch
            {
            }
        }

        #endregion CalculateXICCommand

        #region Display Analysis Info

        internal void DisplayAnalysisInfoCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // for some reason this event handler fires twice for
            // some mouse clicks but seems to display the dialog twice (sometimes)
            if (e.Handled) return;

            e.Handled = true;

            // Unlike the XIC handler, this handler calls the document without a null check.
            ActiveProjectDocument.DisplayAnalysisInfoDialog();
        }

        internal void CommandBinding_CanExecuteDisplayAnalysisInfo(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;
            try
            {
                e.Handled = true;

                e.CanExecute = ActiveProjectDocument != null && ActiveProjectDocument.IsAnalysisInfoEnabled;
            }
                // IndexOutOfRange exception sometimes with listviewitems[0] check
            catch
            {
            }
        }

        #endregion Display Analysis INfo

        #region Delete All De novo

        internal void DeleteAllDenovoCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Deletion here only sets a flag: each project that has de novo results gets
            // DenovoSearch.IsDelete = true. A single RefreshDenovoSolutions call then follows,
            // after every project has been flagged.
            var projectDocument = ActiveProjectDocument;
            foreach (var prj in projectDocument.ProjectManager.Projects)
            {
                if (prj.HasDenovoSearchResults)
                {
                    prj.DenovoSearch.IsDelete = true;
                }
            }

            projectDocument.RefreshDenovoSolutions();            
        }

        internal void CommandBinding_CanExecuteDeleteAllDenovo(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;
            try
            {
                e.Handled = true;

                // The command is disabled in viewer mode, when there is no document, when the
                // document is closed, or when the document has no de novo solutions.
                e.CanExecute =
                    (!PurifierGUISettings.IsViewerMode &&
                     ActiveProjectDocument != null
                     && !ActiveProjectDocument.IsClosed
                     && ActiveProjectDocument.HasDenovoSolutions);
            }
                // IndexOutOfRange exception sometimes with listviewitems[0] check
            catch
            {
            }
        }

        #endregion Delete All De novo

        #region All Unassigned De novo

        internal void DenovoAllUnassignedCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            e.Handled = true;

            ActiveProjectDocument.DeNovoUnassigned();
        }

        internal void CommandBinding_CanExecuteDenovoAllUnassigned(object sender, CanExecuteRoutedEventArgs e)
        {
            // IsValid is tested before e.Handled, so an invalid window answers false even for an
            // event that an earlier handler has already marked as handled.
            if (!IsValid)
            {
                e.Handled = true;
                e.CanExecute = false;
                return;
            }
            if (e.Handled) return;
            e.Handled = true;

            // In viewer mode the command is refused before the document is touched at all.
            if (PurifierGUISettings.IsViewerMode)
            {
                e.CanExecute = false;
                return;
            }
            try
            {
                // The command needs a loaded search whose display settings load unassigned
                // results, plus the search-toolbox build. A null ProjectManager throws here, the
                // exception is swallowed, and CanExecute stays false.
                e.CanExecute =
                    (ActiveProjectDocument != null
                     && !ActiveProjectDocument.IsClosed
                     && ActiveProjectDocument.ProjectManager.LoadedSearch != null
                     && ActiveProjectDocument.ProjectManager.LoadedSearch.SearchDisplaySettings.
                            IsLoadUnassigned
                     && PurifierGUISettings.IsSearchToolbox);
            }
            catch
            {
            }
        }

        #endregion All Unassigned De novo

        #region Current Peaklist De novo

        internal void DenovoCurrentPeaklistCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            e.Handled = true;

            // The peak list is found in priority order, and the first match wins: the peak list
            // table's tree node, then the first selected tree node as a PeakListTreePeakListNode,
            // then as an IPeakListSource converted with ToPeakList, then the focused tree node
            // tested the same two ways. When no source matches, nothing is searched.
            if (peakListTable_.PeakListTreeNode != null)
                ActiveProjectDocument.DeNovoPeakList(PeakListTable.PeakListTreeNode.PeakList);
            else if (ExplorerTreesManager.PeakListsTree.SelectedNodes != null && 
                     ExplorerTreesManager.PeakListsTree.SelectedNodes.Count > 0 &&
                     ExplorerTreesManager.PeakListsTree.SelectedNodes[0] is PeakListTreePeakListNode)
                ActiveProjectDocument.DeNovoPeakList(
                    ((PeakListTreePeakListNode)ExplorerTreesManager.PeakListsTree.SelectedNodes[0]).PeakList);
            else if (ExplorerTreesManager.PeakListsTree.SelectedNodes != null &&
                     ExplorerTreesManager.PeakListsTree.SelectedNodes.Count > 0 &&
                     ExplorerTreesManager.PeakListsTree.SelectedNodes[0] is IPeakListSource)
                ActiveProjectDocument.DeNovoPeakList(
                    ((IPeakListSource)ExplorerTreesManager.PeakListsTree.SelectedNodes[0]).ToPeakList());
            else if (ExplorerTreesManager.PeakListsTree.FocusedTreeNode != null && 
                    ExplorerTreesManager.PeakListsTree.FocusedTreeNode is PeakListTreePeakListNode)
                ActiveProjectDocument.DeNovoPeakList(
                    ((PeakListTreePeakListNode)ExplorerTreesManager.PeakListsTree.FocusedTreeNode).PeakList);
            else if (ExplorerTreesManager.PeakListsTree.FocusedTreeNode != null && 
                    ExplorerTreesManager.PeakListsTree.FocusedTreeNode is IPeakListSource)
                ActiveProjectDocument.DeNovoPeakList(
                    ((IPeakListSource)ExplorerTreesManager.PeakListsTree.FocusedTreeNode).ToPeakList());
        }

        internal void CommandBinding_CanExecuteDenovoCurrentPeaklist(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!IsValid)
            {
                e.Handled = true;
                e.CanExecute = false;
                return;
            }
            if (e.Handled) return;

            try
            {
                e.Handled = true;

                // The checks run from cheapest to most specific: the search-toolbox build, a
                // loaded project manager with a project at ActiveProjectIndex, and that project
                // having peak lists. Any failure returns false at once.
                if (!PurifierApiEnvironment.IsSearchToolbox)
                {
                    e.CanExecute = false;
                    return;
                }
                if (ActiveProjectDocument == null || ActiveProjectDocument.ProjectManager == null ||
                    !ActiveProjectDocument.ProjectManager.IsLoaded ||
                    ActiveProjectDocument.ProjectManager.GetProject(ActiveProjectDocument.ActiveProjectIndex) ==
                    null)
                {
                    e.CanExecute = false;
                    return;
                }
                if (ActiveProjectDocument != null
                   && !ActiveProjectDocument.IsClosed
                   && !ActiveProjectDocument.ProjectManager.GetProject(ActiveProjectDocument.ActiveProjectIndex).HasPeaklists)
                {
                    e.CanExecute = false;
                    return;
                }

                // The final answer follows the same sources that the Executed handler uses: a
                // visible, non-empty peak list table, then a selected tree node, then a focused
                // tree node. The two tree sources are also refused in viewer mode.
                e.CanExecute = (PurifierApiEnvironment.IsSearchToolbox &&
                                peakListTable_.IsVisible &&
                                peakListTable_.PeakList != null &&
                                peakListTable_.PeakList.Count > 0);

                if (!e.CanExecute)
                    e.CanExecute = !PurifierApiEnvironment.IsViewerMode &&
                        ExplorerTreesManager.PeakListsTree.SelectedNodes != null && 
                        ExplorerTreesManager.PeakListsTree.SelectedNodes.Count > 0 &&
                        (ExplorerTreesManager.PeakListsTree.SelectedNodes[0] is PeakListTreePeakListNode ||
                         ExplorerTreesManager.PeakListsTree.SelectedNodes[0] is IPeakListSource);
                    
                if (!e.CanExecute)
                    e.CanExecute = !PurifierApiEnvironment.IsViewerMode &&
                        ExplorerTreesManager.PeakListsTree.FocusedTreeNode != null && 
                        (ExplorerTreesManager.PeakListsTree.FocusedTreeNode is PeakListTreePeakListNode ||
                        ExplorerTreesManager.PeakListsTree.FocusedTreeNode is IPeakListSource);
                        
            }
                // IndexOutOfRange exception sometimes with listviewitems[0] check
            catch (Exception exc)
            {
                // Unlike the other CanExecute handlers here, a failure is logged, with a stack
                // trace when that setting is on, and the command is explicitly disabled.
                LoggingController.LoggingMonitor.LogException(exc, ms_loggingmonitor.Source_e.GUI,
                                  PurifierApiEnvironment.IsLogExceptionStackTrace);
                e.CanExecute = false;
            }
        }

        #endregion Current Peaklist De novo

        #region CheckCanExecute De novo

        internal void DenovoTICRangeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            e.Handled = true;

            // Without a TIC view the command does nothing. Otherwise v1 and v2 start at -1 and are
            // filled by GetViewRange with the TIC viewer's current view range, which becomes the
            // scan range passed to DeNovoScanRange.
            var tic = ActiveProjectDocument.TICView;
            if (tic != null)
            {
                var v1 = -1;
                var v2 = -1;
                tic.ScanViewer.GetViewRange(ref v1, ref v2);

                // The window is disabled and shows a wait cursor before the de novo run is
                // started.
                this.SetIsEnabled(false);
                this.UseWaitCursor();
                ActiveProjectDocument.DeNovoScanRange(v1, v2);
            }
        }

        internal void CommandBinding_CanExecuteDenovoTICRange(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                e.Handled = true;

                // The answer comes from CheckCanExecuteDenovoAll, the same test that the
                // all-peaklists command uses.
                e.CanExecute = CheckCanExecuteDenovoAll();
            }
                // IndexOutOfRange exception sometimes with listviewitems[0] check
            catch
            {
            }
        }

        /// <summary>
        /// This check adds two conditions to CheckCanExecuteDenovoAll: a TIC view must exist, and
        /// in an independent multifile project the active project must itself have peak lists.
        /// Example: with two files where only the inactive one has peak lists, HasPeaklists is true
        /// but this returns false.
        /// </summary>
        internal bool CheckCanExecuteDenovoTICRange()
        {
            var b = false;
            
            b = PurifierGUISettings.IsSearchToolbox                
                && ActiveProjectDocument != null
                && !ActiveProjectDocument.IsClosed
                && ActiveProjectDocument.HasPeaklists
                && ActiveProjectDocument.TICView != null;                
            if(b && ActiveProjectDocument != null
                && !ActiveProjectDocument.IsClosed
                && ActiveProjectDocument.ProjectManager.IsIndependentMultifile
                && !ActiveProjectDocument.ProjectManager.GetProject(
                        ActiveProjectDocument.ActiveProjectIndex).HasPeaklists )
            {
                b = false;
            }
            return b;          
        }

        #endregion CheckCanExecute De novo

        #region De novo All Peaklists

        internal void DenovoAllPeaklistsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            e.Handled = true;

            // Executed repeats the CheckCanExecuteDenovoAll conditions before it disables the
            // window, so an invocation while those conditions fail changes nothing.
            if (PurifierGUISettings.IsSearchToolbox
                && ActiveProjectDocument != null
                && !ActiveProjectDocument.IsClosed
                && ActiveProjectDocument.HasPeaklists)
            {
                this.SetIsEnabled(false);
                this.UseWaitCursor();
                ActiveProjectDocument.DeNovoAllPeakLists();
            }
        }

        internal void CommandBinding_CanExecuteDenovoAllPeaklists(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;
            try
            {
                e.Handled = true;

                e.CanExecute = CheckCanExecuteDenovoAll();
            }
                // IndexOutOfRange exception sometimes with listviewitems[0] check
            catch
            {
            }
        }


        internal bool CheckCanExecuteDenovoAll()
        {
            return (PurifierGUISettings.IsSearchToolbox
                    && ActiveProjectDocument != null
                    && !ActiveProjectDocument.IsClosed
                    && ActiveProjectDocument.HasPeaklists);
        }

        #endregion De novo All Peaklists

        #region Quantitation

        /// <summary>
        /// The digest and fragment handlers skip the e.Handled check and call the document
        /// directly. Whether they are enabled is decided by the document's IsDigestProteinEnabled
        /// and IsFragmentPeptideEnabled.
        /// </summary>
        internal void DigestProtein_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ActiveProjectDocument.OpenNewDigestProtein();
        }

        internal void CommandBinding_CanExecuteDigestProtein(object sender, CanExecuteRoutedEventArgs e)
        {
            // Without a document the command is disabled. If the document's check throws,
            // CanExecute keeps its current value.
            if (ActiveProjectDocument != null)
                try
                {
                    e.CanExecute = ActiveProjectDocument.IsDigestProteinEnabled();
                }
                    // IndexOutOfRange exception sometimes with listviewitems[0] check
                catch
                {
                }
            else
                e.CanExecute = false;
        }

        internal void FragmentPeptide_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ActiveProjectDocument.OpenFragmentNewPeptide();
        }

        internal void CommandBinding_CanExecuteFragmentPeptide(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ActiveProjectDocument != null)
                try
                {
                    e.CanExecute = ActiveProjectDocument.IsFragmentPeptideEnabled();
                }
                    // IndexOutOfRange exception sometimes with listviewitems[0] check
                catch
                {
                }
            else
                e.CanExecute = false;
        }

        #endregion Quantitation

        #region Mascot Search All Peaklists

        internal void MascotSearchAllPeakListsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // for some reason this event handler fires twice for
            // some mouse clicks but seems to display the dialog twice (sometimes)
            if (e.Handled) return;

            e.Handled = true;

            // Submission needs a document with peak lists. The WFHLongWaitHelper is disposed when
            // the using block ends, on every path including the early return after the warning.
            if (ActiveProjectDocument != null
                && ActiveProjectDocument.HasPeaklists)
            {
                using (new WFHLongWaitHelper(ScanViewManager, ExplorerTreesManager))
                {
                    // Only a true result reaches submission. searchOptions comes either from a
                    // saved search picked in SelectSearchParametersDlg or from
                    // SubmitMascotSearchDlg.
                    Dictionary<string, string> searchOptions = null;
                    bool? result = null;
                    var doDialog = true;

                    // This applies to an independent multifile project that already has searches.
                    // Cancelling the selection dialog (false) skips the submit dialog and submits
                    // nothing. Picking settings that are not user-defined reuses
                    // selsearchprm.SearchSettings without showing the submit dialog. Any other
                    // choice falls through to the submit dialog.
                    if (ActiveProjectManager.IsIndependentMultifile &&
                        ActiveProjectManager.HasSearches)
                    {
                        var selsearchprm = new SelectSearchParametersDlg(ActiveProjectDocument);
                        selsearchprm.Owner = this;
                        result = selsearchprm.BusyShowDialog();

                        if (result.HasValue && !result.Value)
                            doDialog = false;
                        else if (!selsearchprm.IsUserDefined)
                        {
                            doDialog = false;
                            searchOptions = selsearchprm.SearchSettings;
                        }
                    }

                    if (doDialog)
                    {
                        // The form type is MIS when the data set is an MS/MS search data set and
                        // PMF otherwise.
                        var frm = new SubmitMascotSearchDlg(
                            this,
                            ActiveProjectDocument.IsMSMSSearchDataSet
                                ? SubmitMascotSearchDlg.SearchFormType_e.MIS
                                : SubmitMascotSearchDlg.SearchFormType_e.PMF,
                            null);

                        frm.Owner = this;
                        // ApplicationBusyLock is held only while the submit dialog is open.
                        using (new ApplicationBusyLock())
                            result = frm.DoShowDialog(false);
                        if (result.HasValue && result.Value)
                        {
                            // When a quantitation method is chosen, the data source may warn the
                            // user first. An explicit false from that warning aborts the whole
                            // submission.
                            if (frm.SearchOptions.ContainsKey(
                                SearchMimeNames_e.QUANTITATION.ToString()))
                            {
                                // The format options are cast with 'as', so a format that does not
                                // implement IPeakListFormatOptions7 passes null. The chosen
                                // quantitation value and the project's server are passed along
                                // with them.
                                bool? display = ActiveProjectDocument.DataSourceFormat.DisplayIonMobilitySearchWarning(
                                    ActiveProjectDocument.PeakListFormatOptions as IPeakListFormatOptions7,
                                    frm.SearchOptions[SearchMimeNames_e.QUANTITATION.ToString()],
                                    ActiveProjectDocument.ProjectManager.MascotServer);
                                // A null or true answer continues to submission. Only an explicit
                                // false returns, and the using blocks still dispose their helpers.
                                if (display != null && display == false) return;
                            }
                            searchOptions = frm.SearchOptions;
                        }
                    }

                    // The settings are dumped first. When IsMDRONTA is true, the asynchronous
                    // submit is used; otherwise the synchronous one is. Both are given null as
                    // their second argument.
                    if (result.HasValue && result.Value)
                    {
                        this.DumpSearchSettings(searchOptions);
                        if (PurifierApiEnvironment.IsMDRONTA == true)
                            MascotSearchManager.SubmitAllPeakListsAsync(searchOptions, null);
                        else
                            MascotSearchManager.SubmitAllPeakLists(searchOptions, null);
                    }
                }
            }
        }

        /// <summary>
        /// As in the other search handlers, IsValid is tested before e.Handled, so an invalid
        /// window always reports the command disabled.
        /// </summary>
        internal void CommandBinding_CanExecuteMascotSearchAllPeakLists(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!IsValid)
            {
                e.Handled = true;
                e.CanExecute = false;
                return;
            }
            if (e.Handled) return;

            try
            {
                e.Handled = true;
                e.CanExecute = CanExecuteMascotSearchAllPeakLists();
            }
                // IndexOutOfRange exception sometimes with listviewitems[0] check
            catch
            {
            }
        }

        /// <summary>
        /// IsValid is checked again here, so callers other than the CanExecute handler get the same
        /// answer. The command also needs a mode other than viewer mode and
        /// DoAllProjectsHavePeakLists, which requires every project to have peak lists, while the
        /// Executed handler checks only the document's HasPeaklists.
        /// </summary>
        internal bool CanExecuteMascotSearchAllPeakLists()
        {
            if (!IsValid)
            {
                return false;
            }
            return (!PurifierApiEnvironment.IsViewerMode) &&
            (ActiveProjectDocument != null && ActiveProjectDocument.DoAllProjectsHavePeakLists());
        }
        #endregion Mascot Search All Peaklists
    }
}
