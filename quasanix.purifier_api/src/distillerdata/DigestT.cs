using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Protein;
using PurifierApiExtensionMethods;
using System.IO;
using System.Xml;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Represents a Distiller digest.
    /// </summary>
    public class DigestT
    {
        private bool show_ = false;

        /// <summary>
        /// Gets or sets the search options for the digest.
        /// </summary>
        /// <value>The options.</value>
        public SearchOptions SearchOptions { get; internal set; }

        /// <summary>
        /// Gets or sets the protein information for the digest.
        /// </summary>
        /// <value>The protein.</value>
        public ProteinT Protein { get; internal set; }

        /// <summary>
        /// Gets or sets the name of the digest.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the color of the line.
        /// </summary>
        /// <value>The color of the line.</value>
        public int LineColour { get; set; }

        /// <summary>
        /// Gets or sets the color of the peak.
        /// </summary>
        /// <value>The color of the peak.</value>
        public int PeakColour { get; set; }

        /// <summary>
        /// Gets or sets the charge(s).
        /// </summary>
        /// <value>The charge.</value>
        public string Charge { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show this digest in Distiller.
        /// </summary>
        /// <value><c>true</c> if show; otherwise, <c>false</c>.</value>
        public bool Show
        {
            get
            {
                // A digest marked for deletion always reads as hidden, whatever its stored flag,
                // so the saved Show attribute is 0 for it.
                return show_ && !Delete;
            }
            set
            {
                if(show_ != value)
                {
                    show_ = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to delete the digest.
        /// </summary>
        /// <value><c>true</c> if delete; otherwise, <c>false</c>.</value>
        public bool Delete
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DigestT()
        {
            SearchOptions = new SearchOptions();
            Protein = new ProteinT("", "", "", "", "");

            // Colours are packed integers: 0x7f7f7f is a mid grey line, and 0x0000ff puts 255 in
            // the lowest byte.
            LineColour = 0x7f7f7f;
            PeakColour = 0x0000ff;
        }

        /// <summary>
        /// Constructor using the existing digest.  Use this constructor
        /// to open a new digest but with the existing digest data.
        /// </summary>
        /// <param name="old">The old.</param>
        public DigestT(DigestT old)
        {
            // The search options and protein are copied into new objects, not shared, so edits to
            // the copy leave the old digest unchanged. Show and Delete are not copied, so both
            // start as false.
            SearchOptions = new SearchOptions(old.SearchOptions);
            Protein = new ProteinT(old.Protein);
            Name = old.Name;
            Charge = old.Charge;
            LineColour = old.LineColour;
            PeakColour = old.PeakColour;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DigestT"/> class.
        /// </summary>
        /// <param name="name">The digest name.</param>
        /// <param name="charge">The charge.</param>
        /// <param name="options">The search options.</param>
        /// <param name="protein">The protein information.</param>
        /// <param name="lineColour">The colour of the line.</param>
        /// <param name="peakColour">The color of the peak.</param>
        public DigestT(string name, string charge, SearchOptions options,
            ProteinT protein, int lineColour = 0x7f7f7f, int peakColour = 0x0000ff)
        {
            SearchOptions = options;
            Protein = protein;
            Name = name;
            Charge = charge;
            LineColour = lineColour;
            PeakColour = peakColour;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DigestT"/> class.
        /// </summary>
        /// <param name="prefs">The initial preferences.</param>
        public DigestT(DigestPreferences prefs)
        {
            // Outside the search toolbox this constructor sets nothing, so SearchOptions and
            // Protein stay null. ToXML allows for that, but CopyFrom would throw.
            if(PurifierApiEnvironment.IsSearchToolbox)
            {
                SearchOptions = new SearchOptions(prefs.SearchOptions);
                Protein = new ProteinT("", "", "", "", "");
                Name = "Digest";
                Charge = prefs.Charges;
                LineColour = prefs.ClrLine;
                PeakColour = prefs.ClrPeak;
            }
        }

        /// <summary>
        /// Copies the specified old values.
        /// </summary>
        /// <param name="old">The old values.</param>
        public void CopyFrom(DigestT old)
        {
            // CopyFrom updates the existing SearchOptions and Protein in place, so both must be
            // non-null on this digest.
            SearchOptions.CopyFrom(old.SearchOptions);
            Protein.CopyFrom(old.Protein);
            Name = old.Name;
            Charge = old.Charge;
            LineColour = old.LineColour;
            PeakColour = old.PeakColour;
        }

        /// <summary>
        /// Parses the XML.
        /// </summary>
        /// <param name="xml">The XML.</param>
        internal void ParseXML(string xml)
        {
            // Fresh objects replace any earlier options and protein before parsing, so nothing
            // from a previous load survives.
            Protein = new ProteinT("", "", "", "", "");
            SearchOptions = new SearchOptions();

            if(!xml.IsNullOrWhiteSpace())
            {
                using(XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    if(reader.ReadToFollowing("Digest"))
                    {
                        Name = reader.GetAttribute("Name");
                        // A missing or unreadable colour becomes 0 here, not the constructor
                        // defaults.
                        LineColour = reader.GetAttribute("LineColor").ToInt(0);
                        PeakColour = reader.GetAttribute("PeakColor").ToInt(0);
                        Charge = reader.GetAttribute("Charge");
                        Show = reader.GetAttribute("Show").ToBool();

                        // The whole Digest element is passed to both parsers, because the search
                        // options and the protein are each read from the same XML fragment.
                        string search = reader.ReadOuterXml();
                        SearchOptions.ParseXML(search);
                        Protein.ParseXML(search);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the digest to an XML element for saving.
        /// </summary>
        /// <remarks>Null search options and a null protein are not saved.</remarks>
        /// <param name="doc">The document.</param>
        /// <param name="parent">The parent element.</param>
        internal void ToXML(XmlDocument doc, XmlElement parent)
        {
            XmlElement node = doc.CreateElement("Digest", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
            parent.AppendChild(node);

            // The search options and protein are written as children before the digest's own
            // attributes are set.
            if(SearchOptions != null)
            {
                SearchOptions.ToXML(doc, node, "http://www.quasanix.com/xmlns/schema/distiller_data_1");
            }

            if(Protein != null)
            {
                Protein.ToXML(doc, node);
            }

            //The main digest XML.
            node.SetAttribute("Name", Name);
            // Colours are written in decimal, so 0x0000ff is saved as "255".
            node.SetAttribute("LineColor", "" + LineColour);
            node.SetAttribute("PeakColor", "" + PeakColour);
            node.SetAttribute("Charge", Charge);
            node.SetAttribute("Show", Show.ToOneOrZero());
        }
    }
}
