using PurifierApiExtensionMethods;
using System.IO;
using System.Xml;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Data for the calculator function.
    /// 
    /// This has the Fragments and the Digests which are the calculated results.
    /// </summary>
    public class CalculatorT
    {
        /// <summary>
        /// The calculated fragment masses.
        /// This may be null.
        /// </summary>
        public FragmentsT Fragments { get; set; }
        /// <summary>
        /// The calculated digest masses.
        /// This may be null.
        /// </summary>
        public DigestsT Digests { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CalculatorT()
        {
            Fragments = new FragmentsT();
            Digests = new DigestsT();
        }

        /// <summary>
        /// Initializes the calculation fields from XML.
        /// </summary>
        /// <param name="xml">The xml to parse.</param>
        internal void ParseXML(string xml)
        {
            // Parsing always starts from fresh, empty collections, so data from an earlier parse
            // never survives, even when the XML is blank.
            Fragments = new FragmentsT();
            Digests = new DigestsT();

            if(!xml.IsNullOrWhiteSpace())
            {
                using(XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    if(reader.ReadToFollowing("Fragments"))
                    {
                        Fragments.ParseXML(reader.ReadOuterXml());
                    }
                    // After ReadOuterXml the reader may already sit on the next sibling, and
                    // ReadToFollowing would then skip past it, so the current node is checked
                    // first.
                    if((reader.NodeType == XmlNodeType.Element && reader.Name == "Digests") || reader.ReadToFollowing("Digests") || reader.ReadToNextSibling("Digests"))
                    {
                        Digests.ParseXML(reader.ReadOuterXml());
                    }
                }
            }
        }

        /// <summary>
        /// Writes the calculator contents to an XML element.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="dataset">The dataset element to add this to.</param>
        internal void ToXML(XmlDocument doc, XmlElement dataset)
        {
            // The element is attached to the dataset before its children are written, so the
            // fragments come before the digests in the output.
            XmlElement e = doc.CreateElement("Calculator", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
            dataset.AppendChild(e);

            Fragments.ToXML(doc, e);
            Digests.ToXML(doc, e);
        }
    }
}
