/*
 * Holds one marker's MoverZ value, charge, label and tooltip text, visibility, decimal count and
 * bar and shape drawing settings. SetMassMarkOptions loads the drawing settings from a
 * MassMarkLayout, so one layout can be applied to many markers.
 */
using quasanix.purifier_api.distillerdata;

namespace quasanix.purifier_api.Rover
{
    public class MassMark
    {
        public double MoverZ { get; set; }

        public int Charge { get; set; }

        public virtual string Label { get; set; }

        public virtual string Tooltip { get; set; }

        public bool Show { get; set; }

        public int NumDecimals { get; set; }

        public int Bar { get; set; }

        public int BarColour { get; set; }

        public int HeightBar { get; set; }

        public int HeightModeBar { get; set; }

        public int HeightModeShape { get; set; }

        public int HeightShape { get; set; }

        public int Orientation { get; set; }

        public int Shape { get; set; }

        public int ShapeColour { get; set; }

        public MassMark() { }

        /// <summary>
        /// Copies the nine bar, shape and orientation settings, whose names differ in word order
        /// (BarHeight goes to HeightBar). MoverZ, Charge, Label, Tooltip, Show and NumDecimals keep
        /// their current values.
        /// </summary>
        public void SetMassMarkOptions(MassMarkLayout mopt)
        {
            Bar = mopt.Bar;
            BarColour = mopt.BarColour;
            HeightBar = mopt.BarHeight;
            HeightModeBar = mopt.BarHeightMode;
            HeightModeShape = mopt.ShapeHeightMode;
            HeightShape = mopt.ShapeHeight;
            Orientation = mopt.Orientation;
            Shape = mopt.Shape;
            ShapeColour = mopt.ShapeColour;
        }
    }
}
