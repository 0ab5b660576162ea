/*
 * Stores fragmentation entries and moves them to and from XML. FragmentsT is an observable list
 * that refuses the same instance twice and reports Count changes. Its ToXML writes a Fragments
 * element with one child per entry not marked Delete, and its ParseXML rebuilds the list by
 * handing each Fragment element's outer XML to FragmentT.ParseXML. FragmentT carries ion series,
 * charges, colours and labels plus nested search options, mass-mark layout and peptide objects,
 * and its ParseXML expects the children in the same order its ToXML writes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Xml;
using System.ComponentModel;

using quasanix.msparser;

using PurifierApiExtensionMethods;
using quasanix.purifier_api.internalclasses;



namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Changes made through AddFragmentation or RemoveFragmentation raise PropertyChanged for
    /// Count; ParseXML replaces the list without raising it.
    /// </summary>
    public class FragmentsT : IEnumerable<FragmentT>, INotifyPropertyChanged
    {
        private List<FragmentT> fragments_;

        public int Count { get { return fragments_.Count; } }

        public FragmentT this[int index]
        {
            get
            {
                return this.fragments_[index];
            }
        }

        public FragmentsT() 
        { 
            fragments_ = new List<FragmentT>();
        }

        /// <summary>
        /// Contains compares by reference because FragmentT does not override Equals, so a copy
        /// with identical values is still added. A repeated instance is ignored and raises no
        /// event.
        /// </summary>
        public void AddFragmentation(FragmentT fragmentation)
        {
            if (!fragments_.Contains(fragmentation))
            {
                fragments_.Add(fragmentation);
                this.RaisePropertyChanged("Count");
            }
        }

        public void RemoveFragmentation(FragmentT fragmentation)
        {
            if (fragments_.Contains(fragmentation))
            {
                fragments_.Remove(fragmentation);
                this.RaisePropertyChanged("Count");
            }
        }

        //
        // Serializer methods
        //

        internal void ToXML(XmlDocument doc, XmlElement calculator)
        {
            XmlElement fragments = doc.CreateElement("Fragments", purifier_api.Project.NameSpaceUrl);

            calculator.AppendChild(fragments);

            // Entries marked Delete stay in memory but are left out of the output; the Fragments
            // element is appended even if nothing remains to write.
            foreach (FragmentT fragment in this)
            {
                if (!fragment.Delete)
                {
                    fragment.ToXML(doc, fragments);
                }
            }
        }

        /// <summary>
        /// Discards the current list first, so null or whitespace input leaves it empty. Parsed
        /// entries are added directly, bypassing the duplicate check and the Count notification.
        /// </summary>
        internal void ParseXML(string xml)
        {
            fragments_ = new List<FragmentT>();

            if (!xml.IsNullOrWhiteSpace())
            {
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(xml)))
                {
                    // ReadOuterXml moves past each Fragment element, either onto the next one or
                    // to a node before it, which ReadToFollowing then passes.
                    bool found = reader.ReadToFollowing("Fragment");
                    while (found)
                    {
                        FragmentT fragment = new FragmentT();
                        fragment.ParseXML(reader.ReadOuterXml());
                        fragments_.Add(fragment);
                        found = (reader.NodeType == XmlNodeType.Element && reader.Name == "Fragment") || reader.ReadToFollowing("Fragment");
                    }
                }

            }
        }


        //
        // IEnumerable<T> implementation
        //

        public IEnumerator<FragmentT> GetEnumerator()
        {
            return this.fragments_.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.fragments_.GetEnumerator();
        }

        //
        // INotifyPropertyChanged implementation
        //

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }




    /// <summary>
    /// A single fragmentation entry. The parameterless constructor leaves SearchOptions, MMLayout
    /// and Peptide null. The copy constructor and ParseXML allocate all three, and the prefs
    /// constructor does so only when it applies its prefs.
    /// </summary>
    public class FragmentT
    {
        private List<int> ionsSeries_;

        private bool show_;
        private string toolTip_;
        private string name_;
        private string label_;
        private string instrument_;


        public bool Delete 
        { 
            get; 
            set; 
        }

        public SearchOptions SearchOptions
        {
            get;set;
        }

        public MassMarkLayout MMLayout
        {
            get;
            set;
        }

        public PeptideT Peptide
        {
            get;
            set;
        }

        public List<int> IonsSeries
        {
            get
            {
                return this.ionsSeries_;
            }
            set
            {
                this.ionsSeries_ = value;
            }
        }

        public int CTermClr
        {
            get;
            set;
        }

        public int NTermCharge
        {
            get;
            set;
        }

        public int CTermCharge
        {
            get;
            set;
        }

        public int NTermClr
        {
            get;
            set;
        }

        /// <summary>
        /// Reads as false while Delete is set, whatever value was stored; clearing Delete brings
        /// the stored value back.
        /// </summary>
        public bool Show
        {
            get
            {
                return (this.show_ && !this.Delete);
            }
            set
            {
                this.show_ = value;
            }
        }

        /// <summary>
        /// A null stored value, such as a missing XML attribute passed in by ParseXML, reads back
        /// as an empty string; Name, Label and Instrument behave the same way.
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (this.toolTip_ == null)
                {
                    this.toolTip_ = string.Empty;
                }
                return this.toolTip_;
            }
            set
            {
                this.toolTip_ = value;
            }
        }

        public string Name
        {
            get
            {
                if (this.name_ == null)
                {
                    this.name_ = string.Empty;
                }
                return this.name_;
            }
            set
            {
                this.name_ = value;
            }
        }

        public string Label
        {
            get
            {
                if (label_ == null)
                {
                    label_ = "";
                }
                return label_;
            }
            set
            {
                label_ = value;
            }
        }

        public string Instrument
        {
            get
            {
                if (instrument_ == null)
                {
                    this.Instrument = "";
                }
                return instrument_;
            }
            set
            {
                instrument_ = value;
            }
        }




        /// <summary>
        /// ToXML writes the colours in decimal: 0xC80000 becomes 13107200 and 0x00C800 becomes
        /// 51200.
        /// </summary>
        public FragmentT()
        {
            ionsSeries_ = new List<int>();
            this.CTermClr = 0xC80000;  //0xRGB - Red
            this.NTermClr = 0x00C800;  //0xRGB - Green
            
        }

        /// <summary>
        /// The list and nested objects are allocated first because CopyFrom copies into them rather
        /// than replacing them.
        /// </summary>
        public FragmentT(FragmentT source)
        {
            this.IonsSeries = new List<int>();
            this.SearchOptions = new SearchOptions();
            this.MMLayout = new MassMarkLayout();
            this.Peptide = new PeptideT(0, 0, "", "", "", "");
            this.CopyFrom(source);
        }

        /// <summary>
        /// Prefs are applied only when PurifierApiEnvironment.IsSearchToolbox is true and prefs is
        /// non-null. Otherwise every member keeps its default, including a null IonsSeries and
        /// colours of 0 instead of the red and green set by the parameterless constructor.
        /// </summary>
        public FragmentT(FragmentationPreferences prefs)
        {
            if (PurifierApiEnvironment.IsSearchToolbox && (prefs != null))
            {
                this.NTermCharge = 1;
                this.CTermCharge = 1;

                this.IonsSeries = new List<int>();
                this.Peptide = new PeptideT(0, 0, "", "", "", "");
                this.SearchOptions = new SearchOptions(prefs.FragmentationOptions);

                this.MMLayout = new MassMarkLayout(prefs.MMLayout);

                this.IonsSeries.AddRange(prefs.FragmentationOptions.IonsSeries);

                this.CTermClr = prefs.ClrCTerm;
                this.Instrument = prefs.FragmentationOptions.Instrument;
                this.Label = prefs.Label;
                this.NTermClr = prefs.ClrNTerm;
                this.ToolTip = prefs.Tooltip;
            }
        }

        /// <summary>
        /// Copies field by field into this instance's existing objects, so IonsSeries must be
        /// non-null here. SearchOptions, MMLayout and Peptide must also exist wherever the source
        /// has them. A null source does nothing. Delete is not copied, and Show is read through the
        /// source's getter, so a deleted source yields Show false.
        /// </summary>
        public void CopyFrom(FragmentT source)
        {
            if (source == null)
            {
                return;
            }
            this.IonsSeries.Clear();
            if (source.SearchOptions != null)
                this.SearchOptions.CopyFrom(source.SearchOptions);
            if (source.MMLayout != null)
                this.MMLayout.CopyFrom(source.MMLayout);
            if (source.Peptide != null)
                this.Peptide.CopyFrom(source.Peptide);
            if (source.IonsSeries != null)
                this.IonsSeries.AddRange(source.IonsSeries);
            this.CTermCharge = source.CTermCharge;
            this.CTermClr = source.CTermClr;
            this.Instrument = source.Instrument;
            this.Label = source.Label;
            this.Name = source.Name;
            this.NTermCharge = source.NTermCharge;
            this.NTermClr = source.NTermClr;
            this.Show = source.Show;
            this.ToolTip = source.ToolTip;
        }

        /// <summary>
        /// Parses a comma-separated list: "1,2,x,2" adds 1 and 2, skips x and ignores the repeated
        /// 2. Null or whitespace input adds nothing.
        /// </summary>
        public void AddIonsSeries(string series)
        {
            if (!string.IsNullOrWhiteSpace(series))
            {
                string[] array = series.Split(new char[] { ',' });
                foreach (string s in array)
                {
                    int m;
                    if (int.TryParse(s, out m))
                    {
                        this.AddIonsSeries(m);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the list on demand, which covers instances left without one by the prefs
        /// constructor, and keeps the entries unique.
        /// </summary>
        public void AddIonsSeries(int series)
        {
            if (this.IonsSeries == null)
            {
                this.IonsSeries = new List<int>();
            }
            if (!this.IonsSeries.Contains(series))
            {
                this.IonsSeries.Add(series);
            }
        }

        /// <summary>
        /// Resets every member to its defaults first so nothing from an earlier state survives.
        /// Missing integer attributes become 0, so a Fragment without CTermClr reads back as colour
        /// 0, not red.
        /// </summary>
        internal void ParseXML(string xml)
        {

            this.ionsSeries_ = new List<int>();
            this.SearchOptions = new SearchOptions();
            this.MMLayout = new MassMarkLayout();
            this.Peptide = new PeptideT(0, 0, "", "", "", "");

            this.CTermClr = 0xC80000;  //0xRGB - Red
            this.NTermClr = 0x00C800;  //0xRGB - Green
            this.NTermCharge = 0;
            this.CTermCharge = 0;
            this.Show = false;
            this.ToolTip = "";
            this.Name = "";
            this.Label = "";
            this.Instrument = "";

            if (!xml.IsNullOrWhiteSpace())
            {
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(xml)))
                {
                    if (reader.ReadToDescendant("Fragment"))
                    {
                        this.CTermClr = reader.GetAttribute("CTermClr").ToInt(0);
                        this.NTermClr = reader.GetAttribute("NTermClr").ToInt(0);
                        this.NTermCharge = reader.GetAttribute("NTermCharge").ToInt(0);
                        this.CTermCharge = reader.GetAttribute("CTermCharge").ToInt(0);
                        this.Show = reader.GetAttribute("Show").ToBool();
                        this.ToolTip = reader.GetAttribute("ToolTip");
                        this.Name = reader.GetAttribute("Name");
                        this.Label = reader.GetAttribute("Label");
                        this.Instrument = reader.GetAttribute("Instrument");

                        // Children are read in the order ToXML writes them: SearchOptions,
                        // MMLayout, peptide, IonSeries. After each ReadOuterXml the reader stands
                        // on the next node, which may already be the wanted sibling, so
                        // IsOnElement is checked before ReadToNextSibling.
                        if (reader.ReadToDescendant("SearchOptions") || reader.ReadToNextSibling("SearchOptions"))
                        {
                            this.SearchOptions.ParseXML(reader.ReadOuterXml());
                        }

                        if (IsOnElement(reader, "MMLayout") || reader.ReadToNextSibling("MMLayout"))
                        {
                            this.MMLayout.ParseXML(reader.ReadOuterXml());
                        }

                        if (IsOnElement(reader, "peptide") || reader.ReadToNextSibling("peptide"))
                        {
                            this.Peptide.ParseXML(reader.ReadOuterXml());
                        }

                        // Only the first IonSeries element is read, and its Ions attribute goes
                        // through AddIonsSeries, which drops unparsable or repeated values.
                        if (IsOnElement(reader, "IonSeries") || reader.ReadToNextSibling("IonSeries"))
                        {
                            this.AddIonsSeries(reader.GetAttribute("Ions"));
                        }
                    }
                }
            }
        }

        private static bool IsOnElement(XmlReader reader, string name)
        {
            return reader.NodeType == XmlNodeType.Element && reader.Name == name;
        }

        /// <summary>
        /// Writes the scalar values as attributes, then each non-null nested object as a child, in
        /// the order ParseXML expects. Show is written through its getter, so a deleted entry is
        /// stored with Show 0.
        /// </summary>
        internal void ToXML(XmlDocument document, XmlElement parent)
        {
            XmlElement fragment = document.CreateElement("Fragment", purifier_api.Project.NameSpaceUrl);
            parent.AppendChild(fragment);

            fragment.SetAttribute("CTermCharge", this.CTermCharge.ToString());
            fragment.SetAttribute("CTermClr", this.CTermClr.ToString());
            fragment.SetAttribute("Instrument", this.Instrument);
            fragment.SetAttribute("Label", this.Label);
            fragment.SetAttribute("Name", this.Name);
            fragment.SetAttribute("NTermCharge", this.NTermCharge.ToString());
            fragment.SetAttribute("NTermClr", this.NTermClr.ToString());
            fragment.SetAttribute("Show", this.Show.ToOneOrZero());
            fragment.SetAttribute("ToolTip", this.ToolTip);

            if (this.SearchOptions != null)
            {
                this.SearchOptions.ToXML(document, fragment, purifier_api.Project.NameSpaceUrl);
            }

            if (this.MMLayout != null)
            {
                this.MMLayout.ToXML(document, fragment, purifier_api.Project.NameSpaceUrl);
            }

            if (this.Peptide != null)
            {
                this.Peptide.ToXML(document, fragment);
            }

            if (this.ionsSeries_ != null)
            {
                XmlElement ionseries = document.CreateElement("IonSeries",purifier_api.Project.NameSpaceUrl);
                // Series are joined with commas, so 1, 2 and 9 become "1,2,9", which
                // AddIonsSeries(string) splits again; an empty list gives an empty Ions attribute.
                ionseries.SetAttribute("Ions",string.Join(",", this.IonsSeries));
                fragment.AppendChild(ionseries);
            }
        }
    }
}
