/*
 * Holds the settings for one search: charge states, ion series, fixed and variable modifications,
 * peptide and fragment tolerances, and other string, number and flag options. Each property setter
 * notifies listeners through PropertyChanged when it changes a value. Values come in from a
 * search's parameter object in the constructor, from another instance through CopyFrom, from an
 * XML string through ParseXML, or through the Add methods. They go out as XML through ToXML or as
 * a typed collection through GetIonSeries. Any tolerance accessor creates the two tolerance
 * objects on first touch, so Tol/TolU and ITol/ITolU read and write the objects that
 * PeptideTolerance and FragmentTolerance return. Editing list contents directly, as CopyFrom does,
 * raises no event; the Add and Clear methods raise one themselves.
 */
using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier_api.Fragment;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Rover;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Each setter compares with the stored value first, so assigning an equal value raises
    /// nothing. For the two list properties the comparison is by reference, so a distinct list with
    /// equal contents still raises an event.
    /// </summary>
    public class SearchOptions : INotifyPropertyChanged
    {
        #region Private fields

        /// <summary>
        /// Peptide tolerance. It may stay null until a peptide-tolerance accessor or
        /// GetPeptideTolerance creates a default Tolerance on first use.
        /// </summary>
        private Tolerance pepTol_;
        /// <summary>
        /// Fragment tolerance, created lazily in the same way by the ITol, ITolU, FragmentTolerance
        /// and getFragmentTolerance accessors.
        /// </summary>
        private Tolerance fragTol_;
        /// <summary>
        /// The three charge flags have private setters, and in this class only the Search
        /// constructor sets them, from the charge values in the rules list.
        /// </summary>
        private bool singlyCharged_;
        private bool charge2Plus_;
        private bool charge3Plus_;
        private List<System.Tuple<string, bool>> modifications_; //bool flag is true if fixed mod
        /// <summary>
        /// Ion series codes. GetIonSeries casts each entry to
        /// ms_fragmentationrules.FRAG_SERIES_TYPE.
        /// </summary>
        private List<int> ionsSeries_;
        private string taxonomy_;
        private string database_;
        private int missed_;
        private double protMass_;
        private string enzyme_;
        private string instrument_;
        private string quantitation_;
        private bool errorTolerant_;
        private bool decoy_;
        private int pepIsotopeError_;
        private string crosslinking_;
        #endregion

        public bool IsSinglyCharged
        {
            get { return this.singlyCharged_; }
            private set
            {
                if (this.singlyCharged_ != value)
                {
                    this.singlyCharged_ = value;
                    this.RaisePropertyChanged("IsSinglyCharged");
                }
            }
        }
        public bool IsCharged2Plus
        {
            get { return this.charge2Plus_; }
            private set
            {
                if (this.charge2Plus_ != value)
                {
                    this.charge2Plus_ = value;
                    this.RaisePropertyChanged("IsCharged2Plus");
                }
            }
        }
        public bool IsCharged3Plus
        {
            get { return this.charge3Plus_; }
            private set
            {
                if (this.charge3Plus_ != value)
                {
                    this.charge3Plus_ = value;
                    this.RaisePropertyChanged("IsCharged3Plus");
                }
            }
        }
        /// <summary>
        /// Replacing the list raises Modifications; editing the returned list in place does not, so
        /// AddModification and the Clear methods raise it themselves.
        /// </summary>
        public List<System.Tuple<string, bool>> Modifications //bool flag is true if fixed mod
        {
            get { return this.modifications_; }
            set
            {
                if (this.modifications_ != value)
                {
                    this.modifications_ = value;
                    this.RaisePropertyChanged("Modifications");
                }
            }
        }
        public List<int> IonsSeries
        {
            get { return this.ionsSeries_; }
            set
            {
                if (this.ionsSeries_ != value)
                {
                    this.ionsSeries_ = value;
                    this.RaisePropertyChanged("IonsSeries");
                }
            }
        }
        /// <summary>
        /// Unit of the peptide tolerance. Even the getter creates pepTol_ if it is missing, so
        /// reading it has a side effect. TolU, Tol and PeptideTolerance all work on that one
        /// object.
        /// </summary>
        public string TolU
        {
            get
            {
                if (this.pepTol_ == null)
                {
                    this.pepTol_ = new Tolerance();
                }

                return this.pepTol_.Unit;
            }
            set 
            {
                if (this.pepTol_ == null)
                {
                    this.pepTol_ = new Tolerance();
                }

                if (this.pepTol_.Unit != value)
                {
                    this.pepTol_.Unit = value;
                    this.RaisePropertyChanged("TolU");
                }
            }
        }
        /// <summary>
        /// Fragment counterpart of TolU, backed by fragTol_ and sharing it with ITol and
        /// FragmentTolerance.
        /// </summary>
        public string ITolU
        {
            get
            {
                if (this.fragTol_ == null)
                {
                    this.fragTol_ = new Tolerance();
                }

                return this.fragTol_.Unit;
            }
            set
            {
                if (this.fragTol_ == null)
                {
                    this.fragTol_ = new Tolerance();
                }

                if (this.fragTol_.Unit != value)
                {
                    this.fragTol_.Unit = value;
                    this.RaisePropertyChanged("ITolU");
                }
            }
        }
        public string Taxonomy
        {
            get { return this.taxonomy_; }
            set
            {
                if (this.taxonomy_ != value)
                {
                    this.taxonomy_ = value;
                    this.RaisePropertyChanged("Taxonomy");
                }
            }
        }
        public string Database
        {
            get { return this.database_; }
            set
            {
                if (this.database_ != value)
                {
                    this.database_ = value;
                    this.RaisePropertyChanged("Database");
                }
            }
        }
        /// <summary>
        /// Writing this changes the object that PeptideTolerance hands out, but only Tol is raised,
        /// not PeptideTolerance.
        /// </summary>
        public double Tol
        {
            get
            {
                if (this.pepTol_ == null)
                {
                    this.pepTol_ = new Tolerance();
                }

                return this.pepTol_.Value;
            }
            set
            {
                if (this.pepTol_ == null)
                {
                    this.pepTol_ = new Tolerance();
                }

                if (this.pepTol_.Value != value)
                {
                    this.pepTol_.Value = value;
                    this.RaisePropertyChanged("Tol");
                }
            }
        }
        public double ITol
        {
            get
            {
                if (this.fragTol_ == null)
                {
                    this.fragTol_ = new Tolerance();
                }

                return this.fragTol_.Value;
            }
            set
            {
                if (this.fragTol_ == null)
                {
                    this.fragTol_ = new Tolerance();
                }

                if (this.fragTol_.Value != value)
                {
                    this.fragTol_.Value = value;
                    this.RaisePropertyChanged("ITol");
                }
            }
        }
        public int Missed
        {
            get { return this.missed_; }
            set
            {
                if (this.missed_ != value)
                {
                    this.missed_ = value;
                    this.RaisePropertyChanged("Missed");
                }
            }
        }
        public double ProtMass
        {
            get { return this.protMass_; }
            set
            {
                if (this.protMass_ != value)
                {
                    this.protMass_ = value;
                    this.RaisePropertyChanged("ProtMass");
                }
            }
        }
        public string Enzyme
        {
            get { return this.enzyme_; }
            set
            {
                if (this.enzyme_ != value)
                {
                    this.enzyme_ = value;
                    this.RaisePropertyChanged("Enzyme");
                }
            }
        }
        public string Instrument
        {
            get { return this.instrument_; }
            set
            {
                if (this.instrument_ != value)
                {
                    this.instrument_ = value;
                    this.RaisePropertyChanged("Instrument");
                }
            }
        }
        public string Quantitation
        {
            get { return this.quantitation_; }
            set
            {
                if (this.quantitation_ != value)
                {
                    this.quantitation_ = value;
                    this.RaisePropertyChanged("Quantitation");
                }
            }
        }
        public string Crosslinking
        {
            get { return this.crosslinking_; }
            set
            {
                if (this.crosslinking_ != value)
                {
                    this.crosslinking_ = value;
                    this.RaisePropertyChanged("Crosslinking");
                }
            }
        }
        public bool ErrorTolerant
        {
            get { return this.errorTolerant_; }
            set
            {
                if (this.errorTolerant_ != value)
                {
                    this.errorTolerant_ = value;
                    this.RaisePropertyChanged("ErrorTolerant");
                }
            }
        }
        public bool Decoy
        {
            get { return this.decoy_; }
            set
            {
                if (this.decoy_ != value)
                {
                    this.decoy_ = value;
                    this.RaisePropertyChanged("Decoy");
                }
            }
        }
        public int PepIsotopeError
        {
            get { return this.pepIsotopeError_; }
            set
            {
                if (this.pepIsotopeError_ != value)
                {
                    this.pepIsotopeError_ = value;
                    this.RaisePropertyChanged("PepIsotopeError");
                }
            }
        }
        /// <summary>
        /// Auto property with no change notification, unlike the other settings.
        /// </summary>
        public bool ICAT { get; set; }
        /// <summary>
        /// Reading goes through GetPeptideTolerance, so it never returns null. Setting replaces the
        /// shared object and raises only PeptideTolerance, not Tol or TolU, even though their
        /// values change with it.
        /// </summary>
        public Tolerance PeptideTolerance
        {
            get { return this.GetPeptideTolerance(); }
            set
            {
                if (this.pepTol_ != value)
                {
                    this.pepTol_ = value;
                    this.RaisePropertyChanged("PeptideTolerance");
                }
            }
        }
        /// <summary>
        /// Fragment twin of PeptideTolerance, read through getFragmentTolerance.
        /// </summary>
        public Tolerance FragmentTolerance
        {
            get { return this.getFragmentTolerance(); }
            set
            {
                if (this.fragTol_ != value)
                {
                    this.fragTol_ = value;
                    this.RaisePropertyChanged("FragmentTolerance");
                }
            }
        }

        //we need to initialise our property here, so users of this class do not have to test for nulls everywhere

        public SearchOptions()
        {
            //initialise empty defaults
            this.Modifications = new List<System.Tuple<string, bool>>();
            this.IonsSeries = new List<int>();
        }

        /// <summary>
        /// The lists must exist before CopyFrom runs, because CopyFrom clears and fills them rather
        /// than allocating them.
        /// </summary>
        public SearchOptions(SearchOptions oldOptions)
        {
            //initialise empty defaults
            this.Modifications = new List<System.Tuple<string, bool>>();
            this.IonsSeries = new List<int>();

            this.CopyFrom(oldOptions);
        }

        /// <summary>
        /// Builds the settings from the search's parameter object. It is read once into
        /// searchParams, and GC.KeepAlive keeps it reachable until every getter below has returned.
        /// </summary>
        public SearchOptions(Search search)
        {
            ms_searchparams searchParams = search.Mascotresfile._params();

            //initialise empty defaults
            this.Modifications = new List<System.Tuple<string, bool>>();
            this.IonsSeries = new List<int>();

            //ions series and charges selections
            string series = searchParams.getRULES();

            // RULES is a comma-separated list of numbers. 1, 2 and 3 turn on the matching charge
            // flags, and any other value is kept as an ion series code. For example, "1,2,8,9"
            // sets IsSinglyCharged and IsCharged2Plus and leaves IonsSeries as [8, 9].
            if (!series.IsNullOrWhiteSpace())
            {
                foreach (string serie in series.SplitCSV())
                {
                    var val = serie.ToInt(0);

                    if (val >= 1 && val < 4)
                    {
                        switch (val)
                        {
                            case 1:
                                this.IsSinglyCharged = true;
                                break;
                            case 2:
                                this.IsCharged2Plus = true;
                                break;
                            case 3:
                                this.IsCharged3Plus = true;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        this.IonsSeries.Add(serie.ToInt(0));
                    }
                }
            }

            // Fixed modifications are numbered from 1. Reading stops at the first index whose name
            // is blank, so a gap in the numbering ends the list there. They are stored with flag
            // true, ahead of the variable ones.
            int modIndex = 1;
            bool finished = false;
            do
            {
                string mod = searchParams.getFixedModsName(modIndex);
                if (mod.IsNullOrWhiteSpace())
                {
                    finished = true;
                }
                else
                {
                    //add to fixed mods
                    this.Modifications.Add(new System.Tuple<string, bool>(mod, true));
                }
                modIndex++;
            }
            while (finished == false);

            //get list of all var mods
            finished = false;
            // Same scan for variable modifications, stored with flag false after the fixed ones.
            modIndex = 1;
            do
            {
                string mod = searchParams.getVarModsName(modIndex);
                if (mod.IsNullOrWhiteSpace())
                {
                    finished = true;
                }
                else
                {
                    //add to var mods
                    this.Modifications.Add(new System.Tuple<string, bool>(mod, false));
                }
                modIndex++;
            }
            while (finished == false);

            // These go through the property setters, so the unit assignments create the tolerance
            // objects and each changed value raises its own event.
            this.TolU = searchParams.getTOLU();
            this.ITolU = searchParams.getITOLU();
            this.Taxonomy = searchParams.getTAXONOMY();
            this.Database = searchParams.getDB();
            this.Tol = searchParams.getTOL();
            this.ITol = searchParams.getITOL();
            this.Missed = searchParams.getPFA();
            this.ProtMass = searchParams.getSEG();
            this.Enzyme = searchParams.getCLE();
            this.Instrument = searchParams.getINSTRUMENT();
            this.Quantitation = searchParams.getQUANTITATION();
            this.ErrorTolerant = searchParams.getERRORTOLERANT();
            // Only an exact 1 counts as decoy; any other number gives false.
            this.Decoy = searchParams.getDECOY() == 1;
            this.PepIsotopeError = searchParams.getPEP_ISOTOPE_ERROR();
            this.ICAT = searchParams.getICAT();
            this.Crosslinking = searchParams.getCROSSLINKING();

            // Keeps searchParams reachable up to this point, so the garbage collector cannot
            // reclaim it while the getters above are still running.
            GC.KeepAlive(searchParams);
        }

        /// <summary>
        /// Replaces this instance's lists with copies of the source's entries, then assigns each
        /// scalar setting through its property. Tuples are rebuilt with the same name and flag, so
        /// the two instances share no list or tuple. Tolerances are copied by unit and value into
        /// this instance's own tolerance objects. A null source leaves both lists empty and every
        /// other setting untouched. The list refills raise no event; scalar assignments raise one
        /// only for values that differ.
        /// </summary>
        public void CopyFrom(SearchOptions oldOptions)
        {
            this.Modifications.Clear();
            this.IonsSeries.Clear();

            if (oldOptions != null)
            {
                if (oldOptions.Modifications != null && oldOptions.Modifications.Count > 0)
                {
                    foreach (var mod in oldOptions.Modifications)
                    {
                        this.Modifications.Add(new Tuple<string, bool>(mod.Item1, mod.Item2));
                    }
                }
                if (oldOptions.IonsSeries != null && oldOptions.IonsSeries.Count > 0)
                {
                    foreach (var series in oldOptions.IonsSeries)
                    {
                        this.IonsSeries.Add(series);
                    }
                }

                this.TolU = oldOptions.TolU;
                this.ITolU = oldOptions.ITolU;
                this.Taxonomy = oldOptions.Taxonomy;
                this.Database = oldOptions.Database;
                this.Tol = oldOptions.Tol;
                this.ITol = oldOptions.ITol;
                this.Missed = oldOptions.Missed;
                this.ProtMass = oldOptions.ProtMass;
                this.Enzyme = oldOptions.Enzyme;
                this.Instrument = oldOptions.Instrument;
                this.Quantitation = oldOptions.Quantitation;
                this.ErrorTolerant = oldOptions.ErrorTolerant;
                this.Decoy = oldOptions.Decoy;
                this.PepIsotopeError = oldOptions.PepIsotopeError;
                this.ICAT = oldOptions.ICAT;
                this.Crosslinking = oldOptions.Crosslinking;
            }
        }

        /// <summary>
        /// Appends a SearchOptions element, with attributes and child elements, to parent. The
        /// parent's name decides which attributes are written. Under fragmentTab or Fragment, the
        /// enzyme, missed cleavages, peptide tolerance and unit, instrument, protein mass and
        /// taxonomy are left out. Under digestTab or Digest, the fragment tolerance and unit,
        /// instrument, protein mass and taxonomy are left out. Any other parent gets them all.
        /// </summary>
        internal void ToXML(System.Xml.XmlDocument doc, System.Xml.XmlElement parent, string xmlSchemaString = "http://www.quasanix.com/xmlns/schema/distiller_preferences_1")
        {
            // Names are compared with EqualsIgnoreCase, and two spellings are accepted for each
            // kind of parent.
            bool isFrag = parent.Name.EqualsIgnoreCase("fragmentTab");
            bool isDigest = parent.Name.EqualsIgnoreCase("digestTab");
            bool isDigestXML = parent.Name.EqualsIgnoreCase("Digest");
            bool isFragmentXML = parent.Name.EqualsIgnoreCase("Fragment");
            // Every element is created in the namespace given by xmlSchemaString, which defaults
            // to the preferences schema.
            XmlElement searchOptions = doc.CreateElement("SearchOptions", xmlSchemaString);
            //attributes
            searchOptions.SetAttribute("ErrorTolerant", this.ErrorTolerant.ToOneOrZero());

            // A null or whitespace database is written as an empty attribute value; Crosslinking
            // below is handled the same way.
            searchOptions.SetAttribute("Database", !this.Database.IsNullOrWhiteSpace() ? this.Database : "" );

            searchOptions.SetAttribute("Decoy", this.Decoy.ToOneOrZero());

            if (!isFrag && !isFragmentXML)
            {
                searchOptions.SetAttribute("Enzyme", this.Enzyme);
            }
            if (!isDigest && !isDigestXML)
            {
                searchOptions.SetAttribute("FragTol", this.ITol.ToBase64());
            }
            if (!isDigest && !isDigestXML)
            {
                searchOptions.SetAttribute("FragUnit", this.ITolU);
            }
            if (!isFrag && !isDigest && !isDigestXML && !isFragmentXML)
            {
                searchOptions.SetAttribute("Instrument", this.Instrument);
            }
            if (!isFrag && !isFragmentXML)
            {
                searchOptions.SetAttribute("Missed", this.Missed.ToString());
            }

            // Written for every parent, as are ErrorTolerant, Database, Decoy, Quantitation and
            // Crosslinking.
            searchOptions.SetAttribute("PepIsotopeError", this.PepIsotopeError.ToString());
            if (!isFrag && !isFragmentXML)
            {
                searchOptions.SetAttribute("PepTol", this.Tol.ToBase64());
            }
            if (!isFrag && !isFragmentXML)
            {
                searchOptions.SetAttribute("PepUnit", this.TolU);
            }
            if (!isFrag && !isDigest && !isDigestXML && !isFragmentXML)
            {
                searchOptions.SetAttribute("ProtMass", this.ProtMass.ToBase64());
            }
            searchOptions.SetAttribute("Quantitation", this.Quantitation);
            searchOptions.SetAttribute("Crosslinking", this.Crosslinking.IsNullOrWhiteSpace() ? string.Empty : this.Crosslinking);
            if (!isFrag && !isDigest && !isDigestXML && !isFragmentXML)
            {
                searchOptions.SetAttribute("Taxonomy", this.Taxonomy);
            }

            parent.AppendChild(searchOptions);

            //modifications
            XmlElement modifications = doc.CreateElement("Modifications", xmlSchemaString);
            // The Modifications element, carrying ICAT, is written even when there are no
            // modifications, so ICAT always appears. Each Mod records its name and "fix" or "var"
            // according to the tuple flag.
            modifications.SetAttribute("ICAT", this.ICAT.ToOneOrZero());
            searchOptions.AppendChild(modifications);
            if (this.Modifications != null && this.Modifications.Count > 0)
            {
                foreach (var mod in this.Modifications)
                {
                    XmlElement modToAdd = doc.CreateElement("Mod", xmlSchemaString);
                    modToAdd.SetAttribute("Name", mod.Item1);
                    modToAdd.SetAttribute("type", mod.Item2 == true ? "fix" : "var");
                    modifications.AppendChild(modToAdd);
                }
            }

            //ions series
            if (this.IonsSeries != null && this.IonsSeries.Count > 0)
            {
                // Written only when the list has entries, as one comma-joined attribute. For
                // example, [8, 9] becomes Ions="8,9", the form AddIonsSeries(string) parses.
                XmlElement ionSeries = doc.CreateElement("IonSeries", xmlSchemaString);
                ionSeries.SetAttribute("Ions", string.Join(",", IonsSeries));
                searchOptions.AppendChild(ionSeries);
            }
        }

        /// <summary>
        /// Converts the stored codes, in order, into a PurifierIonSeriesCollection; a null or empty
        /// list gives an empty collection.
        /// </summary>
        public PurifierIonSeriesCollection GetIonSeries()
        {
            PurifierIonSeriesCollection series = new PurifierIonSeriesCollection();
            if (this.IonsSeries != null && this.IonsSeries.Count > 0)
            {
                foreach (var serie in this.IonsSeries)
                {
                    // The cast does not check that the number is a defined FRAG_SERIES_TYPE
                    // member.
                    series.AppendIon((ms_fragmentationrules.FRAG_SERIES_TYPE)serie);
                }
            }

            return series;
        }

        /// <summary>
        /// Ignores blank names and exact duplicates. Tuple equality compares both name and flag, so
        /// the same name can be held once as fixed and once as variable. Recreates the list if it
        /// was set to null, and raises Modifications only when an entry is added.
        /// </summary>
        public void AddModification(string name, bool fixedMod)
        {
            if (name.IsNullOrWhiteSpace())
            {
                return;
            }

            if (this.Modifications == null)
            {
                this.Modifications = new List<System.Tuple<string, bool>>();
            }

            var mod = new System.Tuple<string, bool>(name, fixedMod);
            if (!this.Modifications.Contains(mod))
            {
                this.Modifications.Add(mod);
                this.RaisePropertyChanged("Modifications");
            }
        }
        /// <summary>
        /// Takes entries separated by ';', each a name and a flag separated by ','. Each pair goes
        /// to AddModification, so blank names and duplicates are skipped the same way.
        /// MSUtils.GetBooleanValue turns the flag text into the fixed-modification flag.
        /// </summary>
        public void AddModifications(string modsString)
        {
            if (!modsString.IsNullOrWhiteSpace())
            {
                var mods = modsString.Split(new char[] { ';' }); //split into single mods
                foreach (var mod in mods)
                {
                    var parts = mod.Split(new char[] { ',' });
                    AddModification(parts[0], MSUtils.GetBooleanValue(parts[1]));
                }
            }
        }
        /// <summary>
        /// Raises Modifications only if there was something to remove.
        /// </summary>
        public void ClearModifications()
        {
            if (this.Modifications != null && this.Modifications.Count > 0)
            {
                this.Modifications.Clear();
                this.RaisePropertyChanged("Modifications");
            }
        }
        /// <summary>
        /// Removes every entry whose flag is false and keeps the fixed ones.
        /// </summary>
        public void ClearVariableModifications()
        {
            var varMods = this.Modifications.Where(m => m.Item2 == false);
            // The lazy Where query is copied into toRemove first, because removing from
            // Modifications while that query is still enumerating it would throw
            // InvalidOperationException.
            var toRemove = new List<Tuple<string, bool>>();
            foreach (var mod in varMods)
            {
                toRemove.Add(mod);
            }
            foreach (var mod in toRemove)
            {
                this.Modifications.Remove(mod);
            }

            // Raised even when nothing was removed.
            this.RaisePropertyChanged("Modifications");
        }
        /// <summary>
        /// Adds a code once: duplicates are ignored, and IonsSeries is raised only for a new code.
        /// A null list is recreated first.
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
                this.RaisePropertyChanged("IonsSeries");
            }
        }

        /// <summary>
        /// Names of fixed modifications in stored order. The read-only wrapper sits over a newly
        /// built list, so later changes to Modifications do not show in it.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<string> GetFixedModifications()
        {
            return this.getModifications(true).AsReadOnly();
        }
        public System.Collections.ObjectModel.ReadOnlyCollection<string> GetVariableModifications()
        {
            return this.getModifications(false).AsReadOnly();
        }

        /// <summary>
        /// Filters on the fixed flag and keeps only names, so a name held both ways appears in both
        /// results.
        /// </summary>
        private List<string> getModifications(bool fixedMods)
        {
            //bool flag is true if fixed mod
            return this.Modifications.Where(m => m.Item2 == fixedMods).Select(m => m.Item1).ToList();
        }

        /// <summary>
        /// Parses a comma-separated list. For example, "8,x,9,8" adds 8 and 9: "x" fails
        /// int.TryParse and is skipped, and the second 8 is dropped as a duplicate by
        /// AddIonsSeries(int).
        /// </summary>
        public void AddIonsSeries(string series)
        {
            if (!series.IsNullOrWhiteSpace())
            {
                var parts = series.Split(new char[] { ',' });
                foreach (var part in parts)
                {
                    int value;
                    if (int.TryParse(part, out value))
                    {
                        this.AddIonsSeries(value);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the tolerance on the first call and returns the stored object itself. Changing
        /// its Unit or Value directly therefore changes TolU and Tol without raising any event.
        /// </summary>
        public Tolerance GetPeptideTolerance()
        {
            if (this.pepTol_ == null)
            {
                this.pepTol_ = new Tolerance();
            }

            return pepTol_;
        }

        /// <summary>
        /// Fragment counterpart of GetPeptideTolerance, with the same shared-object behaviour.
        /// </summary>
        public Tolerance getFragmentTolerance()
        {
            if (this.fragTol_ == null)
            {
                this.fragTol_ = new Tolerance();
            }

            return fragTol_;
        }

        internal void ParseXML(string xml)
        {
            if (!string.IsNullOrWhiteSpace(xml))
            {

                using (XmlReader xmlReader = XmlReader.Create(new System.IO.StringReader(xml)))
                {
                    // If no SearchOptions element is found, nothing is changed.
                    if (xmlReader.ReadToFollowing("SearchOptions"))
                    {
                        this.TolU = xmlReader.GetAttribute("PepUnit");
                        this.ITolU = xmlReader.GetAttribute("FragUnit");
                        this.Taxonomy = xmlReader.GetAttribute("Taxonomy");
                        this.Database = xmlReader.GetAttribute("Database");
                        this.Enzyme = xmlReader.GetAttribute("Enzyme");
                        this.Instrument = xmlReader.GetAttribute("Instrument");
                        this.Quantitation = xmlReader.GetAttribute("Quantitation");
                        this.Crosslinking = xmlReader.GetAttribute("Crosslinking");

                        //doubles/ints
                        this.Tol = xmlReader.GetAttribute("PepTol").ToDouble(this.Tol);
                        this.ITol = xmlReader.GetAttribute("FragTol").ToDouble(this.ITol);
                        this.ProtMass = xmlReader.GetAttribute("ProtMass").ToDouble(this.ProtMass);
                        int value;
                        if (int.TryParse(xmlReader.GetAttribute("Missed"), out value))
                        {
                            this.Missed = value;
                        }
                        // ErrorTolerant and Decoy are stored as integers: any positive number
                        // means true, and 0 or a negative number means false.
                        if (int.TryParse(xmlReader.GetAttribute("ErrorTolerant"), out value))
                        {
                            this.ErrorTolerant = value > 0;
                        }
                        if (int.TryParse(xmlReader.GetAttribute("Decoy"), out value))
                        {
                            this.Decoy = value > 0;
                        }
                        if (int.TryParse(xmlReader.GetAttribute("PepIsotopeError"), out value))
                        {
                            this.PepIsotopeError = value;
                        }

                        // The Mod children are re-read from a separate reader over the outer XML.
                        // ReadOuterXml moves the main reader past Modifications, which is why
                        // IonSeries is then looked for as the current node, a descendant, a
                        // sibling or anywhere following.
                        if (xmlReader.ReadToDescendant("Modifications"))
                        {
                            // ICAT is read from the Modifications element before ReadOuterXml
                            // moves the reader past it.
                            this.ICAT = xmlReader.GetAttribute("ICAT").ToBool();
                            using (XmlReader depthReader = XmlReader.Create(new System.IO.StringReader(xmlReader.ReadOuterXml())))
                            {
                                // Each Mod is found in document order. Only a type of exactly
                                // "fix" makes a fixed modification; anything else, including a
                                // missing type, makes a variable one.
                                while (depthReader.ReadToFollowing("Mod"))
                                {
                                    this.AddModification(depthReader.GetAttribute("Name"), depthReader.GetAttribute("type") == "fix");
                                }
                            }
                        }
                        if ((xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "IonSeries") || xmlReader.ReadToDescendant("IonSeries") || xmlReader.ReadToNextSibling("IonSeries") || xmlReader.ReadToFollowing("IonSeries"))
                        {
                            // Goes through AddIonsSeries(string), so codes that do not parse are
                            // skipped and codes already held are not added again.
                            this.AddIonsSeries(xmlReader.GetAttribute("Ions"));
                        }

                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name if any handler is attached; every setter
        /// passes its own property name.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
