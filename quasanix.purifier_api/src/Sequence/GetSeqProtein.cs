using System.Collections.Generic;
using System.IO;
using System.Xml;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.Sequence
{
    public class GetSeqProtein
    {
        public string Accession { get; set; }
        public string Description { get; set; }
        public string Database { get; set; }
        public int Length { get; set; }
        public double PI { get; set; }
        public string Sequence { get; set; }
        public string Reference { get; set; }
        public int Frame { get; set; }
    }

    public static class GetSeqXMLParser
    {
        public static List<GetSeqProtein> ParseXmlFile(string filename)
        {
            var result = new List<GetSeqProtein>();
            using (var reader = XmlReader.Create(filename))
            {
                // ReadOuterXml leaves the reader on the node after the element. If that node is
                // already the next msgs:protein, the first test takes it; ReadToFollowing reads
                // forward before matching and would skip over it.
                while ((reader.NodeType == XmlNodeType.Element && reader.Name == "msgs:protein") || reader.ReadToFollowing("msgs:protein") || reader.ReadToNextSibling("msgs:protein"))
                {
                    // Consumes the whole protein element, so the next loop test starts after it.
                    var xml = reader.ReadOuterXml();
                    var prot = ParseGetSeqProtein(xml);
                    result.Add(prot);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when the string contains no msgs:protein element.
        /// </summary>
        public static GetSeqProtein ParseGetSeqProtein(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                if (reader.ReadToFollowing("msgs:protein"))
                {
                    var frame = new GetSeqProtein();
                    // Reads every remaining node in the fragment, so a matching name at any depth
                    // inside the protein sets its property. A repeated element overwrites the
                    // earlier value.
                    while (reader.Read())
                    {
                        if (reader.IsStartElement())
                        {
                            switch (reader.Name.ToString())
                            {
                                case "msgs:accession":
                                    frame.Accession = reader.ReadString().RoverURLUnescape();
                                    break;
                                case "msgs:db":
                                    frame.Database = reader.ReadString().RoverURLUnescape();
                                    break;
                                case "msgs:frame":
                                    frame.Frame = reader.ReadString().ToInt();
                                    break;
                                case "msgs:prot_len":
                                    frame.Length = reader.ReadString().ToInt();
                                    break;
                                case "msgs:prot_pi":
                                    frame.PI = reader.ReadString().ToDouble();
                                    break;
                                case "msgs:prot_reference":
                                    frame.Reference = reader.ReadString().RoverURLUnescape();
                                    break;
                                case "msgs:prot_sequence":
                                    // The sequence is stored as read, without unescaping.
                                    frame.Sequence = reader.ReadString();
                                    break;
                                case "msgs:prot_title":
                                    frame.Description = reader.ReadString().RoverURLUnescape();
                                    break;
                            }
                        }
                    }
                    return frame;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
