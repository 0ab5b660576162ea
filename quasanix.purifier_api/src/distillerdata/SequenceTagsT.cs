/*
 * Writes an empty SequenceTags element, in the distiller data namespace, under the given dataset
 * element.
 */
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
    public class SequenceTagsT
    {
        internal void toXML(System.Xml.XmlDocument doc, System.Xml.XmlElement dataset)
        {
            System.Xml.XmlElement sequenceTags = doc.CreateElement("SequenceTags", "http://www.quasanix.com/xmlns/schema/distiller_data_1");
            dataset.AppendChild(sequenceTags);
        }
    }
}
