using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using CommonTools;

using Microsoft.DwayneNeed.Interop;

using DevExpress.Xpf.Docking;

using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Menus;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Properties;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Base class for the application's WinForms trees that are hosted in WPF.
    /// It handles node selection, check boxes, tooltips, context menus, searching
    /// and the airspace wrapping needed to display the tree.
    /// </summary>
    public abstract class PurifierTree : TreeListView, INotifyPropertyChanged,
        IPurifierTree, IPurifierWinFormsTree
    {
        /// <summary>
        /// Tree's Active Project Document.
        /// </summary>
        protected GUIProjectDocument activeProjectDocument_;

        /// <summary>
        /// Use this to suppress events from being fired. Since events can also occur
        /// when we don't want them (AKA window lost focus)
        /// </summary>
        protected IPurifierTreeNode suppressOnAfterSelect_;

        /// <summary>
        /// Selected nodes for this tree
        /// </summary>
        private IPurifierTreeNodesSelection selectedNodes_;

        /// <summary>
        /// Wrapping airspace gadget
        /// </summary>
        Microsoft.DwayneNeed.Interop.AirspaceDecorator asdTree_;

        /// <summary>
        /// Sub class give the screenshot to display when awkward docking is happening
        /// </summary>
        protected UIElement treeDisplayElement_;

        /// <summary>
        /// Keep a reference to the layout panel along we can change the visibility of the
        /// tree.
        /// </summary>
        private LayoutPanel parentLayoutPanel_;

        /// <summary>
        /// This last event holds the last mouse event that triggered OnMouseClick. We need this to handle
        /// the fact that in certain situations (most notably when mousing click over a checkbox node)
        /// WinForms fires OnMouseClick twice because it double-triggers a call back to OnMouseUp. This
        /// holds our event so that we can check it and make sure we are not calling OnMouseClick a
        /// second time.
        /// </summary>
        MouseEventArgs lastEvent_;

        /// <summary>
        /// Update the project document nodes of this tree for the given document.
        /// </summary>
        /// <param name="document">The project document.</param>
        public abstract void UpdateProjectDocumentNodes(GUIProjectDocument document);

        //------Class constructor---------------------------------
        /// <summary>
        /// Create a new 'tree'.
        /// </summary>
        public PurifierTree()
        {
            InitialiseTree();
        }

        //-----Properties------------------------------------------------

        /// <summary>
        /// The current active Project Document.
        /// </summary>
        public virtual GUIProjectDocument ActiveProjectDocument
        {
            get
            {
                return activeProjectDocument_;
            }

            set
            {
                if (!ReferenceEquals(activeProjectDocument_, value))
                {
                    activeProjectDocument_ = value;
                    RaisePropertyChanged("ActiveProjectDocument");
                    // ActiveProjectManager comes from the document, so it is reported as changed
                    // along with it.
                    RaisePropertyChanged("ActiveProjectManager");
                }
            }
        }

        /// <summary>
        /// Return the active project manager
        /// </summary>
        /// <returns></returns>
        public IProjectManager ActiveProjectManager
        {
            get
            {
                if (ActiveProjectDocument != null)
                {
                    return ActiveProjectDocument.ProjectManager;
                }
                    
                return null;
            }
        }

        /// <summary>
        /// Return the current application instance
        /// </summary>
        public virtual IPurifierGUIApplication Application
        {
            get
            {
                if (ActiveProjectDocument != null)
                {
                    return ActiveProjectDocument.Application;
                }
                return PurifierGUISettings.PurifierApplication;
            }
        }

        /// <summary>
        /// The number of children, must NEVER return null, act like an empty
        /// collection.
        /// </summary>
        public int NodesCount
        {
            get
            {
                if (Nodes == null)
                {
                    return 0;
                }

                return Nodes.Count;
            }
        }

        /// <summary>
        /// Return the currently selected nodes, never returns NULL
        /// </summary>
        public virtual IPurifierTreeNodesSelection SelectedNodes
        {
            get
            {
                if (selectedNodes_ == null)
                {
                    // Created once, lazily, as a wrapper around the base NodesSelection. Later
                    // calls return the same object.
                    selectedNodes_ = new PurifierTreeNodesSelectionImpl(NodesSelection);
                }

                return selectedNodes_;
            }
        }

        /// <summary>
        /// Return the hit node. This implementation assumes the tree (base) fires click events when a node
        /// is clicks.
        /// </summary>
        /// <returns>The hit node or null if none was found</returns>
        public IPurifierTreeNode HitNode
        {
            get
            {
                Node node = base.GetHitNode();
                if (node == null || !(node is IPurifierTreeNode))
                {
                    return null;
                }

                return node as IPurifierTreeNode;
            }
        }

        /// <summary>
        /// Get or set the focused tree node
        /// </summary>
        public virtual IPurifierTreeNode FocusedTreeNode
        {
            get
            {
                if (FocusedNode != null && FocusedNode is IPurifierTreeNode)
                {
                    return FocusedNode as IPurifierTreeNode;
                }

                return null;
            }
            set
            {
                if (!ReferenceEquals(FocusedNode, value))
                {
                    // The cast throws if the value is not a Node.
                    FocusedNode = (Node)value;
                }
            }
        }
        
        /// <summary>
        /// A node that is treated as selected without being selected in the tree itself.
        /// </summary>
        public IPurifierTreeNode HiddenSelectedNode { get; set; }

        /// <summary>
        /// The type of tree this is.
        /// </summary>
        public virtual TreeType_e TreeType { get { return TreeType_e.Unknown; } }

        //-----Events-----------------------------------------------

        /// <summary>
        /// Event:
        /// A tooltip is required for a node.
        /// </summary>
        public event TreeTooltipEventHandler TreeTooltip;

        /// <summary>
        /// Event:
        /// A tree node is about to be expanded.
        /// </summary>
        public event TreeNodeExpansionEventHandler TreeNodeExpansion;

        /// <summary>
        /// Event:
        /// We receive this when a node is selected.
        /// </summary>
        public event TreeNodeSelectionEventHandler TreeNodeSelection;

        //-----AIRSPACE-------------

        /// <summary>
        /// Windows forms host for this control
        /// </summary>
        WindowsFormsHost parentElement_ { get; set; }

        /// <summary>
        /// Get the winforms host for displaying this winforms control in WPF.
        /// Contains almost as much boilerplate code as WinForms...
        /// </summary>
        public WindowsFormsHost WfhTree
        {
            get
            {
                if (parentElement_ == null)
                {
                    parentElement_ = new WindowsFormsHost();
                    // The host is created lazily, once, and takes this control as its only child.
                    // Later calls return the same host.
                    parentElement_.Child = this;
                    parentElement_.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    parentElement_.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                }
                return parentElement_;
            }
        }

        /// <summary>
        /// Airspace wrapper for the Windows Form control
        /// </summary>
        public AirspaceDecorator AirspaceDecorator
        {
            get
            {
                if (asdTree_ == null)
                {
                    asdTree_ = new AirspaceDecorator();
                    asdTree_.AirspaceMode = AirspaceMode.Redirect;
                    asdTree_.IsOutputRedirectionEnabled = true;
                    asdTree_.IsInputRedirectionEnabled = true;
                    // Over remote desktop, with the remote airspace mode set to None, the tree is
                    // shown through the Direct2D source instead of automatic redirection.
                    asdTree_.RedirectionVisibility = PurifierMainWindow.IsRemoteSession && PurifierGlobals.RemoteSessionAirspaceMode == global::RemoteDesktopAirspaceMode.None ?
                                                    RedirectionVisibility.Direct2DSource : RedirectionVisibility.Automatic;
                    // Reduce the refresh rate
                    asdTree_.OutputRedirectionPeriod = TimeSpan.FromMilliseconds(30);
                    asdTree_.InputRedirectionPeriod = TimeSpan.FromMilliseconds(30);
                    // The decorator wraps the shared WindowsFormsHost, so it must only be placed
                    // in one WPF parent at a time.
                    asdTree_.Content = WfhTree;
                }
                return asdTree_;
            }
        }

        /// <summary>
        /// Sub class give the screenshot to display when awkward docking is happening
        /// </summary>
        public UIElement TreeUIElement
        {
            get
            {
                return treeDisplayElement_;
            }
            set
            {
                // Change notification is raised only when the element actually changes.
                if ((treeDisplayElement_ != null && value != null && treeDisplayElement_.Equals(value)) ||
                    (treeDisplayElement_ == null && value == null))
                {
                    return;
                }
                treeDisplayElement_ = value;
                RaisePropertyChanged("TreeUIElement");
            }
        }

        //-----Methods---------------------------------------------------

        /// <summary>
        /// A generic way of accessing all the nodes in this tree. as a collection
        /// </summary>
        public virtual IEnumerable<IPurifierTreeNode> GetNodes()
        {
            return Nodes.ToEnumerable();
        }

        //-----Utility---------------------------

        /// <summary>
        /// Set up the display options, images, painters, columns and event handlers of the tree.
        /// </summary>
        protected virtual void InitialiseTree()
        {
            ViewOptions.ShowPlusMinus = true;
            ViewOptions.ShowGridLines = false;
            MultiSelect = false;

            // Set the image list for this tree
            Images = new ImageList();
            Images.Images.AddStrip(Resources.tree16white);

            // The default painter wastes so much space that we must have a new one
            Columns.Painter = new TreeBlankColumnHeaderPainter();
            RowPainter = new TreeRowBlankHeaderPainter();

            // We also need to customise our cell drawing
            CellPainter = new TreeCellPainter(this);

            TreeListColumn col1 = new TreeListColumn("nodeName", "") { Width = 500 };
            Columns.AddRange(new[] { col1 });

            Cursor = Cursors.Arrow;

            RowOptions.ShowHeader = false;
            ColumnsOptions.HeaderHeight = 5;

            // Event handlers
            VerticalScrollBar.Scroll += TreePanelScroll;
            HorizontalScrollBar.Scroll += TreePanelScroll;
            KeyDown +=purifierTree_KeyDown;
        }

        /// <summary>
        /// Ctrl+Home brings the first node into view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void purifierTree_KeyDown(object sender, KeyEventArgs e)
        {
            if (!e.Handled &&
                (e.Modifiers & Keys.Control) == Keys.Control &&
                e.KeyCode == Keys.Home &&
                Nodes != null &&
                Nodes.Count > 0 &&
                Nodes[0] is IPurifierTreeNode)
            {
                // Only runs when the first root node is an IPurifierTreeNode, so the cast cannot
                // give null.
                EnsureVisible(Nodes.FirstNode as IPurifierTreeNode);
            }
        }

        /// <summary>
        /// This is a pretty big ugly method as the data structures in TreeListView assume
        /// EVERYTHING will be using this format and fixed width text rows. the comment field
        /// in scan nodes don't confirm to any of that so we have to fiddle with the offsets a lot
        /// of the returned rectangles.
        /// </summary>
        /// <param name="node">The node in a visual column.</param>
        /// <param name="firstColumn">The first visual column.</param>
        /// <param name="visibleRowIndex">The row index for the node.</param>
        /// <returns>The Rectangle or Rectangle.Empty if not for the node provided</returns>
        protected virtual System.Drawing.Rectangle GetCheckBoxRectangle(Node node, TreeListColumn firstColumn, int visibleRowIndex)
        {
            if (!(node is IPurifierTreeNode) ||
                !(node as IPurifierTreeNode).IsCheckBoxNode)
            {
                return System.Drawing.Rectangle.Empty;
            }

            // Horizontal scrolling shifts every column left, so the scroll value is subtracted
            // from x positions. When the scrollbar is hidden the offset is 0.
            var scrollMinusRowHeader = HorizontalScrollBar.Visible ? HorizontalScrollBar.Value : 0;
            // If the first column has scrolled entirely behind the row header, no check box can be
            // visible or clicked.
            if (firstColumn.CalculatedRect.Right - scrollMinusRowHeader < RowHeaderWidth())
            {
                return System.Drawing.Rectangle.Empty;
            }

            // Rectangle is a struct, so changing this copy leaves the column's own CalculatedRect
            // unchanged.
            var rect = firstColumn.CalculatedRect; // this is a copy

            if (node is IPurifierTreeWinFormsCheckBoxNode)
            {
                if ((node as IPurifierTreeWinFormsCheckBoxNode).CheckBoxLeftPosition != null)
                {
                    // The node supplies its own left hand position for the check box.
                    rect.X = (node as IPurifierTreeWinFormsCheckBoxNode).CheckBoxLeftPosition.Value;
                }
                else
                {
                    rect.X -= scrollMinusRowHeader;
                    rect.X += GetIndentSize(node);
                    rect.X += Columns.Options.LeftMargin;
                    // The 24-pixel offset skips the space in front of the check box after the
                    // indent and the margin. It must stay in step with how TreeCellPainter draws
                    // the box, or clicks will miss the box.
                    rect.X += 24;
                }
            }
            else
            {
                rect.X -= scrollMinusRowHeader;
                rect.X += GetIndentSize(node);
                rect.X += Columns.Options.LeftMargin;
                rect.X += 24;
            }

            // Treat it like a square
            rect.Width = 10;

            // Adjust vertically for the displayed position
            rect.Y = Columns.Options.HeaderHeight + visibleRowIndex * RowOptions.ItemHeight;
            rect.Height = RowOptions.ItemHeight;
            return rect;
        }

        /// <summary>
        /// The part of the node's row to the left of its text: indent, expander and image, and the
        /// check box when the node has one (see GetCheckBoxRectangle for the offsets).
        /// </summary>
        private System.Drawing.Rectangle getLeftHandRectangle(Node node, TreeListColumn firstColumn, int visibleRowIndex)
        {
            var scrollMinusRowHeader = HorizontalScrollBar.Visible ? HorizontalScrollBar.Value : 0;
            var rect = firstColumn.CalculatedRect; // this is a copy
            rect.X -= scrollMinusRowHeader;

            var checkBox = GetCheckBoxRectangle(node, firstColumn, visibleRowIndex);
            int right = checkBox.IsEmpty ? rect.X + GetIndentSize(node) + Columns.Options.LeftMargin + 24 : checkBox.Right;
            rect.Width = Math.Max(0, right - rect.X);

            rect.Y = Columns.Options.HeaderHeight + visibleRowIndex * RowOptions.ItemHeight;
            rect.Height = RowOptions.ItemHeight;
            return rect;
        }

        /// <summary>
        /// Clear the tree, removes all children.
        /// </summary>
        public virtual void ClearTree()
        {
            Nodes.Clear();

            // Must call this to force the scrollbars to be invisible now
            RecalcLayout();

            if (WfhTree != null)
            {
                // The WPF host does not repaint the WinForms surface on its own, so a refresh is
                // requested explicitly.
                WfhTree.RequestRefresh();
            }
        }

        /// <summary>
        /// Sort the all the child nodes of the tree.
        /// </summary>
        /// <param name="comparator"></param>
        public virtual void Sort(IComparer<IPurifierTreeNode> comparator)
        {
            // Sorting an empty collection is skipped.
            if (Nodes.Count > 0)
            {
                Nodes.Sort(comparator);
            }
        }

        /// <summary>
        /// Explicitly needed to allow our derived events to raise context
        /// menus. As we assume that the winform tree will be raising this.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A right-button press skips the base handler, so a right click neither changes the
            // selection nor starts a drag. The context menu is opened on mouse up instead.
            if (e.Button != MouseButtons.Right)
            {
                base.OnMouseDown(e);
            }
        }

        /// <summary>
        /// Handle mouse up events, mainly for displaying the context
        /// menus on nodes
        /// </summary>
        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The context menu shown is a WPF menu, because the tree is hosted inside WPF.
                TreeAndScanViewMenuHelper.ShowWpfContextMenu(this);
            }
            else
            {
                base.OnMouseUp(e);
            }
        }

        /// <summary>
        /// Paint an image for the specified node.
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="imageRect"></param>
        /// <param name="node"></param>
        /// <param name="image"></param>
        protected override void PaintImage(System.Drawing.Graphics dc, System.Drawing.Rectangle imageRect, Node node, System.Drawing.Image image)
        {
            if (image != null)
            {
                // The image is moved down one pixel and shrunk, so it does not touch the row
                // borders.
                imageRect.Y += 1;
                imageRect.Height -= 1;
                imageRect.Width -= 2;
                dc.DrawImage(image, imageRect);
            }
        }

        /// <summary>
        /// Add a child node to the tree model, in the correct place on
        /// the tree display of course.
        /// </summary>
        /// <param name="node">The node to add.</param>
        public virtual void AddNode(IPurifierTreeNode node)
        {
            Nodes.Add(node);
        }

        /// <summary>
        /// Remove a child node
        /// </summary>
        /// <param name="node"></param>
        public virtual void RemoveNode(IPurifierTreeNode node)
        {
            Nodes.Remove(node);
        }

        /// <summary>
        /// When undocking and docking it looks very bad to have a hole appear in the middle of the screen briefly, and FillWindow()
        /// does not always paint the same colours in any case. To get round this we get a screen shot of the control to display whilst
        /// the docking is happening.
        /// </summary>
        public virtual void ReplaceTreeWithScreenShot()
        {
            // The screenshot replaces the live tree in TreeUIElement until
            // RestoreTreeFromScreenShot swaps the airspace wrapper back.
            TreeUIElement = WfhTree.ItemScreenShot();
        }

        /// <summary>
        /// Restore the created tree back
        /// </summary>
        public virtual void RestoreTreeFromScreenShot()
        {
            TreeUIElement = AirspaceDecorator;
        }

        /// <summary>
        /// Return a generic list of the current child nodes.
        /// </summary>
        /// <returns>The list or empty if nothing is in this tree.</returns>
        public virtual List<IPurifierTreeNode> GetNodesList()
        {
            List<IPurifierTreeNode> results = new List<IPurifierTreeNode>();
            results.AddRange(GetNodes());
            return results;
        }

        /// <summary>
        /// Make certain the node is visible, as in open/expand any parents to make certain.
        /// </summary>
        /// <param name="node"></param>
        public virtual void EnsureVisible(IPurifierTreeNode node)
        {
            base.EnsureVisible(node as Node);
        }

        //-----Events-----------------------------------------------

        /// <summary>
        /// Remember the clicked node and toggle a check box when the left button clicks on it.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            // WinForms can deliver the same MouseEventArgs instance to OnMouseClick twice, for
            // example when clicking a check box node. Without this guard the check box would
            // toggle twice and end up unchanged.
            if (ReferenceEquals(e, lastEvent_))
            {
                return;
            }

            lastEvent_ = e;

            if (e.Button == MouseButtons.Left)
            {
                System.Drawing.Point mousePt = new System.Drawing.Point(e.X, e.Y);
                Node node = CalcHitNode(mousePt);
                if (node != null && node is IPurifierTreeNode)
                {
                    PurifierGUISettings.PurifierApplication.ExplorerTreesManager.LastClickedNode = node as IPurifierTreeNode;
                }

                // The check box hit test uses the first visible column, so it needs at least one
                // column.
                if (node != null && Columns.Count > 0 && node is IPurifierTreeNode && (node as IPurifierTreeNode).IsCheckBoxNode)
                {
                    int visibleRowIndex = CalcHitRow(mousePt);
                    var checkBoxRect = GetCheckBoxRectangle(node, Columns.VisibleColumns[0], visibleRowIndex);
                    // An empty rectangle means no check box is drawn for this node, or the first
                    // column is scrolled under the row header.
                    if (checkBoxRect != System.Drawing.Rectangle.Empty && checkBoxRect.Contains(mousePt))
                    {
                        (node as IPurifierTreeWinFormsCheckBoxNode).CheckBox.Checked = !(node as IPurifierTreeWinFormsCheckBoxNode).CheckBox.Checked;
                        // The layout of the active tree is recalculated, which may be a tree other
                        // than this one.
                        if (Application.ExplorerTreesManager.ActiveTree is IPurifierWinFormsTree)
                        {
                            (Application.ExplorerTreesManager.ActiveTree as IPurifierWinFormsTree).RecalcLayout(null);
                        }

                        // A click that toggled a check box is consumed here and never reaches the
                        // base class, so it does not also change the selection.
                        return;
                    }
                }
            }

            base.OnMouseClick(e);
        }

        /// <summary>
        /// Use the tooltip event to show the 'correct' tooltip for the node.
        /// </summary>
        protected override void OnMouseHover(EventArgs e)
        {
            // Possibly placing a null pointer exception to look up this node and the HitRect is pretty wrong
            try
            {
                System.Drawing.Point mousePt = PointToClient(Cursor.Position);
                Node node = CalcHitNode(mousePt);
                if (node != null && node is IPurifierTreeNode && TreeTooltip != null)
                {
                    int visableRowIndex = CalcHitRow(mousePt);
                    var leftHandSide = getLeftHandRectangle(node, Columns.VisibleColumns[0], visableRowIndex);
                    // Hovering to the left of the node text, over the indent, expander or check
                    // box area, asks for the left-hand tooltip. Hovering over the text or anything
                    // to its right asks for the normal tooltip.
                    if (mousePt.X >= leftHandSide.Right)
                    {
                        TreeTooltip.Invoke(this, new TreeTooltipEventArgs((node as IPurifierTreeNode), false));
                    }
                    else
                    {
                        TreeTooltip.Invoke(this, new TreeTooltipEventArgs((node as IPurifierTreeNode), true));
                    }

                    base.OnMouseHover(e);
                    // Resetting the mouse tracking lets a hover fire again for the next node
                    // without the mouse leaving the control.
                    DoMouseEventReset();

                    return;
                }
            }
            catch (NullReferenceException)
            {
                // This is okay, maybe the right hand side... which causes DrawTextTip to NPE
            }

            // Everything else wants to show a default tool tip
            base.OnMouseHover(e);
            DoMouseEventReset();
        }

        /// <summary>
        /// Clear the tooltip when the mouse leaves the tree.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (TreeTooltip != null)
            {
                // A null node tells listeners to hide the tooltip.
                TreeTooltip.Invoke(this, new TreeTooltipEventArgs(null, true));
            }

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Reset the mouse event tracking so the hover event fires again.
        /// </summary>
        public void DoMouseEventReset()
        {
            ResetMouseEventArgs();
        }

        /// <summary>
        /// Keep the layout panel that owns this tree for remote desktop sessions.
        /// </summary>
        /// <param name="parent">The layout panel that owns this tree to check visiblity.</param>
        public void EnableRemoteDesktopMode(LayoutPanel parent)
        {
            parentLayoutPanel_ = parent;
        }

        public override void OnNotifyBeforeExpand(Node node, bool expanding)
        {
            if (node is IPurifierTreeNode)
            {
                // Nodes that set SuppressOnNotifyBeforeExpand expand without the event or sorting.
                // Such nodes never reach the base handler either.
                if (!(node as IPurifierTreeNode).SuppressOnNotifyBeforeExpand && TreeNodeExpansion != null)
                {
                    TreeNodeExpansionEventArgs args = new TreeNodeExpansionEventArgs(node as IPurifierTreeNode, expanding);
                    TreeNodeExpansion.Invoke(this, args);
                    if (args.SortHandler != null)
                    {
                        // A subscriber can ask for the children to be sorted before they are
                        // shown. Sorting may be slow, so a wait cursor is shown.
                        using (new WaitCursor())
                        {
                            (node as IPurifierTreeNode).Sort(args.SortHandler);
                        }
                    }
                }
            }
            else if (node != null)
            {
                base.OnNotifyBeforeExpand(node, expanding);
            }
        }

        /// <summary>
        /// Select the specified node.
        /// </summary>
        protected override void OnAfterSelect(Node node)
        {
            // This suppression lasts for one selection only. It is cleared on the first matching
            // select, so a later select of the same node raises TreeNodeSelection again.
            if (node != null && ReferenceEquals(node, suppressOnAfterSelect_))
            {
                suppressOnAfterSelect_ = null;
                if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.LVL_INFORM,
                                                                        ms_loggingmonitor.Source_e.ALWAYS))
                {
                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LVL_INFORM,
                                                                     ms_loggingmonitor.Source_e.ALWAYS,
                                                                     263069,
                                                                     "Suppressing OnAfterSelect for " + node[0],
                                                                     0,
                                                                     @"E:\build_2.7.1\workdir\purifier-proj\purifier\src\PurifierGUIApplication\Trees\PurifierTree.cs",
                                                                     493);
                }
                // The suppressed select also skips the base OnAfterSelect, not just the
                // TreeNodeSelection event.
                return;
            }
            else if (node != null && node is IPurifierTreeNode && TreeNodeSelection != null)
            {
                TreeNodeSelection.Invoke(this, new NodeEventArgs(node as IPurifierTreeNode));
            }

            base.OnAfterSelect(node);
        }

        //------Private Methods--------------

        /// <summary>
        /// Recalculate the (meta) airspace host control area in which WinForms nodes are painted in, so all paint operations
        /// in WPF is taken into account. Otherwise we see the following artefacts:
        /// - trees do not scroll when we move the mouse wheel after the chrom/masstree scrollbars have been moved
        /// - the blue rectangle used for multi scan selection appears behind WPF rather than over it.
        /// </summary>
        private void TreePanelScroll(object sender, ScrollEventArgs e)
        {
            if (parentElement_ != null)
            {
                // Scrolling changes the WinForms pixels, and the host must refresh so the
                // redirected WPF copy and mouse wheel handling stay in step.
                parentElement_.RequestRefresh();
            }
        }


        /// <summary>
        /// Search the nodes of this tree for one matching the search string.
        /// </summary>
        /// <param name="searchString">The string to search for. Cannot be null or empty.</param>
        /// <param name="matchingNode">The node matching the search string</param>
        /// <param name="startNode">If passed in then the method will pick up the search from this node.</param>
        /// <param name="expand">Load any unopened children as well.</param>
        /// <returns>True if a node is found, false if the search came back negative. Null if the
        /// search was cancelled.
        /// </returns>
        public virtual bool? SearchTree(string searchString, out IPurifierTreeNode matchingNode, IPurifierTreeNode startNode = null, bool expand = false)
        {
            using (WaitAndTaskTimer wTimer = new WaitAndTaskTimer(resources.Purifier.IDH_SEARCHING.ToResourceMessage(TreeType.ToString()),
                                                                  ms_loggingmonitor.getDefaultMonitor(),
                                                                  ErrorCodes_e.OPERATION_QUEUED))
            {
                matchingNode = null;
                var nodes = new List<IPurifierTreeNode>();

                var pm = PurifierGUISettings.PurifierApplication.ActiveProjectManager;

                // Only root nodes belonging to the application's active project manager are
                // searched. Their subtrees are flattened depth first, so the scan order matches
                // the tree's display order.
                foreach (IPurifierTreeNode node in Nodes.ToEnumerable())
                {
                    if (node.IsNodeFromProjectManager(pm))
                    {
                        nodes.AddRange(node.AsDepthFirst(expand));
                    }
                }

                var nStartNode = 0;

                if (startNode != null)
                {
                    // Resume after the start node, not on it, so a repeated search moves on to the
                    // next match. If the start node is not in the list, IndexOf gives -1 and the
                    // search begins at index 0.
                    nStartNode = nodes.IndexOf(startNode) + 1;
                }

                // Lower-cased once here, so each node's Matches receives a lower-case term.
                string search = searchString.ToLower();

                var count = nodes.Count;

                using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, resources.Trees.TASK_SEARCH_TREE, true))
                {
                    int lastD = 0;
                    for (int i = nStartNode; i < count; i++)
                    {
                        // In case anything gets permanently stuck!
                        if (progress.IsCancelRequested() || PurifierProgressPump.GetDefaultProgressPump().CancellationToken.IsCancellationRequested)
                        {
                            // A cancel from either the progress dialog or the global progress pump
                            // ends the search with null, which callers must treat differently from
                            // false (searched and not found).
                            return null;
                        }

                        if (nodes[i].Matches(search))
                        {
                            matchingNode = nodes[i];
                            return true;
                        }

                        // Percentage of the searched range done, measured from the start node
                        // rather than from the first node. Example: 200 nodes, starting at index
                        // 100, i = 150 gives (50 / 100) * 100 = 50.
                        var progressUpdate = (short)(((i - nStartNode) / ((double)count - nStartNode)) * 100);
                        if (progressUpdate != lastD)
                        {
                            progress.UpdateProgress(1, progressUpdate, progressUpdate, false, "", ProgressStatus.StatusRunning);
                            lastD = progressUpdate;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// If a node is a child of this tree somewhere.
        /// </summary>
        public virtual bool IsNodeChild(IPurifierTreeNode node)
        {
            if (node != null)
            {
                var project = node.GetProjectDocumentNode();
                // Searches the whole tree depth first, comparing by reference.
                var child = this.AsDepthFirst().Where(n => n == node).FirstOrDefault();
                return child != null;
            }

            return false;
        }

        /// <summary>
        /// Clear all selected nodes and select this node instead. This will also ensure the node
        /// is focused and will make the tree expand.
        /// </summary>
        /// <param name="selectedNode">Node to be selected.</param>
        public virtual void SelectNode(IPurifierTreeNode selectedNode)
        {
            try
            {
                if (selectedNode != null)
                {
                    // Selecting a node that is already focused or selected does nothing, so the
                    // tree does not scroll or repaint for a repeated request.
                    if (FocusedTreeNode != null && FocusedTreeNode == selectedNode)
                    {
                        return;
                    }
                    else if (SelectedNodes.Count > 0)
                    {
                        foreach (var node in SelectedNodes)
                        {
                            if (node == selectedNode)
                            {
                                return;
                            }
                        }
                    }

                    SelectedNodes.Clear();
                    SelectedNodes.Add(selectedNode);

                    var parentNode = selectedNode;
                    // Every collapsed ancestor is expanded first, before EnsureVisible, so the
                    // node has a row to scroll to. SilentlyExpand is used instead of the normal
                    // expand event.
                    while ((parentNode = parentNode.ParentNode) != null)
                    {
                        if (!parentNode.Expanded)
                        {
                            parentNode.SilentlyExpand();
                        }
                    }

                    EnsureVisible(selectedNode);
                    if (FocusedTreeNode == null || !FocusedTreeNode.Equals(selectedNode))
                    {
                        FocusedTreeNode = selectedNode;
                    }

                    Refresh();
                }
            }
            catch (Exception e)
            {
                var purifierApiException = e.ToPurifierException();
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LVL_WARN,
                                                                 ms_loggingmonitor.Source_e.TREE,
                                                                 (int)purifierApiException.ErrorCode,
                                                                 purifierApiException.Message,
                                                                 0,
                                                                 @"E:\build_2.7.1\workdir\purifier-proj\purifier\src\PurifierGUIApplication\Trees\PurifierTree.cs",
                                                                 670);
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.TREE,
                                                                   PurifierGlobals.LogExceptionStackTrace(),
                                                                   @"E:\build_2.7.1\workdir\purifier-proj\purifier\src\PurifierGUIApplication\Trees\PurifierTree.cs",
                                                                   671);
            }
        }

        /// <summary>
        /// Suppress the OnAfterSelect happening once for a node.
        /// </summary>
        public virtual void SuppressOnAfterSelect(IPurifierTreeNode node)
        {
            suppressOnAfterSelect_ = node;
        }

        /// <summary>
        /// Copy the whole tree collection to a new HashSet to avoid losing reference to the original collection when it is
        /// altered.
        /// </summary>
        /// <param name="tree">The tree to be copied completely. Even unloaded nodes under the root if expand is true</param>
        /// <param name="aNodesCollection">The HashSet to fill.</param>
        /// <param name="expand">If true even unloaded nodes are expanded. Cannot use Expanded for this as this method implicitly expands the nodes.</param>
        /// <param name="worker">(Optional) The worker running this method for whether cancel has been called.</param>
        protected internal static void CopyAllLoadedNodesToHashSet(IPurifierTree tree, ref HashSet<IPurifierTreeNode> aNodesCollection,
                                                                   bool expand = false, Worker worker = null)
        {
            copyAllLoadedNodesToHashSet(tree.GetNodes(), ref aNodesCollection, tree.NodesCount, expand, worker);
        }

        /// <summary>
        /// Copy a subset of a tree collection to a new HashSet to avoid losing reference to the original collection when it is
        /// altered.
        /// </summary>
        /// <param name="parent">The parent of the subset nodes to be copied. Even unloaded nodes can be expanded if expand is true</param>
        /// <param name="aNodesCollection">The HashSet to fill.</param>
        /// <param name="expand">If true even unloaded nodes are expanded. Cannot use Expanded for this as this method implicitly expands the nodes.</param>
        /// <param name="worker">(Optional) The worker running this method for whether cancel has been called.</param>
        protected internal static void CopyAllLoadedNodesToHashSet(IPurifierTreeNode parent, ref HashSet<IPurifierTreeNode> aNodesCollection,
                                                                   bool expand = false, Worker worker = null)
        {
            copyAllLoadedNodesToHashSet(parent.GetNodes(), ref aNodesCollection, parent.NodesCount, expand, worker);
        }

        private static void copyAllLoadedNodesToHashSet(IEnumerable<IPurifierTreeNode> nodes, ref HashSet<IPurifierTreeNode>  aNodesCollection,
                                                        int nodesCount, bool expand = false, Worker worker = null)
        {
            // All nodes at this level are added before any recursion, so after a cancel the set
            // may hold a level without all of its descendants.
            aNodesCollection.UnionWith(nodes);
            // One flag per node, in enumeration order, records which nodes this call expanded
            // itself. That way a cancel collapses only those nodes and leaves nodes the user
            // opened alone.
            var expanded = new bool[nodesCount];
            int i = 0;
            foreach (var node in nodes)
            {
                if (worker != null && worker.CancellationPending)
                {
                    break;
                }

                // HasChildren with no loaded children means the children have not been loaded yet.
                // Expanding loads them.
                if (expand && node.HasChildren && node.NodesCount == 0)
                {
                    node.SilentlyExpand();
                    expanded[i] = true;
                }

                if (node.HasChildren && node.NodesCount > 0)
                {
                    CopyAllLoadedNodesToHashSet(node, ref aNodesCollection, expand, worker);
                }

                i++;
            }

            // If we cancel we need to collapse everything as expanded, back to where we started
            if (worker != null && worker.CancellationPending)
            {
                i = 0;
                foreach (var node in nodes)
                {
                    // If the node was expanded by us use collapse, otherwise ignore it
                    if (expanded[i] && node.NodesCount > 0)
                    {
                        node.ClearChildNodes(true);
                        node.HasChildren = true;
                    }

                    i++;
                }
            }
        }


        /// <summary>
        /// Copy a section of the original nodes collection to a List.
        /// </summary>
        /// <param name="nodes">The original nodes collection to read from. Mandatory.</param>
        /// <param name="aNodesList">The List to fill.</param>
        /// <param name="expand">If true any unopened node will be expanded to include unloaded child nodes.</param>
        /// <param name="worker">Stop copying when the worker has a cancellation pending.</param>
        /// <param name="pm">The project manager that owns the nodes. Only copy nodes from this PM.</param>
        /// <param name="progress">A progress reporter to check for Cancel. Optional.</param>
        /// <param name="path">A path that matches the node or its closest ancestor, we will limit the search by allowing the nodes to be copied. Optional.</param>
        internal static void CopyAllLoadedNodesToList(IEnumerable nodes, ref List<IPurifierTreeNode> aNodesList,
                                                    bool expand = false, Worker worker = null, IProjectManager pm = null,
                                                    PurifierProgressWrapper progress = null, string path = null)
        {
            // One flag per item, indexed the same way as the loop. Every skipped item still
            // increments i to keep the indexes lined up.
            var expanded = new bool[nodes.Cast<object>().Count()];
            int i = 0;
            foreach (var item in nodes)
            {
                if (!(item is IPurifierTreeNode))
                {
                    i++;
                    continue;
                }

                if (worker != null && worker.CancellationPending)
                {
                    break;
                }

                if (progress != null && progress.IsCancelRequested())
                {
                    break;
                }

                if (pm != null && !(item as IPurifierTreeNode).IsNodeFromProjectManager(pm))
                {
                    i++;
                    continue;
                }

                // A: We are evaluating a specific scan, probably from the quant result tree
                // Looks like: CHROM: 0.00x0.01
                // Scan: 63
                if (!path.IsNullOrWhiteSpace())
                {
                    if (item is PeakListTreePeakListNode && path.Contains("Scan: "))
                    {
                        // The scan at index 1 is the one compared with the path. This needs a
                        // Scans collection with at least two entries.
                        var scanId = (item as PeakListTreePeakListNode).PeakList.Scans[1].Id;
                        if (!path.Contains("Scan: " + scanId))
                        {
                            i++;
                            continue;
                        }
                    }

                    // B: Is the path currently being evaluated is at least part of the path to our search. ie we are in the right hierchy already.
                    else if (path.Contains((item as IPurifierTreeNode)[0].ToString()))
                    {
                        // If the path we are searching exactly matches what is being evalulted we can use the node.
                        // ie we have drilled down into the hierarchy already
                         if (path.StartsWith(TreeExtensionMethods.GetNodePath(item as IPurifierTreeNode)))
                         {
                         }
                         // Otherwise continue and we will hit our path
                         else
                         {
                             i++;
                             continue;
                         }
                    }

                    // C: We have a path set that does not include this node and is no relation to our current path
                    // So exclude the node and move on
                    else
                    {
                        i++;
                        continue;
                    }
                }

                aNodesList.Add(item as IPurifierTreeNode);

                if (expand && (item as IPurifierTreeNode).HasChildren && (item as IPurifierTreeNode).NodesCount == 0)
                {
                    (item as IPurifierTreeNode).DoExpandNode(new TreeNodeExpansionEventArgs(item as IPurifierTreeNode, true));
                    expanded[i] = true;
                }

                if ((item as IPurifierTreeNode).HasChildren && (item as IPurifierTreeNode).NodesCount > 0)
                {
                    CopyAllLoadedNodesToList((item as IPurifierTreeNode).GetNodes(), ref aNodesList, expand, worker, pm, progress, path);
                }

                i++;
            }

            // If we cancel we need to collapse everything as expanded, back to where we started
            if ((worker != null && worker.CancellationPending) || (progress != null && progress.IsCancelRequested()))
            {
                i = 0;
                foreach (var item in nodes)
                {
                    // If the node was expanded by us use collapse, otherwise ignore it
                    if (expanded[i])
                    {
                        (item as IPurifierTreeNode).ClearChildNodes(true);
                        (item as IPurifierTreeNode).HasChildren = true;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Find a node by its PurifierId value
        /// </summary>
        /// <param name="parent">The parent node to search down a hierarchy or an entire tree to search</param>
        /// <param name="id">The node ID to look for, always unique</param>
        /// <param name="type">(Optional) The class type of node to lookup. Typically used for scans that are duplicated in child PLs.</param>
        /// <returns>The node or null if not found</returns>
        protected virtual IPurifierTreeNode FindNodeByPurifierId(IPurifierTreeNode parent, string id, Type type = null)
        {
            if (type != null)
            {
                // When type is given it must match the node's runtime type exactly; subclasses do
                // not match.
                return parent.AsDepthFirst()
                            .Where(node => node.GetType() == type)
                            .Where(node => node.GetNodeId() == id).FirstOrDefault();
            }
            else
            {
                return parent.AsDepthFirst().Where(node => node.GetNodeId() == id).FirstOrDefault();
            }
        }


        /// <summary>
        /// Handle checking for ArgumentException and NullPointerException gracefully.
        /// We typically see an ArgumentException when closing an unsaved PA project, and a NPE when closing the mainWindow.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Update the timestamp before we do the repaint!
            try
            {
                // Supply the timestamp of the last redraw so that the class can decide if it is okay to
                // try the airspace one again
                if (PurifierApiEnvironment.IsRemoteSession)
                {
                    // On a remote session, the time of the last repaint is recorded as seconds
                    // since the Unix epoch in UTC. This lets AsdGlobals decide when to try
                    // airspace redirection again.
                    AsdGlobals.LastRedrawTimestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                }

                base.OnPaint(e);
            }
            catch (ArgumentException ae)
            {
                ms_loggingmonitor.getDefaultMonitor().LogException(ae, ms_loggingmonitor.Source_e.TREE,
                                                                   PurifierApiEnvironment.IsLogExceptionStackTrace,
                                                                   @"E:\build_2.7.1\workdir\purifier-proj\purifier\src\PurifierGUIApplication\Trees\PurifierTree.cs",
                                                                   863);
            }
            catch (Exception e1)
            {
                ms_loggingmonitor.getDefaultMonitor().LogException(e1, ms_loggingmonitor.Source_e.TREE,
                                                                   PurifierApiEnvironment.IsLogExceptionStackTrace,
                                                                   @"E:\build_2.7.1\workdir\purifier-proj\purifier\src\PurifierGUIApplication\Trees\PurifierTree.cs",
                                                                   865);
            }
        }
        //-----UTILITY------------

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A helper to raise property changed events.
        /// </summary>
        /// <param name="p">The property to change.</param>
        protected void RaisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }

        public void RecalcLayout(int? visibleNodeCount = null)
        {
            // Supply the timestamp of the last redraw so that the class can decide if it is okay to
            // try the airspace one again
            if (PurifierApiEnvironment.IsRemoteSession)
            {
                AsdGlobals.LastRedrawTimestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            }
            // Without a count, the base parameterless RecalcLayout is called.
            if (visibleNodeCount != null)
            {
                base.RecalcLayout((int)visibleNodeCount);
            }
            else
            {
                base.RecalcLayout();
            }
        }

        //------IPurifierTree---------------
        /// <summary>
        /// An interface wrapper for the winform tree.
        /// </summary>
        bool IPurifierTree.Visible { get { return base.Visible; } }

        //-----IPurifierWinFormsTree-------------------------

        /// <summary>
        /// An interface wrapper for the winform tree.
        /// </summary>
        void IPurifierWinFormsTree.SuspendLayout()
        {
            base.SuspendLayout();
        }

        /// <summary>
        /// An interface wrapper for the winform tree.
        /// </summary>
        void IPurifierWinFormsTree.ResumeLayout()
        {
            base.ResumeLayout();
        }

        /// <summary>
        /// An interface wrapper for the winform tree.
        /// </summary>
        void IPurifierWinFormsTree.BeginUpdate()
        {
            base.BeginUpdate();
        }

        /// <summary>
        /// An interface wrapper for the winform tree.
        /// </summary>
        void IPurifierWinFormsTree.EndUpdate()
        {
            base.EndUpdate();
        }
    }
}
