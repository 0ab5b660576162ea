/*
 * Wires the main window's File menu: print and print preview, saving peak lists in four formats,
 * the recent-files list, and closing one or all projects. Setup methods bind menu headers and
 * enabled states to properties of MenuHelper and attach click handlers, so labels and availability
 * follow MenuHelper rather than being set here. Print commands look at the dock manager's active
 * MDI pane to decide what to print, and the save handlers work out a project index and peak-list
 * index from the clicked item before handing off to MenuHelper.DoSavePeakListCollection. The close
 * commands remove documents from ProjectDocuments and aProjectManagers_, pick a new active
 * document or clear it, and raise "CloseAll" once nothing is active.
 */
using Microsoft.DwayneNeed.Interop;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using System.Windows.Input;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Utils;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Tables;
using quasanix.purifier.gui.Printing;
using quasanix.purifier.gui.ScanView;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xaml;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Interaction logic for the main window, whose layout InitializeComponent builds in code
    /// </summary>
    public partial class PurifierMainWindow : Window, IDisposable, IPurifierGUIApplication, INotifyPropertyChanged, IDynamicFields
    {
        #region Print

        /// <summary>
        /// Binds the Print and Print Preview labels to MenuHelper's PrintHeader and
        /// PrintPreviewHeader, so the text follows those properties. The small and large icons for
        /// Print use the same print index, taken from the 16 and 24 pixel image strips.
        /// </summary>
        private void setupPrintMenutItems()
        {
            dxMenuPrint_.SetBinding(BarItem.ContentProperty, new Binding("PrintHeader") { Source = MenuHelper });
            dxMenuPrintPreview_.SetBinding(BarItem.ContentProperty, new Binding("PrintPreviewHeader") { Source = MenuHelper });
            dxMenuPrint_.Glyph = Standard16Images.GetWpfImage((int)WpfImageStrip.enum_t.print, System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Magenta)).Source;
            dxMenuPrint_.LargeGlyph = Standard24Images.GetWpfImage((int)WpfImageStrip.enum_t.print, System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Magenta)).Source;
        }

        /// <summary>
        /// The Print command and the Print Preview command both go through doPrintOrPreview and
        /// differ only in the flag they pass.
        /// </summary>
        private void printCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            doPrintOrPreview(false);
        }

        private void printPreviewCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            doPrintOrPreview(true);
        }

        /// <summary>
        /// Picks what to print from the active MDI pane: the peak list, protein view, MS/MS
        /// fragmentation or de novo table, and otherwise a scan view hosted in AirspaceHosts. With
        /// preview true each target goes to PrintHelper.PrintPreview with this window as owner;
        /// with false it goes to PrintHelper.Print. If no pane matches, nothing happens.
        /// </summary>
        private void doPrintOrPreview(bool preview)
        {
            bool handled = false;
            // With no active MDI item there is nothing to print, so the method returns without any
            // action.
            if (dockLayoutManager_.ActiveMDIItem != null)
            {
                // Each table branch also requires an open active project document, so a pane left
                // showing after its project closed is not printed.
                if (dockLayoutManager_.ActiveMDIItem == panePeakListTable_ && ActiveProjectDocument != null && !ActiveProjectDocument.IsClosed)
                {
                    // For a direct print the peak list job is named after the project file name
                    // without its extension, so a file "sample.dat" gives "sample".
                    if (preview)
                        PrintHelper.PrintPreview(peakListTable_, this);
                    else
                        PrintHelper.Print(peakListTable_, Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(ActiveProjectDocument.ProjectManager.Filename));
                }
                else if (dockLayoutManager_.ActiveMDIItem == PaneProteinViewTable && ActiveProjectDocument != null && !ActiveProjectDocument.IsClosed)
                {
                    // Protein view output combines the digest table, the error graph and the panel
                    // title; for a direct print the last argument is an empty string.
                    if (preview)
                        PrintHelper.PrintPreview(ProteinViewTable.DigestTable, ProteinViewTable.ErrorGraph, ProteinViewTable.Title, this);
                    else
                        PrintHelper.Print(ProteinViewTable.DigestTable, ProteinViewTable.ErrorGraph, ProteinViewTable.Title, "");
                    handled = true;
                }
                else if (dockLayoutManager_.ActiveMDIItem == PaneMSMSFragmentationTable && ActiveProjectDocument != null && !ActiveProjectDocument.IsClosed)
                {
                    // The fragmentation pane prints its fragment grid and mass error graph, in the
                    // same shape as the protein view branch.
                    if (preview)
                        PrintHelper.PrintPreview(MSMSFragmentationTable.fragmentIonsTable_.dgFragments_, MSMSFragmentationTable.massErrorGraph_, MSMSFragmentationTable.DocumentPanelTitle, this);
                    else
                        PrintHelper.Print(MSMSFragmentationTable.fragmentIonsTable_.dgFragments_, MSMSFragmentationTable.massErrorGraph_, MSMSFragmentationTable.DocumentPanelTitle, "");
                    handled = true;
                }
                else if (dockLayoutManager_.ActiveMDIItem == PaneDenovoTable && ActiveProjectDocument != null && !ActiveProjectDocument.IsClosed)
                {
                    if (preview)
                        PrintHelper.PrintPreview(DenovoGrid.fragmentIonsTable_.dgFragments_, DenovoGrid.massErrorGraph_, DenovoGrid.DocumentPanelTitle, this);
                    else
                        PrintHelper.Print(DenovoGrid.fragmentIonsTable_.dgFragments_, DenovoGrid.massErrorGraph_, DenovoGrid.DocumentPanelTitle, "");
                    handled = true;
                }

                // Only reached when no table branch set handled, in which case the active pane may
                // be a scan view hosted in a WinForms airspace host.
                if (!handled)
                {
                    foreach (WinFormsHostAirspaceAware airSpace in AirspaceHosts)
                    {
                        // A host matches only if its LayoutPanel is the active MDI item and it is
                        // a ScanViewAxWrapper; the loop stops at the first match.
                        if (airSpace.LayoutPanel == dockLayoutManager_.ActiveMDIItem && airSpace is ScanView.ScanViewAxWrapper)
                        {
                            if (preview)
                                PrintHelper.PrintPreview((airSpace as ScanView.ScanViewAxWrapper), this);
                            else
                                PrintHelper.Print((airSpace as ScanView.ScanViewAxWrapper));
                            handled = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enables Print and Print Preview only while the window is valid and enabled and the
        /// active MDI item exists, is visible, is not closed and is active.
        /// </summary>
        private void commandBinding_CanExecutePrint(object sender, CanExecuteRoutedEventArgs e)
        {
            // An invalid window marks the event handled and disables printing outright, without
            // touching the dock manager.
            if (!IsValid)
            {
                e.Handled = true;
                e.CanExecute = false;
                return;
            }
            // Any exception while reading the pane state is swallowed, leaving CanExecute at its
            // default of false, so printing stays disabled rather than the exception propagating
            // from command routing.
            try
            {
                e.CanExecute = dockLayoutManager_.ActiveMDIItem != null && dockLayoutManager_.ActiveMDIItem.IsVisible && !dockLayoutManager_.ActiveMDIItem.IsClosed && this.IsEnabled && dockLayoutManager_.ActiveMDIItem.IsActive ;
            }
            catch
            {
            }
        }

        #endregion

        #region Save Peak List
        /// <summary>
        /// Sets up three save submenus (current peak list, whole collection, sub-project), each
        /// offering comprehensive, MGF, DTA and mzData formats. All three share the same header
        /// bindings per format, but each group binds IsEnabled to its own MenuHelper flag.
        /// </summary>
        private void setupSavePeakListMenuItems()
        {
            dxSavePeakListAs_.SetBinding(BarItem.ContentProperty, new Binding("SavePeakListHeader") { Source = MenuHelper });
            dxSaveCollectionAs_.SetBinding(BarItem.ContentProperty, new Binding("SaveCollectionHeader") { Source = MenuHelper });
            dxSaveSubProjectAs_.SetBinding(BarItem.ContentProperty, new Binding("SaveSubProjectHeader") { Source = MenuHelper });
            dxSavePeakListAs_.Glyph = Peak16Images.GetWpfImage((int)WpfImageStrip.enum_t.save_16, Magenta).Source;
            dxSavePeakListAs_.LargeGlyph = Peak24Images.GetWpfImage((int)WpfImageStrip.enum_t.save_24, Magenta).Source;

            // The parent "Save peak list as" item gets its own enabled flag, separate from the
            // flag on its four format entries.
            dxSavePeakListAs_.SetBinding(ContentElement.IsEnabledProperty, new Binding("IsSavePeakListAsEnabled") { Source = MenuHelper });

            dxSavePeakListComprehensive_.SetBinding(BarItem.ContentProperty, new Binding("SaveComprehensiveHeader") { Source = MenuHelper });
            dxSavePeakListMGF_.SetBinding(BarItem.ContentProperty, new Binding("SaveMGFHeader") { Source = MenuHelper });
            dxSavePeakListDTA_.SetBinding(BarItem.ContentProperty, new Binding("SaveDTAHeader") { Source = MenuHelper });
            dxSavePeakListMzData_.SetBinding(BarItem.ContentProperty, new Binding("SaveMzDataHeader") { Source = MenuHelper });
            dxSavePeakListComprehensive_.SetBinding(ContentElement.IsEnabledProperty, new Binding("IsSavePeakListMenuItemsEnabled") { Source = MenuHelper });
            dxSavePeakListMGF_.SetBinding(ContentElement.IsEnabledProperty, new Binding("IsSavePeakListMenuItemsEnabled") { Source = MenuHelper });
            dxSavePeakListDTA_.SetBinding(ContentElement.IsEnabledProperty, new Binding("IsSavePeakListMenuItemsEnabled") { Source = MenuHelper });
            dxSavePeakListMzData_.SetBinding(ContentElement.IsEnabledProperty, new Binding("IsSavePeakListMenuItemsEnabled") { Source = MenuHelper });

            // Each format has one handler shared by all three groups; the handler tells the groups
            // apart by comparing sender against the menu item fields.
            dxSavePeakListComprehensive_.ItemClick += new ItemClickEventHandler(SavePeakListComprehensive__Click);
            dxSavePeakListMGF_.ItemClick += new ItemClickEventHandler(SavePeakListMGF__Click);
            dxSavePeakListDTA_.ItemClick += new ItemClickEventHandler(SavePeakListDTA__Click);
            dxSavePeakListMzData_.ItemClick += new ItemClickEventHandler(SavePeakListMzData__Click);

            dxSaveCollectionComprehensive_.SetBinding(BarItem.ContentProperty, new Binding("SaveComprehensiveHeader") { Source = MenuHelper });
            dxSaveCollectionMGF_.SetBinding(BarItem.ContentProperty, new Binding("SaveMGFHeader") { Source = MenuHelper });
            dxSaveCollectionDTA_.SetBinding(BarItem.ContentProperty, new Binding("SaveDTAHeader") { Source = MenuHelper });
            dxSaveCollectionMzData_.SetBinding(BarItem.ContentProperty, new Binding("SaveMzDataHeader") { Source = MenuHelper });
            dxSaveCollectionComprehensive_.SetBinding(ContentElement.IsEnabledProperty, new Binding("IsSaveCollectionMenuItemsEnabled") { Source = MenuHelper });
            dxSaveCollectionMGF_.SetBinding(ContentElement.IsEnabledProperty, new Binding("IsSaveCollectionMenuItemsEnabled") { Source = MenuHelper });
            dxSaveCollectionDTA_.SetBinding(ContentElement.IsEnabledProperty, new Binding("IsSaveCollectionMenuItemsEnabled") { Source = MenuHelper });
            // Unlike its siblings, the collection mzData entry binds to
            // IsSaveCollectionMzDataEnabled, so mzData can be disabled for collections while the
            // other collection formats stay enabled.
            dxSaveCollectionMzData_.SetBinding(ContentElement.IsEnabledProperty, new Binding("IsSaveCollectionMzDataEnabled") { Source = MenuHelper });

            dxSaveCollectionComprehensive_.ItemClick += new ItemClickEventHandler(SavePeakListComprehensive__Click);
            dxSaveCollectionMGF_.ItemClick += new ItemClickEventHandler(SavePeakListMGF__Click);
            dxSaveCollectionDTA_.ItemClick += new ItemClickEventHandler(SavePeakListDTA__Click);
            dxSaveCollectionMzData_.ItemClick += new ItemClickEventHandler(SavePeakListMzData__Click);

            dxSaveSubProjectComprehensive_.SetBinding(BarItem.ContentProperty, new Binding("SaveComprehensiveHeader") { Source = MenuHelper });
            dxSaveSubProjectMGF_.SetBinding(BarItem.ContentProperty, new Binding("SaveMGFHeader") { Source = MenuHelper });
            dxSaveSubProjectDTA_.SetBinding(BarItem.ContentProperty, new Binding("SaveDTAHeader") { Source = MenuHelper });
            dxSaveSubProjectMzData_.SetBinding(BarItem.ContentProperty, new Binding("SaveMzDataHeader") { Source = MenuHelper });
            dxSaveSubProjectComprehensive_.SetBinding(ContentElement.IsEnabledProperty, new Binding("IsSaveSubProjectMenuItemsEnabled") { Source = MenuHelper });
            dxSaveSubProjectMGF_.SetBinding(ContentElement.IsEnabledProperty, new Binding("IsSaveSubProjectMenuItemsEnabled") { Source = MenuHelper });
            dxSaveSubProjectDTA_.SetBinding(ContentElement.IsEnabledProperty, new Binding("IsSaveSubProjectMenuItemsEnabled") { Source = MenuHelper });
            dxSaveSubProjectMzData_.SetBinding(ContentElement.IsEnabledProperty, new Binding("IsSaveSubProjectMenuItemsEnabled") { Source = MenuHelper });

            dxSaveSubProjectComprehensive_.ItemClick += new ItemClickEventHandler(SavePeakListComprehensive__Click);
            dxSaveSubProjectMGF_.ItemClick += new ItemClickEventHandler(SavePeakListMGF__Click);
            dxSaveSubProjectDTA_.ItemClick += new ItemClickEventHandler(SavePeakListDTA__Click);
            dxSaveSubProjectMzData_.ItemClick += new ItemClickEventHandler(SavePeakListMzData__Click);
        }

        /// <summary>
        /// Saves in the comprehensive format. The peak-list item saves the selected peak list, the
        /// collection item saves with default indexes, and the sub-project item saves the current
        /// project. A context MenuItem whose CommandParameter is a PeakListTreePeakListNode saves
        /// that node's peak list; with a null parameter it saves the collection; any other
        /// parameter does nothing.
        /// </summary>
        internal void SavePeakListComprehensive__Click(object sender, RoutedEventArgs e)
        {
            if (sender == dxSavePeakListComprehensive_)
            {
                // In an independent multifile project the index passed is CurrentProjectIndex
                // minus one, so a current index of 3 sends 2; otherwise -1 is sent, the same value
                // doSavePeakListCollection uses by default.
                if (ActiveProjectManager.IsIndependentMultifile)
                {
                    doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatComprehensive, ActiveProjectManager.Multiproject.CurrentProjectIndex - 1, ActiveProjectDocument.SelectedPeakListIndex);
                }
                else
                {
                    doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatComprehensive, -1, ActiveProjectDocument.SelectedPeakListIndex);
                }
            }
            else if (sender == dxSaveCollectionComprehensive_)
            {
                doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatComprehensive);
            }
            else if (sender == dxSaveSubProjectComprehensive_)
            {
                // The sub-project save passes only the project index, so the peak-list index falls
                // back to its default of 0.
                doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatComprehensive, ActiveProjectManager.Multiproject.CurrentProjectIndex - 1);
            }
            else if (sender is MenuItem)
            {
                MenuItem m = sender as MenuItem;
                if (m.CommandParameter != null)
                {
                    if (m.CommandParameter is PeakListTreePeakListNode)
                    {
                        // Takes the peak-list index from the clicked tree node instead of from
                        // ActiveProjectDocument.SelectedPeakListIndex, so a right-clicked list
                        // that is not selected is the one saved.
                        doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatComprehensive, ActiveProjectManager.IsIndependentMultifile ? ActiveProjectManager.Multiproject.CurrentProjectIndex - 1 : -1, (m.CommandParameter as PeakListTreePeakListNode).PeakListIndex);
                    }
                }
                else
                {
                    doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatComprehensive);
                }
            }
        }

        /// <summary>
        /// Same dispatch as the comprehensive handler, with MGF as the format.
        /// </summary>
        internal void SavePeakListMGF__Click(object sender, RoutedEventArgs e)
        {
            if (sender == dxSavePeakListMGF_)
            {
                if (ActiveProjectManager.IsIndependentMultifile)
                {
                    doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF, ActiveProjectManager.Multiproject.CurrentProjectIndex - 1, ActiveProjectDocument.SelectedPeakListIndex);
                }
                else
                {
                    doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF, -1, ActiveProjectDocument.SelectedPeakListIndex);
                }
            }
            else if (sender == dxSaveCollectionMGF_)
            {
                doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF);
            }
            else if (sender == dxSaveSubProjectMGF_)
            {
                doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF, ActiveProjectManager.Multiproject.CurrentProjectIndex - 1);
            }
            else if (sender is MenuItem)
            {
                MenuItem m = sender as MenuItem;
                if (m.CommandParameter != null)
                {
                    if (m.CommandParameter is PeakListTreePeakListNode)
                    {
                        doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF, ActiveProjectManager.IsIndependentMultifile ? ActiveProjectManager.Multiproject.CurrentProjectIndex - 1 : -1, (m.CommandParameter as PeakListTreePeakListNode).PeakListIndex);
                    }
                }
                else
                {
                    doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF);
                }
            }
        }

        /// <summary>
        /// Same dispatch as the comprehensive handler, with DTA as the format.
        /// </summary>
        internal void SavePeakListDTA__Click(object sender, RoutedEventArgs e)
        {
            if (sender == dxSavePeakListDTA_)
            {
                if (ActiveProjectManager.IsIndependentMultifile)
                {
                    doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatDTA, ActiveProjectManager.Multiproject.CurrentProjectIndex - 1, ActiveProjectDocument.SelectedPeakListIndex);
                }
                else
                {
                    doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatDTA, -1, ActiveProjectDocument.SelectedPeakListIndex);
                }
            }
            else if (sender == dxSaveCollectionDTA_)
            {
                doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatDTA);
            }
            else if (sender == dxSaveSubProjectDTA_)
            {
                doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatDTA, ActiveProjectManager.Multiproject.CurrentProjectIndex - 1);
            }
            else if (sender is MenuItem)
            {
                MenuItem m = sender as MenuItem;
                if (m.CommandParameter != null)
                {
                    if (m.CommandParameter is PeakListTreePeakListNode)
                    {
                        doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatDTA, ActiveProjectManager.IsIndependentMultifile ? ActiveProjectManager.Multiproject.CurrentProjectIndex - 1 : -1, (m.CommandParameter as PeakListTreePeakListNode).PeakListIndex);
                    }
                }
                else
                {
                    doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatDTA);
                }
            }
        }

        /// <summary>
        /// Same dispatch as the comprehensive handler, with mzData as the format.
        /// </summary>
        internal void SavePeakListMzData__Click(object sender, RoutedEventArgs e)
        {
            if (sender == dxSavePeakListMzData_)
            {
                if (ActiveProjectManager.IsIndependentMultifile)
                {
                    doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMZData, ActiveProjectManager.Multiproject.CurrentProjectIndex - 1, ActiveProjectDocument.SelectedPeakListIndex);
                }
                else
                {
                    doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMZData, -1, ActiveProjectDocument.SelectedPeakListIndex);
                }
            }
            else if (sender == dxSaveCollectionMzData_)
            {
                doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMZData);
            }
            else if (sender == dxSaveSubProjectMzData_)
            {
                doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMZData, ActiveProjectManager.Multiproject.CurrentProjectIndex - 1);
            }
            else if (sender is MenuItem)
            {
                MenuItem m = sender as MenuItem;
                if (m.CommandParameter != null)
                {
                    if (m.CommandParameter is PeakListTreePeakListNode)
                    {
                        doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMZData, ActiveProjectManager.IsIndependentMultifile ? ActiveProjectManager.Multiproject.CurrentProjectIndex - 1 : -1, (m.CommandParameter as PeakListTreePeakListNode).PeakListIndex);
                    }
                }
                else
                {
                    doSavePeakListCollection(mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMZData);
                }
            }
        }

        /// <summary>
        /// Every save path ends here; the defaults -1 and 0 are the values used when the caller
        /// gives no project or peak-list index. The active project manager is passed with them to
        /// MenuHelper.
        /// </summary>
        private void doSavePeakListCollection(mdroapi.mdroPeakListFormat_e format, int projectIndex = -1, int peakListIndex = 0)
        {
            MenuHelper.DoSavePeakListCollection(format, ActiveProjectManager, projectIndex, peakListIndex);
        }
        #endregion

        #region Recent Files
        /// <summary>
        /// Creates the recent-file list with 9 as its constructor argument and loads its stored
        /// entries straight away, so it is filled before it is first read.
        /// </summary>
        private void setupRecentFilesMenuItems()
        {
            RecentFiles = new quasanix.purifier.gui.settings.RecentFileList(9);
            RecentFiles.ReadList();
        }
        #endregion

        #region Close

        /// <summary>
        /// Closes the active project. It can stop early if the user declines a running-search
        /// warning or cancels the save prompt, and in that case nothing is removed.
        /// </summary>
        internal void CloseProjectCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The busy lock spans the prompts, the save and the removal, and is released on every
            // return path by the using block.
            using (new ApplicationBusyLock())
            {
                // Marks the event handled up front so the same command routed again is not
                // processed twice.
                if (!e.Handled)
                {
                    e.Handled = true;
                    // Warns only when a search was submitted and the project's Mascot server fails
                    // the IsNewerThanOrSame(2, 5, -1) check; any answer other than Yes aborts the
                    // close.
                    if (ActiveProjectDocument.IsSearchSubmitted
                        && !ActiveProjectDocument.ProjectManager.MascotServer.IsNewerThanOrSame(2, 5, -1)
                        && GUIUtils.DisplayYesNoMessage(Purifier.IDS_WARN_SRCH_RUNNING, true) != MessageBoxResult.Yes)
                    {
                        return;
                    }

                    // Unsaved changes are only offered for saving outside viewer mode. Cancel
                    // aborts, Yes saves before closing, and No closes without saving.
                    if (ActiveProjectDocument.IsChanged && !PurifierApiEnvironment.IsViewerMode)
                    {
                        MessageBoxResult result = GUIUtils.DisplayYesNoCancelMessage(string.Format(
                            Purifier.IDS_SAVE_CHANGES_TO, ActiveProjectDocument.ProjectManager.Title), true);
                        if (result == MessageBoxResult.Cancel) return;

                        if (result == MessageBoxResult.Yes)
                        {
                            doSave();
                        }
                    }

                    // Clears the selected search if it belongs to the closing project, so it does
                    // not keep pointing at a closed project manager.
                    if (SelectedSearch != null && SelectedSearch.ProjectManager == ActiveProjectDocument.ProjectManager) SelectedSearch = null;

                    // Keeps a reference to the document, because switching or clearing below
                    // changes ActiveProjectDocument, and Close must still run on the original
                    // after it has been removed from both lists.
                    GUIProjectDocument projectBeingClosed = ActiveProjectDocument;
                    ProjectDocuments.Remove(ActiveProjectDocument);
                    aProjectManagers_.Remove(ActiveProjectDocument.ProjectManager);

                    if (ProjectDocuments.Count > 0)
                    {
                        // Chooses the first remaining document that still has a project manager
                        // and is neither closed nor closing, and makes it active.
                        GUIProjectDocument s = ProjectDocuments.Where(d => d.ProjectManager != null && !d.IsClosed && !d.IsClosing && (object)d != ActiveProjectManager).FirstOrDefault();
                        if (s != null)
                        {
                            SwitchProjectDocument(s, true);
                        }
                        else
                        {
                            // No suitable document is left, so both the active manager and the
                            // backing field are cleared, leaving no project active.
                            ActiveProjectManager = null;
                            activeProjectDocument_ = null;
                        }
                    }
                    else
                    {
                        ActiveProjectManager = null;
                        activeProjectDocument_ = null;
                    }

                    projectBeingClosed.Close();
                    UpdateTitle();
                    // "CloseAll" is raised whenever the last project goes, whether through this
                    // command or through Close All.
                    if (ActiveProjectDocument == null)
                    {
                        raisePropertyChanged("CloseAll");
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to CanExecuteCloseProject. An exception is swallowed and leaves the command
        /// disabled; already-handled events are left unchanged.
        /// </summary>
        internal void CommandBinding_CanExecuteCloseProject(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                try
                {
                    e.Handled = true;
                    e.CanExecute = CanExecuteCloseProject();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// True only while there is an active project document that is not closed.
        /// </summary>
        internal bool CanExecuteCloseProject()
        {
            return ActiveProjectDocument != null && !ActiveProjectDocument.IsClosed;
        }

        /// <summary>
        /// Closes every open project, asking about running searches once and about unsaved changes
        /// per document. Cancel at any save prompt stops the run, keeping the documents not yet
        /// reached open.
        /// </summary>
        void closeAllCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                using (new ApplicationBusyLock())
                {
                    e.Handled = true;
                    GUIProjectDocument currentDoc = ActiveProjectDocument;
                    List<GUIProjectDocument> list = new List<GUIProjectDocument>();
                    // Only the first document with a running search on a server failing the
                    // version check prompts. Yes breaks out and lets all projects close; any other
                    // answer returns before anything has been closed.
                    foreach (GUIProjectDocument d in ProjectDocuments)
                    {
                        if (d.IsSearchSubmitted && !d.ProjectManager.MascotServer.IsNewerThanOrSame(2, 5, -1))
                        {
                            if (GUIUtils.DisplayYesNoMessage(Purifier.IDS_WARN_SRCH_RUNNING, true) == MessageBoxResult.Yes)
                            {
                                break;
                            }
                            return;
                        }
                    }
                    // Closed documents are gathered in list rather than removed here, because
                    // removing from ProjectDocuments would change the collection being enumerated
                    // by this loop.
                    foreach (GUIProjectDocument d in ProjectDocuments)
                    {
                        if (d.IsChanged)
                        {
                            MessageBoxResult result = GUIUtils.DisplayYesNoCancelMessage(
                                String.Format(Purifier.IDS_SAVE_CHANGES_TO, d.ProjectManager.Title), true);
                            // On Cancel the documents closed so far are removed from both lists,
                            // and the rest stay open. The document active at the start is switched
                            // back to if it is still loaded, was not closed and is no longer
                            // active.
                            if (result == MessageBoxResult.Cancel)
                            {
                                foreach (GUIProjectDocument c in list)
                                {
                                    ProjectDocuments.Remove(c);
                                    aProjectManagers_.Remove(c.ProjectManager);
                                }
                                if (currentDoc != null && !list.Contains(currentDoc) && ActiveProjectDocument != currentDoc && currentDoc.IsLoaded) SwitchProjectDocument(currentDoc, true);
                                UpdateTitle();
                                return;
                            }
                            else if (result == MessageBoxResult.Yes)
                            {
                                // Switches to d first so that d is the active document when doSave
                                // runs.
                                SwitchProjectDocument(d, true);
                                doSave();
                            }
                        }

                        if (SelectedSearch != null && SelectedSearch.ProjectManager == d.ProjectManager) SelectedSearch = null;

                        // Clears the active project and the explorer trees' selected nodes before
                        // each close, so nothing keeps pointing at a document being closed.
                        if (ActiveProjectManager != null)
                        {
                            ActiveProjectManager = null;
                            activeProjectDocument_ = null;
                            ExplorerTreesManager.ClearTreesSelectedNodes();
                        }

                        d.Close();

                        list.Add(d);
                    }
                    // Deferred removal of every document closed above, done once enumeration of
                    // ProjectDocuments has finished.
                    foreach (GUIProjectDocument d in list)
                    {
                        ProjectDocuments.Remove(d);
                        aProjectManagers_.Remove(d.ProjectManager);
                    }
                    UpdateTitle();
                    if (ActiveProjectDocument == null)
                    {
                        raisePropertyChanged("CloseAll");
                    }
                }
            }
        }

        /// <summary>
        /// Close All is enabled whenever at least one project document exists; an exception while
        /// checking is swallowed and leaves the command disabled.
        /// </summary>
        private void commandBinding_CanExecuteCloseAll(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                try
                {
                    e.Handled = true;
                    e.CanExecute = ProjectDocuments != null && ProjectDocuments.Count > 0;
                }
                catch
                {
                }
            }
        }
        #endregion
    }
}
