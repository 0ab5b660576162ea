using System.IO;
using System.Xml;
using quasanix.purifier_api.internalclasses;


namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Class that represents the disgest preferences.
    /// </summary>
    public class DigestPreferences
    {
        #region Public Properties
        /// <summary>
        /// Basic disgest search options
        /// </summary>
        public SearchOptions SearchOptions { get; set; }

        /// <summary>
        /// This property is actually a string representation of an array of values we use to
        /// look up a mz value in the DigestWorkspace
        /// To help us with the search that happens onClick of a cell we search to see
        /// if the value is 0 then ignore that column
        /// </summary>
        public string Charges { get; set; }

        /// <summary>
        /// Active digest peak color.
        /// </summary>
        public int ClrPeak { get; set; }

        /// <summary>
        /// Active peak line color.
        /// </summary>
        public int ClrLine { get; set; }

        #endregion
        #region Public Constructors
        /// <summary>
        /// Class contructor.
        /// </summary>
        public DigestPreferences()
        {
            SearchOptions = new SearchOptions();
            PurifierSettings settings = PurifierSettings.GetDefaultSettings();
            // Set store the search options parameters
            this.SearchOptions.Enzyme = settings.GetStringValue(PurifierSettings.SettingsNames_e.DigestTabEnzyme);
            this.SearchOptions.TolU = settings.GetStringValue(PurifierSettings.SettingsNames_e.DigestTabTolU);

            double tmpTol;
            if (settings.TryGetDoubleValue(PurifierSettings.SettingsNames_e.DigestTabTol, out tmpTol))
                this.SearchOptions.Tol = tmpTol;

            int tmpMissed;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.DigestTabPFA, out tmpMissed))
                this.SearchOptions.Missed = tmpMissed;

            string tmpMods;
            if (settings.TryGetStringValue(PurifierSettings.SettingsNames_e.DigestTabModifications, out tmpMods))
                this.SearchOptions.AddModifications(tmpMods);

            this.Charges = settings.GetStringValue(PurifierSettings.SettingsNames_e.DigestTabCharges);

            int tmpClrPeak;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.DigestTabClrPeak, out tmpClrPeak))
                this.ClrPeak = tmpClrPeak;

            int tmpClrLine;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.DigestTabClrLine, out tmpClrLine))
                this.ClrLine = tmpClrLine;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="source"></param>
        public DigestPreferences(DigestPreferences source)
        {
            SearchOptions = new SearchOptions();

            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(docNode);

            source.ToXML(doc);
            using (StringWriter sr = new StringWriter())
            {
                doc.Save(sr);
                this.ParseXML(sr.GetStringBuilder().ToString());
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Save the DigestPreferences properties to the xml document
        /// </summary>
        /// <param name="doc">The xml doc where we need to save to.</param>
        /// <param name="preferences">If this node is not null we save the values of 
        /// this object into it.  That is the values are not saved as a new node.</param>
        internal void ToXML(XmlDocument doc, XmlElement preferences = null)
        {
            XmlElement digest_node = doc.CreateElement("digestTab", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            // The element is attached before its attributes are set; the order does not change the
            // output.
            if (preferences != null)
                preferences.AppendChild(digest_node);
            else
                doc.AppendChild(digest_node);

            digest_node.SetAttribute("Charge", Charges);
            digest_node.SetAttribute("clrLine", ClrLine + "");
            digest_node.SetAttribute("clrPeak", ClrPeak + "");

            SearchOptions.ToXML(doc, digest_node, "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
        }

        /// <summary>
        /// Parse a string that contains xml and use that to create a DigestPreferences object
        /// </summary>
        /// <param name="xml">The XML string</param>
        internal void ParseXML(string xml)
        {
            if (!string.IsNullOrWhiteSpace(xml))
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    if (reader.ReadToFollowing("digestTab"))
                    {
                        // A missing Charge attribute sets Charges to null, which ToXML then leaves
                        // out the next time it writes.
                        this.Charges = reader.GetAttribute("Charge");

                        int tmpClrPeak;
                        if (int.TryParse(reader.GetAttribute("clrPeak"), out tmpClrPeak))
                            this.ClrPeak = tmpClrPeak;

                        int tmpClrLine;
                        if (int.TryParse(reader.GetAttribute("clrLine"), out tmpClrLine))
                            this.ClrLine = tmpClrLine;

                        string node = reader.ReadOuterXml();
                        SearchOptions.ParseXML(node);
                    }
                }
            }
        }
        #endregion
    }
}
