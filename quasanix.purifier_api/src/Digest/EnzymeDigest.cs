/*
 * Builds a theoretical enzyme digest. Proteins are collected into a set. Calculate then cleaves
 * each protein's sequence with the configured enzyme and missed-cleavage limit, and expands each
 * peptide into its modification combinations. For every enabled charge state it records an entry
 * with Mr, m/z, modification titles and the index of any matching peak. Search options come from
 * the first protein that supplies them, otherwise lazily from the project's digest preferences,
 * which also give the charge flags and colours. EnzymeDigestUser digests one user-defined protein
 * and derives its preferences from its own digest record rather than the project's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using mdroapi;
using quasanix.msparser;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.resources;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.Digest
{
    public class EnzymeDigest
    {
        /// <summary>
        /// Source, level and message id passed along with each variable modification name that
        /// getSelectedVariableMods logs.
        /// </summary>
        private const ms_loggingmonitor.Source_e ModLogSource = (ms_loggingmonitor.Source_e)6;
        private const ms_loggingmonitor.Level_e ModLogLevel = (ms_loggingmonitor.Level_e)4;
        private const int ModLogMessageId = 263068;

        protected IProjectManager manager_;
        /// <summary>
        /// Proteins to digest; being a set, adding the same protein twice keeps one copy, and
        /// Calculate walks them in the set's enumeration order.
        /// </summary>
        protected HashSet<IPurifierProtein> proteins_;
        /// <summary>
        /// Colours copied into each DigestGlue by Calculate; filled in by ApplyPreferences.
        /// </summary>
        protected int clrPeak_;
        protected int clrLine_;
        /// <summary>
        /// One flag per charge, the index being the charge magnitude: a true at index 2 asks for 2+
        /// entries, or 2- in negative mode.
        /// </summary>
        private List<bool> defaultCharge_;
        private DigestPreferences digPrefs_;
        /// <summary>
        /// Null until DoAddProtein takes options from a protein or GetSearchOptions falls back to
        /// the digest preferences.
        /// </summary>
        private SearchOptions searchOptions_;
        private IScanType scanType_;
        /// <summary>
        /// Last peak list used by Calculate, reused when a later call passes null.
        /// </summary>
        private IPeakList2 peaks_;

        public IPeakList2 PeakList
        {
            get { return peaks_; }
            set { peaks_ = value; }
        }

        public List<bool> DefaultCharge
        {
            get { return defaultCharge_; }
            set { defaultCharge_ = value; }
        }

        /// <summary>
        /// One digit per charge flag, e.g. [false, true, true] gives "011", the same form
        /// ApplyCharges parses.
        /// </summary>
        public string ChargeAsString
        {
            get
            {
                var result = new StringBuilder();
                foreach (var chrg in defaultCharge_)
                {
                    result.Append(chrg ? 1 : 0);
                }
                return result.ToString();
            }
        }

        public mdroIonPolarity_e Polarity { get; private set; }

        public string Name { get; protected set; }

        /// <summary>
        /// Assigning a different non-null scan type also copies its ion polarity; assigning null
        /// leaves Polarity as it was. Calculate can override Polarity again from the peak list.
        /// </summary>
        public IScanType ScanType
        {
            get { return scanType_; }
            set
            {
                if (scanType_ != value)
                {
                    scanType_ = value;
                    if (scanType_ != null)
                    {
                        Polarity = ScanType.IonPolarity;
                    }
                }
            }
        }

        public IProjectManager Manager
        {
            get { return manager_; }
            protected set { manager_ = value; }
        }

        /// <summary>
        /// manager_ must be set before ApplyCharges, which reads preferences through it.
        /// ApplyCharges reaches the virtual GetDigestPreferences, so a subclass override runs here
        /// before the subclass's own fields are set. Polarity starts positive until a scan type or
        /// peak list says otherwise.
        /// </summary>
        public EnzymeDigest(IProjectManager manager)
        {
            manager_ = manager;
            ApplyCharges();
            Polarity = mdroIonPolarity_e.mdroIonPolarityPos;
            proteins_ = new HashSet<IPurifierProtein>();
        }

        /// <summary>
        /// A mixture protein is expanded and each component is added on its own; any other protein
        /// is added as is.
        /// </summary>
        public virtual void AddProtein(IPurifierProtein protein)
        {
            if (protein is PurifierProteinMascot && (protein as PurifierProteinMascot).IsPMFMixture)
            {
                foreach (var mix in (protein as PurifierProteinMascot).GetPMFMixtureComponents())
                {
                    DoAddProtein(mix);
                }
            }
            else
            {
                DoAddProtein(protein);
            }
        }
        /// <summary>
        /// Search options are taken only from the first protein able to supply them; later proteins
        /// never replace them. A ProteinT supplies them through the project digest whose Protein
        /// matches it; with no match the options stay null for the next protein or for the
        /// GetSearchOptions fallback.
        /// </summary>
        protected virtual void DoAddProtein(IPurifierProtein protein)
        {
            if (!proteins_.Contains(protein))
            {
                proteins_.Add(protein);
            }
            if (protein is PurifierProteinMascot)
            {
                if (searchOptions_ == null)
                {
                    searchOptions_ = new SearchOptions((protein as PurifierProteinMascot).SearchResult);
                }
            }
            else if (protein is ProteinT)
            {
                if (searchOptions_ == null)
                {
                    DigestT digest = Manager.DistillerData.Digests.Where(d => d.Protein == protein).FirstOrDefault();
                    if (digest != null)
                    {
                        searchOptions_ = new SearchOptions(digest.SearchOptions);
                    }
                }
            }
        }

        /// <summary>
        /// Unwraps the underlying peak list and forwards to the IPeakList2 overload; null is passed
        /// on as null so the cached list can be reused.
        /// </summary>
        public DigestGlue Calculate(PeakList peaks)
        {
            DigestGlue glue = null;

            if (peaks == null)
            {
                glue = Calculate((IPeakList2)null);
            }
            else
            {
                glue = Calculate(peaks.MdroPeakList as IPeakList2);
            }

            return glue;
        }

        /// <summary>
        /// Needs Manager with its config files and digest manager. The returned glue is also
        /// registered with the project's digest manager.
        /// </summary>
        public DigestGlue Calculate(IPeakList2 peaks)
        {
            // A null argument reuses the cached list; otherwise the argument becomes the new
            // cache, including null when nothing was cached.
            if (peaks == null && peaks_ != null)
            {
                peaks = peaks_;
            }
            else
            {
                peaks_ = peaks;
            }

            DigestList result = new DigestList();
            DigestGlue glue = new DigestGlue();

            // Polarity priority: the peak list's scan type, then the ScanType property, else the
            // current value.
            if (peaks_ != null)
            {
                Polarity = peaks_.ScanType2.IonPolarity;
            }
            else if (scanType_ != null)
            {
                Polarity = scanType_.IonPolarity;
            }

            glue.DigestList = result;
            glue.LineColour = clrLine_;
            glue.PeakColour = clrPeak_;

            List<bool> charges = DefaultCharge;

            ms_aahelper digest = new ms_aahelper();
            // The enzyme is left unset when its name is blank or equals NONE ignoring case.
            if (!GetSearchOptions().Enzyme.IsNullOrWhiteSpace() && !GetSearchOptions().Enzyme.EqualsIgnoreCase("NONE"))
            {
                digest.setEnzyme(manager_.MascotConfigFiles.EnzymeFile.getEnzymeByName(GetSearchOptions().Enzyme));
            }
            digest.setMasses(manager_.MascotConfigFiles.Masses);

            ms_modvector fixedModifications = getSelectedFixedMods();
            ms_modvector variableModifications = getSelectedVariableMods();

            // Modifications are prepared only against the first protein, and the same fixed and
            // variable vectors then serve every protein.
            if (proteins_.Count > 0)
            {
                int i = 0;
                IPurifierProtein protein = proteins_.ElementAt(i);
                protein.PrepareModsForDigest(fixedModifications, variableModifications, manager_);
                digest.setAvailableModifications(fixedModifications, variableModifications);

                // Peak lookup for calculated Mr values, built with the search's peptide tolerance.
                MassList massList = new MassList(peaks, GetSearchOptions().GetPeptideTolerance(), MassList.MASSTYPE.eMr);

                // Walks the set by position with ElementAt until the index passes the last
                // protein; proteins with a blank sequence add no entries.
                while (protein != null)
                {
                    if (!protein.Sequence.IsNullOrWhiteSpace())
                    {
                        string sequence = protein.Sequence;
                        int sequenceLength = protein.Sequence.Length;
                        // Cleavage iteration allows up to the search's missed-cleavage count.
                        digest.startIteratePeptides(sequence, sequenceLength, GetSearchOptions().Missed);
                        while (digest.getNextPeptide())
                        {
                            int start = digest.getPepStart();
                            int end = digest.getPepEnd();
                            // Each combo is one arrangement of variable modifications over
                            // residues start to end, giving one entry per combo for each enabled
                            // charge.
                            int combos = protein.GetPeptideCount(start, end);
                            for (int combo = 0; combo < combos; combo++)
                            {
                                vectori mods = protein.CreateModVector(combo, start, end, variableModifications);
                                // One counter per available variable modification, filled from
                                // mods by calcNumModded for the m/z calculation.
                                vectori numThatmustbeModded = new vectori();
                                numThatmustbeModded.Resize(digest.getVarMods().getNumberOfModifications(), 0);
                                calcNumModded(mods, numThatmustbeModded);

                                ms_errs errors = new ms_errs();
                                for (int z = 0; z < charges.Count; z++)
                                {
                                    if (charges[z])
                                    {
                                        errors.clearAllErrors();
                                        vectori risFg = new vectori();

                                        // The flag index is the charge and negative mode flips its
                                        // sign: flags "0110" give charges 1 and 2, or -1 and -2.
                                        int chargeState = z;
                                        if (Polarity == mdroIonPolarity_e.mdroIonPolarityNeg)
                                        {
                                            chargeState = -z;
                                        }
                                        ms_peptide pep;

                                        pep = digest.createPeptide(sequence, sequenceLength, start, end, mods, risFg, chargeState, MASS_TYPE.MASS_TYPE_MONO, errors);

                                        double massMr = pep.getMrCalc();

                                        var mZ = digest.calcPeptideMZ(sequence, sequenceLength, start, end, numThatmustbeModded, chargeState, MASS_TYPE.MASS_TYPE_MONO, errors);

                                        DigestEntry entry = new DigestEntry();
                                        // Start and end are 1-based and inclusive: start 3, end 7
                                        // gives Substring(2, 5), residues 3 to 7.
                                        entry.Sequence = sequence.Substring(start - 1, end - start + 1);
                                        entry.Charge = chargeState;
                                        entry.StartResidue = start;
                                        entry.EndResidue = end;
                                        entry.MoverZ = mZ;
                                        entry.CalculatedMr = massMr;
                                        entry.Accession = protein.Accession;
                                        entry.MissedCleavages = digest.getMissed();

                                        // mods holds a 1-based modification number per slot, 0
                                        // meaning none: slot 0 is the N-terminus, the last slot
                                        // the C-terminus, and slot j between them is peptide
                                        // residue j, whose letter is Sequence[j - 1].
                                        for (int j = 0; j < mods.Count; j++)
                                        {
                                            if (mods[j] > 0)
                                            {
                                                ms_modification mod = variableModifications.getModificationByNumber(mods[j] - 1);
                                                string title = string.Empty;
                                                if (j == 0)
                                                {
                                                    title = string.Format("{0} {1}", PurifierRes.IDS_NTERMMOD, mod.GetCleanTitle());
                                                }
                                                else if (j == mods.Count - 1)
                                                {
                                                    title = string.Format("{0} {1}", PurifierRes.IDS_CTERMMOD, mod.GetCleanTitle());
                                                }
                                                else
                                                {
                                                    // E.g. slot 3 of PEMTK gives a title starting "M3".
                                                    title = string.Format("{0}{1} {2}", entry.Sequence[j - 1], j, mod.GetCleanTitle());
                                                }
                                                if (!title.IsNullOrWhiteSpace())
                                                {
                                                    entry.AddVarModification(title);
                                                }
                                            }
                                        }

                                        // PeakID stays 0 when no peak matches this mass at this
                                        // charge.
                                        entry.PeakID = 0;
                                        int? index;
                                        double? error;
                                        if (massList.CheckMass(massMr, chargeState, out index, out error))
                                        {
                                            entry.PeakID = index.Value;
                                        }

                                        result.Add(entry);
                                        
                                        // Keeps these wrappers reachable until this point so the
                                        // garbage collector cannot collect them earlier.
                                        GC.KeepAlive(pep);
                                        GC.KeepAlive(risFg);
                                    }
                                }
                                GC.KeepAlive(mods);
                                GC.KeepAlive(numThatmustbeModded);
                                GC.KeepAlive(errors);
                            }
                        }
                    }
                    ++i;
                    protein = i < proteins_.Count ? proteins_.ElementAt(i) : null;
                }
            }

            GC.KeepAlive(fixedModifications);
            GC.KeepAlive(variableModifications);
            GC.KeepAlive(digest);

            // The glue is registered even when no protein or charge produced an entry.
            Manager.DigestManager.AddDigestGlue(glue);
            return glue;
        }

        /// <summary>
        /// Copies line and peak colours from the digest preferences for the next Calculate.
        /// </summary>
        public virtual void ApplyPreferences()
        {
            clrPeak_ = GetDigestPreferences().ClrPeak;
            clrLine_ = GetDigestPreferences().ClrLine;
        }

        /// <summary>
        /// Resolves each fixed modification name from the search options in the modification file;
        /// names not found are dropped, and a null list gives an empty vector.
        /// </summary>
        private ms_modvector getSelectedFixedMods()
        {
            var mods = GetSearchOptions().GetFixedModifications();
            ms_modvector result = new ms_modvector();
            if (mods != null)
            {
                foreach (var mod in mods)
                {
                    ms_modification modification = manager_.MascotConfigFiles.ModFile.getModificationByName(mod);
                    if (modification != null)
                    {
                        result.appendModification(modification);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same lookup for variable modifications, logging each name first. The vector's order
        /// defines modification numbers: number n in a mod vector is entry n - 1.
        /// </summary>
        private ms_modvector getSelectedVariableMods()
        {
            var mods = GetSearchOptions().GetVariableModifications();
            ms_modvector result = new ms_modvector();
            if (mods != null)
            {
                foreach (var mod in mods)
                {
                    ms_loggingmonitor.getDefaultMonitor().LogMessage(mod, ModLogSource, ModLogLevel, ModLogMessageId, "E:\\build_2.7.1\\workdir\\purifier-proj\\purifier\\src\\PurifierApi\\Digest\\EnzymeDigest.cs", 349);
                    ms_modification modification = manager_.MascotConfigFiles.ModFile.getModificationByName(mod);
                    if (modification != null)
                    {
                        result.appendModification(modification);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Counts each variable modification: mods {0, 2, 0, 2, 1} adds 1 to slot 0 and 2 to slot
        /// 1. Every nonzero number must be within the counter vector's size.
        /// </summary>
        private void calcNumModded(vectori mods, vectori numThatmustbeModded)
        {
            foreach (int modNum in mods)
            {
                if (modNum > 0)
                {
                    numThatmustbeModded[modNum - 1]++;
                }
            }
        }

        /// <summary>
        /// Rebuilds DefaultCharge from the preference string, one flag per character, true only for
        /// '1'. With no preferences the list is empty and Calculate emits no entries.
        /// </summary>
        protected void ApplyCharges()
        {
            defaultCharge_ = new List<bool>();
            if (GetDigestPreferences() != null)
            {
                foreach (char chr in GetDigestPreferences().Charges.ToCharArray())
                {
                    defaultCharge_.Add((chr == '1' ? true : false));
                }
            }
        }

        /// <summary>
        /// Cached once found; while manager_ is null it stays null and is looked up again on the
        /// next call.
        /// </summary>
        protected virtual DigestPreferences GetDigestPreferences()
        {
            if (digPrefs_ == null && manager_ != null)
            {
                digPrefs_ = manager_.DistillerData.DigestPrefs;
            }
            return digPrefs_;
        }
        /// <summary>
        /// Falls back to the project's digest preference options when no protein supplied options.
        /// </summary>
        protected virtual SearchOptions GetSearchOptions()
        {
            if (searchOptions_ == null)
            {
                searchOptions_ = manager_.DistillerData.DigestPrefs.SearchOptions;
            }
            return searchOptions_;
        }
    }

    /// <summary>
    /// Digests a single user-defined protein held in a DigestT record, whose colours, charges and
    /// search options stand in for the project's preferences.
    /// </summary>
    public class EnzymeDigestUser : EnzymeDigest
    {
        DigestT digest_;
        DigestPreferences prefs_;

        /// <summary>
        /// Refreshes the record's colours, charges and search options from the current preferences
        /// before handing it out.
        /// </summary>
        public DigestT Digest
        {
            get
            {
                digest_.LineColour = GetDigestPreferences().ClrLine;
                digest_.Charge = GetDigestPreferences().Charges;
                digest_.PeakColour = GetDigestPreferences().ClrPeak;
                digest_.SearchOptions = GetDigestPreferences().SearchOptions;

                return digest_;
            }
        }

        /// <summary>
        /// The base constructor ran ApplyCharges while digest_ was still null, so charges are
        /// applied again once the record exists. The record gets a protein with empty fields.
        /// </summary>
        public EnzymeDigestUser(string name, SearchOptions searchOptions, IProjectManager manager)
            : base(manager)
        {
            digest_ = new DigestT(name, manager.DistillerData.DigestPrefs.Charges, searchOptions, new ProteinT("", "", "", "", ""), manager.DistillerData.DigestPrefs.ClrLine, manager.DistillerData.DigestPrefs.ClrPeak);
            Name = name;
            AddProtein(digest_.Protein);
            ApplyPreferences();
            ApplyCharges();
        }

        /// <summary>
        /// The given preferences go into prefs_, so GetDigestPreferences returns them instead of
        /// building a set from the record.
        /// </summary>
        public EnzymeDigestUser(string name, DigestPreferences preferences, IProjectManager manager)
            : base(manager)
        {
            digest_ = new DigestT(name, preferences.Charges, preferences.SearchOptions, new ProteinT("", "", "", "", ""), preferences.ClrLine, preferences.ClrPeak);
            prefs_ = preferences;
            Name = name;
            AddProtein(digest_.Protein);
            ApplyPreferences();
            ApplyCharges();
        }

        /// <summary>
        /// Wraps an existing record; its protein becomes the only one digested.
        /// </summary>
        public EnzymeDigestUser(DigestT digest, IProjectManager manager)
            : base(manager)
        {
            digest_ = digest;
            Name = digest.Name;
            AddProtein(digest.Protein);
            ApplyPreferences();
            ApplyCharges();
        }

        /// <summary>
        /// Colours come from the record rather than from preferences.
        /// </summary>
        public override void ApplyPreferences()
        {
            this.clrLine_ = digest_.LineColour;
            this.clrPeak_ = digest_.PeakColour;
        }

        /// <summary>
        /// Only a ProteinT is accepted, and it replaces any earlier protein; anything else is
        /// ignored. DoAddProtein is not called, so search options come from GetSearchOptions.
        /// </summary>
        public override void AddProtein(IPurifierProtein protein)
        {
            if (protein is ProteinT)
            {
                proteins_ = new HashSet<IPurifierProtein>();
                proteins_.Add(protein);
            }
        }

        /// <summary>
        /// Built once from the record when no preferences were passed in; returns null before
        /// digest_ is set, as during the base constructor.
        /// </summary>
        protected override DigestPreferences GetDigestPreferences()
        {
            if (prefs_ == null && digest_ != null)
            {
                prefs_ = new DigestPreferences();
                prefs_.Charges = digest_.Charge;
                prefs_.ClrLine = digest_.LineColour;
                prefs_.ClrPeak = digest_.PeakColour;
                prefs_.SearchOptions = digest_.SearchOptions;
            }
            return prefs_;
        }

        /// <summary>
        /// Uses the preferences' options, bypassing the base class cache.
        /// </summary>
        protected override SearchOptions GetSearchOptions()
        {
            return GetDigestPreferences().SearchOptions;
        }
    }

    /// <summary>
    /// Result row for one peptide at one charge; modification titles are stored only once one is
    /// added.
    /// </summary>
    public class DigestEntry
    {
        private int startResidue_;
        private int endResidue_;
        private string sequence_;
        private double mrCalc_;
        private double mOverZ_;
        private int charge_;
        private string accession_;
        private int missedCleavages_;
        private int peakID_;

        private List<string> variableModifications_;

        public int StartResidue
        {
            get { return startResidue_; }
            set { startResidue_ = value; }
        }

        public int EndResidue
        {
            get { return endResidue_; }
            set { endResidue_ = value; }
        }

        public string Sequence
        {
            get { return sequence_; }
            set { sequence_ = value; }
        }

        public double CalculatedMr
        {
            get { return mrCalc_; }
            set { mrCalc_ = value; }
        }

        public double MoverZ
        {
            get { return mOverZ_; }
            set { mOverZ_ = value; }
        }

        public int Charge
        {
            get { return charge_; }
            set { charge_ = value; }
        }

        public string Accession
        {
            get { return accession_; }
            set { accession_ = value; }
        }

        public int MissedCleavages
        {
            get { return missedCleavages_; }
            set { missedCleavages_ = value; }
        }

        public int PeakID
        {
            get { return peakID_; }
            set { peakID_ = value; }
        }

        /// <summary>
        /// 0 until a modification is added, since the list is created on first use.
        /// </summary>
        public int VarModCount
        {
            get { return variableModifications_ != null ? variableModifications_.Count : 0; }
        }


        public DigestEntry()
        {
            this.Sequence = "";
            this.Accession = "";
        }

        /// <summary>
        /// Blank titles are ignored.
        /// </summary>
        public void AddVarModification(string varmod)
        {
            if (!varmod.IsNullOrWhiteSpace())
            {
                if (variableModifications_ == null)
                {
                    variableModifications_ = new List<string>();
                }
                variableModifications_.Add(varmod);
            }
        }

        /// <summary>
        /// An out-of-range index gives an empty string instead of throwing.
        /// </summary>
        public string GetVarMod(int index)
        {
            if (index >= 0 && index < VarModCount)
            {
                return variableModifications_[index];
            }
            return string.Empty;
        }
    }
}
