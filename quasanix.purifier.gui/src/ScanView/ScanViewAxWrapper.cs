/*
 * Wraps an ActiveX scan viewer control so it can sit in a WPF docking layout. The control goes
 * into a WindowsFormsHost, which can in turn sit inside an AirspaceDecorator. The decorator
 * redirects the control's output and input every 30 ms and also refreshes whenever the viewer
 * reports a mouse move or resize. In remote sessions, redraw timestamps from the control are
 * copied into a global. Changes to the active project document's preferences are pushed into the
 * viewer.
 */
using AxScanViewLib;
using DevExpress.Xpf.Docking;
using Microsoft.DwayneNeed;
using Microsoft.DwayneNeed.Interop;
using ScanViewAx;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier.gui.ScanView
{
    public abstract class ScanViewAxWrapper : AirspaceAndWFHWrapper
    {
        /// <summary>
        /// Backing field for scanViewAx_; IsDisposed treats null here as disposed.
        /// </summary>
        private ScanViewAxControl scanViewControl_ = null;
        public IPurifierGUIApplication parentWindow_ { protected get; set; }

        internal virtual bool IsDisposed { get { return scanViewAx_ == null; } }
        /// <summary>
        /// Looked up through the parent window on every access, so it follows whichever document is
        /// currently active; null when no parent window is set.
        /// </summary>
        internal virtual GUIProjectDocument ProjectDocument
        { 
            get 
            {
                if (parentWindow_ != null)
                    return parentWindow_.ActiveProjectDocument; 
                else
                    return null; 
            } 
        }
        protected ScanViewAxControl scanViewAx_
        {
            get
            {
                return scanViewControl_;
            }
            set
            {
                // Unsubscribing from the old control before switching means a replaced control
                // stops updating the global timestamp, and assigning the same control again does
                // not subscribe twice.
                if (scanViewControl_ != value)
                {
                    if (scanViewControl_ != null)
                    {
                        scanViewControl_.PropertyChanged -= scanViewPropertyChanged;
                    }
                    scanViewControl_ = value;
                    // Timestamp tracking is wired only in remote sessions.
                    if (scanViewControl_ != null && PurifierApiEnvironment.IsRemoteSession)
                    {
                        scanViewControl_.PropertyChanged += scanViewPropertyChanged;
                    }
                }
            }
        }
        private void scanViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender check ignores late events from a control that is no longer current.
            if (sender == scanViewControl_ && e.PropertyName == "LastDrawnTimeStamp")
            {
                AsdGlobals.LastRedrawTimestamp = scanViewControl_.LastDrawnTimeStamp;
            }
        }

        public AxScanViewer ScanViewer
        {
            get
            {
                if (scanViewAx_ != null)
                    return scanViewAx_.axScanViewer1;

                return null;
            }
        }
        public AirspaceDecorator ASDHost
        {
            get
            {
                // Built once, on first access; later calls return the same decorator. The control
                // must already be assigned, because ScanViewer is dereferenced when the event
                // handlers are attached below.
                if (asd_ == null)
                {
                    wfh_ = new WindowsFormsHost();
                    wfh_.Child = scanViewAx_;
                    wfh_.HorizontalAlignment = HorizontalAlignment.Stretch;
                    wfh_.VerticalAlignment = VerticalAlignment.Stretch;
                    asd_ = new AirspaceDecorator();
                    asd_.AirspaceMode = AirspaceMode.Mixed;
                    asd_.IsOutputRedirectionEnabled = true;
                    asd_.IsInputRedirectionEnabled = true;
                    // Mixed airspace in a remote session redirects for all content; otherwise
                    // visibility is left to automatic handling.
                    asd_.RedirectionVisibility = PurifierMainWindow.IsRemoteSession && PurifierGlobals.RemoteSessionAirspaceMode == global::RemoteDesktopAirspaceMode.Mixed ? RedirectionVisibility.All : RedirectionVisibility.Automatic;
                    asd_.OutputRedirectionPeriod = TimeSpan.FromMilliseconds(30);
                    asd_.InputRedirectionPeriod = TimeSpan.FromMilliseconds(30);
                    asd_.Content = wfh_;
                    // Mouse moves and resizes force a refresh so the redirected image need not
                    // wait for the next 30 ms period.
                    ScanViewer.MouseMoveEvent += redraw_MouseMoveEvent;
                    ScanViewer.Resize += redraw_ResizeEvent;
                }
                return asd_;
            }
        }
        public WindowsFormsHost WFHHost
        {
            get
            {
                // Created lazily and stored in the same field that ASDHost fills, so the host is
                // reused if it already exists.
                if (wfh_ == null)
                {
                    wfh_ = new WindowsFormsHost();
                    wfh_.Child = scanViewAx_;
                    wfh_.HorizontalAlignment = HorizontalAlignment.Stretch;
                    wfh_.VerticalAlignment = VerticalAlignment.Stretch;
                }
                return wfh_;
            }
        }
        public bool MouseMoved
        { 
            get
            {
                // Requires an assigned control; reading this while scanViewAx_ is null throws.
                return scanViewAx_.MouseMoved;
            }
        }

        protected virtual void createPane(int group)
        {
            // The group number serves both as the id of the new pane and as the active-pane value.
            ScanViewer.CreatePane(group);
            ScanViewer.ActivePane = group;
        }

        //http://stackoverflow.com/questions/28974912/devxpress-dockmanager-loses-its-active-mdi-child-item
        public void BringToFront(int millisecondsDelay = 0)
        {
            // A positive delay sleeps on a background thread, then queues a zero-delay call on the
            // layout panel's dispatcher at Render priority. If an earlier delay thread is still
            // alive, it is joined first and the delay is doubled, so 100 ms becomes 200 ms.
            if (millisecondsDelay > 0)
            {
                Action delayAction = () => BringToFront();
                var dispatcher = parentLayoutPanel_.Dispatcher;
                if (t != null && t.IsAlive)
                {
                    t.Join();
                    millisecondsDelay *= 2;
                }
                t = new Thread(() =>
                {
                    Thread.Sleep(millisecondsDelay);
                    dispatcher.BeginInvoke(delayAction, DispatcherPriority.Render, new object[] { });
                });
                t.Start();
            }
            else
            {
                // Asks the dock layout manager that owns this panel to bring it forward.
                LayoutItemsHelper.GetDockLayoutManager(LayoutPanel).BringToFront(LayoutPanel);
            }
        }

        #region remote desktop updates
        public override void EnableRemoteDesktopMode(bool enable, LayoutPanel parent)
        {
            base.EnableRemoteDesktopMode(enable, parent);
        }
        private void activeMDIItemChanged(object sender, EventArgs e)
        {
            // Finds the scan-view wrapper whose layout panel is the active MDI item and brings it
            // forward after 100 ms.
            var item = parentWindow_.AirspaceHosts.Where(a => a.LayoutPanel == parentWindow_.DockLayoutManager.ActiveMDIItem && a is ScanViewAxWrapper).FirstOrDefault();
            if (item != null)
            {
                (item as ScanViewAxWrapper).BringToFront(100);
            }
        }
        private void redraw_MouseMoveEvent(object sender, _IScanViewerEvents_MouseMoveEvent e)
        {
            // asd_ is set by ASDHost before these handlers are attached.
            asd_.RequestRefresh();
        }
        private void redraw_ResizeEvent(object sender, EventArgs e)
        {
            asd_.RequestRefresh();
        }
        #endregion

        protected virtual void ProjectDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from any document other than the currently active one are ignored; property
            // names not matched below change nothing.
            if(sender == ProjectDocument)
            {
                if (e.PropertyName.Equals("FontSize"))
                {
                    ScanViewer.FontSize = ProjectDocument.ProjectManager.DistillerData.GeneralPrefs.FontSize;
                }
                else if (e.PropertyName.Equals("NumDeciScan"))
                {
                    // Builds a printf-style format, so NumDeciScan 3 gives "%.3f".
                    ScanViewer.NumberAppearance(string.Format("%.{0}f", ProjectDocument.ProjectManager.DistillerData.GeneralPrefs.NumDeciScan));
                }
                else if (e.PropertyName.Equals("ClrResidues"))
                {
                    ScanViewer.ResidueColour = ProjectDocument.ProjectManager.DistillerData.GeneralPrefs.GetResidueColour();
                }
                else if (e.PropertyName.Equals("ClrModResidues"))
                {
                    ScanViewer.ModifiedResidueColour = ProjectDocument.ProjectManager.DistillerData.GeneralPrefs.GetModifiedResidueColour();
                }
            }
        }
    }
}
