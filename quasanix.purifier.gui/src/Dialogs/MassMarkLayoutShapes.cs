/*
 * Two Shape subclasses draw themselves in OnRender instead of through geometry, so
 * DefiningGeometry is empty and the Stroke brush is used directly. X and Y are plain properties,
 * so changing them does not re-render; the renderer creates new instances instead.
 */
namespace quasanix.purifier.gui.Dialogs
{
    using quasanix.purifier_api.distillerdata;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class MassMarkShape : Shape
    {
        internal MassMarkLayout.MassMarkShape_e MarkType { get; private set; }

        public double X { get; set; }
        public double Y { get; set; }

        protected override Geometry DefiningGeometry
        {
            get { return Geometry.Empty; }
        }

        public MassMarkShape(MassMarkLayout.MassMarkShape_e type)
        {
            MarkType = type;
        }

        /// <summary>
        /// Rectangle and circle pass Stroke as the fill brush with no pen, so they are drawn
        /// filled; X is two one-unit diagonals; NONE or any other value draws nothing.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            switch (MarkType)
            {
                case MassMarkLayout.MassMarkShape_e.LAYOUT_SHAPE_RECTANGLE:
                    drawingContext.DrawRectangle(Stroke, null, new Rect(X, Y, Width, Height));
                    break;
                case MassMarkLayout.MassMarkShape_e.LAYOUT_SHAPE_CIRCLE:
                    drawingContext.DrawEllipse(Stroke, null, new Point(X + Width / 2, Y + Height / 2), Width / 2, Height / 2);
                    break;
                case MassMarkLayout.MassMarkShape_e.LAYOUT_SHAPE_X:
                    drawingContext.DrawLine(new Pen(Stroke, 1), new Point(X, Y), new Point(X + Width, Y + Height));
                    drawingContext.DrawLine(new Pen(Stroke, 1), new Point(X, Y + Height), new Point(X + Width, Y));
                    break;
            }
        }
    }

    public class TestTextShape : Shape
    {
        public double X { get; set; }
        public double Y { get; set; }
        public MassMarkLayout.MassMarkOrientation_e Orientation { get; set; }

        protected override Geometry DefiningGeometry
        {
            get { return Geometry.Empty; }
        }

        /// <summary>
        /// Draws the word "Test" in 12-point Arial with the Stroke brush, centred horizontally on X
        /// with its top at Y when horizontal.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var formattedText = new FormattedText("Test",
                            System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
                            new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), 12, Stroke);

            if (Orientation == MassMarkLayout.MassMarkOrientation_e.LAYOUT_VERTICAL)
            {
                // A 270-degree rotation maps a drawing point (px, py) to screen (py, -px) and runs
                // the text upward.
                var rt = new RotateTransform();
                rt.Angle = 270;
                drawingContext.PushTransform(rt); //This seems to ignore any padding to check height of object so draw 10 more for safety.

                // Traced through the rotation, the text spans screen x from X minus half the text
                // height to X plus half, centring it on X, and runs upward from y = Y + textWidth
                // - 10 to y = Y - 10.
                drawingContext.DrawText(formattedText, new Point(-((Y + (formattedText.Width) - 10)), X - (formattedText.Height / 2)));
                drawingContext.Pop();
            }
            else
                drawingContext.DrawText(formattedText, new Point(X - (formattedText.Width / 2), Y));
        }
    }
}
