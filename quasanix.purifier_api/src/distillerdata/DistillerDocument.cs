using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Represents an item in Distiller.
    /// </summary>
    public class DistillerDocument
    {
        /// <summary>
        /// Gets or sets the item tree.
        /// </summary>
        /// <value>The item tree.</value>
        public int ItemTree { get; set; }

        /// <summary>
        /// Gets or sets the index of the selected tree.
        /// </summary>
        /// <value>The index of the selected tree.</value>
        public int CurrentTree { get; set; }

        /// <summary>
        /// Gets or sets the path to the item to be opened in Distiller.
        /// </summary>
        /// <value>The item path.</value>
        public string ItemPath { get; set; }

        /// <summary>
        /// Gets or sets the quantitation match.
        /// </summary>
        /// <value>The quantitation match.</value>
        public string QuantMatch { get; set; }

        /// <summary>
        /// Gets or sets the quantitation match charge.
        /// </summary>
        /// <value>The quantitation match charge.</value>
        public int QuantMatchCharge { get; set; }

        /// <summary>
        /// Gets or sets the window positions.
        /// </summary>
        /// <value>The windows.</value>
        List<WinPos> Windows { get; set; }

        /// <summary>
        /// Distiller window / view constants.
        /// </summary>
        /// <remarks>It is important not to change any of the values.</remarks>
        public enum ROVERVIEWS_e
        {
            /// <summary>
            /// No view.
            /// </summary>
            ROVERVIEW_NONE = -1,
            /// <summary>
            /// Scan view.
            /// </summary>
            ROVERVIEW_SCAN,
            /// <summary>
            /// TIC view.
            /// </summary>
            ROVERVIEW_TIC,
            /// <summary>
            /// Peak view.
            /// </summary>
            ROVERVIEW_PEAK,
            /// <summary>
            /// Digest view.
            /// </summary>
            ROVERVIEW_DIGEST,
            /// <summary>
            /// Fragment view.
            /// </summary>
            ROVERVIEW_FRAGMENT,
            /// <summary>
            /// Denovo view.
            /// </summary>
            ROVERVIEW_DENOVO,
            /// <summary>
            /// Quantitation report view.
            /// </summary>
            ROVERVIEW_QUANTREPORT,

            /// <summary>
            /// Sequence tag table view.
            /// </summary>
            ROVERVIEW_SEQUENCETAGTABLE,

            /// <summary>
            /// The last id.
            /// </summary>
            ROVERVIEW_MAX,
            // The desktop program's names for the same views.
            ALLROVIEWS_NOT_VALID = ROVERVIEW_NONE,
            SCAN = ROVERVIEW_SCAN, MSCANDATAVIEW = ROVERVIEW_SCAN, SCAN_ROVERVIEW = ROVERVIEW_SCAN, ROV_RAWSCAN = ROVERVIEW_SCAN,
            TIC = ROVERVIEW_TIC, TICVIEW = ROVERVIEW_TIC, TIC_ROVERVIEW = ROVERVIEW_TIC, ROV_TICSCAN = ROVERVIEW_TIC,
            PEAKLISTVIEW = ROVERVIEW_PEAK, MSMS_ROVERVIEW = ROVERVIEW_PEAK,
            ROV_DIGESTTABLE = ROVERVIEW_DIGEST, PROTEIN_ROVERVIEW = ROVERVIEW_DIGEST,
            FRAGMENTS_ROVERVIEW = ROVERVIEW_FRAGMENT,
            // Views the desktop program names but has no pane for (after ROVERVIEW_MAX, so no position is kept).
            HTMLVIEW = ROVERVIEW_MAX + 1,
            OMSSAVIEW,
            BATCHTAGVIEW,
            COMPLEXHISTOGRAMVIEW,
            STARTMENU
        };

        /// <summary>
        /// Constructor.
        /// </summary>
        public DistillerDocument()
        {
            Windows = new List<WinPos>();

            // One window entry is made for each view from 0 up to, but not including,
            // ROVERVIEW_MAX. ROVERVIEW_NONE (-1) gets none.
            for(int i = 0; i < (int)ROVERVIEWS_e.ROVERVIEW_MAX; ++i)
            {
                WinPos win = new WinPos();
                win.ViewID = (ROVERVIEWS_e)i;
                Windows.Add(win);
            }
        }

        /// <summary>
        /// Gets the window position for the specified view.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns>The window position.</returns>
        public WinPos GetWinPos(ROVERVIEWS_e view)
        {
            // If no window exists for the view, one is added, so this method never returns null
            // and may enlarge the list.
            WinPos pos = Windows.Where(w => w.ViewID == view).FirstOrDefault();

            if(pos == null)
            {
                pos = new WinPos();
                pos.ViewID = view;
                Windows.Add(pos);
            }

            return pos;
        }

        /// <summary>
        /// Writes this document to the XML element for exporting.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="parent">The parent element to add this document to.</param>
        internal void ToXML(XmlDocument doc, XmlElement parent)
        {
            XmlElement e = doc.CreateElement("document", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
            parent.AppendChild(e);

            e.SetAttribute("CurrentTree", "" + CurrentTree);
            // The item path is escaped before it is written, and ParseXML unescapes it on the way
            // back.
            e.SetAttribute("ItemPath", ItemPath.RoverURLEscape());
            e.SetAttribute("ItemTree", "" + ItemTree);
            // The quant match attributes are left out when they are empty or zero. On parsing, a
            // missing charge reads back as 0.
            if(!QuantMatch.IsNullOrWhiteSpace())
            {
                e.SetAttribute("quantMatch", QuantMatch.RoverURLEscape());
            }
            if(QuantMatchCharge != 0)
            {
                e.SetAttribute("quantMatch_charge", "" + QuantMatchCharge);
            }

            foreach(WinPos win in Windows)
            {
                win.ToXML(doc, e);
            }
        }

        /// <summary>
        /// Initializes the fields of this object from an XML string.
        /// </summary>
        /// <param name="xml">The XML to parse.</param>
        internal void ParseXML(string xml)
        {
            // The window list is emptied, so after parsing it holds only the windows found in the
            // XML. GetWinPos adds any missing view when it is asked for.
            Windows.Clear();

            if(!string.IsNullOrWhiteSpace(xml))
            {
                using(XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    if(reader.ReadToFollowing("document"))
                    {
                        // A missing tree attribute keeps the current value, unlike the quant
                        // charge, which falls back to 0.
                        ItemTree = reader.GetAttribute("ItemTree").ToInt(ItemTree);
                        CurrentTree = reader.GetAttribute("CurrentTree").ToInt(CurrentTree);
                        ItemPath = reader.GetAttribute("ItemPath").RoverURLUnescape();
                        QuantMatch = reader.GetAttribute("quantMatch").RoverURLUnescape();
                        QuantMatchCharge = reader.GetAttribute("quantMatch_charge").ToInt(0);

                        // The descendant search lets the loop find windows nested below the
                        // reader's current position when the forward search fails.
                        while(reader.ReadToFollowing("window") || reader.ReadToDescendant("window"))
                        {
                            WinPos pos = new WinPos();
                            // A missing viewID becomes 0, which is the scan view, so it can
                            // produce duplicate scan entries.
                            pos.ViewID = (ROVERVIEWS_e)reader.GetAttribute("viewID").ToInt(0);
                            pos.Top = reader.GetAttribute("top").ToInt(0);
                            pos.Bottom = reader.GetAttribute("bottom").ToInt(0);
                            pos.Left = reader.GetAttribute("left").ToInt(0);
                            pos.Right = reader.GetAttribute("right").ToInt(0);

                            Windows.Add(pos);
                        }
                    }
                }
            }
        }
    }
}
