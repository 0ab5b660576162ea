/*
 * Reacts to window and child-control events and runs the project commands of the main window. One
 * property-changed handler receives notifications from explorer trees, tables and the window
 * itself, and maps each to a docking-pane change: hide, show, resize, create or activate a pane.
 * Window position and size are copied into stored properties and kept in sync through
 * dependency-property change subscriptions. Routed-command pairs cover new and managed multi-file
 * projects, open, save and save-as. Each CanExecute handler first requires IsValid. Each Executed
 * handler shows a dialog or calls the active document, wrapping long work in WaitCursor and
 * WFHLongWaitHelper scopes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using DevExpress.Data;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Docking.VisualElements;
using quasanix.denovo;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Tables;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Utilities;

namespace quasanix.purifier.gui {
    public partial class PurifierMainWindow : Window, IPurifierGUIApplication, INotifyPropertyChanged, IDynamicFields {

        #region Event handlers
        /// <summary>
        /// One handler serves several senders. It switches on the property name and then checks the
        /// sender's identity or type, because more than one object can raise the same name. Names
        /// not listed, and senders that match no check, change nothing.
        /// </summary>
        private void purifier_PropertyChangedHandler( object sender, PropertyChangedEventArgs e ) {
            switch ( e.PropertyName ) {
                case "TreeUIElement":
                    // Each tree type hands its UI element to the matching slot of
                    // ExplorerTreesManager. A sender of any other type is ignored.
                    if ( sender is PurifierPrecursorTree )
                        ExplorerTreesManager.PrecursorTreeUI = ( sender as IPurifierTree ).TreeUIElement;
                    else if ( sender is PurifierSourceTree )
                        ExplorerTreesManager.SourceTreeUI = ( sender as IPurifierTree ).TreeUIElement;
                    else if ( sender is PurifierPeakListTree )
                        ExplorerTreesManager.PeakListTreeUI = ( sender as IPurifierTree ).TreeUIElement;
                    else if ( sender is PurifierSearchResultsTree )
                        ExplorerTreesManager.SearchResultsTreeUI = ( sender as IPurifierTree ).TreeUIElement;
                    else if ( sender is PurifierProteinsTree )
                        ExplorerTreesManager.ProteinsTreeUI = ( sender as IPurifierTree ).TreeUIElement;
                    else if ( sender is PurifierCalculatorTree )
                        ExplorerTreesManager.CalculatorTreeUI = ( sender as IPurifierTree ).TreeUIElement;

                    break;
                case "PeakListTreeNode":
                    // The peak list table clearing its tree node (null) collapses the pane. Any
                    // non-null node makes it visible and the active MDI item.
                    if ( sender.Equals( this.peakListTable_ ) ) {
                        if ( peakListTable_.PeakListTreeNode == null ) {
                            this.LogMessage( "Closing peaklist table", quasanix.msparser.ms_loggingmonitor.Level_e.FINE );
                            panePeakListTable_.Visibility = System.Windows.Visibility.Collapsed;
                        } else {
                            // A zero MDI width becomes 640 and a zero height becomes 420, each
                            // checked separately. For example, a pane at 0×300 becomes 640×300,
                            // and one at 0×0 becomes 640×420. This runs only when the pane is not
                            // collapsed.
                            if ( panePeakListTable_.Visibility != System.Windows.Visibility.Collapsed ) {
                                if ( panePeakListTable_.MDISize.Width == 0 )
                                    panePeakListTable_.MDISize = new Size( 640, panePeakListTable_.MDISize.Height );
                                if ( panePeakListTable_.MDISize.Height == 0 )
                                    panePeakListTable_.MDISize = new Size( panePeakListTable_.MDISize.Width, 420 );
                            }
                            // A closed pane has Closed cleared before it is made visible, so it
                            // comes back into the layout. It is then activated in the MDI group.
                            if ( panePeakListTable_.IsClosed ) {
                                panePeakListTable_.Closed = false;
                                panePeakListTable_.Visibility = System.Windows.Visibility.Visible;
                                LayoutItemsHelper.GetDockLayoutManager( mdiLayoutGroup_ ).MDIController.ActiveItem = panePeakListTable_;
                            } else {
                                if ( panePeakListTable_.Visibility == System.Windows.Visibility.Collapsed ) {
                                    panePeakListTable_.Visibility = System.Windows.Visibility.Visible;
                                    LayoutItemsHelper.GetDockLayoutManager( mdiLayoutGroup_ ).MDIController.ActiveItem = panePeakListTable_;
                                } else {
                                    panePeakListTable_.Visibility = System.Windows.Visibility.Visible;
                                    LayoutItemsHelper.GetDockLayoutManager( mdiLayoutGroup_ ).MDIController.ActiveItem = panePeakListTable_;
                                }
                            }
                        }
                    }
                    break;
                case "SelectedSearch"://Used to show protein quantitation table when a new search results are opened 
                    // The proteins quantitation table is shown only when the selected search has
                    // quantitation results that report Loaded. A null search, null results or
                    // unloaded results hide it.
                    if ( SelectedSearch != null ) {
                        if ( SelectedSearch.QuantitationResults != null && SelectedSearch.QuantitationResults.Loaded )
                            this.SetProteinsQuantitationTableVisibility( true );
                        else this.SetProteinsQuantitationTableVisibility( false );
                    } else this.SetProteinsQuantitationTableVisibility( false );
                    break;
                case "SelectedProtein":
                    if ( sender.Equals( this.quantitationProteinsTable_ ) ) {
                        // The peptides pane is created on demand the first time a protein is
                        // selected while the proteins table is flat (not indented). Its caption is
                        // bound one-way to this window's QuantitationPeptidesHeader, so later
                        // header changes update the tab. The pane holds PeptideQuantitationTable.
                        if ( !quantitationProteinsTable_.IsIndented && quantitationProteinsTable_.SelectedProtein != null ) {
                            if ( paneQuantitationPeptidesTable_ == null ) {
                                paneQuantitationPeptidesTable_ = new LayoutPanel();
                                var binding = new Binding( "QuantitationPeptidesHeader" ) {
                                    Source = this,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    Mode = BindingMode.OneWay
                                };
                                paneQuantitationPeptidesTable_.SetBinding( BaseLayoutItem.CaptionProperty, binding );
                                paneQuantitationPeptidesTable_.Content = PeptideQuantitationTable;
                                LayoutItemsHelper.GetDockLayoutManager( tablesLayoutGroup_ ).Activate( paneQuantitationPeptidesTable_ );
                                tablesLayoutGroup_.Add( paneQuantitationPeptidesTable_ );
                            }
                            this.SetPeptidesQuantitationTableVisibility( true );
                        } else {
                            // Indented mode or no selected protein hides the peptides quantitation
                            // table.
                            this.SetPeptidesQuantitationTableVisibility( false );
                        }
                    }
                    break;
                case "IsIndented":
                    if ( sender.Equals( this.quantitationProteinsTable_ ) ) {
                        // With both the search and quantitation toolboxes, or in viewer mode,
                        // changing the indentation reshows the proteins table. This happens only
                        // if the active document's loaded search has loaded quantitation results.
                        if ( ( PurifierGUISettings.IsSearchToolbox && PurifierGUISettings.IsQuantitationToolbox )
                            || PurifierGUISettings.IsViewerMode ) {
                            if ( ActiveProjectDocument != null && ActiveProjectDocument.LoadedSearch != null
                                        && ActiveProjectDocument.LoadedSearch.QuantitationResults != null
                                        && ActiveProjectDocument.LoadedSearch.QuantitationResults.Loaded )
                                this.SetProteinsQuantitationTableVisibility( true );
                        }
                        // Switching to indented mode takes the peptides pane out of the tables
                        // group. The field keeps its reference, so the creation branch for
                        // SelectedProtein is not taken again.
                        if ( quantitationProteinsTable_.IsIndented && paneQuantitationPeptidesTable_ != null )
                            this.tablesLayoutGroup_.Remove( paneQuantitationPeptidesTable_ );
                    }
                    break;
                // Needs no pane change here.
                case "SelectedQuantMatch":
                    break;
                case "PeptideSource":
                    // Follows the same pattern as the peak list pane for the fragmentation tables.
                    // A null PeptideSource collapses the pane; otherwise zero MDI dimensions get
                    // the 640 by 420 defaults.
                    if ( sender == this.MSMSFragmentationTable ) {
                        if ( MSMSFragmentationTable.PeptideSource == null )
                            paneMSMSFragmentationTables_.Visibility = System.Windows.Visibility.Collapsed;
                        else {
                            if ( paneMSMSFragmentationTables_.Visibility != System.Windows.Visibility.Collapsed ) {
                                if ( paneMSMSFragmentationTables_.MDISize.Width == 0 )
                                    paneMSMSFragmentationTables_.MDISize = new Size( 640, paneMSMSFragmentationTables_.MDISize.Height );
                                if ( paneMSMSFragmentationTables_.MDISize.Height == 0 )
                                    paneMSMSFragmentationTables_.MDISize = new Size( paneMSMSFragmentationTables_.MDISize.Width, 420 );
                            }
                        }
                        // A closed pane is reopened, shown and activated. An open pane that is not
                        // collapsed is only re-activated in the MDI group.
                        if ( paneMSMSFragmentationTables_.IsClosed ) {
                            paneMSMSFragmentationTables_.Closed = false;
                            paneMSMSFragmentationTables_.Visibility = System.Windows.Visibility.Visible;
                            LayoutItemsHelper.GetDockLayoutManager( mdiLayoutGroup_ ).MDIController.ActiveItem = paneMSMSFragmentationTables_;
                        } else if ( paneMSMSFragmentationTables_.Visibility != System.Windows.Visibility.Collapsed ) {
                            paneMSMSFragmentationTables_.Visibility = System.Windows.Visibility.Visible;
                            LayoutItemsHelper.GetDockLayoutManager( mdiLayoutGroup_ ).MDIController.ActiveItem = paneMSMSFragmentationTables_;
                        }
                    }
                    break;
                case "ProteinSource":
                    // Follows the same pattern for the protein view pane, keyed on
                    // ProteinViewTable.ProteinSource.
                    if ( sender == this.ProteinViewTable ) {
                        if ( ProteinViewTable.ProteinSource == null )
                            PaneProteinViewTable.Visibility = System.Windows.Visibility.Collapsed;
                        else {
                            if ( PaneProteinViewTable.Visibility != System.Windows.Visibility.Collapsed ) {
                                if ( PaneProteinViewTable.MDISize.Width == 0 )
                                    PaneProteinViewTable.MDISize = new Size( 640, PaneProteinViewTable.MDISize.Height );
                                if ( PaneProteinViewTable.MDISize.Height == 0 )
                                    PaneProteinViewTable.MDISize = new Size( PaneProteinViewTable.MDISize.Width, 420 );
                            }
                        }
                        if ( PaneProteinViewTable.IsClosed ) {
                            PaneProteinViewTable.Closed = false;
                            PaneProteinViewTable.Visibility = System.Windows.Visibility.Visible;
                            LayoutItemsHelper.GetDockLayoutManager( mdiLayoutGroup_ ).MDIController.ActiveItem = PaneProteinViewTable;
                        } else if ( PaneProteinViewTable.Visibility != System.Windows.Visibility.Collapsed ) {
                            PaneProteinViewTable.Visibility = System.Windows.Visibility.Visible;
                            LayoutItemsHelper.GetDockLayoutManager( mdiLayoutGroup_ ).MDIController.ActiveItem = PaneProteinViewTable;
                        }
                    }
                    break;

                case "DenovoSource":
                    // Follows the same pattern for the de novo pane, keyed on
                    // DenovoGrid.DenovoSource.
                    if ( sender == DenovoGrid ) {
                        if ( DenovoGrid.DenovoSource == null )
                            PaneDenovoTable.Visibility = System.Windows.Visibility.Collapsed;
                        else {
                            if ( PaneDenovoTable.Visibility != System.Windows.Visibility.Collapsed ) {
                                if ( PaneDenovoTable.MDISize.Width == 0 )
                                    PaneDenovoTable.MDISize = new Size( 640, PaneDenovoTable.MDISize.Height );
                            }
                            if ( PaneDenovoTable.MDISize.Height == 0 )
                                PaneDenovoTable.MDISize = new Size( PaneDenovoTable.MDISize.Width, 420 );
                        }
                        if ( PaneDenovoTable.IsClosed ) {
                            PaneDenovoTable.Closed = false;
                            PaneDenovoTable.Visibility = System.Windows.Visibility.Visible;
                            LayoutItemsHelper.GetDockLayoutManager( mdiLayoutGroup_ ).MDIController.ActiveItem = PaneDenovoTable;
                        } else if ( PaneDenovoTable.Visibility != System.Windows.Visibility.Collapsed ) {
                            PaneDenovoTable.Visibility = System.Windows.Visibility.Visible;
                            LayoutItemsHelper.GetDockLayoutManager( mdiLayoutGroup_ ).MDIController.ActiveItem = PaneDenovoTable;
                        }
                    }
                    break;

                case "ActiveProjectManager":
                    // Runs only when the window itself announces a new active project manager. The
                    // document's default view is restored, and the last selected tree node is
                    // scrolled into view. Any exception from finding the node's tree or from
                    // EnsureVisible is ignored, so the switch still completes.
                    if ( sender == this ) {
                        ActiveProjectDocument.SetDefaultView( );
                        if ( ActiveProjectDocument.LastSelectedTreeNode != null ) {
                            try {
                                ExplorerTreesManager.GetTreeForNode( ActiveProjectDocument.LastSelectedTreeNode )
                                    .EnsureVisible( ActiveProjectDocument.LastSelectedTreeNode );
                            } catch {
                            }
                        }
                    }
                    break;
                default: break;
            }//end switch

        }

        private void purifierMainWindow_SizeOrLocationChanged( object sender, EventArgs e ) {
            setWindowLocationAndSizeParameters( false ); //adding descriptors would make more recursive calls here
        }


        /// <summary>
        /// Copies the current Left, Top, Width and Height into the Window* properties. With addDPDs
        /// true it also subscribes the change handler to each of those four dependency properties,
        /// so later moves and resizes keep the copies current. Every call with true adds one more
        /// subscription per property.
        /// </summary>
        private void setWindowLocationAndSizeParameters( bool addDPDs = false ) {

            this.WindowLeft   = this.Left;
            this.WindowTop    = this.Top;
            this.WindowWidth  = this.Width;
            this.WindowHeight = this.Height;

            if ( addDPDs ) {
                var leftDPD   = DependencyPropertyDescriptor.FromProperty( Window.LeftProperty,   typeof( Window ) );
                leftDPD.AddValueChanged(this, this.purifierMainWindow_SizeOrLocationChanged);

                var topDPD    = DependencyPropertyDescriptor.FromProperty( Window.TopProperty,    typeof( Window ) );
                topDPD.AddValueChanged(this, this.purifierMainWindow_SizeOrLocationChanged);

                var widthDPD  = DependencyPropertyDescriptor.FromProperty( Window.WidthProperty,  typeof( Window ) );
                widthDPD.AddValueChanged(this, this.purifierMainWindow_SizeOrLocationChanged);

                var heightDPD = DependencyPropertyDescriptor.FromProperty( Window.HeightProperty, typeof( Window ) );
                heightDPD.AddValueChanged(this, this.purifierMainWindow_SizeOrLocationChanged);
            }
        }


        /// <summary>
        /// Raises a notification so that bindings re-read IsNewProjectEnabled whenever the window's
        /// enabled state flips.
        /// </summary>
        private void purifierMainWindow_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e ) {
            raisePropertyChanged( "IsNewProjectEnabled" );
        }  
  
        #endregion

        #region Project handling
        /// <summary>
        /// Does nothing if the document is already active. Otherwise it clears the tree selections
        /// unless asked not to, then makes the document's ProjectManager active. Passing null
        /// deactivates the current manager.
        /// </summary>
        public void SwitchProjectDocument( GUIProjectDocument document, bool clearSelected = true ) {
            if ( ActiveProjectDocument != document ) {
                
                if ( clearSelected ) ExplorerTreesManager.ClearTreesSelectedNodes( );

                if ( document != null ) {
                    ActiveProjectManager = document.ProjectManager;
                } else {
                    ActiveProjectManager = null;
                }
            }
        }
        #endregion

        #region Menus setup
        /// <summary>
        /// Sets the captions and icons of the project menu items. Each item uses the same image
        /// index in the 16 and 24 pixel image sets. Close-all and save-as get a caption only.
        /// </summary>
        private void setupOpenCloseProjectMenuItems( ) {
            dxOpenMenu_.Content = MenuHelper.OpenProjectHeader;
            dxOpenMenu_.Glyph = Standard16Images.GetWpfImage( 1, System.Drawing.Color.FromKnownColor( System.Drawing.KnownColor.Magenta ) ).Source;
            dxOpenMenu_.LargeGlyph = Standard24Images.GetWpfImage( 1, System.Drawing.Color.FromKnownColor( global::System.Drawing.KnownColor.Magenta ) ).Source;

            dxCloseMenu_.Content = MenuHelper.CloseProjectHeader;
            dxCloseMenu_.Glyph = Standard16Images.GetWpfImage( 2, System.Drawing.Color.FromKnownColor( System.Drawing.KnownColor.Magenta ) ).Source;
            dxCloseMenu_.LargeGlyph = Standard24Images.GetWpfImage( 2, System.Drawing.Color.FromKnownColor( System.Drawing.KnownColor.Magenta ) ).Source;

            dxCloseAllMenu_.Content = quasanix.purifier.gui.resources.Purifier.IDM_CLOSE_ALL;

            dxSaveMenu_.Content = MenuHelper.SaveProjectHeader;
            dxSaveMenu_.Glyph = Standard16Images.GetWpfImage( 3, System.Drawing.Color.FromKnownColor( System.Drawing.KnownColor.Magenta ) ).Source;
            dxSaveMenu_.LargeGlyph = Standard24Images.GetWpfImage( 3, System.Drawing.Color.FromKnownColor( global::System.Drawing.KnownColor.Magenta ) ).Source;

            dxSaveAsMenu_.Content = MenuHelper.SaveProjectAsHeader;
        }

        
        #endregion       
  
        #region Multifile
        private void newMultiFileProjectMenu__KeyUp(object sender, KeyEventArgs e)
        {
            shiftDown = false;
        }

        private void newMultiFileProjectMenu__KeyDown(object sender, KeyEventArgs e)
        {
            GUIUtils.DisplayMessage("DOWN", true);
            // Either Shift key sets shiftDown, and any key release on the menu clears it.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                shiftDown = true;
            }
        }

        private void newMultiFileProjectCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            // Reads the live keyboard state at execution time. If either Shift key is held, the
            // dialog gets Visible for its override control; otherwise it gets Hidden.
            Visibility overridable = (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) ? Visibility.Visible : Visibility.Hidden;

            var dlg = new ManageMultiFileProjectDlg(true, overridable);

            dlg.Owner = this;
            bool? success = dlg.BusyShowDialog();

            // Only an explicit true dialog result goes on. False or null (cancelled) does nothing.
            if (success.HasValue && success.Value) {
                if (dlg.MemoryEfficient)
                {//file by file loading

                    using (WaitCursor wc = new WaitCursor())
                    using (var longWaitHelper = new WFHLongWaitHelper((ScanViewManager), ExplorerTreesManager))
                    {
                        //Spectrum files included
                        MultiFileInfo[] spectrumFiles = dlg.Files.Where(f => f.IsValid).ToArray();

                        // Finds the index just after the first project entry among the valid
                        // files, or 0 if there is none. For example, valid files [spectrumA,
                        // projectP, spectrumB] give 2; a second project later in the list does not
                        // change the result.
                        int firstSpectrumIndex = 0;
                        for (int i = 0; i < spectrumFiles.Length; ++i)
                        {
                            if (spectrumFiles[i].IsProject)
                            {
                                firstSpectrumIndex = i + 1;
                                break;
                            }
                        }

                        // The ROV settings import path is passed only when the dialog's opt-file
                        // combo is enabled; otherwise an empty string is passed.
                        string rovSettingsPath = (dlg.IsOptFileComboEnabled) ? (dlg.RovSettingsImportPath) : (String.Empty);

                        // The MultiFileInfo array is used as IProjectFileDefinition[] through
                        // array covariance, so no copy is made here.
                        IProjectFileDefinition[] definitions = spectrumFiles;
                        // The definition receives the project file, the schema path, the first
                        // item of the selected opt-file tuple (or empty), the computed first
                        // spectrum index and the valid files. The boolean argument is true in this
                        // branch and false in the other.
                        AddNewProject(IProjectManagerFactory.CreateNewProjectDefinition(dlg.ProjectFile, XmlSchemaPath, (dlg.SelectedOptFile != null) ? (dlg.SelectedOptFile.Item1) : (String.Empty), true, firstSpectrumIndex, rovSettingsPath, definitions));
                    }

                }
                else
                {
                    using (WaitCursor wc = new WaitCursor())
                    using (var longWaitHelper = new WFHLongWaitHelper((ScanViewManager), ExplorerTreesManager))
                    {
                        string rovSettingsPath = (dlg.IsOptFileComboEnabled) ? (dlg.RovSettingsImportPath) : (String.Empty);

                        // This branch passes all valid files without looking for a project entry.
                        IProjectFileDefinition[] definitions = dlg.Files.Where(f => f.IsValid).ToArray();
                        // Here the first spectrum index is fixed at 1, unlike the memory efficient
                        // branch.
                        AddNewProject(IProjectManagerFactory.CreateNewProjectDefinition(dlg.ProjectFile, XmlSchemaPath, (dlg.SelectedOptFile != null) ? (dlg.SelectedOptFile.Item1) : (String.Empty), false, 1, rovSettingsPath, definitions));
                    }
                }
            }
        }

        private void commandBinding_CanExecuteNewMultiFileProject( object sender, CanExecuteRoutedEventArgs e ) {
            // New multi-file projects are offered only outside viewer mode and while the window is
            // valid.
            e.CanExecute = !PurifierApiEnvironment.IsViewerMode && IsValid;
        }

        private void manageMultFileProjectCommand_Executed( object sender, ExecutedRoutedEventArgs e ) {

            // Skips events already handled elsewhere and marks this one handled, so the command
            // does not run twice.
            if ( !e.Handled ) {
                e.Handled = true;

                ManageMultiFileProjectDlg dlg = null;

                // Only the dialog's construction, which receives the active document, runs under
                // the long-wait helper and wait cursor. The dialog is shown after both scopes end.
                using ( var longWait = new WFHLongWaitHelper( PurifierGUISettings.PurifierApplication ) ) {
                    using ( var wc = new WaitCursor() ) {
                        dlg = new ManageMultiFileProjectDlg( ActiveProjectDocument );
                    }
                }

                dlg.Owner = this;
                var res = dlg.BusyShowDialog();

                if ( res.HasValue && res.Value ) {

                    var filesToRemove = dlg.ProjectsToRemove;
                    var filesToAdd = dlg.FilesToAdd;

                    // If nothing is to be removed or added, the method returns without calling the
                    // factory or refreshing.
                    if ( filesToRemove.Count() == 0 && filesToAdd.Count() == 0 )
                        return;

                    bool? res2 = null;
                    using ( var longWaitHelper = new WFHLongWaitHelper( ( ScanViewManager ), ExplorerTreesManager ) ) {
                        using ( var w = new WaitCursor() ) {
                            res2 = IProjectManagerFactory.ManageIndependentMultifile( ActiveProjectManager, filesToRemove, filesToAdd );
                        }
                    }

                    // A null result reports and clears the manager's errors, then returns without
                    // refreshing. A false result reports and clears errors, then still refreshes.
                    // A true result just refreshes.
                    if ( !res2.HasValue ) {
                        ReportError( ( ErrorHandler )ActiveProjectManager, false );
                        ((ErrorHandler)ActiveProjectManager).clearAllErrors();
                        return;
                    } else if ( res2.HasValue && !res2.Value ) {
                        ReportError( ( ErrorHandler )ActiveProjectManager, false );
                        ((ErrorHandler)ActiveProjectManager).clearAllErrors();
                    }

                    this.RequestRefresh();
                }
            }
        }

        /// <summary>
        /// An invalid window gives false and handled. Otherwise the command needs non-viewer mode,
        /// an active document and a loaded, independent multi-file manager. If evaluating this
        /// throws, the event stays handled and CanExecute keeps its default false.
        /// </summary>
        private void commandBinding_CanExecuteManageMultFileProject( object sender, CanExecuteRoutedEventArgs e ) {
            if ( !IsValid ) {
                e.Handled = true;
                e.CanExecute = false;
            }
            if ( !e.Handled )
                try {
                    e.Handled = true;
                    e.CanExecute = !PurifierApiEnvironment.IsViewerMode
                        && this.ActiveProjectDocument != null
                        && this.ActiveProjectManager.IsLoaded
                        && this.ActiveProjectManager.IsIndependentMultifile;
                } catch {
                }
        }

        #endregion
        #region Project handling - open, close, save, save as
        /// <summary>
        /// The file name is read while the WinForms dialog and its help helper are still alive. The
        /// project is opened only after both are disposed, and only on DialogResult.OK.
        /// </summary>
        private void openCommandBinding_Executed( object sender, ExecutedRoutedEventArgs e ) {
            string path = string.Empty;
            bool ok = false;
            using ( OpenDatasourceDlg dlg = new OpenDatasourceDlg( Settings, false ) ) {
                using ( new WinFormsHelpHelper( dlg, "Documents/Overview/Projects.htm" ) ) {
                    if ( dlg.ShowDialog( this ) == System.Windows.Forms.DialogResult.OK ) {
                        path = dlg.MSDialog.FileName;
                        ok = true;
                    }
                }
            }
            if ( ok ) {
                OpenExistingProject( path );
            }
        }

        /// <summary>
        /// An invalid window disables the command and stops routing. Otherwise the result comes
        /// from IsOpenEnabled; if that throws, CanExecute stays at its default false.
        /// </summary>
        private void commandBinding_CanExecuteOpen( object sender, CanExecuteRoutedEventArgs e ) {
            if ( !IsValid ) {
                e.Handled = true;
                e.CanExecute = false;
                return;
            }
            try {
                e.CanExecute = IsOpenEnabled;
            } catch {
            }
        }

        private void saveCommandBinding_Executed( object sender, ExecutedRoutedEventArgs e ) {
            doSave( );
        }

        /// <summary>
        /// Runs the active document's save inside the long-wait helper for the scan view and
        /// explorer trees.
        /// </summary>
        private void doSave( ) {
            using ( var longWait = new WFHLongWaitHelper( ( ScanViewManager ), ExplorerTreesManager ) ) {
                ActiveProjectDocument.DoSave( );
            }
        }

        /// <summary>
        /// Same gate as open, using IsSaveEnabled.
        /// </summary>
        private void commandBinding_CanExecuteSave( object sender, CanExecuteRoutedEventArgs e ) {
            if ( !IsValid ) {
                e.Handled = true;
                e.CanExecute = false;
                return;
            }
            try {
                e.CanExecute = IsSaveEnabled;
            } catch {
            }
        }

        /// <summary>
        /// Unlike save, save-as calls the document directly with no long-wait helper. The handled
        /// flag stops it from running twice.
        /// </summary>
        private void saveAsCommand_Executed( object sender, ExecutedRoutedEventArgs e ) {
            if ( !e.Handled ) {
                e.Handled = true;
                ActiveProjectDocument.DoSaveAs( );
            }
        }

        /// <summary>
        /// Save-as needs an open, non-closed active document and the core GUI setting. If
        /// evaluating this throws, CanExecute keeps its default false.
        /// </summary>
        private void commandBinding_CanExecuteSaveAs( object sender, CanExecuteRoutedEventArgs e ) {
            if ( !IsValid ) {
                e.Handled = true;
                e.CanExecute = false;
            }
            if ( !e.Handled )
                try {
                    e.Handled = true;
                    e.CanExecute = ( ActiveProjectDocument != null )
                        && !ActiveProjectDocument.IsClosed
                        && PurifierGUISettings.IsCoreGUI;
                } catch {
                }
        }
        #endregion
    }
}
