/*
 * Represents a peptide as a residue sequence with a per-residue neutral-loss string, numeric N-
 * and C-terminal neutral losses, terminal modification strings and a ModificationMapT, and
 * serialises it as a peptide element in the data namespace. The string getters turn null into an
 * empty string, so callers and ToXML never receive null from them. CopyFrom and ParseXML both
 * assign every field, and ParseXML resets them all first, so attributes missing from the XML leave
 * defaults.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
    public class PeptideT
    {
        /// <summary>
        /// ParseXML swaps in a new map object while CopyFrom fills the existing one, so a reference
        /// to the map taken before ParseXML no longer follows this peptide.
        /// </summary>
        private ModificationMapT modMap_;
        public ModificationMapT ModMap { get { return modMap_; } }

        public int CTermNL { get; set; }
        public int NTermNL { get; set; }

        private string sequence_;
        public string Sequence
        {
            get
            {
                // A null or whitespace-only value is replaced by an empty string, which is stored
                // back before it is returned.
                if (String.IsNullOrWhiteSpace(sequence_))
                    sequence_ = String.Empty;
                return sequence_;
            }
            set { sequence_ = value; }
        }

        private string nls_;
        public string NeutralLosses
        {
            get
            {
                if (String.IsNullOrWhiteSpace(nls_))
                    nls_ = String.Empty;
                return nls_;
            }
            set { nls_ = value; }
        }


        /// <summary>
        /// Builds one string covering the N-terminus, each residue and the C-terminus. With no
        /// per-residue losses but a positive terminal loss, it pads one 0 per residue: NTermNL 1,
        /// CTermNL 2 and Sequence PEP give 10002. Otherwise it wraps NeutralLosses, so NLs 010 with
        /// both terminals 0 gives 00100, and an empty string with zero terminals gives 00.
        /// </summary>
        public string NeutralLossesString
        {
            get
            {
                if (String.IsNullOrWhiteSpace(NeutralLosses))
                {
                    // Zero or negative terminal values skip the padding and fall through to the
                    // plain concatenation below.
                    if (CTermNL > 0 || NTermNL > 0)
                    {
                        StringBuilder res = new StringBuilder();
                        res.Append(NTermNL);
                        for (int i = 0; i < this.Sequence.Length; i++)
                            res.Append(0);
                        res.Append(CTermNL);
                        return res.ToString();
                    }
                }
                StringBuilder sb = new StringBuilder();
                sb.Append(NTermNL).Append(NeutralLosses).Append(CTermNL);
                return sb.ToString();
            }
        }

        public string NTermModification
        {
            get {
                if (String.IsNullOrWhiteSpace(nTermMod_))
                    nTermMod_ = String.Empty;
                return nTermMod_; }
            set { nTermMod_ = value; }
        }

        public string CTermModification
        {
            get {
                // Only null is replaced here, so unlike NTermModification a whitespace-only value
                // is returned unchanged.
                if (cTermMod_ == null)
                    cTermMod_ = String.Empty;
                return cTermMod_; }
            set { cTermMod_ = value; }
        }

        private string nTermMod_;
        private string cTermMod_;


        /// <summary>
        /// Every argument passes through its property setter, and the map always starts empty.
        /// </summary>
        public PeptideT(int ctermnl = 0, int ntermnl = 0, string sequence = "", String neutrallosses = "",
            string ntermmod = "", string ctermmod = "")
        {
            this.modMap_ = new ModificationMapT();
            this.CTermNL = ctermnl;
            this.NTermNL = ntermnl;
            this.Sequence = sequence;
            this.NeutralLosses = neutrallosses;
            this.NTermModification = ntermmod;
            this.CTermModification = ctermmod;
        }

        public PeptideT(PeptideT old)
        {
            // This peptide gets its own map before CopyFrom, which then fills it through
            // ModificationMapT.CopyFrom instead of sharing the source's map object.
            this.modMap_ = new ModificationMapT();
            this.CopyFrom(old);
        }

        /// <summary>
        /// copy from another instance of this class
        /// </summary>
        /// <param name="source"></param>
        public void CopyFrom(PeptideT source)
        {
            this.ModMap.CopyFrom(source.ModMap);
            // Values are read through the source's getters, so null strings on the source arrive
            // here as empty strings.
            this.CTermModification = source.CTermModification;
            this.CTermNL = source.CTermNL;
            this.NeutralLosses = source.NeutralLosses;
            this.NTermModification = source.NTermModification;
            this.NTermNL = source.NTermNL;
            this.Sequence = source.Sequence;
        }

        internal void ParseXML(string xml)
        {
            // Everything is reset first, so any attribute or ModMap missing from the xml leaves a
            // default rather than an earlier value.
            this.modMap_ = new ModificationMapT();
            this.CTermNL = 0;
            this.NTermNL = 0;
            this.Sequence = String.Empty;
            this.NeutralLosses = String.Empty;
            this.NTermModification = String.Empty;
            this.CTermModification = String.Empty;
            if (!String.IsNullOrWhiteSpace(xml))
            {
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(xml)))
                {
                    if (reader.ReadToFollowing("peptide"))
                    {
                        this.CTermNL = reader.GetAttribute("CTermNL").ToInt();
                        this.NTermNL = reader.GetAttribute("NTermNL").ToInt();
                        // GetAttribute returns null for an absent attribute, and the getters turn
                        // that null into an empty string.
                        this.Sequence = reader.GetAttribute("Sequence");
                        this.NeutralLosses = reader.GetAttribute("NLs");
                        this.NTermModification = reader.GetAttribute("NTermMod");
                        this.CTermModification = reader.GetAttribute("CTermMod");
                        // The search runs forward from the peptide element, so the first ModMap
                        // after it in the text is used; ReadOuterXml hands over that whole element
                        // with its content.
                        if (reader.ReadToFollowing("ModMap"))
                        {
                            this.ModMap.ParseXML(reader.ReadOuterXml());
                        }
                    }
                }
            }
        }




        /// <summary>
        /// parent must not be null; the peptide element is attached first and its attributes are
        /// set afterwards.
        /// </summary>
        internal void ToXML(XmlDocument document, XmlElement parent)
        {
            XmlElement elTopNode = document.CreateElement("peptide", PurifierServerAPI.DISTILLER_DATA_NS);
            parent.AppendChild(elTopNode);

            elTopNode.SetAttribute("CTermMod", this.CTermModification);
            elTopNode.SetAttribute("CTermNL", this.CTermNL.ToString());
            elTopNode.SetAttribute("NLs", this.NeutralLosses);
            elTopNode.SetAttribute("NTermMod", this.NTermModification);
            elTopNode.SetAttribute("NTermNL", this.NTermNL.ToString());
            elTopNode.SetAttribute("Sequence", this.Sequence);
            if (this.ModMap != null)
            {
                this.ModMap.ToXml(document, elTopNode);
            }
        }
    }
}
