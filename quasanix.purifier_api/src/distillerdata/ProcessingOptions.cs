using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using quasanix.purifier_api.internalclasses;


namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Wrapper class to handle processing options producing association lists.
    /// </summary>
    public class ProcessingOptions
    {
        #region Public Proterties
        /// <summary>
        /// Store the processing options data associated with the user's
        /// default preferences.
        /// </summary>
        public List<ProcOptList> Associations { get; set; }
        #endregion

        #region Public Constructors
        /// <summary>
        /// Default class constructor.
        /// </summary>
        public ProcessingOptions()
        {
            this.Associations = new List<ProcOptList>();

            PurifierSettings settings = PurifierSettings.GetDefaultSettings();
            // Settings hold at most 15 associations, named Associations_1 to Associations_15;
            // blank entries are skipped, so the list may be shorter and its positions shifted.
            for (int assocIndex = 1; assocIndex <= 15; assocIndex++)
            {
                try
                {
                    // Read any associations stored in the default settings
                    string assocString = "Associations_" + assocIndex;
                    // A number with no matching enum name throws here and that slot is skipped, so
                    // the rest still load.
                    PurifierSettings.SettingsNames_e set = (PurifierSettings.SettingsNames_e)Enum.Parse(typeof(PurifierSettings.SettingsNames_e), assocString);
                    string modPepsString = settings.GetStringValue(set);

                    if (!string.IsNullOrWhiteSpace(modPepsString))
                    {
                        ProcOptList opt = new ProcOptList();
                        opt.InitialiseFromString(modPepsString);
                        this.Associations.Add(opt);
                    }
                }
                catch (Exception)
                {
                    // If the "Associations_" string is formed incorrectly then Enum.Parse() will throw
                }
            }

        }
        #endregion 

        #region Internal Methods
        /// <summary>
        /// Save the processing options properties to the xml document.
        /// </summary>
        /// <param name="doc">The xml doc where we need to save to.</param>
        /// <param name="preferences">Must not be null, as this object does not
        /// exist on it's own.</param>
        internal void ToXML(XmlDocument doc, XmlElement preferences)
        {
            // node
            XmlElement processingOption_node = doc.CreateElement("processingOptionTab", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            XmlElement associations_node = doc.CreateElement("Associations", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            processingOption_node.AppendChild(associations_node);

            // The preferences element is required; passing null throws, because this tab has no
            // root form of its own.
            preferences.AppendChild(processingOption_node);

            foreach (var item in Associations)
            {
                item.ToXML(doc, associations_node);
            }
        }

        /// <summary>
        /// Parse a string that contains xml and use that to fill the associations of this ProcessingOptions object
        /// </summary>
        /// <param name="xml">The XML string</param>
        internal void ParseXML(string xml)
        {
            // Associations are cleared first, so parsing replaces the list and does not add to it,
            // even when the string is empty.
            this.Associations.Clear();

            if (!string.IsNullOrWhiteSpace(xml))
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    // ReadOuterXml leaves the reader after each element, possibly on the next
                    // ProcOptList, which the loop then takes without reading further.
                    while ((reader.NodeType == XmlNodeType.Element && reader.Name == "ProcOptList") || reader.ReadToFollowing("ProcOptList"))
                    {
                        ProcOptList asssociationPref = new ProcOptList();
                        asssociationPref.ParseXML(reader.ReadOuterXml());

                        this.Associations.Add(asssociationPref);
                    }
                }
            }
        }
        #endregion        
    }
}
