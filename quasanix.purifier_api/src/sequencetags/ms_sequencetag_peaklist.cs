/*
 * Keeps an ordered list of ms_sequencetag_peak values, marked as either a left or a right list,
 * and moves it to and from XML. ParseXML reads the type attribute of the first PeakList element
 * and appends one peak per Peak element. ToXML writes the list back as a PeakList element with one
 * Peak child per entry, in list order. Besides normal enumeration, an internal cursor lets
 * GetNextEntry hand out peaks one at a time until Reset rewinds it.
 */
using quasanix.purifier_api.errors;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace quasanix.purifier_api.sequencetags
{
    public class ms_sequencetag_peaklist : IEnumerable<ms_sequencetag_peak>
    {
        public enum SequenceTagPeakListType_e { left, right } ;

        public SequenceTagPeakListType_e PeakListType { get; set; }

        private List<ms_sequencetag_peak> peaks_;
        /// <summary>
        /// Used only by GetNextEntry; neither GetEnumerator nor Clear moves it.
        /// </summary>
        private int currentIndex_ = 0;

        public int Count
        {
            get { return peaks_.Count; }
        }

        public ms_sequencetag_peak this[int index]
        {
            get { return peaks_[index]; }
            internal set { peaks_[index] = value; }
        }

        public ms_sequencetag_peaklist()
        {
            peaks_ = new List<ms_sequencetag_peak>();
            // A new list is a right list until its type is set or parsed otherwise.
            PeakListType = SequenceTagPeakListType_e.right;
        }

        public void AddPeak(ms_sequencetag_peak peak)
        {
            peaks_.Add(peak);
        }

        public void AddPeak(int miss, double mz, int nodes, int virt)
        {
            peaks_.Add(new ms_sequencetag_peak{ Miss = miss, MoverZ = mz, Nodes = nodes, Virt = virt});
        }

        public void Clear()
        {
            peaks_.Clear();
        }

        /// <summary>
        /// Returns the peak at the cursor and advances the cursor, or returns null once it has
        /// passed the last peak. With three peaks, successive calls return indices 0, 1 and 2, and
        /// then null until Reset is called.
        /// </summary>
        internal ms_sequencetag_peak? GetNextEntry()
        {
            ms_sequencetag_peak? retVal;
            if (currentIndex_ >=0 && currentIndex_ < this.Count)
            {
                retVal = this[currentIndex_++];
            }
            else
            {
                return null;
            }
            return retVal;
        }

        internal void Reset()
        {
            currentIndex_ = 0;
        }

        internal void ParseXML(string xml)
        {
            // Null, empty or whitespace input leaves the list untouched, as does XML that has no
            // PeakList element.
            if (!string.IsNullOrWhiteSpace(xml))
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    if (reader.ReadToFollowing("PeakList"))
                    {
                        string peakType = reader.GetAttribute("type");
                        if (peakType.EqualsIgnoreCase("right"))
                        {
                            PeakListType = SequenceTagPeakListType_e.right;
                        }
                        else if (peakType.EqualsIgnoreCase("left"))
                        {
                            PeakListType = SequenceTagPeakListType_e.left;
                        }
                        else
                        {
                            // Any type other than left or right, compared without regard to case,
                            // throws a generated ERR_INVALID_PARAMETER_VALUE exception before any
                            // peak is read.
                            throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE, peakType, "type");
                        }
                        // Parsed peaks are appended after any peaks already held, because the list
                        // is not cleared first.
                        while (reader.ReadToFollowing("Peak") || reader.ReadToNextSibling("Peak"))
                        {
                            AddPeak(
                                reader.GetAttribute("Miss").ToInt(0), 
                                reader.GetAttribute("MZ").ToDouble(0), 
                                reader.GetAttribute("Nodes").ToInt(0), 
                                reader.GetAttribute("Virt").ToInt(0)
                            );
                        }
                    }
                }
            }
        }

        internal void ToXML(XmlDocument doc, XmlElement tag)
        {
            // The new element is attached under the caller's tag before its attributes and
            // children are filled in.
            System.Xml.XmlElement peakListTag = doc.CreateElement("PeakList",
                                                                    "http://www.quasanix.com/xmlns/schema/distiller_sequencetags_1");
            tag.AppendChild(peakListTag);
            // Any value other than left is written as right.
            peakListTag.SetAttribute("type", this.PeakListType == SequenceTagPeakListType_e.left ? "left" : "right");
            foreach (ms_sequencetag_peak peak in this)
            {
                System.Xml.XmlElement pt = doc.CreateElement("Peak",
                                                             "http://www.quasanix.com/xmlns/schema/distiller_sequencetags_1");
                pt.SetAttribute("Miss", peak.Miss.ToString());
                pt.SetAttribute("MZ", peak.MoverZ.ToBase64());
                pt.SetAttribute("Nodes", peak.Nodes.ToString());
                pt.SetAttribute("Virt", peak.Virt.ToString());
                peakListTag.AppendChild(pt);
            }
        }

        public IEnumerator<ms_sequencetag_peak> GetEnumerator()
        {
            return peaks_.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return peaks_.GetEnumerator();
        }
    }
}
