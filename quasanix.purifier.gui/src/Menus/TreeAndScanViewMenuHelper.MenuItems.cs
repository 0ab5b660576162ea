/*
 * Builds the WPF menu items for the scan view's right-click menu and for the context menus of tree
 * nodes, then wires each item to a Click handler or a routed command. Each builder stores the data
 * its handler needs in the item's CommandParameter, often as a Tuple. The handler casts that value
 * back, so the stored type and the expected type have to stay in step. Enabled state is worked out
 * once, when the item is built, from the node type, the viewer mode, the project state and the
 * polarity and charge data on the scan pane. Expand-all does its waiting on a background task and
 * then runs the expansion back on the UI thread.
 */
using AxScanViewLib;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.Fragment;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Results;
using Peptide = quasanix.purifier_api.Peptide;
using Protein = quasanix.purifier_api.Protein;
using PurifierApiExtensionMethods;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Threading.Tasks;

namespace quasanix.purifier.gui.Menus
{
    /// <summary>
    /// Helper class containing some menu creation methods for this
    /// GUI and the Purifier GUI.
    /// </summary>
    public static partial class TreeAndScanViewMenuHelper
    {

        #region context menu stuff


        /// <summary>
        /// Adds two submenus, one for the N-terminal ladder and one for the C-terminal ladder, to
        /// the pane's context menu. Each submenu has one checkable entry for every charge from 0 to
        /// maxcharge. Choosing an entry stores a signed charge on the pane through
        /// nTermLadder_Click or cTermLadder_Click. For example, with a de novo solution of charge
        /// -3 and negative fragment polarity, each submenu shows None, 1-, 2- and 3-.
        /// </summary>
        private static void addLadderChargeMenuItems( ContextMenu menu, ScanView.ScanPane pane )
        {
            MenuItem headerN = new MenuItem();
            headerN.Header = resources.ScanView.IDM_N_TERM_LADDER;
            menu.Items.Add( headerN );
            // With no de novo provider the list stops at charge 2. A de novo charge is made
            // positive with Math.Abs, because the loop needs a count and the sign comes from
            // polarity instead.
            int maxcharge = pane.DenovoSolutionProvider != null ? Math.Abs( pane.DenovoSolutionProvider.DeNovoSolution.GetCharge() ) : 2;

            // The bound is inclusive, and entry 0 means no ladder.
            for ( int i = 0; i <= maxcharge; i++ )
            {
                MenuItem mi = new MenuItem();
                // For charges above zero the label is the charge followed by "-" when either the
                // fragmentation or the de novo peak list has negative polarity, and "+" otherwise.
                // For example, i = 2 with negative polarity gives "2-".
                mi.Header = i == 0 ? resources.ScanView.IDS_NONE :
                    string.Format( "{0}{1}", i, ( pane.MSMSFragmentation != null && pane.MSMSFragmentation.FragmentPolarity == mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg )
                    || ( pane.DenovoSolutionProvider != null && pane.DenovoSolutionProvider.SolutionPeakList.FragmentPolarity == mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg ) ? "-" : "+" );
                mi.IsCheckable = true;
                mi.IsChecked = pane.NTermLadder == i;
                // The value sent to the pane carries the polarity sign, for example -2 for the 2-
                // entry. MSMSFragmentation polarity is checked first, and the de novo peak list is
                // checked only when there is no fragmentation. With neither, the value stays
                // positive.
                int iAdjusted = i;
                if ( pane.MSMSFragmentation != null )
                {
                    iAdjusted = pane.MSMSFragmentation.FragmentPolarity == mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg ? -i : i;
                }
                else if ( pane.DenovoSolutionProvider != null )
                {
                    iAdjusted = ( pane.DenovoSolutionProvider.SolutionPeakList.FragmentPolarity == mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg ) ? -i : i;
                }
                // nTermLadder_Click unpacks this pane and signed charge from CommandParameter.
                // Changing this tuple type means changing that cast too.
                mi.CommandParameter = new Tuple<ScanView.ScanPane, int>( pane, iAdjusted );
                mi.Click += new RoutedEventHandler( nTermLadder_Click );
                headerN.Items.Add( mi );
                // The charge-2 entry is greyed out when the fragmentation settings do not allow
                // doubly charged ions. The test only touches i == 2, so no other entry is disabled
                // here.
                if ( i == 2 && pane.MSMSFragmentation != null && pane.MSMSFragmentation.DoublyCharged == false )
                {
                    mi.IsEnabled = false;
                }
            }
            // The C-terminal submenu repeats the N-terminal logic. It differs only in reading
            // CTermLadder for the check mark and sending clicks to cTermLadder_Click.
            MenuItem headerC = new MenuItem();
            headerC.Header = resources.ScanView.IDM_C_TERM_LADDER;
            menu.Items.Add( headerC );
            for ( int i = 0; i <= maxcharge; i++ )
            {
                MenuItem mi = new MenuItem();
                mi.Header = i == 0 ? resources.ScanView.IDS_NONE :
                    string.Format( "{0}{1}", i, ( pane.MSMSFragmentation != null && pane.MSMSFragmentation.FragmentPolarity == mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg )
                    || ( pane.DenovoSolutionProvider != null && pane.DenovoSolutionProvider.SolutionPeakList.FragmentPolarity == mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg ) ? "-" : "+" );
                mi.IsCheckable = true;
                mi.IsChecked = pane.CTermLadder == i;
                int iAdjusted = i;
                if ( pane.MSMSFragmentation != null )
                {
                    iAdjusted = pane.MSMSFragmentation.FragmentPolarity == mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg ? -i : i;
                }
                else if ( pane.DenovoSolutionProvider != null )
                {
                    iAdjusted = ( pane.DenovoSolutionProvider.SolutionPeakList.FragmentPolarity == mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg ) ? -i : i;
                }
                mi.CommandParameter = new Tuple<ScanView.ScanPane, int>( pane, iAdjusted );
                mi.Click += new RoutedEventHandler( cTermLadder_Click );
                headerC.Items.Add( mi );
                if ( i == 2 && pane.MSMSFragmentation != null && pane.MSMSFragmentation.DoublyCharged == false )
                {
                    mi.IsEnabled = false;
                }
            }
        }


        /// <summary>
        /// Adds an ion series to the pane's selected set or removes it, using the item's IsChecked
        /// value as the state the user wants. It expects a Tuple of pane and PurifierIonSeries in
        /// CommandParameter.
        /// </summary>
        private static void miSeries_Click( object sender, RoutedEventArgs e )
        {
            MenuItem mi = sender as MenuItem;
            Tuple<ScanView.ScanPane, PurifierIonSeries> tag = mi.CommandParameter as Tuple<ScanView.ScanPane, PurifierIonSeries>;
            PurifierIonSeriesCollection ions = null;
            // The fragmentation's SelectedIons wins over the de novo provider's SelectedSeries.
            // When neither one exists the method returns early and the pane is not refreshed.
            if ( tag.Item1.MSMSFragmentation != null )
            {
                ions = tag.Item1.MSMSFragmentation.SelectedIons;
            }
            else if ( tag.Item1.DenovoSolutionProvider != null )
            {
                ions = tag.Item1.DenovoSolutionProvider.SelectedSeries;
            }
            if ( ions == null )
            {
                return;
            }

            if ( mi.IsChecked )
            {
                // The InSet checks keep the set free of duplicates and avoid removing a series
                // that is not there.
                if ( !ions.InSet( tag.Item2 ) )
                {
                    ions.AppendIon( tag.Item2 );
                }
            }
            else
            {
                if ( ions.InSet( tag.Item2 ) )
                {
                    ions.RemoveIon( tag.Item2 );
                }
            }
            // Refresh runs after every change so the pane redraws with the new series set.
            tag.Item1.Refresh();
        }


        /// <summary>
        /// Applies the signed charge from the clicked C-terminal ladder entry to its pane. The
        /// setter only runs when the value actually changes, so clicking the current entry again
        /// does nothing.
        /// </summary>
        private static void cTermLadder_Click( object sender, RoutedEventArgs e )
        {
            MenuItem mi = sender as MenuItem;
            Tuple<ScanView.ScanPane, int> tag = mi.CommandParameter as Tuple<ScanView.ScanPane, int>;
            if ( tag.Item1.CTermLadder != tag.Item2 )
            {
                tag.Item1.CTermLadder = tag.Item2;
            }
        }


        /// <summary>
        /// This is the N-terminal counterpart of cTermLadder_Click. It assigns NTermLadder only
        /// when the stored signed charge differs from the current one.
        /// </summary>
        private static void nTermLadder_Click( object sender, RoutedEventArgs e )
        {
            MenuItem mi = sender as MenuItem;
            Tuple<ScanView.ScanPane, int> tag = mi.CommandParameter as Tuple<ScanView.ScanPane, int>;
            if ( tag.Item1.NTermLadder != tag.Item2 )
            {
                tag.Item1.NTermLadder = tag.Item2;
            }
        }



        /// <summary>
        /// Sets up the scan view context menu which is displayed when the scan view is right clicked.
        /// </summary>
        /// <param name="menu">Menu to add items to.</param>
        /// <param name="e">Current right click.</param>
        private static void setupScanContextMenu( ContextMenu menu, ScanView.ScanViewerPane scanViewerPane, _IScanViewerEvents_MouseRUpEvent e, bool showProcessMenuItem )
        {
            // mainWindow is needed only to read the active project's processing options in the DIA
            // branch below.
            IPurifierGUIApplication mainWindow = menu.FindParentWindow();

            // The pane delete items are added first, so they sit above the process item in the
            // menu.
            addScanViewDeleteMenuItems( menu, scanViewerPane, e );

            if ( showProcessMenuItem )
            {
                MenuItem processOneMenu = new MenuItem();
                processOneMenu.Header = resources.Purifier.IDM_PROCESS_THIS_SCAN;
                // Outside the core GUI the item is shown disabled and no CommandParameter is set.
                processOneMenu.IsEnabled = PurifierApiEnvironment.IsCoreGUI;
                if ( processOneMenu.IsEnabled )
                {
                    ISpectrumSource source = scanViewerPane.GetSpectrumSourceForPane( e.pane );
                    // Only a Scan can be processed here. Any other spectrum source leaves the item
                    // disabled.
                    if ( source is Scan )
                    {
                        Scan tmpScan = source as Scan;
                        // MS/MS scans from DIA experiments get an extra check against the MS/MS
                        // peak fit method. When that method is the vendor Analyst WIFF method or
                        // the vendor MassLynx MSE method, the item is disabled.
                        if ( tmpScan.IsTypeMsms && tmpScan.Source.ExperimentType == mdroapi.mdroExperimentType_e.mdroExperimentTypeDIA )
                        {
                            if ( ( mainWindow.ActiveProjectManager.Distiller.ProcessingOptions as mdroapi.IProcessingOptions3 ).PeakSelectionMSMS.PeakFitMethod == mdroapi.mdroPeakFitMethod_e.mdroPeakFitMethodVendorAnalystWiff
                                || ( mainWindow.ActiveProjectManager.Distiller.ProcessingOptions as mdroapi.IProcessingOptions3 ).PeakSelectionMSMS.PeakFitMethod == mdroapi.mdroPeakFitMethod_e.mdroPeakFitMethodVendorMassLynxMSE )
                            {
                                processOneMenu.IsEnabled = false;
                            }
                            else
                            {
                                // processScan_Click gets the pane index together with its spectrum
                                // source. This parameter is set only on the paths that leave the
                                // item enabled.
                                processOneMenu.CommandParameter = new Tuple<int, ISpectrumSource>( e.pane, scanViewerPane.GetSpectrumSourceForPane( e.pane ) );
                            }
                        }
                        else
                        {
                            processOneMenu.CommandParameter = new Tuple<int, ISpectrumSource>( e.pane, scanViewerPane.GetSpectrumSourceForPane( e.pane ) );
                        }
                    }
                    else
                    {
                        processOneMenu.IsEnabled = false;
                    }
                }

                // The Click handler is attached even when the item is disabled. A disabled WPF
                // MenuItem does not raise Click, so this is harmless.
                processOneMenu.Click += new RoutedEventHandler( processScan_Click );
                menu.Items.Add( processOneMenu );
            }
        }



        #endregion

        #region tree menu stuff

        /// <summary>
        /// Makes a process scan menu item.
        /// </summary>
        /// <param name="node">Item clicked on.</param>
        /// <param name="parentWindow">Parent window.</param>
        /// <returns>MenuItem containing image.</returns>
        private static MenuItem makeProcessScanMenuItem( IPurifierTreeNode node, PurifierMainWindow parentWindow )
        {
            // Builds a process-scan item that uses a routed command and not a Click handler. The
            // CommandBinding is placed on the item itself, so the window's Executed and CanExecute
            // handlers resolve on the item whatever has focus. The icon is picked once at
            // creation, as the normal image or the disabled one, based on CanExecuteProcessScan
            // for this item.
            MenuItem item = new MenuItem();
            item.Header = parentWindow.MenuHelper.ProcessScanHeader;
            item.Command = PurifierMainWindow.ProcessScanCommand;
            item.CommandBindings.Add( new CommandBinding( PurifierMainWindow.ProcessScanCommand, parentWindow.ProcessScanCommand_Executed, parentWindow.CommandBinding_CanExecuteProcessScan ) );
            item.CommandParameter = node;
            item.Icon = parentWindow.CanExecuteProcessScan( item ) ? parentWindow.Scan16NormalImages.GetWpfImage( (int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView16NormalIndex_ProcessScan, parentWindow.Magenta ) : parentWindow.Scan16NormalImages.GetDisabledWpfImage( (int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView16NormalIndex_ProcessScan, parentWindow.Magenta );
            return item;
        }


        private static MenuItem makeExportProfileDataMenuItem( IPurifierTreeNode node, IPurifierGUIApplication parentWindow )
        {
            // Returns null for nodes that are not profile-data nodes, so callers must skip a null
            // result.
            if ( node.IsProfileDataNode() )
            {
                MenuItem exportProfileDataMenuItem = new MenuItem();
                exportProfileDataMenuItem.Header = parentWindow.MenuHelper.ExportProfileDataHeader;
                exportProfileDataMenuItem.CommandParameter = node;
                exportProfileDataMenuItem.Click += parentWindow.ExportProfileData__Click;
                // The item is enabled only when the parent menu is enabled and the application is
                // not in viewer mode.
                exportProfileDataMenuItem.IsEnabled = parentWindow.MenuHelper.IsParentEnabled && !settings.PurifierGUISettings.IsViewerMode;
                return exportProfileDataMenuItem;
            }
            return null;
        }


        private static MenuItem makeCalculateXICMenuItem( IPurifierTreeNode node )
        {
            // Only peptide-source nodes get an XIC item. For every other node the method returns
            // null.
            if ( node is Peptide.IPeptideSource )
            {
                MenuItem calculateXICMenu = new MenuItem();
                calculateXICMenu.Header = resources.Purifier.IDM_CALCULATE_XIC;
                calculateXICMenu.Click += new RoutedEventHandler( calculateXIC_Click );
                calculateXICMenu.CommandParameter = node;
                // The project document is found through the peptide's own project manager, so the
                // enabled state reflects that project and not the active one.
                Lib.GUIProjectDocument currentDocument = settings.PurifierGUISettings.PurifierApplication.GetProjectDocument( ( node as Peptide.IPeptideSource ).GetPeptideProjectManager() );
                // All three conditions must hold: the parent menu is enabled, the application is
                // not in viewer mode, and the document allows XIC calculation.
                calculateXICMenu.IsEnabled = settings.PurifierGUISettings.PurifierApplication.MenuHelper.IsParentEnabled && !settings.PurifierGUISettings.IsViewerMode && currentDocument.IsCalculateXICEnabled;
                return calculateXICMenu;
            }
            return null;
        }


        /// <summary>
        /// Looks up the peptide's project document again at click time and asks it to calculate the
        /// XIC for the peptide the node resolves to.
        /// </summary>
        private static void calculateXIC_Click( object sender, RoutedEventArgs e )
        {
            MenuItem mi = sender as MenuItem;
            Peptide.IPeptideSource peptide = mi.CommandParameter as Peptide.IPeptideSource;
            settings.PurifierGUISettings.PurifierApplication.GetProjectDocument( peptide.GetPeptideProjectManager() ).CalculatePeptideXIC( peptide.ToPeptide() );
        }


        /// <summary>
        /// Creates the save peaklist items for the nodes.
        /// </summary>
        /// <param name="node">Node selected.</param>
        /// <param name="parentWindow">Parent window.</param>
        /// <returns>PeakList menu items.</returns>
        private static MenuItem makeSavePeakListCollectionMenuItem( IPurifierTreeNode node, PurifierMainWindow parentWindow )
        {
            // create the save peak list menu item with one sub item per format
            MenuItem savePeakListMenuItem = new MenuItem();
            // One parent item holds four sub-items: comprehensive, MGF, DTA and mzData. Each
            // sub-item carries its own peak list format.
            savePeakListMenuItem.Header = parentWindow.MenuHelper.SavePeakListHeader;

            MenuItem comprehensiveMenuItem = new MenuItem();
            MenuItem mgfMenuItem = new MenuItem();
            MenuItem dtaMenuItem = new MenuItem();
            MenuItem mzDataMenuItem = new MenuItem();

            savePeakListMenuItem.Items.Add( comprehensiveMenuItem );
            savePeakListMenuItem.Items.Add( mgfMenuItem );
            savePeakListMenuItem.Items.Add( dtaMenuItem );
            savePeakListMenuItem.Items.Add( mzDataMenuItem );

            // Only raw-file, precursor project-manager and peak-list project nodes supply a
            // project. Any other node leaves all four items disabled, with a null project in their
            // parameters.
            bool enabled = false;
            IProject project = null;
            if ( node is SourceTreeRawFileNode )
            {
                enabled = ( node as SourceTreeRawFileNode ).Source.Project.HasPeaklists;
                project = ( node as SourceTreeRawFileNode ).Source.Project;
            }
            else if ( node is PrecursorTreeProjectManagerNode )
            {
                enabled = ( node as PrecursorTreeProjectManagerNode ).Project.HasPeaklists;
                project = ( node as PrecursorTreeProjectManagerNode ).Project;
            }
            else if ( node is PeakListTreeProjectNode )
            {
                enabled = ( node as PeakListTreeProjectNode ).Project.HasPeaklists;
                project = ( node as PeakListTreeProjectNode ).Project;
            }

            comprehensiveMenuItem.IsEnabled = enabled;
            mgfMenuItem.IsEnabled = enabled;
            dtaMenuItem.IsEnabled = enabled;
            mzDataMenuItem.IsEnabled = enabled;

            // Each sub-item carries its format and project as a Tuple. The one shared handler uses
            // this to tell the four items apart.
            comprehensiveMenuItem.CommandParameter = new Tuple<mdroapi.mdroPeakListFormat_e, IProject>( mdroapi.mdroPeakListFormat_e.mdroPeakListFormatComprehensive, project );
            mgfMenuItem.CommandParameter = new Tuple<mdroapi.mdroPeakListFormat_e, IProject>( mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMGF, project );
            dtaMenuItem.CommandParameter = new Tuple<mdroapi.mdroPeakListFormat_e, IProject>( mdroapi.mdroPeakListFormat_e.mdroPeakListFormatDTA, project );
            mzDataMenuItem.CommandParameter = new Tuple<mdroapi.mdroPeakListFormat_e, IProject>( mdroapi.mdroPeakListFormat_e.mdroPeakListFormatMZData, project );

            // The headers are data-bound by property name to MenuHelper, so renaming those
            // properties without changing these strings leaves the headers empty.
            comprehensiveMenuItem.SetBinding( MenuItem.HeaderProperty, new Binding( "SaveComprehensiveHeader" ) { Source = parentWindow.MenuHelper } );
            mgfMenuItem.SetBinding( MenuItem.HeaderProperty, new Binding( "SaveMGFHeader" ) { Source = parentWindow.MenuHelper } );
            dtaMenuItem.SetBinding( MenuItem.HeaderProperty, new Binding( "SaveDTAHeader" ) { Source = parentWindow.MenuHelper } );
            mzDataMenuItem.SetBinding( MenuItem.HeaderProperty, new Binding( "SaveMzDataHeader" ) { Source = parentWindow.MenuHelper } );

            // All four formats share one handler, which reads the format from the clicked item's
            // tuple.
            comprehensiveMenuItem.Click += new RoutedEventHandler( savePeakListCollection_Clicked );
            mgfMenuItem.Click += new RoutedEventHandler( savePeakListCollection_Clicked );
            dtaMenuItem.Click += new RoutedEventHandler( savePeakListCollection_Clicked );
            mzDataMenuItem.Click += new RoutedEventHandler( savePeakListCollection_Clicked );
            return savePeakListMenuItem;
        }


        /// <summary>
        /// Makes the menu item to show the protein table.
        /// </summary>
        /// <param name="proteinSource">Item clicked on.</param>
        /// <returns>Menu item for showing the table.</returns>
        private static MenuItem makeShowProteinTableMenuItem( Protein.IProteinSource proteinSource )
        {
            // The handler receives the protein source itself, not a resolved protein.
            MenuItem item = new MenuItem();
            item.Header = resources.Purifier.IDM_SHOW_TABLE;
            item.CommandParameter = proteinSource;
            item.Click += new RoutedEventHandler( showProteinTable_Clicked );
            return item;
        }


        /// <summary>
        /// Makes the menu item to show the peptide table.
        /// </summary>
        /// <param name="peptideSource">Item clicked on.</param>
        /// <returns>Menu item for showing the table.</returns>
        private static MenuItem makeShowPeptideTableMenuItem( Peptide.IPeptideSource peptideSource )
        {
            MenuItem item = new MenuItem();
            item.Header = resources.Purifier.IDM_SHOW_TABLE;
            item.CommandParameter = peptideSource;
            item.Click += new RoutedEventHandler( showPeptideTable_Clicked );
            // An intact crosslink match gets a disabled item when the scan view setting says
            // intact crosslinks cannot be shown. Every other peptide leaves the item enabled.
            if ( !settings.PurifierGUISettings.CanScanViewShowIntactCrosslinks
                && peptideSource.ToPeptide() is ICrossLinkMatch
                && ( peptideSource.ToPeptide() as ICrossLinkMatch ).IsIntactCrosslink )
            {
                item.IsEnabled = false;
            }
            return item;
        }


        /// <summary>
        /// Makes the menu item to show the de novo table.
        /// </summary>
        /// <param name="denovoSource">Item clicked on.</param>
        /// <returns>Menu item for showing the table.</returns>
        private static MenuItem makeShowDeNovoTableMenuItem( Lib.IDeNovoSolutionProvider denovoSource )
        {
            // The handler receives the de novo solution provider as it is.
            MenuItem item = new MenuItem();
            item.Header = resources.Purifier.IDM_SHOW_TABLE;
            item.CommandParameter = denovoSource;
            item.Click += new RoutedEventHandler( showDeNovoTable_Clicked );
            return item;
        }


        /// <summary>
        /// Makes the BLAST menu item.
        /// </summary>
        /// <param name="tagSource">Source to BLAST search from.</param>
        /// <returns>Menu item for BLAST search.</returns>
        private static MenuItem makeBlastMenuItem( Lib.ISequenceTagProvider tagSource )
        {
            MenuItem item = new MenuItem();
            item.Header = resources.Purifier.IDS_BLAST;
            item.CommandParameter = tagSource;
            // BLAST is enabled only when the provider yields at least one displayable sequence
            // tag.
            item.IsEnabled = tagSource.ToDisplayableSequenceTags().Count > 0;
            item.Click += new RoutedEventHandler( blast_Click );
            return item;
        }


        private static MenuItem makeBlastMenuItem( Lib.IDeNovoSolutionProvider denovoProvider )
        {
            MenuItem item = new MenuItem();
            item.Header = resources.Purifier.IDS_BLAST;
            item.CommandParameter = denovoProvider;
            // BLAST is enabled only when the de novo full sequence is neither null nor whitespace.
            item.IsEnabled = !denovoProvider.DeNovoSolution.GetFullSeq().IsNullOrWhiteSpace();
            item.Click += new RoutedEventHandler( blast_Click );
            return item;
        }


        /// <summary>
        /// Makes the BLAST menu item.
        /// </summary>
        /// <param name="peptideSource">Source to BLAST search from.</param>
        /// <returns>Menu item for BLAST search.</returns>
        private static MenuItem makeBlastMenuItem( Peptide.IPeptideSource peptideSource, IPurifierGUIApplication parentWindow )
        {
            // The peptide BLAST item is always enabled, and its handler receives the peptide
            // source.
            MenuItem item = new MenuItem();
            item.Header = resources.Purifier.IDS_BLAST;
            item.CommandParameter = peptideSource;
            item.Click += new RoutedEventHandler( blast_Click );
            return item;
        }


        /// <summary>
        /// Makes the BLAST menu item.
        /// </summary>
        /// <param name="proteinSource">Source to BLAST search from.</param>
        /// <returns>Menu item for BLAST search.</returns>
        private static MenuItem makeBlastMenuItem( Protein.IProteinSource proteinSource )
        {
            // The protein BLAST item is always enabled, and its handler receives the protein
            // source.
            MenuItem item = new MenuItem();
            item.Header = resources.Purifier.IDS_BLAST;
            item.CommandParameter = proteinSource;
            item.Click += new RoutedEventHandler( blast_Click );
            return item;
        }


        /// <summary>
        /// Makes the MS BLAST menu item.
        /// </summary>
        /// <param name="peptideSource">Source to BLAST search from.</param>
        /// <returns>Menu item for BLAST search.</returns>
        private static MenuItem makeMSBlastMenuItem( Peptide.IPeptideSource peptideSource, IPurifierGUIApplication parentWindow )
        {
            // The peptide MS BLAST item is always enabled. It shares msblast_Click with the tag
            // and de novo variants.
            MenuItem item = new MenuItem();
            item.Header = resources.Purifier.IDS_MS_BLAST;
            item.CommandParameter = peptideSource;
            item.Click += new RoutedEventHandler( msblast_Click );
            return item;
        }


        /// <summary>
        /// Makes the MS BLAST menu item.
        /// </summary>
        /// <param name="tagSource">Source to BLAST search from.</param>
        /// <returns>Menu item for BLAST search.</returns>
        private static MenuItem makeMSBlastMenuItem( Lib.ISequenceTagProvider tagSource )
        {
            MenuItem item = new MenuItem();
            item.Header = resources.Purifier.IDS_MS_BLAST;
            item.CommandParameter = tagSource;
            item.Click += new RoutedEventHandler( msblast_Click );
            // Enabled only when there is at least one displayable sequence tag, the same rule as
            // the tag BLAST item.
            item.IsEnabled = tagSource.ToDisplayableSequenceTags().Count > 0;
            return item;
        }


        private static MenuItem makeMSBlastMenuItem( Lib.IDeNovoSolutionProvider denovoProvider )
        {
            MenuItem item = new MenuItem();
            item.Header = resources.Purifier.IDS_MS_BLAST;
            item.CommandParameter = denovoProvider;
            item.Click += new RoutedEventHandler( msblast_Click );
            // Enabled only when the de novo full sequence is not blank, the same rule as the de
            // novo BLAST item.
            item.IsEnabled = !denovoProvider.DeNovoSolution.GetFullSeq().IsNullOrWhiteSpace();
            return item;
        }


        /// <summary>
        /// Make the PeptideView menu item.
        /// </summary>
        /// <param name="peptideSource">Node to make report for.</param>
        /// <returns>Menu item for PeptideView.</returns>
        private static MenuItem makePeptideViewMenuItem( Peptide.IPeptideSource peptideSource, IPurifierGUIApplication parentWindow )
        {
            // Opens the report browser for the peptide source. The item is always enabled.
            MenuItem item = new MenuItem();
            item.Header = resources.Purifier.IDM_OPEN_REPORT_BROWSER;
            item.CommandParameter = peptideSource;
            item.Click += new RoutedEventHandler( peptideView_Click );
            return item;
        }


        /// <summary>
        /// Make the Protein view node.
        /// </summary>
        /// <param name="proteinSource">Node to make report for.</param>
        /// <returns>Proteinview menu item.</returns>
        private static MenuItem makeProteinViewMenuItem( quasanix.purifier_api.Protein.IProteinSource proteinSource )
        {
            MenuItem item = new MenuItem();
            // The report browser item is enabled only when the source resolves to a
            // PurifierProteinMascot protein.
            item.IsEnabled = proteinSource.ToProtein() is Protein.PurifierProteinMascot;
            item.Header = resources.Purifier.IDM_OPEN_REPORT_BROWSER;
            item.CommandParameter = proteinSource;
            item.Click += new RoutedEventHandler( proteinView_Click );
            return item;
        }


        private static MenuItem makeCopyPeptideToClipboardMenuItem( Peptide.IPeptideSource peptideSource )
        {
            // create copy clipboard node
            MenuItem copySequenceItem = new MenuItem();
            copySequenceItem.Header = resources.Purifier.IDM_COPY_SEQUENCE_TO_CLIPBOARD;
            copySequenceItem.SetCopyIcon();
            // Unlike the other copy items, this one stores the peptide's sequence string and not
            // its source. The handler therefore receives text that is fixed when the menu is
            // built.
            copySequenceItem.CommandParameter = peptideSource.ToPeptide().Sequence;
            copySequenceItem.Click += new RoutedEventHandler( copyPeptideSequence_Click );
            return copySequenceItem;
        }


        private static MenuItem makeCopyProteinToClipboardMenuItem( Protein.IProteinSource proteinSource )
        {
            MenuItem copySequenceItem = new MenuItem();
            copySequenceItem.Header = resources.Purifier.IDM_COPY_SEQUENCE_TO_CLIPBOARD;
            copySequenceItem.SetCopyIcon();
            // The protein copy item stores the source, so copyProteinSequence_Click resolves the
            // sequence when it is clicked.
            copySequenceItem.CommandParameter = proteinSource;
            copySequenceItem.Click += new RoutedEventHandler( copyProteinSequence_Click );
            return copySequenceItem;
        }


        private static MenuItem makeCopyTagToClipboardMenuItem( Lib.ISequenceTagProvider tagSource )
        {
            MenuItem copySequenceItem = new MenuItem();
            copySequenceItem.Header = resources.Purifier.IDM_COPY_SEQUENCE_TO_CLIPBOARD;
            copySequenceItem.SetCopyIcon();
            copySequenceItem.CommandParameter = tagSource;
            copySequenceItem.Click += new RoutedEventHandler( copySequenceTag_Click );
            // Copying a tag is disabled when the provider has no displayable sequence tags.
            copySequenceItem.IsEnabled = tagSource.ToDisplayableSequenceTags().Count > 0;
            return copySequenceItem;
        }


        private static MenuItem makeCopyDeNovoToClipboardMenuItem( Lib.IDeNovoSolutionProvider denovoSource )
        {
            MenuItem copySequenceItem = new MenuItem();
            copySequenceItem.Header = resources.Purifier.IDM_COPY_SEQUENCE_TO_CLIPBOARD;
            copySequenceItem.SetCopyIcon();
            copySequenceItem.CommandParameter = denovoSource;
            copySequenceItem.Click += new RoutedEventHandler( copyDeNovo_Click );
            // Copying is disabled when the de novo full sequence is null or whitespace.
            copySequenceItem.IsEnabled = !denovoSource.DeNovoSolution.GetFullSeq().IsNullOrWhiteSpace();
            return copySequenceItem;
        }

        #endregion




        #region ScanView Menu Items

        /// <summary>
        /// Adds Scan View delete menu items to the context menu when there is more than one pane.
        /// </summary>
        /// <param name="menu">Context menu.</param>
        /// <param name="scanViewerPane">Spectrum (pane) viewer.</param>
        /// <param name="e">Right click mouse event.</param>
        private static void addScanViewDeleteMenuItems( ContextMenu menu, ScanView.ScanViewerPane scanViewerPane, _IScanViewerEvents_MouseRUpEvent e )
        {
            // With a single pane nothing is added, not even the separator.
            if ( scanViewerPane.ScanViewer.NumPanes > 1 )
            {
                MenuItem deletePaneMenuItem = new MenuItem();
                deletePaneMenuItem.Header = resources.Purifier.IDM_DELETE_ME;
                // Both delete items carry the viewer pane and the original right-click event, so
                // their handlers can tell which pane was clicked.
                deletePaneMenuItem.CommandParameter = new Tuple<ScanView.ScanViewerPane, _IScanViewerEvents_MouseRUpEvent>( scanViewerPane, e );
                // This repeats the outer test, so the item is enabled when it is added.
                deletePaneMenuItem.IsEnabled = scanViewerPane.ScanViewer.NumPanes > 1;
                deletePaneMenuItem.Click += new RoutedEventHandler( deleteScanPane_Click );
                menu.Items.Add( deletePaneMenuItem );
                MenuItem deleteOtherPanesMenuItem = new MenuItem();
                deleteOtherPanesMenuItem.Header = resources.Purifier.IDM_DELETE_ALL_OTHERS;
                deleteOtherPanesMenuItem.CommandParameter = new Tuple<ScanView.ScanViewerPane, _IScanViewerEvents_MouseRUpEvent>( scanViewerPane, e );
                deleteOtherPanesMenuItem.IsEnabled = scanViewerPane.ScanViewer.NumPanes > 1;
                deleteOtherPanesMenuItem.Click += new RoutedEventHandler( deleteOthersScanPanes_Click );
                menu.Items.Add( deleteOtherPanesMenuItem );
                // The separator keeps the delete items apart from whatever the caller adds next.
                menu.Items.Add( new Separator() );
            }
        }

        #endregion



        #region helper Methods
        /// <summary>
        /// Expands the clicked tree node in full when its CommandParameter is a Tuple of tree and
        /// node. Any other parameter, or a node without children, is ignored.
        /// </summary>
        private static void expandAll_Click( object sender, RoutedEventArgs e )
        {
            if ( ( sender is MenuItem ) && ( sender as MenuItem ).CommandParameter != null && ( sender as MenuItem ).CommandParameter is Tuple<IPurifierTree, IPurifierTreeNode> )
            {
                Tuple<IPurifierTree, IPurifierTreeNode> node = ( sender as MenuItem ).CommandParameter as Tuple<IPurifierTree, IPurifierTreeNode>;
                if ( node.Item2.HasChildren )
                {
                    IPurifierTreeNode clickedNode = node.Item2;
                    IPurifierTree sender1 = node.Item1;
                    // The node and tree are copied into locals before the task starts. The task
                    // only waits and then hands the work back to the UI thread.
                    Task.Factory.StartNew(() =>
                        callExpandNode(clickedNode, sender1, false) 
                    );
                }
            }
        }

        /// <summary>
        /// Waits 100 ms on the calling background thread, then runs expandNode on the UI thread
        /// while showing a wait cursor. silent is passed through unchanged, and expandAll_Click
        /// passes false.
        /// </summary>
        private static void callExpandNode( IPurifierTreeNode node, IPurifierTree sender, bool silent = false )
        {
            // The blocking wait happens on the task's thread, so the UI thread stays free during
            // the delay.
            Task.Delay( 100 ).Wait();//delay by 100ms
            settings.PurifierGUISettings.PurifierApplication.InvokeOnUIThread( () =>
                {
                    // The using block disposes the WaitCursor when expandNode returns or throws.
                    using ( new WaitCursor() )
                    {
                        expandNode( node, sender, silent );
                    }
                }
            );
        }
        #endregion
    }
}
