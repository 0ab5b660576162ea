/*
 * Models sequence tags and round-trips them through XML. Each tag carries precursor details, flags
 * and up to two peak lists in a left and a right slot, and raises a change notification for every
 * property that changes. Calculation and MGF query generation are handed to internally assigned
 * handlers, after checking that the supplied peak list is the one the tag refers to. Parsing reads
 * the attributes of a SequenceTag element, then each PeakList, placing each list in the slot that
 * matches its type. ms_sequencetags collects tags, can mark all of them deleted at once and
 * serialises only those not marked deleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.resources;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.sequencetags
{
    public class ms_sequencetag : INotifyPropertyChanged
    {
        private bool showComp_;
        private int startPeakId_;
        private int peaklistId_;
        private bool errorTag_;
        private int precursorCharge_;
        private bool missedPeak_;
        private double precursorMass_;
        private ms_sequencetag_peaklist left_;
        private ms_sequencetag_peaklist right_;
        private bool delete_;

        /// <summary>
        /// Each setter in this class raises PropertyChanged with the property's name only when the
        /// value actually changes.
        /// </summary>
        public bool IsDelete
        {
            get { return delete_; }
            set
            {
                if (delete_ != value)
                {
                    delete_ = value;
                    RaisePropertyChanged("IsDelete");
                }
            }
        }

        public bool ShowComp
        {
            get { return showComp_; }
            set
            {
                if (showComp_ != value)
                {
                    showComp_ = value;
                    RaisePropertyChanged("ShowComp");
                }
            }
        }

        public int StartPeakID
        {
            get { return startPeakId_; }
            internal set
            {
                if (startPeakId_ != value)
                {
                    startPeakId_ = value;
                    RaisePropertyChanged("StartPeakID");
                }
            }
        }

        public int PeakListID
        {
            get { return peaklistId_; }
            internal set
            {
                if (peaklistId_ != value)
                {
                    peaklistId_ = value;
                    RaisePropertyChanged("PeakListID");
                }
            }
        }

        public bool ErrorTag
        {
            get { return errorTag_; }
            set
            {
                if (errorTag_ != value)
                {
                    errorTag_ = value;
                    RaisePropertyChanged("ErrorTag");
                }
            }
        }

        public int PrecursorCharge
        {
            get { return precursorCharge_; }
            internal set
            {
                if (precursorCharge_ != value)
                {
                    precursorCharge_ = value;
                    RaisePropertyChanged("PrecursorCharge");
                }
            }
        }

        public bool MissedPeak
        {
            get { return missedPeak_; }
            set
            {
                if (missedPeak_ != value)
                {
                    missedPeak_ = value;
                    RaisePropertyChanged("MissedPeak");
                }
            }
        }

        public double PrecursorMass
        {
            get { return precursorMass_; }
            internal set
            {
                if (precursorMass_ != value)
                {
                    precursorMass_ = value;
                    RaisePropertyChanged("PrecursorMass");
                }
            }
        }

        /// <summary>
        /// The assigned list is retyped to left when needed, which changes the passed object
        /// itself; null empties the slot.
        /// </summary>
        public ms_sequencetag_peaklist Left
        {
            get { return left_; }
            internal set
            {
                if (left_ != value)
                {
                    if (value != null && value.PeakListType != ms_sequencetag_peaklist.SequenceTagPeakListType_e.left)
                    {
                        value.PeakListType = ms_sequencetag_peaklist.SequenceTagPeakListType_e.left;
                    }
                    left_ = value;
                    RaisePropertyChanged("Left");
                }
            }
        }

        /// <summary>
        /// Mirrors Left: the assigned list is retyped to right, and null empties the slot.
        /// </summary>
        public ms_sequencetag_peaklist Right
        {
            get { return right_; }
            internal set
            {
                if (right_ != value)
                {
                    if (value != null && value.PeakListType != ms_sequencetag_peaklist.SequenceTagPeakListType_e.right)
                    {
                        value.PeakListType = ms_sequencetag_peaklist.SequenceTagPeakListType_e.right;
                    }
                    right_ = value;
                    RaisePropertyChanged("Right");
                }
            }
        }

        /// <summary>
        /// Optional handlers; with none set, CalculateSequenceTag returns null and
        /// GenerateMGFSequenceTagQuery returns an empty string.
        /// </summary>
        internal CalculateSequenceTagHandler CalculateSequenceTagHelper { get; set; }
        internal GenerateMGFSequenceTagHandler GenerateMGFSequenceTagHelper { get; set; }

        public ms_sequencetag()
        {
        }

        /// <summary>
        /// Throws for a null list or one whose Index differs from PeakListID, before any handler is
        /// consulted.
        /// </summary>
        public List<PurifierSequenceTag> CalculateSequenceTag(quasanix.purifier_api.PeakList peaks)
        {
            if (peaks == null)
            {
                throw ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.GenerateException("peaks", "null");
            }
            else if (peaks.Index != PeakListID)
            {
                throw ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.GenerateException("peaks", "Index " + peaks.Index + " does not match " + PeakListID);
            }

            if (CalculateSequenceTagHelper != null)
            {
                return CalculateSequenceTagHelper.Invoke(this, peaks);
            }
            return null;
        }

        /// <summary>
        /// Same checks as CalculateSequenceTag, then hands off to the MGF handler.
        /// </summary>
        public string GenerateMGFSequenceTagQuery(quasanix.purifier_api.PeakList peaks)
        {
            if (peaks == null)
            {
                throw ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.GenerateException("peaks", "null");
            }
            else if (peaks.Index != PeakListID)
            {
                throw ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.GenerateException("peaks", "Index " + peaks.Index + " does not match " + PeakListID);
            }

            if (GenerateMGFSequenceTagHelper != null)
            {
                return GenerateMGFSequenceTagHelper.Invoke(this, peaks);
            }
            return string.Empty;
        }

        internal void ParseXML(string xml)
        {
            if (!xml.IsNullOrWhiteSpace())
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    if (reader.ReadToFollowing("SequenceTag"))
                    {
                        ShowComp = reader.GetAttribute("ShowComp").ToBool();
                        StartPeakID = reader.GetAttribute("StartPeakID").ToInt();
                        PeakListID = reader.GetAttribute("PeakListID").ToInt();
                        ErrorTag = reader.GetAttribute("ErrorTag").ToBool();
                        PrecursorCharge = reader.GetAttribute("PrecursorCharge").ToInt();
                        MissedPeak = reader.GetAttribute("MissedPeak").ToBool();
                        PrecursorMass = reader.GetAttribute("PrecursorMass").ToDouble();

                        // ReadOuterXml leaves the reader past the element, so the next PeakList is
                        // either where the reader stopped, or found by a forward search or among
                        // the siblings. If a type appears again, the later list wins.
                        while ((reader.NodeType == XmlNodeType.Element && reader.Name == "PeakList") || reader.ReadToFollowing("PeakList") || reader.ReadToNextSibling("PeakList"))
                        {
                            ms_sequencetag_peaklist peakList = new ms_sequencetag_peaklist();
                            peakList.ParseXML(reader.ReadOuterXml());

                            // A list whose type is neither left nor right is discarded.
                            if (peakList.PeakListType == ms_sequencetag_peaklist.SequenceTagPeakListType_e.left)
                            {
                                Left = peakList;
                            }
                            else if (peakList.PeakListType == ms_sequencetag_peaklist.SequenceTagPeakListType_e.right)
                            {
                                Right = peakList;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one SequenceTag element under tags, writing booleans through ToOneOrZero and the
        /// mass through ToBase64. Peak lists are written only when present, left before right.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement tags)
        {
            XmlElement tag = doc.CreateElement("SequenceTag", "http://www.quasanix.com/xmlns/schema/distiller_sequencetags_1");
            tags.AppendChild(tag);

            tag.SetAttribute("ErrorTag", ErrorTag.ToOneOrZero());
            tag.SetAttribute("MissedPeak", MissedPeak.ToOneOrZero());
            tag.SetAttribute("PeakListID", PeakListID.ToString());
            tag.SetAttribute("PrecursorCharge", PrecursorCharge.ToString());
            tag.SetAttribute("ShowComp", ShowComp.ToOneOrZero());
            tag.SetAttribute("StartPeakID", StartPeakID.ToString());
            tag.SetAttribute("PrecursorMass", PrecursorMass.ToBase64());

            if (Left != null)
            {
                Left.ToXML(doc, tag);
            }
            if (Right != null)
            {
                Right.ToXML(doc, tag);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes subscribers with the property name; does nothing when none are attached.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    /// <summary>
    /// Ordered, index-addressable collection of tags with its own delete flag and change
    /// notifications.
    /// </summary>
    public class ms_sequencetags : System.Collections.Generic.IEnumerable<ms_sequencetag>, System.Collections.IEnumerable, INotifyPropertyChanged
    {
        private List<ms_sequencetag> tags_;
        private bool delete_;

        /// <summary>
        /// A new value is pushed to every tag's IsDelete; tags can still be changed one by one
        /// afterwards, so their flags can differ from this one.
        /// </summary>
        public bool Delete
        {
            get { return delete_; }
            set
            {
                if (delete_ != value)
                {
                    delete_ = value;
                    foreach (ms_sequencetag tag in tags_)
                    {
                        tag.IsDelete = delete_;
                    }
                    RaisePropertyChanged("Delete");
                }
            }
        }

        public int Count
        {
            get { return tags_.Count; }
        }

        /// <summary>
        /// Indexes the list directly, so an index outside 0 to Count - 1 throws.
        /// </summary>
        public ms_sequencetag this[int index]
        {
            get { return tags_[index]; }
            internal set { tags_[index] = value; }
        }

        public ms_sequencetags()
        {
            tags_ = new List<ms_sequencetag>();
        }

        /// <summary>
        /// Duplicates are allowed; a Count notification follows each add.
        /// </summary>
        public void AddSequenceTag(ms_sequencetag tag)
        {
            tags_.Add(tag);
            RaisePropertyChanged("Count");
        }

        /// <summary>
        /// Empties the list without raising a Count notification.
        /// </summary>
        public void Clear()
        {
            tags_.Clear();
        }

        internal void ParseXML(string xml)
        {
            if (!xml.IsNullOrWhiteSpace())
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    this.ParseXML(reader);
                }
            }
        }

        /// <summary>
        /// Adds each SequenceTag found from the reader's position onward; a null reader does
        /// nothing.
        /// </summary>
        internal void ParseXML(XmlReader reader)
        {
            if (reader != null)
            {
                // Each tag element is read whole, which moves the reader past it; the reader may
                // already sit on the next tag element, else the three searches locate it from
                // wherever the reader stopped.
                while ((reader.NodeType == XmlNodeType.Element && reader.Name == "SequenceTag") || reader.ReadToFollowing("SequenceTag") || reader.ReadToNextSibling("SequenceTag") || reader.ReadToDescendant("SequenceTag"))
                {
                    ms_sequencetag tag = new ms_sequencetag();
                    tag.ParseXML(reader.ReadOuterXml());
                    AddSequenceTag(tag);
                }
            }
        }

        /// <summary>
        /// Returns null when the collection is empty, marked deleted, or holds only deleted tags.
        /// Otherwise it builds a document whose root holds one SequenceTags container with each
        /// non-deleted tag in list order.
        /// </summary>
        internal XmlDocument ToXML()
        {
            if (Count > 0 && !Delete)
            {
                ms_sequencetag shouldBe = tags_.Where(t => !(t.IsDelete)).FirstOrDefault();
                if (shouldBe != null)
                {
                    XmlDocument doc = new XmlDocument();
                    XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                    doc.AppendChild(docNode);

                    XmlElement rootElement = doc.CreateElement("sequenceTags", "http://www.quasanix.com/xmlns/schema/distiller_sequencetags_1");
                    rootElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    rootElement.SetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://www.quasanix.com/xmlns/schema/distiller_sequencetags_1 http://www.quasanix.com/xmlns/schema/distiller_sequencetag_1/distiller_sequencetag_1.xsd");
                    rootElement.SetAttribute("majorVersion", "1");
                    rootElement.SetAttribute("minorVersion", "0");
                    doc.AppendChild(rootElement);

                    XmlElement tagsElement = doc.CreateElement("SequenceTags", "http://www.quasanix.com/xmlns/schema/distiller_sequencetags_1");
                    rootElement.AppendChild(tagsElement);

                    foreach (ms_sequencetag tag in this)
                    {
                        if(!tag.IsDelete)
                            tag.ToXML(doc, tagsElement);
                    }

                    return doc;
                }
            }
            return null;
        }

        /// <summary>
        /// Enumerates the underlying list, so adding a tag during enumeration makes the enumerator
        /// throw.
        /// </summary>
        public IEnumerator<ms_sequencetag> GetEnumerator()
        {
            return tags_.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return tags_.GetEnumerator();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    /// <summary>
    /// Plain value type: assigning or returning it copies all four values, so changing a copy
    /// leaves the original unchanged.
    /// </summary>
    public struct ms_sequencetag_peak
    {
        public int Virt { get; set; }
        public int Miss { get; set; }
        public int Nodes { get; set; }
        public double MoverZ { get; set; }
    }
}
