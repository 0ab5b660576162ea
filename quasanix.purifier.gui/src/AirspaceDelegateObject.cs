using Microsoft.DwayneNeed.Interop;
using System;
using System.Windows;
using System.Collections.Generic;
using quasanix.msparser;
using System.ComponentModel;
using ScanViewAx;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;

////////////////////////////////////////////////////////////////////////////
/// This file is a Dumping ground - mostly for stuff like that just doens't
/// seem to keep winforms and Airspace happy when they're moved to doc panels
namespace quasanix.purifier.gui
{
    /// <summary>
    /// Class used to deal with all the code relating to Docking and MDI layout - the idea was to shuffle all this out of MainWindow which might help with some of the
    /// relayout stuff (especially Airspace relocation) when display mode changed
    /// </summary>
    public class AirspaceDelegateObject
    {
        IPurifierGUIApplication parentWindow_;
        private double dMDIGroupHeight_;
        private double dMDIGroupWidth_;
        /// <summary>
        /// Hooks size changes on the MDI group and on each airspace host panel. The handlers are
        /// added with AddValueChanged and are never removed here.
        /// </summary>
        public AirspaceDelegateObject(IPurifierGUIApplication window)
        {
            parentWindow_ = window;
            // Subscribe to changes in MDI desktop component sizes seems to be reasonably quick 
            // to update and seem to be reliable when things like mini MS2 panels open and close.

            parentWindow_.MdiLayoutGroup.UseLayoutRounding = true;
            DependencyPropertyDescriptor.FromProperty(LayoutGroup.ActualHeightProperty, typeof(LayoutGroup)).AddValueChanged(parentWindow_.MdiLayoutGroup, mdiLayoutSizeChanged);
            DependencyPropertyDescriptor.FromProperty(LayoutGroup.ActualWidthProperty, typeof(LayoutGroup)).AddValueChanged(parentWindow_.MdiLayoutGroup, mdiLayoutSizeChanged);
            // Saves the starting size, which mdiLayoutSizeChanged uses as the earlier size to
            // scale from.
            dMDIGroupHeight_ = parentWindow_.MdiLayoutGroup.ActualHeight;
            dMDIGroupWidth_ = parentWindow_.MdiLayoutGroup.ActualWidth;

            // Only hosts already in the list at construction get panel size handlers; hosts added
            // later are not hooked.
            foreach (WinFormsHostAirspaceAware aio in parentWindow_.AirspaceHosts)
            {
                // This is useful - each winforms control I've looked which has problems updating when MDI re-arrange operations
                // happen are resized to large. Subscribe to their size changed events - if they're bigger than dMDIGroupHeight_ then thay should
                // update dMDIGroupHeight_, which has the bonus effect of triggering a check of other docslayoutpanels to see if they need to be resized to 
                // fit.
                DependencyPropertyDescriptor.FromProperty(LayoutPanel.ActualWidthProperty, typeof(LayoutPanel)).AddValueChanged(aio.LayoutPanel, mdiPanelSizeChanged);
                DependencyPropertyDescriptor.FromProperty(LayoutPanel.ActualHeightProperty, typeof(LayoutPanel)).AddValueChanged(aio.LayoutPanel, mdiPanelSizeChanged);
            }
        }

        // The assumption is that this event is triggered after most other layout changes have happened,
        // so a document panel that sticks out of the MDI area can be shrunk to fit.
        public void mdiPanelSizeChanged(object sender, EventArgs e)
        {
            Size layoutGroupSize = new Size(parentWindow_.MdiLayoutGroup.ActualWidth, parentWindow_.MdiLayoutGroup.ActualHeight);

            if(sender is DocumentPanel)
            {
                DocumentPanel d = sender as DocumentPanel;
                // The edges are rounded up, so a fractional overshoot still triggers a trim.
                double dx = Math.Ceiling(d.MDILocation.X + d.MDISize.Width);
                double dy = Math.Ceiling(d.MDILocation.Y + d.MDISize.Height);

                Size r = d.MDISize;
                bool bResize = false;

                if(dx > layoutGroupSize.Width)
                {
                    r.Width -= dx - layoutGroupSize.Width;
                    bResize = true;
                }
                if(dy > layoutGroupSize.Height)
                {
                    r.Height -= dy - layoutGroupSize.Height;
                    bResize = true;
                }
                if(bResize)
                {
                    d.MDISize = r;
                }
            }
        }
        /// <summary>
        /// Scales every document panel from the earlier group size to the current one. The "from"
        /// size grows to cover any scan-view panel that is larger, so panels that were oversized
        /// also get shrunk.
        /// </summary>
        private void mdiLayoutSizeChanged(object sender, EventArgs e)
        {

            // Although MDILocation and Size properties are all mostly zeroes, the column layout may
            // mean that there is non-zero space below the panels. This may then cause the panels to be resized when
            // sub-panels are shrunk.
            // Simple fix is to adjust everything based on a ratio that is updated using an EventHandler.
            Size uiSize = new Size(parentWindow_.MdiLayoutGroup.ActualWidth, parentWindow_.MdiLayoutGroup.ActualHeight);

            var fMaxSize = new Size(dMDIGroupWidth_, dMDIGroupHeight_);
            
            List<WinFormsHostAirspaceAware> askers = parentWindow_.AirspaceHosts;
            if (askers != null)
            {
                foreach (WinFormsHostAirspaceAware aio in askers)
                {
                    if (aio.WFH != null)
                    {
                        if (aio.WFH.Child is ScanViewAxControl )
                        {
                            if (aio.LayoutPanel.Width > fMaxSize.Width)
                            {
                                fMaxSize.Width = aio.LayoutPanel.Width;
                            }
                            if (aio.LayoutPanel.Height > fMaxSize.Height)
                            {
                                fMaxSize.Height = aio.LayoutPanel.Height;
                            }
                        }
                    }
                }
            }

            // Stores the new size before scaling, so the next change is measured from this one.
            if (uiSize.Width != fMaxSize.Width || uiSize.Height != fMaxSize.Height)
            {
                dMDIGroupWidth_ = uiSize.Width;
                dMDIGroupHeight_ = uiSize.Height;
                doResizeAndMoveMDI(fMaxSize, uiSize);
            }
            else
            {
                parentWindow_.LogMessage("mdiLayoutSizeChanged: No it hasn't! (" + uiSize.Width + "," + uiSize.Height + ")", ms_loggingmonitor.Level_e.debug);
            }
        }
        /// <summary>
        /// Scales the position and size of each visible document panel by the ratio of the two
        /// sizes, then clamps it to the new bounds. Example: going from 1000 to 800 wide gives a
        /// ratio of 0.8, so a panel at X 500 with width 400 moves to X 400 with width 320.
        /// </summary>
        private void doResizeAndMoveMDI(Size from, Size to)
        {
            // A zero "from" dimension makes the ratio infinite or NaN. NaN fails every comparison
            // below, so nothing gets scaled.
            double ratioWidth = to.Width / from.Width;
            double ratioHeight = to.Height / from.Height;

            // If the size has changed, scale the Documents too
            if (ratioWidth < 1 || ratioHeight < 1 || ratioWidth > 1 || ratioHeight > 1)
            {
                foreach (BaseLayoutItem item in parentWindow_.MdiGroup.Items)
                {
                    if (item is DocumentPanel &&
                        item.Visibility != Visibility.Hidden)
                    {
                        Size itemSize = (item as DocumentPanel).MDISize;

                        Point itemPoint = new Point((item as DocumentPanel).MDILocation.X, (item as DocumentPanel).MDILocation.Y);

                        if (ratioWidth < 1)
                        {
                            itemSize.Width = (itemSize.Width * ratioWidth);
                            itemPoint.X = (itemPoint.X * ratioWidth);
                        }
                        else if (ratioWidth > 1)
                        {
                            itemSize.Width = (itemSize.Width * ratioWidth);
                            itemPoint.X = (itemPoint.X * ratioWidth);
                        }

                        if (ratioHeight < 1)
                        {
                            itemSize.Height = (itemSize.Height * ratioHeight);
                            itemPoint.Y = (itemPoint.Y * ratioHeight);
                        }
                        else if (ratioHeight > 1)
                        {
                            itemSize.Height = (itemSize.Height * ratioHeight);
                            itemPoint.Y = (itemPoint.Y * ratioHeight);
                        }

                        // Check that we are not expanding it beyond the Max bounds

                        if (itemSize.Width + itemPoint.X > to.Width)
                        {
                            double diff = (itemSize.Width + itemPoint.X) - to.Width;
                            // Attempt to move the Location
                            if (itemPoint.X > 0)
                            {
                                itemPoint.X = (itemPoint.X - diff);
                                if (itemPoint.X < 0)
                                {
                                    diff = Math.Abs(itemPoint.X);
                                    itemPoint.X = 0;
                                    itemSize.Width = itemSize.Width - diff;
                                }
                            }
                            else
                            {
                                itemSize.Width = itemSize.Width - diff;
                            }
                        }

                        // Does the same for height: shift up first, then shrink by the remainder.
                        if (itemSize.Height + itemPoint.Y > to.Height)
                        {
                            double diff = (itemSize.Height + itemPoint.Y) - to.Height;
                            
                            // Attempt to move the Location
                            if (itemPoint.Y > 0)
                            {
                                itemPoint.Y = (itemPoint.Y - diff);
                                if (itemPoint.Y < 0)
                                {
                                    diff = Math.Abs(itemPoint.Y);
                                    itemPoint.Y = 0;
                                    itemSize.Height = itemSize.Height - diff;
                                }
                            }
                            else
                            {
                                itemSize.Height = itemSize.Height - diff;
                            }
                        }
                        (item as DocumentPanel).MDILocation = itemPoint;
                        (item as DocumentPanel).MDISize = itemSize;
                    }
                }
            }
        }

        private void dockLayoutManager__DockItemActivating(object sender, ItemCancelEventArgs e)
        {
        }

        private void dockLayoutManager__DockItemActivated(object sender, DockItemActivatedEventArgs ea)
        {
        }

        private void dockLayoutManager__DockItemDragging(object sender, DockItemDraggingEventArgs e)
        {
        }

        internal void dockLayoutManager__DockItemDocking(object sender, DockItemDockingEventArgs e)
        {

        }

        internal void mdiLayoutGroup__SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
        }

        internal void dockLayoutManager__DockItemEndDocking(object sender, DockItemDockingEventArgs e)
        {
            parentWindow_.LogMessage("Dock finished", ms_loggingmonitor.Level_e.OutputWindowDetailed);
            // Passes null event args; mdiLayoutSizeChanged never reads them.
            mdiLayoutSizeChanged(parentWindow_.MdiLayoutGroup, null);
        }

        internal void mdiLayoutGroup__LayoutChanged(object sender, System.EventArgs e)
        {
            parentWindow_.LogMessage("Layout Changed", ms_loggingmonitor.Level_e.OutputWindowDetailed);
        }

        internal void mdiLayoutGroup__LayoutUpdated(object sender, System.EventArgs e)
        {
        }
        internal void PurifierMainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Not used
        }

        internal void autoHideGroup__SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Not used
        }
    }
}
