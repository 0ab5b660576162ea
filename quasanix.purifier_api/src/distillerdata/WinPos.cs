using System.Xml;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Represents a window position on the screen.
    /// </summary>
    public class WinPos
    {
        /// <summary>
        /// Gets or sets the window view identifier.  For example, the denovo view.
        /// </summary>
        /// <value>The window identifier.</value>
        public DistillerDocument.ROVERVIEWS_e ViewID { get; set; }

        /// <summary>
        /// Gets or sets the top of the window.
        /// </summary>
        /// <value>The top window.</value>
        public int Top { get; set; }

        /// <summary>
        /// Gets or sets the bottom of the window.
        /// </summary>
        /// <value>The bottom of the window.</value>
        public int Bottom { get; set; }

        /// <summary>
        /// Gets or sets the left side of the window.
        /// </summary>
        /// <value>The left side of the window.</value>
        public int Left { get; set; }

        /// <summary>
        /// Gets or sets the right side of the window.
        /// </summary>
        /// <value>The right side of the window.</value>
        public int Right { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has any values set.
        /// </summary>
        /// <value><c>true</c> if this instance is set; otherwise, <c>false</c>.</value>
        public bool IsSet { get { return Top > 0 || Bottom > 0 || Left > 0 || Right > 0; } }

        /// <summary>
        /// Converts this window position to an XML element for inclusing in a distiller.xml file.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="parent">The parent.</param>
        internal void ToXML(XmlDocument doc, XmlElement parent)
        {
            // Attributes are written in alphabetical order. ParseXML reads them by name, so the
            // order has no effect on reading.
            XmlElement node = doc.CreateElement("window", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
            node.SetAttribute("bottom", "" + Bottom);
            node.SetAttribute("left", "" + Left);
            node.SetAttribute("right", "" + Right);
            node.SetAttribute("top", "" + Top);
            node.SetAttribute("viewID", "" + (int)ViewID);
            parent.AppendChild(node);
        }
    }
}
