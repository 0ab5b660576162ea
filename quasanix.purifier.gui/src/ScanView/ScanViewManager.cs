/*
 * Creates, tracks and removes the spectrum panes (ScanViewerPane) and chromatogram panes
 * (PurifierTICView) of each open project, keyed by IProjectManager in scanViewers_. It also routes
 * the events of their ActiveX viewers to the project document and the application. GetScanViewer
 * and GetTICViewer are get-or-create: a new pane gets a hidden DocumentPanel in the MDI group, key
 * bindings, event handlers, airspace registration and a map entry, and RemoveProjectScanViewers
 * undoes those steps for a closing document. A click on the TIC view opens that scan in the
 * spectrum pane through TIC_ScanClickHandler, while tag-click state passes from ItemLClick to
 * MouseLUp in lastItemLeftClick_. A one-shot cursor move, guarded by
 * appliedMouseMovedScanViewVS2015Fix_, runs the first time a pane becomes visible, or at shutdown
 * through a throwaway pane.
 */
using AxScanViewLib;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Layout.Core;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Menus;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Toolkits;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.msparser;
using quasanix.purifier.gui.Events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.xic;
using quasanix.purifier_api.Utils;
using Microsoft.DwayneNeed.Interop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using WinForms = System.Windows.Forms;
using System.Threading;
using DevExpress.Xpf.Docking.VisualElements;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.ScanView
{
    public partial class ScanViewManager
    {
        /// <summary>
        /// Maps each project manager to the list of viewer wrappers it owns. The get-or-create
        /// methods add a wrapper of a given type only when none of that type is found for the
        /// project.
        /// </summary>
        private MultiMap<IProjectManager, ScanViewAxWrapper> scanViewers_;
        /// <summary>
        /// Stores the application, starts with an empty viewer map and subscribes to application
        /// and peak-list events. When the application is the main window, its raw and TIC panes
        /// start closed.
        /// </summary>
        public ScanViewManager( IPurifierGUIApplication application )
        {
            // Assigned first because every later line of the constructor reads Application.
            Application = application;
            scanViewers_ = new MultiMap<IProjectManager, ScanViewAxWrapper>();
            Application.PropertyChanged += Application_PropertyChanged;
            // Applies only to the concrete main window, whose two built-in viewer panes are marked
            // Closed at start-up. Other IPurifierGUIApplication implementations skip this step.
            if (Application is PurifierMainWindow)
            {
                ( ( Application as PurifierMainWindow ).paneRawScanViewer_ as DevExpress.Xpf.Docking.BaseLayoutItem ).Closed = true;
                ( ( Application as PurifierMainWindow ).paneTicScanViewer_ as DevExpress.Xpf.Docking.BaseLayoutItem ).Closed = true;
            }
            // When a peak is ignored or restored in the peak list, the active project's spectrum
            // viewer is asked to recalculate (see peakListTable_PeakIgnoredChanged).
            Application.PeakListTable.PeakIgnoredChanged += new PeakIgnoredHandler(peakListTable_PeakIgnoredChanged);
        }

        /// <summary>
        /// A method that returns the GUIProjectDocument for the ProjectManager
        /// that contains the ScanViewerPane pane.
        /// 
        /// If no ScanViewerPane instance is found that's the same as the passed
        /// is object, then null will be returned. This pretty immediately indicates
        /// that the passed is object is not a ScanViewerPane in this instance.
        /// </summary>
        /// <param name="pane">The ScanViewerPane to look for</param>
        /// <returns></returns>
        public GUIProjectDocument GetDocumentForScanViewer( ScanViewAxWrapper pane )
        {
            // Linear search over all project managers. The first one whose list holds this exact
            // wrapper wins, so a wrapper listed under two projects reports the first key
            // enumerated.
            if ( scanViewers_ != null )
            { 
                foreach ( IProjectManager pm in scanViewers_.Keys )
                {
                    if ( scanViewers_[ pm ].Contains( pane ) )
                    {
                        return Application.GetProjectDocument( pm );
                    }
                }
            }
            // Reached for a wrapper that is not registered under any project, including one
            // already removed by RemoveProjectScanViewers.
            return null;
        }

        /// <summary>
        /// A method that returns whether there exists a ScanViewerPane for 
        /// the specified project manager.
        /// </summary>
        /// <param name="projectManager">The ProjectManager to look up.</param>
        /// <returns>Whether this project manager has a scanviewerpane</returns>
        public bool DoesProjectManagerHaveScanViewer( IProjectManager projectManager )
        {
            // True only when the project's list holds at least one ScanViewerPane. The TIC wrapper
            // in the same list is filtered out by type and does not count.
            if ( scanViewers_.ContainsKey( projectManager ) )
            {
                return scanViewers_[ projectManager ].Where( s => s is ScanViewerPane ).Select( s => s as ScanViewerPane ).FirstOrDefault() != null;
            }
            return false;
        }
        /// <summary>
        /// A method that gets the ScanViewerPane for the specified project
        /// manager, creating a new one if none exists.
        /// </summary>
        /// <param name="projectManager">The ProjectManager to look up.</param>
        /// <returns>Whether a new scanviewerpane was created</returns>
        public bool GetScanViewer( IProjectManager projectManager ,  out ScanViewerPane scanView)
        {
            // The out value is cleared first, so callers get either the found pane or a newly
            // created one. The return value is true only when a pane was created, which callers
            // use to decide whether to log a new pane.
            scanView = null;
            if ( scanViewers_.ContainsKey( projectManager ) )
            {
                scanView =scanViewers_[ projectManager ].Where( s => s is ScanViewerPane ).Select( s => s as ScanViewerPane ).FirstOrDefault();
            }
            if ( scanView != null )
            {
                // Looks for any of the project's wrappers, scan or TIC, whose panel is flagged
                // Visible and is not closed, yet is not actually rendered (IsVisible false). Only
                // the first such wrapper is re-shown on each call.
                ScanViewAxWrapper w = scanViewers_[ projectManager ].Where( s => !s.LayoutPanel.IsClosed && !s.LayoutPanel.IsVisible && s.LayoutPanel.Visibility == System.Windows.Visibility.Visible ).FirstOrDefault();
                if ( w != null )
                {
                    // The menu helper's visibility handler is detached while the panel is toggled
                    // Hidden and then Visible, so the forced re-show does not reach it. The
                    // handler is reattached straight afterwards.
                    Application.DockLayoutManager.ItemIsVisibleChanged -= Application.MenuHelper.menuHelper_ItemIsVisibleChanged;
                    // Passing through Hidden makes the Visibility property really change;
                    // assigning Visible to a panel that is already Visible would not raise a
                    // change.
                    w.LayoutPanel.Visibility = Visibility.Hidden;
                    w.LayoutPanel.Visibility = Visibility.Visible;
                    Application.DockLayoutManager.ItemIsVisibleChanged += Application.MenuHelper.menuHelper_ItemIsVisibleChanged;
                    ( Application as PurifierMainWindow ).SuppressArrangeMDIWindowsEvent = false;

                    // After a 10 second pause on a thread-pool thread, the suppress flag is
                    // written false again from that thread.
                    Task.Factory.StartNew( () =>
                    {
                        System.Threading.Thread.Sleep(10000);
                        ( Application as PurifierMainWindow ).SuppressArrangeMDIWindowsEvent = (false);
                    });
                }
                // An existing pane was found, so nothing was created and false is returned with
                // that pane.
                return false;
            }
            else
            {
                // A new spectrum pane gets the application as its parent window before its panel
                // is built.
                scanView = new ScanViewerPane(  );
                scanView.parentWindow_ = Application;

                // Each pane lives in its own DocumentPanel. The help string ties the panel to the
                // spectrum window help page, and the shared scale and home shortcuts are added.
                DocumentPanel dp = new DocumentPanel();
                HelpProvider.SetHelpString( dp , "Documents/Overview/Spectrum_Window.htm" );
                addKeyBindings( dp );
                // The panel joins the MDI group before EnableRemoteDesktopMode receives it. It is
                // then kept hidden until another part of the application shows it.
                Application.MdiGroup.Add( dp );
                // Both branches pass the same panel; only the remote-session flag differs.
                if ( PurifierMainWindow.IsRemoteSession )
                {
                    scanView.EnableRemoteDesktopMode( true , dp );
                }
                else
                {
                    scanView.EnableRemoteDesktopMode( false , dp );
                }
                dp.Visibility = System.Windows.Visibility.Hidden;
                
                // Property changes from the pane reach both the explorer trees and
                // ScanViewer_PropertyChanged. RemoveProjectScanViewers must detach exactly this
                // set of handlers, so any handler added here must also be removed there.
                scanView.PropertyChanged += Application.ExplorerTreesManager.ScanView_PropertyChangedHandler;
                scanView.PropertyChanged += new PropertyChangedEventHandler( ScanViewer_PropertyChanged );
                scanView.ScanViewer.ItemRClick += new _IScanViewerEvents_ItemRClickEventHandler( ScanViewer_ItemRClick );
                scanView.ScanViewer.ItemLClick += new _IScanViewerEvents_ItemLClickEventHandler( ScanViewer_ItemLClick );
                scanView.ScanViewer.MouseRUp += new _IScanViewerEvents_MouseRUpEventHandler( ScanViewer_MouseRUp );
                scanView.ScanViewer.MouseLUp += new _IScanViewerEvents_MouseLUpEventHandler( ScanViewer_MouseLUp );
                scanView.ScanViewer.MouseMoveEvent += new _IScanViewerEvents_MouseMoveEventHandler( scanViewer_MouseMoveEvent );

                // Left clicks on the WPF airspace decorator are rebuilt and passed into the hosted
                // WinForms control by ASDHost_MouseLeftButtonDown.
                scanView.ASDHost.MouseLeftButtonDown += new MouseButtonEventHandler( ASDHost_MouseLeftButtonDown );
                Application.AirspaceHosts.Add( scanView );
                // Adding the pane to scanViewers_ makes it visible to every lookup in this class,
                // including GetWrapperForScanViewer, which all the viewer event handlers rely on.
                scanViewers_.Add( projectManager , scanView );
                Application.MdiViewBindingHelper.RegisterNewMDIPanel( dp , PurifierMDIView_e.SCAN );
                // Records the panel as the project's SCAN view position in the distiller document.
                projectManager.DistillerData.Document.SetViewPosition( DistillerDocument.ROVERVIEWS_e.SCAN, dp );

                ( scanView.ScanViewer ).AllowDrop = true;
                (scanView.ScanViewer).DragEnter += new WinForms.DragEventHandler( scanViewManager_DragEnter );
                ( scanView.ScanViewer ).DragDrop += new WinForms.DragEventHandler( scanViewManager_DragDrop );

                // Until the one-shot cursor move has run, the panel's visibility handler is
                // attached so the move happens when this pane first appears. Panes created after
                // the flag is set skip the handler.
                if (!appliedMouseMovedScanViewVS2015Fix_.Value)
                {
                    scanView.LayoutPanel.IsVisibleChanged += new DependencyPropertyChangedEventHandler(layoutPanel_VisibleChanged);                    
                }
                // A new pane was created, so callers log it.
                return true;
            }
        }

        /// <summary>
        /// Brings to the front every wrapper of the document's project whose panel is flagged
        /// Visible, and makes it the active MDI item. With several such wrappers, the last one
        /// enumerated ends up active. A project with no registered viewers is left alone.
        /// </summary>
        public void ActivateProjectDocumentScanViewers( GUIProjectDocument document )
        {
            if (scanViewers_.ContainsKey(document.ProjectManager))
            {
                foreach (ScanViewAxWrapper wrapper in scanViewers_[document.ProjectManager])
                {
                    if (wrapper.LayoutPanel.Visibility == Visibility.Visible)
                    {
                        wrapper.BringToFront(0);
                        Application.DockLayoutManager.ActiveMDIItem = wrapper.LayoutPanel;
                        (Application.DockLayoutManager.MDIController as IActiveItemOwner).ActiveItem = wrapper.LayoutPanel;
                    }
                }
            }
        }

        /// <summary>
        /// A method that returns whether there exists a TIC Scan Viewer for 
        /// the specified project manager.
        /// </summary>
        /// <param name="projectManager">The ProjectManager to look up.</param>
        /// <returns>Whether this project manager has a scanviewerpane</returns>
        public bool DoesProjectManagerHaveTICViewer( IProjectManager projectManager )
        {
            // Same test as DoesProjectManagerHaveScanViewer, but for PurifierTICView. A
            // PurifierMultiTICView also counts, since GetTICViewer stores one in a PurifierTICView
            // variable.
            if ( scanViewers_.ContainsKey( projectManager ) )
            {
                return scanViewers_[ projectManager ].Where( s => s is PurifierTICView ).Select( s => s as PurifierTICView ).FirstOrDefault() != null;
            }
            return false;
        }

        /// <summary>
        /// A method that gets the TIC Viewer for the specified project
        /// manager, creating a new one if none exists.
        /// </summary>
        /// <param name="projectManager">The ProjectManager to look up.</param>
        /// <returns>Whether a new TIC ViewerPane was created</returns>
        public bool GetTICViewer( IProjectManager projectManager , out PurifierTICView ticView )
        {
            // Mirrors GetScanViewer: true means a new TIC pane was created, and false means the
            // existing one is returned in ticView.
            ticView = null;
            if ( scanViewers_.ContainsKey( projectManager ) )
            {
                ticView = scanViewers_[ projectManager ].Where( s => s is PurifierTICView ).Select( s => s as PurifierTICView ).FirstOrDefault();
            }
            if ( ticView != null )
            {
                // Same re-show of a panel that is flagged Visible but not rendered, as in
                // GetScanViewer.
                ScanViewAxWrapper w = scanViewers_[ projectManager ].Where( s => !s.LayoutPanel.IsClosed && !s.LayoutPanel.IsVisible && s.LayoutPanel.Visibility == System.Windows.Visibility.Visible ).FirstOrDefault();
                if ( w != null )
                {
                    Application.DockLayoutManager.ItemIsVisibleChanged -= Application.MenuHelper.menuHelper_ItemIsVisibleChanged;
                    w.LayoutPanel.Visibility = Visibility.Hidden;
                    w.LayoutPanel.Visibility = Visibility.Visible;
                    Application.DockLayoutManager.ItemIsVisibleChanged += Application.MenuHelper.menuHelper_ItemIsVisibleChanged;
                    ( Application as PurifierMainWindow ).SuppressArrangeMDIWindowsEvent = false;

                    Task.Factory.StartNew( () =>
                    {
                        System.Threading.Thread.Sleep(10000);
                        ( Application as PurifierMainWindow ).SuppressArrangeMDIWindowsEvent = (false);
                    });
                }               
                return false;
            }
            else
            {
                GUIProjectDocument doc = Application.GetProjectDocument(projectManager);
                // The view type depends on the document. If IsMultifile is true and
                // IsIndependentMultifile is false, a PurifierMultiTICView is built from the
                // document; if IsIndependentMultifile is true, or the document is not multifile, a
                // single-source PurifierTICView is built.
                ticView = (doc.IsMultifile && !projectManager.IsIndependentMultifile) ? new PurifierMultiTICView(doc) : new PurifierTICView();
                ticView.parentWindow_ = Application;
                // The TIC view is given the project manager directly, which the spectrum pane does
                // not receive here.
                ticView.ProjectManager = projectManager;
                // Own panel with the TIC window help page and the same shortcuts as the spectrum
                // pane.
                DocumentPanel dp = new DocumentPanel();
                HelpProvider.SetHelpString( dp , "Documents/Overview/TIC_Window.htm" );
                addKeyBindings( dp );

                Application.MdiGroup.Add( dp );
                if (PurifierMainWindow.IsRemoteSession)
                {
                    ticView.EnableRemoteDesktopMode(true,dp);
                }
                else
                {
                    ticView.EnableRemoteDesktopMode(false, dp);
                }

                // Kept hidden after joining the MDI group, like a new spectrum pane.
                dp.Visibility = System.Windows.Visibility.Hidden;

                // The TIC view has its own handler set. Mouse moves update the status bar, a scan
                // click opens that scan in the spectrum pane, and a dragged range builds a summed
                // spectrum. It has no item click handlers.
                ticView.ScanViewer.MouseMoveEvent += new _IScanViewerEvents_MouseMoveEventHandler( tic_MouseMoveEventHandler );
                ticView.ScanViewer.MouseRUp += new _IScanViewerEvents_MouseRUpEventHandler( ScanViewer_MouseRUp );
                ticView.ScanViewer.ScanClick += new _IScanViewerEvents_ScanClickEventHandler( TIC_ScanClickHandler );
                ticView.ScanViewer.MouseLUp += new _IScanViewerEvents_MouseLUpEventHandler( ScanViewer_MouseLUp );
                ticView.ASDHost.MouseLeftButtonDown += new MouseButtonEventHandler( ASDHost_MouseLeftButtonDown );
                ticView.ScanViewer.ScanRange += new _IScanViewerEvents_ScanRangeEventHandler( TIC_ScanRange );
                Application.AirspaceHosts.Add( ticView );
                // Stored under the same project key as the spectrum pane, so both share one list
                // in the map.
                scanViewers_.Add( projectManager , ticView );
                Application.MdiViewBindingHelper.RegisterNewMDIPanel( dp , PurifierMDIView_e.TIC );
                // Records the panel as the project's TIC view position.
                projectManager.DistillerData.Document.SetViewPosition( DistillerDocument.ROVERVIEWS_e.TIC, dp );

                // The new TIC view comes to the front with the document's other visible views.
                ActivateProjectDocumentScanViewers( Application.GetProjectDocument(projectManager) );

                ( ticView.ScanViewer ).AllowDrop = true;
                ( ticView.ScanViewer ).DragEnter += new System.Windows.Forms.DragEventHandler( scanViewManager_DragEnter );
                ( ticView.ScanViewer ).DragDrop += new WinForms.DragEventHandler( scanViewManager_DragDrop );

                // Same one-shot cursor-move hook as for a new spectrum pane.
                if (!appliedMouseMovedScanViewVS2015Fix_.Value)
                {
                    ticView.LayoutPanel.IsVisibleChanged += new DependencyPropertyChangedEventHandler(layoutPanel_VisibleChanged);                    
                }

                return true;
            }
        }

        /// <summary>
        /// Runs on each IsVisible change of a hooked panel. When the panel becomes visible, it
        /// attempts the one-shot cursor move. Once any pane has applied the move, the handler
        /// removes itself from this panel; removing a new delegate works because delegates compare
        /// equal by target and method.
        /// </summary>
        private void layoutPanel_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as LayoutPanel).IsVisible)
            {
                MoveMouseOverProjectWrapper(sender as LayoutPanel);
            }

            // Checked after the move attempt, so the panel whose appearance triggered the move
            // detaches itself in the same call.
            if (appliedMouseMovedScanViewVS2015Fix_.Value)
            {
                (sender as LayoutPanel).IsVisibleChanged -= new DependencyPropertyChangedEventHandler(layoutPanel_VisibleChanged);
            }
        }

        /// <summary>
        /// Returns true only on the call that performs the move; once the flag is set, every call
        /// returns false at once. A panel flagged Visible but not yet rendered is skipped, and may
        /// be retried on its next visibility change.
        /// </summary>
        internal bool MoveMouseOverProjectWrapper(LayoutPanel panel)
        {
            if (appliedMouseMovedScanViewVS2015Fix_.Value)
            {
                return false;
            }

            bool moved = false;
            if (panel != null && panel.IsVisible && panel.Visibility == Visibility.Visible)
            {
                // Mimic user behaviour (switching windows) so ScanView activities after programatically creating/showing it work correctly.
                PurifierGUISettings.PurifierApplication.ApplicationMainWindow.Activate();
                // Setting Topmost to true and then false raises the main window above other
                // windows without leaving it pinned on top.
                PurifierGUISettings.PurifierApplication.ApplicationMainWindow.Topmost = true;
                PurifierGUISettings.PurifierApplication.ApplicationMainWindow.Topmost = false;
                PurifierGUISettings.PurifierApplication.ApplicationMainWindow.Focus();

                ScanViewAxWrapper ScanView = null;
                // A panel without a registered wrapper uses its own size to place the cursor.
                foreach (IProjectManager pm in scanViewers_.Keys)
                {
                    // The first wrapper whose panel is this panel; its viewer size is then used
                    // for the cursor position.
                    ScanView = scanViewers_[pm].Where(s => s.LayoutPanel == panel).FirstOrDefault();
                    if (ScanView != null)
                    {
                        break;
                    }
                }
                // Centre is the panel's screen origin plus half the size. For example, origin
                // (100, 200) with a 400 x 300 viewer puts the cursor at (300, 350); only the size
                // is halved, not the origin.
                Point p = panel.PointToScreen(new Point(0, 0));
                // The user's cursor position is saved before the move so it can be put back.
                System.Drawing.Point cursorPos = new System.Drawing.Point(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);
                System.Windows.Forms.Cursor.Position = new System.Drawing.Point((int)p.X + (ScanView != null ? ScanView.ScanViewer.Width : (int)panel.ActualWidth) / 2, (int)p.Y + (ScanView != null ? ScanView.ScanViewer.Height : (int)panel.ActualHeight) / 2);
                // Queued at ContextIdle priority, so the saved position is restored only after the
                // dispatcher has handled higher-priority work, including input raised by the move.
                PurifierGUISettings.PurifierApplication.GetDispatcher().BeginInvoke(new Action(() => System.Windows.Forms.Cursor.Position = cursorPos), System.Windows.Threading.DispatcherPriority.ContextIdle);

                // Set after the move, so later panels and visibility handlers stop attempting it.
                appliedMouseMovedScanViewVS2015Fix_.Value = true;
                return true;
            }
            // Reached when the panel is null or not actually shown; moved is still false here.
            return moved;
        }

        /// <summary>
        /// If no registered pane ever triggered the cursor move, builds a throwaway 10 x 10
        /// spectrum pane at (10, 10) and shows it, so layoutPanel_VisibleChanged runs the move
        /// once. The pane is not added to scanViewers_ and gets no event handlers or key bindings.
        /// </summary>
        internal void HandleShutdown()
        {
            if (!appliedMouseMovedScanViewVS2015Fix_.Value)
            {
                // Run on the UI thread because it creates and shows WPF elements.
                Application.InvokeOnUIThread(() =>
                {
                    ScanViewerPane scanView = new ScanViewerPane();
                    scanView.parentWindow_ = Application;

                    DocumentPanel dp = new DocumentPanel();
                    HelpProvider.SetHelpString(dp, "Documents/Overview/Spectrum_Window.htm");
                    Application.MdiGroup.Add(dp);
                    if (PurifierMainWindow.IsRemoteSession)
                    {
                        scanView.EnableRemoteDesktopMode(true, dp);
                    }
                    else
                    {
                        scanView.EnableRemoteDesktopMode(false, dp);
                    }

                    // Attached before Visibility is set below, so that change is seen by the
                    // handler.
                    scanView.LayoutPanel.IsVisibleChanged += new DependencyPropertyChangedEventHandler(layoutPanel_VisibleChanged);
                    dp.MDILocation = new Point(10, 10);
                    dp.MDISize = new Size(10, 10);
                    dp.Visibility = Visibility.Visible;

                    // The hosted viewer is made visible and its tooltip set up, as for an ordinary
                    // pane.
                    scanView.ScanViewer.Visible = true;
                    scanView.ScanViewer.InitialiseTooltip();
                });
            }
        }

        /// <summary>
        /// Only file drops are handled. The dropped paths go to the application's general
        /// drag-and-drop handler, which serves both scan and TIC viewers; other data formats are
        /// ignored.
        /// </summary>
        void scanViewManager_DragDrop(object sender, WinForms.DragEventArgs e)
        {
            if ( e.Data.GetDataPresent( System.Windows.DataFormats.FileDrop ) )
            {
                string[] files = (string[])e.Data.GetData( DataFormats.FileDrop );
                PurifierGUISettings.PurifierApplication.HandleFilesDragAndDrop( files );
            }
        }

        /// <summary>
        /// Offers a copy effect only for file drags; any other drag keeps the default effect.
        /// </summary>
        void scanViewManager_DragEnter( object sender , WinForms.DragEventArgs e )
        {
            if ( e.Data.GetDataPresent( System.Windows.DataFormats.FileDrop ) )
            {
                e.Effect = WinForms.DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Adds the same keyboard shortcuts to every spectrum and TIC panel, each bound to a main
        /// window command. The scale commands take a step parameter; the home command takes none.
        /// </summary>
        void addKeyBindings( DocumentPanel dp )
        {
            // Y-scale up/down, with Ctrl for large steps
            dp.InputBindings.Add( new KeyBinding( PurifierMainWindow.YScaleUpCommand , Key.PageUp , ModifierKeys.None ) { CommandParameter = PurifierMainWindow.FtUp } );
            dp.InputBindings.Add( new KeyBinding( PurifierMainWindow.YScaleDownCommand , Key.PageDown , ModifierKeys.None ) { CommandParameter = PurifierMainWindow.FtDown } );
            dp.InputBindings.Add( new KeyBinding( PurifierMainWindow.YScaleUpCommand , Key.PageUp , ModifierKeys.Control ) { CommandParameter = PurifierMainWindow.FtLargeUp } );
            dp.InputBindings.Add( new KeyBinding( PurifierMainWindow.YScaleDownCommand , Key.PageDown , ModifierKeys.Control ) { CommandParameter = PurifierMainWindow.FtLargeDown } );
            dp.InputBindings.Add( new KeyBinding( PurifierMainWindow.HomeSpectrumCommand , Key.Home , ModifierKeys.None ) );
        }

        /// <summary>
        /// Generates a single summed spectrum for the selected scan range.
        /// </summary>
        void TIC_ScanRange( object sender , _IScanViewerEvents_ScanRangeEvent e )
        {
            // The event gives positions within the TIC view's current source. They are mapped to
            // MdroScanId values, the identifiers CreateSummedSpectrum takes. The sender is
            // expected to belong to a PurifierTICView, the only wrapper type this handler is
            // attached to.
            ScanViewAxWrapper w = GetWrapperForScanViewer(sender as AxScanViewer);
            int actScan1 = e.scanStartIdx;
            int actScan2 = e.scanEndIdx;

            actScan1 = (w as PurifierTICView).CurrentSource.Scan(actScan1).MdroScanId;
            actScan2 = (w as PurifierTICView).CurrentSource.Scan(actScan2).MdroScanId;

            Application.CreateSummedSpectrum( actScan1 , actScan2 );
        }
        
        /// <summary>
        /// Rebuilds a WPF left click on the airspace decorator as a WinForms left-click event. It
        /// keeps the same coordinates relative to the decorator, the WPF click count and a zero
        /// wheel delta, and passes it to the hosted control. Decorators whose content is not a
        /// WindowsFormsHost are ignored.
        /// </summary>
        private void ASDHost_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            if( ( ( sender as AirspaceDecorator ).Content ) is WindowsFormsHost )
            {
                System.Windows.Point p = e.GetPosition( sender as AirspaceDecorator );
                WinForms.MouseEventArgs dargs = new WinForms.MouseEventArgs( WinForms.MouseButtons.Left , e.ClickCount , ( int )p.X , ( int )p.Y , 0 );
                doDelayedClick( new object[] { ( ( sender as AirspaceDecorator ).Content as WindowsFormsHost ).Child , dargs } );
            }
        }

        /// <summary>
        /// args[0] must be the hosted ScanViewAxControl and args[1] the WinForms mouse event. The
        /// control is focused before the programmatic click. The call runs at once on the caller's
        /// thread and always returns true.
        /// </summary>
        private bool doDelayedClick( object[] args )
        {
            ( args[ 0 ] as ScanViewAx.ScanViewAxControl ).Focus();
            {
                ( args[ 0 ] as ScanViewAx.ScanViewAxControl ).ProgrammaticClick( args[ 1 ] as WinForms.MouseEventArgs );
            }
            return true;
        }

        /// <summary>
        /// Removes a closing document's TIC and spectrum panes. For each: reset the tooltip,
        /// deregister the MDI view, hide the panel and remove it from the MDI group, drop the map
        /// entry and airspace host, detach the creation-time handlers, unregister the panel and
        /// dispose the wrapper. A project with no registered viewers is left untouched.
        /// </summary>
        internal void RemoveProjectScanViewers( GUIProjectDocument projectDocument )
        {
            PurifierTICView ticView = null;
            ScanViewerPane scanView = null;

            if ( scanViewers_.ContainsKey( projectDocument.ProjectManager ) )
            {
                // Both wrappers are looked up before either is removed, because the project's map
                // entry is removed while the first one is handled.
                ticView = scanViewers_[ projectDocument.ProjectManager ].Where( s=>s is PurifierTICView ).Select(s=>s as PurifierTICView).FirstOrDefault();
                scanView = scanViewers_[ projectDocument.ProjectManager ].Where( s=>s is ScanViewerPane ).Select(s=>s as ScanViewerPane).FirstOrDefault();

            }
            if ( ticView != null )
            {
                ticView.ScanViewer.InitialiseTooltip();
                Application.MdiViewBindingHelper.DeregisterMDIPanel( ticView.LayoutPanel as DocumentPanel , PurifierMDIView_e.TIC );
                ticView.LayoutPanel.Visibility = Visibility.Collapsed;
                Application.MdiGroup.Remove( ticView.LayoutPanel );
                scanViewers_.Remove( projectDocument.ProjectManager );
                Application.AirspaceHosts.Remove( ticView );
                // Removing new delegate instances works because delegates compare by target and
                // method. This list must match the handlers GetTICViewer attached.
                ticView.ScanViewer.MouseMoveEvent -= new _IScanViewerEvents_MouseMoveEventHandler( tic_MouseMoveEventHandler );
                ticView.ScanViewer.MouseRUp -= new _IScanViewerEvents_MouseRUpEventHandler( ScanViewer_MouseRUp );
                ticView.ScanViewer.ScanClick -= new _IScanViewerEvents_ScanClickEventHandler( TIC_ScanClickHandler );
                ticView.ScanViewer.MouseLUp -= new _IScanViewerEvents_MouseLUpEventHandler( ScanViewer_MouseLUp );
                ticView.ASDHost.MouseLeftButtonDown -= new MouseButtonEventHandler( ASDHost_MouseLeftButtonDown );
                ticView.ScanViewer.ScanRange -= new _IScanViewerEvents_ScanRangeEventHandler( TIC_ScanRange );
                Application.MdiViewBindingHelper.UnregisterMDIPanel( ticView.LayoutPanel as DocumentPanel );
                // Disposal comes last, after the application and the map no longer refer to the
                // wrapper.
                ticView.Dispose();
                ticView = null;
            }
            if ( scanView != null )
            {
                scanView.ScanViewer.InitialiseTooltip();
                Application.MdiViewBindingHelper.DeregisterMDIPanel( scanView.LayoutPanel as DocumentPanel , PurifierMDIView_e.SCAN );
                scanView.LayoutPanel.Visibility = Visibility.Collapsed;
                Application.MdiGroup.Remove( scanView.LayoutPanel );
                scanViewers_.Remove( projectDocument.ProjectManager );
                Application.AirspaceHosts.Remove( scanView );
                // Must match the handlers GetScanViewer attached, including the explorer-tree
                // property handler.
                scanView.PropertyChanged -= Application.ExplorerTreesManager.ScanView_PropertyChangedHandler;
                scanView.PropertyChanged -= new PropertyChangedEventHandler( ScanViewer_PropertyChanged );
                scanView.ScanViewer.ItemRClick -= new _IScanViewerEvents_ItemRClickEventHandler( ScanViewer_ItemRClick );
                scanView.ScanViewer.ItemLClick -= new _IScanViewerEvents_ItemLClickEventHandler( ScanViewer_ItemLClick );
                scanView.ScanViewer.MouseRUp -= new _IScanViewerEvents_MouseRUpEventHandler( ScanViewer_MouseRUp );
                scanView.ScanViewer.MouseLUp -= new _IScanViewerEvents_MouseLUpEventHandler( ScanViewer_MouseLUp );
                scanView.ScanViewer.MouseMoveEvent -= new _IScanViewerEvents_MouseMoveEventHandler( scanViewer_MouseMoveEvent );

                scanView.ASDHost.MouseLeftButtonDown -= new MouseButtonEventHandler( ASDHost_MouseLeftButtonDown );
                Application.MdiViewBindingHelper.UnregisterMDIPanel( scanView.LayoutPanel as DocumentPanel );
                scanView.Dispose();
                scanView = null;
            }
        }

        /// <summary>
        /// Searches every project's wrappers for the one that hosts this ActiveX viewer; returns
        /// null when none does.
        /// </summary>
        public ScanViewAxWrapper GetWrapperForScanViewer ( AxScanViewer scanViewer )
        {
            return GetAllScanViewWrappers().Where(w => w.ScanViewer == scanViewer).FirstOrDefault();
        }

        #region ScanViewer Events

        /// <summary>
        /// Get modified/unmodified masses
        /// </summary>
        internal void ScanViewer_MouseLUp( object sender , _IScanViewerEvents_MouseLUpEvent e )
        {
            // Ends a left click. If the preceding ItemLClick on this same viewer hit a charge,
            // sequence or mass tag, the tag update runs with that stored click and pane selection
            // is skipped. Otherwise a spectrum or multi-TIC pane updates its selected pane; a
            // plain PurifierTICView does nothing here.
            try
            {
                ScanViewAxWrapper wrapper = GetWrapperForScanViewer(sender as AxScanViewer);

                // Compared against the sender, so a click stored from another viewer does not
                // apply here.
                if (lastItemLeftClick_ != null && lastItemLeftClick_.Item1 == sender)
                {
                    // Sequence tag has been moved, or spectrum has changed/zoomed
                    if (lastItemLeftClick_.Item2.type == ScanViewLib.HitTypes.mvChargeHit || lastItemLeftClick_.Item2.type == ScanViewLib.HitTypes.mvSequenceHit || lastItemLeftClick_.Item2.type == ScanViewLib.HitTypes.mvMassHit)
                    {
                        GetDocumentForScanViewer(wrapper).ScanView_UpdateSequenceTag(wrapper, lastItemLeftClick_.Item2);
                        return;
                    }
                }

                if (wrapper is ScanViewerPane)
                {
                    (wrapper as ScanViewerPane).UpdateSelectedPane();
                }
                else if (wrapper is PurifierMultiTICView)
                {
                    (wrapper as PurifierMultiTICView).UpdateSelectedPane();
                }
            }
            finally
            {
                // Cleared in every case, including the early return, so a stored tag click applies
                // to one mouse-up only.
                lastItemLeftClick_ = null;
            }
        }

        /// <summary>
        /// In viewer mode no context menu is shown. Otherwise any pending tag click is dropped, so
        /// the next mouse-up is not taken as a tag drag, and the menu for the clicked item is
        /// shown.
        /// </summary>
        internal void ScanViewer_ItemRClick( object sender , _IScanViewerEvents_ItemRClickEvent e )
        {
            if ( PurifierApiEnvironment.IsViewerMode )
            {
                return;
            }

            lastItemLeftClick_ = null;
            TreeAndScanViewMenuHelper.ShowWpfContextMenu( GetWrapperForScanViewer( sender as AxScanViewer ) , e );
        }

        /// <summary>
        /// The click is stored for ScanViewer_MouseLUp before anything else. For charge, sequence
        /// or mass tag hits, the sequence tag is also updated by a thread-pool task after a 100 ms
        /// pause. The task uses the document and wrapper captured at click time.
        /// </summary>
        internal void ScanViewer_ItemLClick( object sender , _IScanViewerEvents_ItemLClickEvent e )
        {
            if ( PurifierApiEnvironment.IsViewerMode )
            {
                return;
            }

            lastItemLeftClick_ = new Tuple<object, _IScanViewerEvents_ItemLClickEvent>(sender, e);
            ScanViewAxWrapper wrapper = GetWrapperForScanViewer(sender as AxScanViewer);
            GUIProjectDocument document = GetDocumentForScanViewer(wrapper);

            if (e.type == ScanViewLib.HitTypes.mvChargeHit || e.type == ScanViewLib.HitTypes.mvSequenceHit || e.type == ScanViewLib.HitTypes.mvMassHit)
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(100);
                    document.ScanView_UpdateSequenceTag(wrapper, e);
                });
            }
        }

        /// <summary>
        /// Right mouse-up shows the context menu for the viewer's wrapper. This path has no
        /// viewer-mode check and leaves any stored left click in place.
        /// </summary>
        internal void ScanViewer_MouseRUp( object sender , _IScanViewerEvents_MouseRUpEvent e )
        {
            TreeAndScanViewMenuHelper.ShowWpfContextMenu( GetWrapperForScanViewer( sender as AxScanViewer ) , e );
        }

        /// <summary>
        /// When the selected scan changes update the tic scan to show this scan.
        /// </summary>
        internal void ScanViewer_PropertyChanged( object sender , PropertyChangedEventArgs e )
        {
            // Acts only on changes from the application's raw scan viewer, for any property name,
            // and only while it has a current scan. GetTICViewer returns false when the TIC pane
            // already exists, and only then is its current scan set to the raw viewer's scan. A
            // TIC pane created by this call does not get the scan here.
            PurifierTICView ticView;
            if ( sender == Application.RawScanViewer )
            {
                if ( Application.RawScanViewer.CurrentScan != null )
                {
                    if (!GetTICViewer(Application.RawScanViewer.ProjectDocument.ProjectManager , out ticView ) )
                    {
                        ticView.CurrentScan = Application.RawScanViewer.CurrentScan;
                    }
                }
            }
        }/// <summary>     
        /// Keep the LayoutManager.ActiveMDIItem in sync with
        /// the ScanView for MDI purposes. We only use this method
        /// in PurifierMainWindow.
        /// </summary>        
        internal void Application_PropertyChanged( object sender , PropertyChangedEventArgs e )
        {
            // Only the application's own notifications are handled. An ActiveMDIItem change makes
            // the project that owns the activated viewer panel the active one. An
            // ActiveProjectDocument change to a loaded document brings that document's viewers
            // forward.
            if ( sender == Application )
            {
                if ( e.PropertyName == "ActiveMDIItem" )
                {
                    BaseLayoutItem mdi  = Application.ActiveMDIItem;

                    if (mdi != null)
                    {
                        IProjectManager projectManager = null;
                        ScanViewAxWrapper matchPane = null;

                        // An active item that is not a registered viewer panel gives no match, so
                        // the active project is left unchanged.
                        matchPane = GetAllScanViewWrappers().Where(s => s.LayoutPanel == mdi).FirstOrDefault();

                        if (matchPane != null)
                        {
                            // This may not be the ideal linear exchange relationship, as this collection can theoretically hold many PMs per wrapper
                            projectManager = scanViewers_.GetKeysForValue(matchPane).First();
                        }

                        // The document is switched only when the owning project differs from the
                        // active one.
                        if (projectManager != null && Application.ActiveProjectManager != projectManager)
                        {
                            Application.SwitchProjectDocument(Application.GetProjectDocument(projectManager), false);
                        }
                    }
                }
                else if ( e.PropertyName == "ActiveProjectDocument" && Application.ActiveProjectDocument != null && Application.ActiveProjectDocument.IsLoaded )
                {
                    // Marshalled to the UI thread because bringing viewers forward changes WPF
                    // layout state.
                    Application.InvokeOnUIThread(() =>
                    {
                        ActivateProjectDocumentScanViewers(Application.ActiveProjectDocument);
                    });
                }
            }
        }      /// <summary>     
        /// Create a new Tic viewer for the selected scan if it doesn't exist and set the current scan to equal the selected. 
        /// This handles multiple datafiles, but also triggers when time/scannum views swich.
        /// </summary>        
        internal void ExplorerTreesManager_PropertyChangedHandler( object sender , PropertyChangedEventArgs e )
        {
            // SelectedScan and SelectedSummedScan changes are filtered out first. Of the other
            // properties, only SelectedSource acts, and only for a source that is not LCMSMS and
            // has more than one scan; a source with ScanCount 1 gets no TIC pane.
            if ( sender == Application.ExplorerTreesManager && !e.PropertyName.Equals( "SelectedScan" ) && !e.PropertyName.Equals("SelectedSummedScan") )
            {
                if ( e.PropertyName.Equals( "SelectedSource" ) && Application.ExplorerTreesManager.SelectedSource != null && Application.ExplorerTreesManager.SelectedSource.ExperimentType != mdroapi.mdroExperimentType_e.mdroExperimentTypeLCMSMS && Application.ExplorerTreesManager.SelectedSource.ScanCount > 1 )
                {
                    PurifierTICView ticView;
                    if ( GetTICViewer( Application.ExplorerTreesManager.SelectedSource.Project.ProjectManager , out ticView ) )
                    {
                        Application.LogMessage( string.Format( "Creating new TIC ScanView pane for {0}" , Application.ExplorerTreesManager.SelectedSource.GetWindowTitle() ) , NewPaneLogLevel );
                    }
                    // CreateView runs whether the pane is new or reused, so the TIC shows the
                    // newly selected source. The pane is then raised and made the active MDI item.
                    ticView.CreateView( Application.ExplorerTreesManager.SelectedSource , Application.Settings.IsDisplayedMassRangeLocked , false );
                    Application.DockLayoutManager.BringToFront( ticView.LayoutPanel as BaseLayoutItem );
                    ( Application.DockLayoutManager.MDIController as IActiveItemOwner ).ActiveItem = ticView.LayoutPanel as BaseLayoutItem;
                }
            }
        }        /// <summary>     
        /// Handle a scan click and create a new spectra for that scan
        /// </summary>        
        internal void TIC_ScanClickHandler( object sender , _IScanViewerEvents_ScanClickEvent e )
        {
            // Only clicks on the application's current TIC view are handled. The two wait helpers
            // stay in force for the whole handler, including the early return for a missing scan,
            // and are released when the using blocks end.
            if ( sender == Application.TICView.ScanViewer )
            {
                using ( new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                {
                    using ( new WaitCursor( PurifierGUISettings.PurifierApplication ) )
                    {
                        ISpectrumSource dppSppScan = null;
                        ScanViewerPane scanView;
                        // FindScan resolves the clicked index within the clicked pane; a null
                        // result shows a warning with the raw index and stops.
                        Scan s = Application.TICView.FindScan(e.scanIdx , e.pane);
                        if ( s == null )
                        {
                            Application.DisplayWarningMessage(string.Format("Unable to find scan {0}" , e.scanIdx));
                            return;
                        }
                        // Holding Ctrl at click time sets the multi-select flag passed to the
                        // spectrum pane's display call.
                        bool bMultiSelect = ( WinForms.Control.ModifierKeys & WinForms.Keys.Control ) != 0;
                        // Gets or creates the spectrum pane of the project that owns the scan. The
                        // log message names the explorer tree's selected source.
                        if ( GetScanViewer( s.Source.Project.ProjectManager , out scanView ) )
                        {
                            Application.LogMessage( string.Format( "Creating new ScanView pane for {0}" , Application.ExplorerTreesManager.SelectedSource.GetWindowTitle() ) , NewPaneLogLevel );
                        }

                        // Runs only when a quantitation match is loaded. It suppresses clearing of
                        // the quant XICs and moves the TIC's active pane and cursor to the clicked
                        // scan before the spectrum is shown.
                        if (s.Source.Project.ProjectManager.GetProjectDocument().CurrentQuantMatch != null)
                        {
                            var document = s.Source.Project.ProjectManager.GetProjectDocument();
                            document.SetSuppressClearQuantXICs(true);
                            //Sometimes the spectrum does not display on a mouse click because modified masses are in use and the active pane
                            //is not updated resulting in unexpected behaviour with the sequence tag location. Needs to be identical behaviour to peak
                            //list table keeping sequence tag and error limits.
                            Application.TICView.ScanViewer.ActivePane = e.pane;
                            Application.TICView.ScanViewer.CursorPos = s.MdroScanId;
                            Application.TICView.ScanViewer.Invalidate();


                            //Show extracted spectrum if ion mob filtering is on and DDA, or enabled for other MS experiments e.g. DIA
                            if (document.LoadedSearch.QuantitationResults.GetQuantitationMethod().IsCompatibleWithIonMobilityFiltering()
                                && s.Source.Format.DoesFormatHaveIonMobility())
                            {
                                // Only MS or zoom scans are considered. The first reference XIC
                                // whose scans include this scan id selects the extracted
                                // DppSppScan; without one, the plain scan is shown below.
                                if (s.IsTypeMs || s.IsTypeZoom)
                                {
                                    foreach (XIC xic in document.XICManager)
                                    {
                                        if (xic.XICType == XIC.XICType_e.XIC_REFERENCE && xic.Contains(s.MdroScanId))
                                        {
                                            //Apply feature extractor to XIC scan list and ignore the returned spectra
                                            dppSppScan = new DppSppScan(s, document.CurrentQuantMatch as MS1QuantMatch, false);
                                                                                        
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // The extracted spectrum is shown on the UI thread, directly when already
                        // there and otherwise through InvokeOnUIThread. The plain scan path calls
                        // ShowScan on the current thread.
                        if (dppSppScan != null)
                        {
                            System.Action displayAction = () =>
                            {
                                scanView.ShowSpectrum(dppSppScan, bMultiSelect, Application.Settings.IsDisplayedMassRangeLocked, false);
                            };

                            if (GUIUtils.IsUIThread)
                            {
                                displayAction();
                            }
                            else
                            {
                                PurifierGUISettings.PurifierApplication.InvokeOnUIThread(displayAction);
                            }
                        }
                        else
                        {
                            scanView.ShowScan(s, bMultiSelect, Application.Settings.IsDisplayedMassRangeLocked);
                        }
                        // The explorer's selected scan follows the click;
                        // ExplorerTreesManager_PropertyChangedHandler ignores this property.
                        Application.ExplorerTreesManager.SelectedScan = s;
                        // Keep the selected scan inside the visible TIC region
                        if ( !Application.Settings.IsDisplayedMassRangeLocked )
                        {
                            double startTime , endTime;

                            Application.TICView.ScanViewer.GetViewRegion(out startTime , out endTime);
                            // Only a scan outside the current region recentres it, and the width
                            // is kept. For example, a region of 100 to 200 s with a scan at 250 s
                            // gives diff 100 and a new region of 200 to 300 s.
                            if ( s.TimeInSeconds < startTime || s.TimeInSeconds > endTime )
                            {
                                double diff = endTime - startTime;
                                startTime = s.TimeInSeconds - ( diff / 2 );
                                endTime = s.TimeInSeconds + ( diff / 2 );
                                Application.TICView.ScanViewer.ViewRegion(startTime , endTime);
                            }
                        }
                    }
                }
            }
        }        /// <summary>
        /// A really simple method for setting RedirectionVisibiltiy for 
        /// scanviewers. This is used before an modal window is show to 
        /// that scan views are presented correctly "above" - purely for 
        /// UI rendering / stacking order issues.
        /// </summary>
        /// <param name="visibility"></param>
        internal void SetAirspaceRedirectionVisibility( RedirectionVisibility visibility )
        {
            // Applies the same redirection visibility to every registered viewer's airspace
            // decorator; null or empty lists are skipped.
            foreach ( IProjectManager im in scanViewers_.Keys )
            {
                List<ScanViewAxWrapper> viewers = scanViewers_[ im ];
                if ( viewers != null && viewers.Count > 0 )
                {
                    foreach ( ScanViewAxWrapper scanView in viewers )
                    {
                        scanView.ASDHost.RedirectionVisibility = visibility;
                    }
                }
            }
        }

        /// <summary>
        /// A really simple method for 'cheating' airspace. This 'cheat'
        /// involves, just throwing screenshots over Airspace components so
        /// that they show on top.
        /// </summary>
        internal void ToScreenshots()
        {
            // Replaces every registered viewer with a static image. An exception from one wrapper
            // is swallowed, so the rest are still converted; RestoreScanViewers reverses this.
            foreach ( IProjectManager im in scanViewers_.Keys )
            {
                List<ScanViewAxWrapper> viewers = scanViewers_[ im ];
                if ( viewers != null && viewers.Count > 0 )
                {
                    foreach ( ScanViewAxWrapper scanView in viewers )
                    {
                        try
                        {
                            scanView.ReplaceWithStaticImage();
                        }
                        catch 
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the scan viewers that were replaced by screenshots
        /// in ToScreenshots.
        /// </summary>
        internal void RestoreScanViewers()
        {
            // Puts back each wrapper's WindowsFormsHost after ToScreenshots, again carrying on
            // past any wrapper that throws.
            foreach ( IProjectManager im in scanViewers_.Keys )
            {
                List<ScanViewAxWrapper> viewers = scanViewers_[ im ];
                if ( viewers != null && viewers.Count > 0 )
                {
                    foreach ( ScanViewAxWrapper scanView in viewers )
                    {
                        try
                        {
                            scanView.RestoreWFH();
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a hash set of all the scanviewerAxPaneWrappers in the
        /// scanViewers_ multi-map. 
        /// </summary>
        /// <returns>A hash set of all the scanviewerAxPaneWrappers in the 
        /// scanViewers_ multi-map</returns>
        private HashSet<ScanViewAxWrapper> GetAllScanViewWrappers()
        {
            // The set holds each wrapper once, even one listed under several project managers; its
            // enumeration order is not defined.
            HashSet<ScanViewAxWrapper> wrappers = new HashSet<ScanViewAxWrapper>();

            foreach ( List<ScanViewAxWrapper> viewsForProjectManager in scanViewers_.Values )
            {
                foreach ( ScanViewAxWrapper wrapper in viewsForProjectManager )
                {
                    wrappers.Add( wrapper );
                }
            }

            return wrappers;
        }

        /// <summary>
        /// Shows the cursor's x and y values, formatted for scans, in the status bar. This happens
        /// only for the raw scan viewer and only while its MouseMoved flag is set; moves on other
        /// viewers are ignored.
        /// </summary>
        private void scanViewer_MouseMoveEvent( object sender , _IScanViewerEvents_MouseMoveEvent e )
        {
            if ( Application.RawScanViewer != null && Application.RawScanViewer.ScanViewer == sender )
            {
                if ( Application.RawScanViewer.MouseMoved )
                {
                    string title = string.Format( "{0} - {1}" , PurifierGlobals.FormatNumberForScan( e.xVal ) , PurifierGlobals.FormatNumberForScan( e.yVal ) );
                    Application.StatusBarText = title;
                }
            }
        }

        /// <summary>
        /// Handle mouse movements over the tic viewer. 
        /// </summary>
        private void tic_MouseMoveEventHandler( object sender , _IScanViewerEvents_MouseMoveEvent e )
        {
            // Same guard as for the raw viewer, applied to the TIC view. Over a scan (spot not
            // -1), the status bar shows the scan number and x in the project's TIC units.
            if ( Application.TICView != null && Application.TICView.ScanViewer == sender )
            {
                if ( Application.TICView.MouseMoved )
                {
                    if ( e.spot != -1 )
                    {
                        ScanViewLib.UnitTypes units = Application.ActiveProjectDocument.ProjectManager.DistillerData.TicPrefs.GetUnits();
                        string title = "";
                        // Minute units divide x, given in seconds, by 60; for example 90 s gives
                        // 1.5. Spot units show only the scan number, m/z units show x unchanged,
                        // and any other unit leaves the title empty.
                        if ( units == ScanViewLib.UnitTypes.utTime_mins )
                        {
                            title = string.Format("Scan {0} - {1}", e.spot, PurifierGlobals.FormatNumberForScan(e.xVal / 60));
                        }
                        else if ( units == ScanViewLib.UnitTypes.utTime_secs )
                        {
                            // For example 125.5 s gives 2:05.500: whole minutes, two-digit
                            // seconds, then the millisecond count. A millisecond count of 0 prints
                            // nothing under the ## format, giving 2:05.
                            TimeSpan ts = TimeSpan.FromSeconds(e.xVal);

                            title = string.Format("Scan {0} - {1}" , e.spot , string.Format("{0}:{1:00}.{2:##}" , (int)ts.TotalMinutes , ts.Seconds , ts.Milliseconds));
                        }
                        else if ( units == ScanViewLib.UnitTypes.utSpot )
                        {
                            title = string.Format("Scan {0}" , e.spot);
                        }
                        else if ( units == ScanViewLib.UnitTypes.utMOverZ )
                        {
                            title = string.Format("Scan {0} - {1}" , e.spot , PurifierGlobals.FormatNumberForScan( e.xVal ) );
                        }
                        Application.StatusBarText = title;
                    }
                    else
                    {
                        // Away from a scan, and only with WPF tooltips in use, moves are counted.
                        // Moves 1 to 20 do nothing; the 21st closes an open extended tooltip on
                        // the TIC host and resets the counter.
                        if (useWpfTooltips_)
                        {
                            delayCount_++;
                            if (delayCount_ > 20)
                            {
                                WindowsFormsHost host = Application.TICView.WFHTICHost;
                                if (host.ToolTip != null && host.ToolTip is ExtendedToolTip)
                                {
                                    var tip = host.ToolTip as ExtendedToolTip;
                                    if (tip.IsOpen)
                                    {
                                        tip.IsOpen = false;
                                    }
                                }
                                delayCount_ = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Whenever a peak's ignored state changes, the active project's spectrum pane is told to
        /// recalculate. GetScanViewer creates a hidden pane if the project has none.
        /// </summary>
        private void peakListTable_PeakIgnoredChanged( object sender , PeakIgnoredEvent e )
        {
            ScanViewerPane sv;
            GetScanViewer( Application.ActiveProjectManager , out sv );
            if ( sv != null )
            {
                sv.ScanViewer.SetRecalc( true );
            }
        }

        #endregion

        /// <summary>
        /// Log level for the new-pane messages from ExplorerTreesManager_PropertyChangedHandler and
        /// TIC_ScanClickHandler.
        /// </summary>
        private const ms_loggingmonitor.Level_e NewPaneLogLevel = (ms_loggingmonitor.Level_e)4;

        /// <summary>
        /// Counts TIC mouse moves away from any scan (see tic_MouseMoveEventHandler); reset to 0
        /// after each tooltip close.
        /// </summary>
        private int delayCount_;

        // This bool is a switch that 'turns off' the V2015 fix for the TIC/RAW views not getting MouseMoveEvents.
        private LockableValue<bool> appliedMouseMovedScanViewVS2015Fix_ = new LockableValue<bool>(false);

        #region Public Members

        /// <summary>
        /// Set once in the constructor; every handler reaches the application through it.
        /// </summary>
        public IPurifierGUIApplication Application { get; private set; }

        /// <summary>
        /// Keep track of click events in order to skip responding to mouse down events after a left
        /// click on a mass/sequence/charge tag. This is done so a user can drag said tags without
        /// unintentionally triggering further events.
        /// </summary>
        private Tuple<object, _IScanViewerEvents_ItemLClickEvent> lastItemLeftClick_;

        /// <summary>
        /// Gates the tooltip-closing branch in tic_MouseMoveEventHandler. It is readonly, so its
        /// value is fixed once construction ends.
        /// </summary>
        private readonly bool useWpfTooltips_;

        #endregion
    }
}
