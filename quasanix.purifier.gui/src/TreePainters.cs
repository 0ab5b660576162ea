#region Using directives

using System;
using System.Drawing;
using CommonTools;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using quasanix.msparser;
using quasanix.purifier.gui.Trees;
using PurifierApiExtensionMethods;

#endregion

namespace quasanix.purifier.gui
{
    #region Header Painters

    /// <summary>
    /// A class to ensure the column headers are blank.
    /// Used by all Purifier trees as they have no column headers.
    /// </summary>
    public class TreeBlankColumnHeaderPainter : ColumnHeaderPainter
    {
        //constructor
        public TreeBlankColumnHeaderPainter()
            : base()
        {

        }

        /// <summary>
        /// Left empty so the header filler area is never painted.
        /// </summary>
        public override void DrawHeaderFiller(Graphics dc, Rectangle r)
        {
        }

        /// <summary>
        /// Leaves the column headers blank.
        /// </summary>
        public override void DrawHeader(Graphics dc, Rectangle cellRect, TreeListColumn column, TreeList.TextFormatting format, bool isHot)
        {

        }
    }
    /// <summary>
    /// A class to ensure tree Row Painters are blank.
    /// </summary>
    public class TreeRowBlankHeaderPainter : RowPainter
    {
        /// <summary>
        /// constructor.
        /// </summary>
        public TreeRowBlankHeaderPainter()
            : base()
        { }

        /// <summary>
        /// Overiddes the base class so the painted row header is blank
        /// </summary>
        public override void DrawHeader(Graphics dc, Rectangle r, bool isHot)
        {
        }
    }

    #endregion Header Painters

    /// <summary>
    /// Overrides base class cell painter.
    /// Used by all Purifier trees to paint the standard buttons.
    /// </summary>
    public class TreeCellPainter : CellPainter
    {
        #region constructor
        public TreeCellPainter(PurifierTree owner)
            : base(owner)
        {
        }
        #endregion


        #region cells and text painting
        /// <summary>
        /// Overrides the cell painting with controls for checkbox nodes.
        /// Also handles special formatting if data has the Unicode '\u' marker.
        /// </summary>
        public override void PaintCell(Graphics dc, Rectangle cellRect, Node node, TreeListColumn column, TreeList.TextFormatting format, object data)
        {
            try
            {
                // Custom drawing is used for nodes that supply rendering hints, or for text
                // containing the literal two-character sequence backslash-u. Null data always
                // falls through to the later branches.
                if (data != null && ((node is INodeRenderingHints) || data.ToString().Contains(@"\u")))
                    {
                        // Start with default rendering, then tweek                 
                        base.PaintCell(dc, cellRect, node, column, format, null);

                        // Adjust the lhs by the padding to align text with columns in other trees
                        cellRect = adjustRectangle(cellRect, format.Padding);

                        // Compute Text colour, fixing the focused text colour
                        Color fontColour = (node is INodeRenderingHints) ? (node as INodeRenderingHints).FontForegroundColour : format.ForeColor; // drawing style if visual style is NOT active ... 

                        // Without visual styles the focused row has a Highlight background, so the
                        // text switches to HighlightText to stay readable.
                        if (base.m_owner.FocusedNode == node && !Application.RenderWithVisualStyles)
                        {
                            fontColour = SystemColors.HighlightText;
                        }

                        // Setup format flags
                        TextFormatFlags formatFlags = TextFormatFlags.EndEllipsis | format.GetFormattingFlags();

                        // Figure out which font to paint with
                        System.Drawing.Font theFont = (node is INodeRenderingHints) ? (node as INodeRenderingHints).Font : m_owner.Font;

                        // Draw the data string split at its '\u' markers
                        if (data.ToString().Contains(@"\u"))
                        {
                            // Split the data string into components to draw
                            string[] ftMatches = data.ToString().Split(new string[] { @"\u" }, StringSplitOptions.RemoveEmptyEntries);

                            // Total measurement of width of text
                            int totalWidth = 0;

                            // Width used to draw delimiter, "&"
                            int delimiterWidth = TextRenderer.MeasureText(@"&", m_owner.Font).Width;


                            // Loop through split up components, painting one at a time and adding the measured width to the total width so that
                            // we can paint with appropriate spacing, accounting for the slightly larger font for the delimiter
                            int i = 0;
                            foreach (string fragment in ftMatches)
                            {
                                // Each fragment starts where the previous one ended, and its
                                // rectangle narrows so the ellipsis still clips at the cell edge.
                                Rectangle r = new Rectangle(cellRect.X + totalWidth, cellRect.Y, cellRect.Width - totalWidth, cellRect.Height);
                                // Every fragment after the first is drawn with an "&" in front of
                                // it. The first one also gets it when the text began with the
                                // marker, since that leading marker was removed by the split.
                                string drawString = (i > 0 || data.ToString().StartsWith(@"\u")) ? "&" + fragment : fragment;
                                TextRenderer.DrawText(dc, drawString, theFont, r, fontColour, formatFlags);                
                                
                                // We don't need to do a full recalculation here for every fragment
                                totalWidth += TextRenderer.MeasureText(fragment, theFont).Width - delimiterWidth;
                                i++;
                            }
                        } 
                        else
                        {
                            // Falls through to this when node isn't highlightable
                            TextRenderer.DrawText(dc, data.ToString(), theFont, cellRect, fontColour, formatFlags);                         
                        }                       
                    }
                    else if (node is IPurifierTreeNode && (node as IPurifierTreeNode).IsCheckBoxNode)
                    {
                        // Do special drawing for this node - painting checkbox, because it has custom behaviour it does not seem appropriate to add this to the node class

                        // shift the text accross to once a checkbox appears
                        int xpos = cellRect.Left;
                        // The checkbox sits 2 pixels below the top of the cell, and the text
                        // rectangle moves right by 12 pixels to clear the box.
                        int ypos = cellRect.Top + 2;
                        (node as IPurifierTreeWinFormsCheckBoxNode).CheckBoxLeftPosition = xpos;
                        cellRect.X += 12;
                        cellRect.Width -= 12;

                        System.Windows.Forms.TextFormatFlags textFormatting = System.Windows.Forms.TextFormatFlags.EndEllipsis | format.GetFormattingFlags();
                        CheckBox cb = (node as IPurifierTreeWinFormsCheckBoxNode).CheckBox;
                        // The label always comes from column 0, whichever column is being painted.
                        string st = node[0].ToString();

                        CheckBoxRenderer.DrawCheckBox(dc, new System.Drawing.Point(xpos, ypos), cellRect, st, m_owner.Font, textFormatting, false, cb.Checked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal);
                    }
                    else
                    {
                        base.PaintCell(dc, cellRect, node, column, format, data);
                    }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so one bad cell never breaks painting of the
                // rest of the tree.
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.gui);
            }


        }
        #endregion cells and text painting

        #region node backgrounds
        /// <summary>
        /// Overrides base class for adding highlights to the background of nodes.
        /// </summary>
        public override void DrawSelectionBackground(Graphics dc, Rectangle nodeRect, Node node)
        {
            try
            {
                // A node is highlighted when it is selected or focused. Otherwise it can still be
                // highlighted through the related-node rules in highlightNode.
                bool hightlight = m_owner.NodesSelection.Contains(node) || m_owner.FocusedNode == node;

                // Extra highlight code for peak list trees, highlight all nodes pertaining to the scans of the nodes(s) selected directly
                // also highlight the Merged Search link (parent) node if results have been loaded into the purifier from the Searching Subsystem
                if (!hightlight && base.m_owner is PurifierTree)
                {
                    hightlight = highlightNode(node);
                }

                if (hightlight)
                {
                    // No visual style, use a simple background highlight
                    if (!Application.RenderWithVisualStyles)
                        dc.FillRectangle(SystemBrushes.FromSystemColor(SystemColors.Highlight), nodeRect);
                    else
                    {
                        // Use visual styles for highlight
                        VisualStyleItemBackground.Style style = VisualStyleItemBackground.Style.Active;

                        // When the tree has no focus, the inactive style is used, drawn in the
                        // grey set just below.
                        if (!m_owner.Focused)
                        {
                            style = VisualStyleItemBackground.Style.Inactive;
                        }

                        VisualStyleItemBackground bg = new VisualStyleItemBackground(style)
                        {
                            // Highlight colours [from PurifierDisplay -> MS2AnnotationListWinForms settings]
                            InactiveSelected = Color.FromArgb(150, 150, 150),
                            ActiveSelected = SystemColors.Highlight
                        };

                        bg.DrawBackground(base.m_owner, dc, nodeRect);
                    }
                }

                // Add Box to the Selected node
                if (m_owner.Focused)
                {
                    // Only drawn when the tree has focus since that's the behaviour with tree lists.
                    // Draw if this node is the selected one
                    if (base.m_owner.FocusedNode == node)
                    {
                        // Adds a pixel of height and then insets by 1, so the focus rectangle sits
                        // just inside the row.
                        nodeRect.Height += 1;
                        nodeRect.Inflate(-1, -1);
                        ControlPaint.DrawFocusRectangle(dc, nodeRect);
                    }
                }
            }
            catch (Exception e)
            {
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.gui);
            }
        }
        #endregion node backgrounds


        #region Glyph Button Painting
        /// <summary>
        /// Overrides the base class to draw simple expansion buttons when visual styles are not supported.
        /// </summary>
        public override void PaintCellPlusMinus(Graphics dc, Rectangle glyphRect, Node node)
        {
            // Draw a plain box glyph when visual styles are not supported.
            if (!System.Windows.Forms.VisualStyles.VisualStyleRenderer.IsSupported)
            {
                // This pen is created on every paint and is never disposed here.
                Pen blackLinePen = new Pen(Color.FromArgb(255, 0, 0, 0), 1);
                Pen windowOutlinePen = Pens.DarkGray;
                Brush windowFillBrush = Brushes.LightGray;

                // The box is centred in the glyph area at half its size. Example: a 16 by 16 glyph
                // gives a box 9 wide and 8 high, offset by 4 on each axis.
                Point pt = new Point(glyphRect.Width / 4 + glyphRect.X, glyphRect.Height / 4 + glyphRect.Y);
                Rectangle rcBox = new Rectangle(pt, new Size(1 + glyphRect.Width / 2, glyphRect.Height / 2));

                dc.FillRectangle(windowFillBrush, rcBox);
                dc.DrawRectangle(windowOutlinePen, rcBox);
                dc.DrawLine(blackLinePen, new Point(pt.X + 2, pt.Y + rcBox.Height / 2),
                                                new Point(pt.X - 2 + rcBox.Width, pt.Y + rcBox.Height / 2));
                // The vertical stroke turns the minus sign into a plus sign, so it is drawn only
                // for collapsed nodes.
                if (!node.Expanded)
                {
                    int middleX = pt.X + rcBox.Width / 2;
                    dc.DrawLine(blackLinePen, new Point(middleX, pt.Y + 2),
                                                new Point(middleX, pt.Y + rcBox.Height - 2));
                }
            }
            else
            {
                base.PaintCellPlusMinus(dc, glyphRect, node);
            }
        }
        #endregion Glyph Button Painting

        #region Private Cell Painting Methods
        /// <summary>
        /// Work out if a node is an interesting one to highlight based on the current nodes user selection
        /// </summary>
        private bool highlightNode(Node node)
        {
            // Extra highlight code for peak list trees, highlight all nodes pertaining to the scans of the nodes(s) selected directly
            // also highlight the Merged Search link (parent) node if results have been loaded into the purifier from the Searching Subsystem

            if (node is IPurifierTreeNode)
            {
                // Node where we check for interest
                Node n = node;

                // User's selected node (might be a search result or multiple spectra)
                Node n2 = m_owner.NodesSelection.Count > 0 ? m_owner.NodesSelection[0] : m_owner.FocusedNode;
                if (n2 != null
                    && m_owner is PurifierPeakListTree
                    && n2 is PeakListTreeScanNode
                    && n is PeakListTreeScanNode
                    && ((PeakListTreeScanNode)n2).Scan == (n as PeakListTreeScanNode).Scan)
                {
                    return true;
                }
                else if (n is PurifierSearchResultNode && (n as PurifierSearchResultNode).PurifierSearchResult != null)
                {
                    return (n as PurifierSearchResultNode).PurifierSearchResult == (n as PurifierSearchResultNode).PurifierSearchResult.ProjectManager.LoadedSearch;
                }
            }

            return false;
        }

        /// <summary>
        /// Adjust the rectangle by the given padding
        /// </summary>
        private static Rectangle adjustRectangle(Rectangle r, Padding padding)
        {
            // Padding shrinks the rectangle from all four sides. Example: padding of 2 on the left
            // and right turns a width of 100 into 96, starting at X + 2.
            r.X += padding.Left;
            r.Width -= padding.Left + padding.Right;
            r.Y += padding.Top;
            r.Height -= padding.Top + padding.Bottom;
            return r;
        }
        #endregion Private Cell Painting Methods
    }
}
