/*
 * Draws a preview of a MassMarkLayout on canvas_: a vertical bar rising from the bottom, a mark
 * shape at its top and sample text above that. Assigning MassMarkLayout moves the PropertyChanged
 * subscription to the new object and redraws, and every later notification from it triggers a full
 * redraw. The bar Line is kept and reused between draws, while the mark and text are replaced each
 * time. Positions come from the control's Width and Height properties.
 */
namespace quasanix.purifier.gui.Dialogs
{
    using quasanix.purifier.gui.Lib;
    using quasanix.purifier.gui.Utilities;
    using quasanix.purifier_api.distillerdata;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Interaction logic for MassMarkLayoutRenderer.xaml
    /// </summary>
    public partial class MassMarkLayoutRenderer : UserControl
    {
        MassMarkLayout mmLayout_;
        Line line_;
        MassMarkShape mark_;
        TestTextShape text_;

        public MassMarkLayout MassMarkLayout
        {
            get { return mmLayout_; }
            set
            {
                // The handler is detached from the previous layout before attaching to the new
                // one, so an old layout no longer redraws this control; assigning the same layout
                // again still redraws.
                if (mmLayout_ != value)
                {
                    if (mmLayout_ != null)
                        this.mmLayout_.PropertyChanged -= mmLayout__PropertyChanged;

                    mmLayout_ = value;

                    mmLayout_.PropertyChanged += mmLayout__PropertyChanged;
                }
                drawMassMarkLayout();
            }
        }

        void drawMassMarkLayout()
        {
            var w = this.Width;
            var h = this.Height;

            // The line is null on the first draw, and also after a NO_BARS draw removed it, so it
            // is recreated here.
            if (line_ == null)
            {
                line_ = new Line();
                canvas_.Children.Add(line_);
            }

            // Vertical text needs more room above the bar, so the bar top sits at half the height
            // instead of a third; with h = 90 the bar runs from y = 89 up to 45 for vertical text
            // or up to 30 for horizontal text.
            var paddingDenominator = MassMarkLayout.TextOrientation == MassMarkLayout.MassMarkOrientation_e.LAYOUT_VERTICAL ?
                2 : 3;
            line_.X1 = w / 2;
            line_.X2 = w / 2;
            line_.Y1 = h - 1;
            line_.Y2 = h / paddingDenominator;
            line_.Stroke = new SolidColorBrush(MassMarkLayout.GetBarColour().ToMediaColour());

            // Dash values are multiples of the stroke thickness: { 8, 2, 2, 2 } is an 8 dash, 2
            // gap, 2 dot, 2 gap, repeated.
            switch (mmLayout_.BarPattern)
            {
                case MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_DASH_DOT:
                    line_.StrokeDashArray = new DoubleCollection(new double[] { 8, 2 });
                    break;
                case MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_DASH_DOT_DOT:
                    line_.StrokeDashArray = new DoubleCollection(new double[] { 8, 2, 2, 2 });
                    break;
                case MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_DASH_DOT_DOT_DOT:
                    line_.StrokeDashArray = new DoubleCollection(new double[] { 8, 2, 2, 2, 2, 2 });
                    break;
                case MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_DOT:
                    line_.StrokeDashArray = new DoubleCollection(new double[] { 2, 2 });
                    break;
                case MassMarkLayout.MassMarkBars_e.LAYOUT_NO_BARS:
                    // Nulling the field makes the next draw build a fresh line.
                    canvas_.Children.Remove(line_);
                    line_ = null;
                    break;
                case MassMarkLayout.MassMarkBars_e.LAYOUT_BAR_SOLID:
                    // The line is reused, so a dash array left by an earlier pattern must be
                    // cleared for a solid bar.
                    if (line_.StrokeDashArray != null && line_.StrokeDashArray.Count > 0)
                        line_.StrokeDashArray.Clear();
                    break;
            }

            if (mark_ != null && canvas_.Children.Contains(mark_))
                canvas_.Children.Remove(mark_);

            // A new shape is built on each draw because MarkType can only be set in the
            // constructor.
            mark_ = new MassMarkShape(mmLayout_.MassMarkShape);

            // The 10 by 10 mark is centred on the bar horizontally and rests its bottom edge on
            // the bar top.
            mark_.X = w / 2 - 5;
            mark_.Y = h / paddingDenominator - 10;
            mark_.Width = 10;
            mark_.Height = 10;
            mark_.Stroke = new SolidColorBrush(MassMarkLayout.GetShapeColour().ToMediaColour());
            canvas_.Children.Add(mark_);

            if (text_ != null && canvas_.Children.Contains(text_))
                canvas_.Children.Remove(text_);

            text_ = new TestTextShape();
            text_.X = w / 2;
            // Text sits 2.25 mark heights, 22.5 units, above the bar top, leaving a gap above the
            // mark.
            text_.Y = h / paddingDenominator - 2.25 * mark_.Height;
            text_.Stroke = new SolidColorBrush(Colors.Black);
            text_.Orientation = MassMarkLayout.TextOrientation;
            canvas_.Children.Add(text_);
        }

        private void mmLayout__PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            drawMassMarkLayout();
        }

        public MassMarkLayoutRenderer()
        {
            InitializeComponent();
        }
    }
}
