using PurifierApiExtensionMethods;
using System.IO;
using System.Xml;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Represents the distiller preferences XML.
    /// </summary>
    internal class DistillerPreferences
    {
        /// <summary>
        /// Gets the preferences.
        /// </summary>
        /// <value>The preferences.</value>
        internal Preferences Preferences
        {
            get
            {
                // The getter creates the preferences on demand, so it never returns null.
                if(preferences_ == null)
                {
                    preferences_ = new Preferences();
                }
                return preferences_;
            }
        }
        private Preferences preferences_;

        /// <summary>
        /// Gets the major version of these preferences.
        /// </summary>
        /// <value>The major version.</value>
        internal int MajorVersion
        {
            get
            {
                return majorVersion_;
            }
        }

        /// <summary>
        /// Gets the minor version of these preferences.
        /// </summary>
        /// <value>The minor version.</value>
        internal int MinorVersion
        {
            get
            {
                return minorVersion_;
            }
        }

        /// <summary>
        /// These are the defaults used when the XML has no version attributes. Exports always write
        /// the export version, not the one that was parsed.
        /// </summary>
        private int majorVersion_ = 1;
        private int minorVersion_ = 9;
        private int exportMajorVersion_ = 1;
        private int exportMinorVersion_ = 9;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal DistillerPreferences()
        {
            preferences_ = new Preferences();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="distillerPreferences">The distiller preferences object to copy from.</param>
        internal DistillerPreferences(DistillerPreferences distillerPreferences)
        {
            // Only the preferences are copied. The version fields keep their defaults and are not
            // taken from the source.
            preferences_ = new Preferences(distillerPreferences.Preferences);
        }

        /// <summary>
        /// Parses the XML and initializes the preferences.
        /// </summary>
        /// <param name="xml">The xml.</param>
        internal void ParseXML(string xml)
        {
            if(!string.IsNullOrWhiteSpace(xml))
            {
                using(XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    if(reader.ReadToFollowing("distillerPreferences"))
                    {
                        // Missing or unreadable version attributes keep the current values.
                        majorVersion_ = reader.GetAttribute("majorVersion").ToInt(majorVersion_);
                        minorVersion_ = reader.GetAttribute("minorVersion").ToInt(minorVersion_);
                    }
                }

                // Preference sections are parsed from the whole XML string, not only from inside
                // the distillerPreferences element.
                preferences_.ParseXML(xml);
            }
        }

        /// <summary>
        /// Writes the contents of this class to an XML document.
        /// </summary>
        /// <remarks>If the parent is null it writes to the document's root element.</remarks>
        /// <param name="document">The document.</param>
        /// <param name="distillerProject">The parent element to be added to.  If null, nothing is added to a parent.</param>
        internal void ToXML(XmlDocument document, XmlElement distillerProject = null)
        {
            XmlElement distillerPreferences = document.CreateElement("distillerPreferences", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");

            distillerPreferences.SetAttribute("majorVersion", "" + exportMajorVersion_);
            distillerPreferences.SetAttribute("minorVersion", "" + exportMinorVersion_);
            // The xsi prefix is declared by hand so that the schemaLocation attribute below can
            // use that namespace.
            distillerPreferences.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            distillerPreferences.SetAttribute(
                "schemaLocation",
                "http://www.w3.org/2001/XMLSchema-instance",
                "http://www.quasanix.com/xmlns/schema/distiller_preferences_1 http://www.quasanix.com/xmlns/schema/distiller_preferences_1/distiller_preferences_1.xsd");

            // With no parent, the element becomes the document root, so the document must not
            // already have a root element.
            if(distillerProject != null)
            {
                distillerProject.AppendChild(distillerPreferences);
            }
            else
            {
                document.AppendChild(distillerPreferences);
            }

            preferences_.ToXML(document, distillerPreferences);
        }
    }
}
