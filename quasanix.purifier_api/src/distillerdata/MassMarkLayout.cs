using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Class MassMarkLayout.
    /// </summary>
    public class MassMarkLayout : INotifyPropertyChanged
    {
        private int orientation_ = 0;
        private int barheight_;
        private int shapeheight_;
        private int shapecolour_ = 0;
        private int bar_;
        private int barheightmode_ = 0;
        private int barcolour_ = 0;
        private int shape_;
        private int shapeheightmode_ = 0;

        /// <summary>
        /// Gets the orientation.
        /// </summary>
        /// <value>The orientation.</value>
        public int Orientation {
            // Orientation is stored as a raw int; TextOrientation is its enum view, so both names
            // are notified together.
            get { return orientation_; }
            set {
                if (orientation_ != value) {
                    orientation_ = value;
                    RaisePropertyChanged("Orientation");
                    RaisePropertyChanged("TextOrientation");
                }
            }
        }
        /// <summary>
        /// Gets the BarHeight.
        /// </summary>
        /// <value>The height of the bar.</value>
        public int BarHeight {
            get { return barheight_; }
            set {
                if (barheight_ != value) {
                    barheight_ = value;
                    RaisePropertyChanged("BarHeight");
                }
            }
        }
        /// <summary>
        /// Gets the ShapeHeight.
        /// </summary>
        /// <value>The height of the shape.</value>
        public int ShapeHeight {
            get { return shapeheight_; }
            set {
                if (shapeheight_ != value) {
                    shapeheight_ = value;
                    RaisePropertyChanged("ShapeHeight");
                }
            }
        }
        /// <summary>
        /// Gets the shape colour.
        /// </summary>
        /// <value>The shape colour.</value>
        public int ShapeColour {
            get { return shapecolour_; }
            set {
                if (shapecolour_ != value) {
                    shapecolour_ = value;
                    RaisePropertyChanged("ShapeColour");
                }
            }
        }

        /// <summary>
        /// Gets the bar.
        /// </summary>
        /// <value>The bar.</value>
        public int Bar {
            get { return bar_; }
            set {
                if (bar_ != value) {
                    bar_ = value;
                    RaisePropertyChanged("Bar");
                    // BarPattern is computed from Bar, so both are notified.
                    RaisePropertyChanged("BarPattern");
                }
            }
        }
        /// <summary>
        /// Gets the height of the bar.
        /// </summary>
        /// <value>The height of the bar.</value>
        public int BarHeightMode {
            get { return barheightmode_; }
            set {
                if (barheightmode_ != value) {
                    barheightmode_ = value;
                    RaisePropertyChanged("BarHeightMode");
                }
            }
        }
        /// <summary>
        /// Gets the bar colour.
        /// </summary>
        /// <value>The bar colour.</value>
        public int BarColour {
            get { return barcolour_; }
            set {
                if (barcolour_ != value) {
                    barcolour_ = value;
                    RaisePropertyChanged("BarColour");
                }
            }
        }
        /// <summary>
        /// Gets the shape.
        /// </summary>
        /// <value>The shape.</value>
        public int Shape {
            get { return shape_; }
            set {
                if (shape_ != value) {
                    shape_ = value;
                    RaisePropertyChanged("Shape");
                    // MassMarkShape is computed from Shape, so both are notified.
                    RaisePropertyChanged("MassMarkShape");
                }
            }
        }
        /// <summary>
        /// Gets the height of the shape.
        /// </summary>
        /// <value>The height of the shape.</value>
        public int ShapeHeightMode
        {
            get { return shapeheightmode_; }
            set
            {
                if (shapeheightmode_ != value)
                {
                    shapeheightmode_ = value;
                    RaisePropertyChanged("ShapeHeightMode");
                }
            }
        }

        /// <summary>
        /// Enum for which bars should be shown.
        /// </summary>
        public enum MassMarkBars_e : int
        {
            None = 0,
            Solid = 1,
            Dash = 2,
            Dot = 3,
            DashDot = 4,
            DashDotDot = 5,
            // The desktop program's names for the same patterns (the layout renderer draws LAYOUT_BAR_DASH_DOT as a plain dash).
            BARS_NONE = None, BARS_SOLID = Solid, BARS_DASH = Dash, BARS_DOT = Dot, BARS_DASH_DOT = DashDot, BARS_DASH_DOT_DOT = DashDotDot,
            LAYOUT_NO_BARS = None, LAYOUT_BAR_SOLID = Solid, LAYOUT_BAR_DOT = Dot, LAYOUT_BAR_DASH_DOT = Dash,
            LAYOUT_BAR_DASH_DOT_DOT = DashDot, LAYOUT_BAR_DASH_DOT_DOT_DOT = DashDotDot
        }
        /// <summary>
        /// Gets the bar pattern.
        /// </summary>
        /// <value>The bar pattern.</value>
        public MassMarkBars_e BarPattern {
            get { return (MassMarkBars_e)this.Bar; }
            set { this.Bar = (int)value; }
        }

        /// <summary>
        /// Enum for what the shape should be
        /// </summary>
        public enum MassMarkShape_e {
            None,
            Box,
            Cross,
            Circle,
            BOX = Box, CROSS = Cross, CIRCLE = Circle,
            LAYOUT_SHAPE_NONE = None, LAYOUT_SHAPE_RECTANGLE = Box, LAYOUT_SHAPE_X = Cross, LAYOUT_SHAPE_CIRCLE = Circle
        }
        /// <summary>
        /// Gets the mass mark shape.
        /// </summary>
        /// <value>The mass mark shape.</value>
        public MassMarkShape_e MassMarkShape {
            get { return (MassMarkShape_e)this.Shape; }
            set { this.Shape = (int)value; }
        }

        /// <summary>
        /// Enum for the text orientation
        /// </summary>
        public enum MassMarkOrientation_e {
            Horizontal=0,
            Veritical=1,
            LAYOUT_HORIZONTAL = Horizontal, LAYOUT_VERTICAL = Veritical
        }
        /// <summary>
        /// Gets the text orientation.
        /// </summary>
        /// <value>The text orientation.</value>
        public MassMarkOrientation_e TextOrientation {
            get { return (MassMarkOrientation_e)this.Orientation; }
            set { this.Orientation = (int)value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MassMarkLayout"/> class.
        /// </summary>
        public MassMarkLayout() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MassMarkLayout"/> class.
        /// </summary>
        /// <param name="old">The old.</param>
        public MassMarkLayout(MassMarkLayout old) {
            CopyFrom(old);
        }

        /// <summary>
        /// Copies from.
        /// </summary>
        /// <param name="source">The source.</param>
        public void CopyFrom(MassMarkLayout source) {
            this.Bar = source.Bar;
            this.BarColour = source.BarColour;
            this.BarHeight = source.BarHeight;
            this.BarHeightMode = source.BarHeightMode;
            this.BarPattern = source.BarPattern;
            this.MassMarkShape = source.MassMarkShape;
            this.Orientation = source.Orientation;
            this.Shape = source.Shape;
            this.ShapeColour = source.ShapeColour;
            this.ShapeHeight = source.ShapeHeight;
            this.ShapeHeightMode = source.ShapeHeightMode;
            this.TextOrientation = source.TextOrientation;
        }

        /// <summary>
        /// To XML.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="xmlSchemaString">The XML schema string.</param>
        internal void ToXML(XmlDocument doc, XmlElement parent, string xmlSchemaString = "http://www.quasanix.com/xmlns/schema/distiller_preferences_1") {
            // The attributes are spelled ShapeColor and BarColor, not ShapeColour and BarColour.
            // ParseXML must read the same spellings.
            XmlElement layout = doc.CreateElement("MMLayout", xmlSchemaString);
            layout.SetAttribute("Orientation", Orientation.ToString());
            layout.SetAttribute("BarHeight", BarHeight.ToString());
            layout.SetAttribute("ShapeHeight", ShapeHeight.ToString());
            layout.SetAttribute("ShapeColor", ShapeColour.ToString());
            layout.SetAttribute("Bar", Bar.ToString());
            layout.SetAttribute("BarHeightMode", BarHeightMode.ToString());
            layout.SetAttribute("BarColor", BarColour.ToString());
            layout.SetAttribute("Shape", Shape.ToString());
            layout.SetAttribute("ShapeHeightMode", ShapeHeightMode.ToString());
            parent.AppendChild(layout);
        }

        /// <summary>
        /// Parses the XML.
        /// </summary>
        /// <param name="xml">The XML.</param>
        internal void ParseXML(string xml) {
            if (!string.IsNullOrWhiteSpace(xml)) {
                using (var reader = XmlReader.Create(new System.IO.StringReader(xml))) {
                    // Only the first MMLayout element is read. Attributes that are missing or not
                    // numbers leave the current values as they are, so this merges rather than
                    // resets.
                    if (reader.ReadToFollowing("MMLayout")) {
                        int temp;
                        if (int.TryParse(reader.GetAttribute("Orientation"), out temp))
                            Orientation = temp;
                        if (int.TryParse(reader.GetAttribute("BarHeight"), out temp))
                            BarHeight = temp;
                        if (int.TryParse(reader.GetAttribute("ShapeHeight"), out temp))
                            ShapeHeight = temp;
                        if (int.TryParse(reader.GetAttribute("ShapeColor"), out temp))
                            ShapeColour = temp;
                        if (int.TryParse(reader.GetAttribute("BarHeightMode"), out temp))
                            BarHeightMode = temp;
                        if (int.TryParse(reader.GetAttribute("BarColor"), out temp))
                            BarColour = temp;
                        if (int.TryParse(reader.GetAttribute("Shape"), out temp))
                            Shape = temp;
                        if (int.TryParse(reader.GetAttribute("Bar"), out temp))
                            Bar = temp;
                        if (int.TryParse(reader.GetAttribute("ShapeHeightMode"), out temp))
                            ShapeHeightMode = temp;
                    }
                }
            }
        }

        /// <summary>
        /// The property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="property">The property.</param>
        private void RaisePropertyChanged([CallerMemberName] string property = "") {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

    }
}
