using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.config;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.Fragment;
using quasanix.purifier_api.Sequence;
using quasanix.msparser;

namespace quasanix.purifier_api.legacy
{
    /// <summary>
    /// Residue creating class
    /// </summary>
    public class ModdedResidues
    {
        /// <summary>
        /// Configuration files
        /// </summary>
        public MascotConfigFiles ConfigFiles
        {
            get
            {
                return mctConfig_;
            }
        }

        private MascotConfigFiles mctConfig_;
        private ms_crosslinking_method xlMethod_;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mctConfig"></param>
        /// <param name="xlMethod"></param>
        public ModdedResidues(MascotConfigFiles mctConfig, ms_crosslinking_method xlMethod = null)
        {
            mctConfig_ = mctConfig;
            xlMethod_ = xlMethod;
        }

        /// <summary>
        /// The main residue creation
        /// </summary>
        /// <param name="fixedMods">Fixed modifications</param>
        /// <param name="varMods">Variable modifications</param>
        /// <returns>The created residues</returns>
        public PurifierSequence MakeModdedResidues(IEnumerable<string> fixedMods, IEnumerable<string> varMods)
        {
            // Starts from the standard residue table. Fixed mods are applied before variable mods
            // are added.
            PurifierSequence pSeq = mctConfig_.CreateStandard();

            // Cleared as soon as any linker name matches. It is never set back, so for every later
            // name in this call a missing mod is skipped instead of thrown.
            bool throwException = true;
            foreach (string name in fixedMods)
            {
                ms_modification mod = null;

                // Lookup order is the config's own mod file first, then the distiller data's mod
                // file.
                if ((mod = mctConfig_.ModFile.getModificationByName(name)) == null)
                    mod = mctConfig_.DistillerData.GetModFile().getModificationByName(name);

                if (mod == null)
                {
                    var ex = ErrorCodes_e.ERR_MODIFICATION_MISSING.GenerateException(name);
                    if (ex != null)
                        throw ex;
                }
                char[] residueToMod;
                
                residueToMod = mod.Residues();
                pSeq.ApplyFixedMod(residueToMod, mod.GetCleanTitle(), mod.getDelta(MASS_TYPE.MASS_TYPE_MONO));
            }

            foreach (string name in varMods)
            {
                ms_modification mod = null;

                if ((mod = mctConfig_.ModFile.getModificationByName(name)) == null)
                    mod = mctConfig_.DistillerData.GetModFile().getModificationByName(name);

                // Fallback sources are tried in order, each only while mod is still null: the
                // loaded search's unimod config, quantitation local definitions, crosslink
                // linkers, then de novo searches.
                if(mod == null)
                {
                    if (mctConfig_.DistillerData != null && mctConfig_.DistillerData.ProjectManager != null &&
                        mctConfig_.DistillerData.ProjectManager.LoadedSearch != null)
                    {
                        ms_modfile umodFile = new ms_modfile(mctConfig_.DistillerData.ProjectManager.LoadedSearch.UmodConfigFile);
                        mod = umodFile.getModificationByName(name);
                        if (mod != null)
                            mod = new ms_modification(mod);
                        GC.KeepAlive(umodFile);
                    }
                }

                if (mod == null && mctConfig_.DistillerData != null && mctConfig_.DistillerData.ProjectManager != null &&
                    mctConfig_.DistillerData.ProjectManager.LoadedSearch != null && mctConfig_.DistillerData.ProjectManager.LoadedSearch.QuantitationMethod != null)
                {
                    Search curSearch = mctConfig_.DistillerData.ProjectManager.LoadedSearch;
                    ms_quant_method quant = curSearch.QuantitationMethod;
                    for (int i = 0; i < quant.getNumberOfComponents(); i++)
                    {
                        ms_quant_component component = quant.getComponentByNumber(i);
                        for (int j = 0; j < component.getNumberOfModificationGroups(); j++)
                        {
                            ms_quant_modgroup group = component.getModificationGroupByNumber(j);
                            // Every local definition of every component's modification groups is
                            // appended to the loaded search's unimod config. This happens each
                            // time this branch runs, before the lookup.
                            for (int k = 0; k < group.getNumberOfLocalDefinitions(); k++)
                            {
                                ms_umod_modification lmod = new ms_umod_modification(group.getLocalDefinition(k), curSearch.UmodConfigFile);
                                curSearch.UmodConfigFile.appendModification(lmod);
                            }
                        }
                    }

                    // A modfile is built over the unimod config after the appends, so names
                    // defined only locally in the quantitation method can be found.
                    ms_modfile modFile = new ms_modfile(curSearch.UmodConfigFile);
                    if (modFile.getModificationByName(name) != null)
                    {
                        mod = modFile.getModificationByName(name);
                        if (mod != null)
                            mod = new ms_modification(mod);
                    }
                }

                if(mod == null && xlMethod_ != null)
                {
                    ms_crosslinking_linkers linkers = xlMethod_.getLinkers();
                    for(int j = 0; j < linkers.getNumberOfLinkers(); j++)
                    {
                        // A linker matches on its mod file name compared exactly with the
                        // requested name.
                        if(linkers.getLinkerByNumber(j).getModFileName() == name)
                        {
                            throwException = false;
                            using (ms_umod_configfile umodConfig = new ms_umod_configfile())
                            {
                                // The crosslinking unimod set is read from the loaded result file
                                // into a temporary config, which is disposed with the modfile.
                                if (mctConfig_.DistillerData.ProjectManager.LoadedSearch.Mascotresfile.getUnimodXL(umodConfig) == true)
                                    using(ms_modfile modFile = new ms_modfile(umodConfig))
                                        if (modFile.getModificationByName(name) != null)
                                            mod = new ms_modification(modFile.getModificationByName(name));
                            }
                        }
                    }
                }


                if (mod == null)
                {
                    ReadOnlyCollection<DeNovoSearch> denovos = mctConfig_.DistillerData.ProjectManager.DenovoSearches;
                    // Look in denovo
                    if (denovos != null && denovos.Count > 0)
                    {
                        // The first de novo search whose mod file knows the name wins. Searches
                        // without a mod file are passed over.
                        foreach (DeNovoSearch search in denovos)
                        {
                            if (search.DeNovoResults.ModFile != null)
                            {
                                mod = search.DeNovoResults.ModFile.getModificationByName(name);
                            }
                            if (mod != null)
                            {
                                // A new ms_modification is built from the found one before leaving
                                // the loop.
                                mod = new ms_modification(mod);
                                break;
                            }
                        }
                    }
                }

                if (mod == null)
                {
                    var ex = ErrorCodes_e.ERR_MODIFICATION_MISSING.GenerateException(name);
                    if (ex != null)
                    {
                        // A missing mod aborts with an exception unless a linker name matched
                        // earlier in this call. In that case this name is skipped.
                        if (throwException)
                            throw ex;
                        else
                            continue;
                    }
                }

                // Add Variable Mod
                char[] residues = mod.Residues();
                var neutralsLosses = mod.getNeutralLoss(MASS_TYPE.MASS_TYPE_MONO);
                // One variable entry is added per neutral loss, numbered from 1. Index 0 with a
                // 0.0 loss marks a mod with no losses. Example: two losses give entries 1 and 2
                // with the same delta.
                if (neutralsLosses != null && neutralsLosses.Count > 0)
                {
                    int idx = 1;
                    foreach (double nl in neutralsLosses)
                    {
                        pSeq.AddVariableMod(residues, mod.GetCleanTitle(), mod.getDelta(MASS_TYPE.MASS_TYPE_MONO), idx, nl);
                        idx++;
                    }
                }
                else
                    pSeq.AddVariableMod(residues, mod.GetCleanTitle(), mod.getDelta(MASS_TYPE.MASS_TYPE_MONO), 0, 0.0);

                // Keeps mod reachable until every call above that reads from it has finished.
                GC.KeepAlive(mod);
            }
            return pSeq;
        }

        /// <summary>
        /// The main residue creation with paramters in the Denovo Params format
        /// </summary>
        /// <param name="srchParams">The params fromthe denovo scheme</param>
        /// <returns>The created residues</returns>
        public PurifierSequence MakeModdedResidues(ms_denovo_params srchParams)
        {
            // Fixed and Var
            List<string> fixedMods = new List<string>();
            List<string> varMods = new List<string>();
            // Parameter indices are 1-based, running up to and including the count.
            for (int i = 1; i <= srchParams.GetNUMFIXEDMODS(); i++)
                fixedMods.Add(srchParams.GetFixedModsName(i));
            for (int i = 1; i <= srchParams.GetNUMVARMODS(); i++)
                varMods.Add(srchParams.GetVarModsName(i));
            return MakeModdedResidues(fixedMods, varMods);
        }

        /// <summary>
        /// Builds a table of terminal entries for each residue and each ion series the instrument
        /// supports, from the fixed and variable terminal mods in the search options.
        /// </summary>
        public PurifierSequence MakeTerminalResidues(SearchOptions pSO)
        {
            PurifierSequence pSeq = mctConfig_.CreateStandard();
            // Only the terminal entries are returned. pSeq is used only to enumerate residues.
            PurifierSequence termSeqs = new PurifierSequence();

            IEnumerable<string> fixedModNames = pSO.GetFixedModifications();
            IEnumerable<string> varModNames = pSO.GetVariableModifications();

            using (ms_modvector fixedMods = new ms_modvector())
            using (ms_modvector varMods = new ms_modvector())
            {
                foreach (string name in fixedModNames)
                {
                    ms_modification mod = null;

                    if ((mod = mctConfig_.ModFile.getModificationByName(name)) == null)
                        mod = mctConfig_.DistillerData.GetModFile().getModificationByName(name);

                    if (mod == null)
                    {
                        var ex = ErrorCodes_e.ERR_MODIFICATION_MISSING.GenerateException(name);
                        if (ex != null)
                            throw ex;
                    }

                    // Collected in the modvector so the terminal pass can iterate all fixed mods,
                    // including non-residue ones.
                    fixedMods.appendModification(mod);

                    // Only residue-type fixed mods change residue masses here. Terminal-type fixed
                    // mods are kept only in fixedMods for the terminal pass below.
                    if ((MOD_TYPES)mod.getModificationType() == MOD_TYPES.MOD_TYPE_RESIDUE)
                    {
                        pSeq.ApplyFixedMod(mod.Residues(), mod.GetCleanTitle(), mod.getDelta(MASS_TYPE.MASS_TYPE_MONO));
                    }
                }

                foreach (string name in varModNames)
                {
                    ms_modification mod = null;

                    if ((mod = mctConfig_.ModFile.getModificationByName(name)) == null)
                        mod = mctConfig_.DistillerData.GetModFile().getModificationByName(name);

                    if (mod == null)
                    {
                        var ex = ErrorCodes_e.ERR_MODIFICATION_MISSING.GenerateException(name);
                        if (ex != null)
                            throw ex;
                    }

                    varMods.appendModification(mod);

                    // Variable residue mods that carry neutral losses are left out of pSeq here.
                    // So only loss-free variants get terminal entries.
                    if ((MOD_TYPES)mod.getModificationType() == MOD_TYPES.MOD_TYPE_RESIDUE && mod.getNeutralLoss(MASS_TYPE.MASS_TYPE_MONO).Count == 0)
                    {
                        pSeq.AddVariableMod(mod.Residues(), mod.GetCleanTitle(), mod.getDelta(MASS_TYPE.MASS_TYPE_MONO), 0, 0.0);
                    }
                }

                ms_masses masses = mctConfig_.Masses;

                double carbon = masses.getCarbonMass(MASS_TYPE.MASS_TYPE_MONO);
                double hydrogen = masses.getHydrogenMass(MASS_TYPE.MASS_TYPE_MONO);
                double oxygen = masses.getOxygenMass(MASS_TYPE.MASS_TYPE_MONO);
                double nitrogen = masses.getNitrogenMass(MASS_TYPE.MASS_TYPE_MONO);

                // Offsets that turn a terminal group mass into each ion series' terminal value,
                // using monoisotopic element masses. With C 12.0, H 1.007825, O 15.994915 and N
                // 14.003074: A = 29.0027, B = 1.0078, C = 17.0265, X = 25.9871.
                double processedA = carbon + hydrogen + oxygen;
                double processedB = hydrogen;
                double processedC = nitrogen + 2.0 * hydrogen;
                double processedX = carbon + oxygen - hydrogen;

                string instrument = pSO.Instrument;
                // The set of series depends on the instrument name. Series it does not contain
                // produce no entries.
                PurifierIonSeriesCollection pIsc = mctConfig_.GetIonsForInstrument(instrument);

                // One pass per residue of the standard-plus-mods table. Residue-specific terminal
                // mods are matched against each residue's first character.
                int acidCount = pSeq.Count;
                for (int i = 0; i < acidCount; i++)
                {
                    PurifierAminoAcids seq = pSeq[i];
                    // Only the first character of the first amino acid's residue string is
                    // compared with the mod's residue list.
                    char seqAcid = seq[0].Residue[0];

                    List<double> nTerm = new List<double>();
                    List<double> cTerm = new List<double>();
                    bool nIncludeH = true;
                    bool cIncludeOH = true;

                    // Fixed mods
                    for (int j = 0; j < fixedMods.getNumberOfModifications(); j++)
                    {
                        ms_modification mod = fixedMods.getModificationByNumber(j);
                        // Fixed terminal mods apply to every residue regardless of residue list.
                        // They also suppress the default terminal group.
                        if ((MOD_TYPES)mod.getModificationType() == MOD_TYPES.MOD_TYPE_N_TERM)
                        {
                            nTerm.Add(mod.getNTerminusMass(MASS_TYPE.MASS_TYPE_MONO));
                            nIncludeH = false;
                        }

                        if ((MOD_TYPES)mod.getModificationType() == MOD_TYPES.MOD_TYPE_C_TERM)
                        {
                            cTerm.Add(mod.getCTerminusMass(MASS_TYPE.MASS_TYPE_MONO));
                            cIncludeOH = false;
                        }
                    }

                    // Var mods
                    for (int j = 0; j < varMods.getNumberOfModifications(); j++)
                    {
                        ms_modification mod = varMods.getModificationByNumber(j);
                        char[] resToks = mod.Residues();
                        switch ((MOD_TYPES)mod.getModificationType())
                        {
                            case MOD_TYPES.MOD_TYPE_N_TERM:
                            case MOD_TYPES.MOD_TYPE_N_PROTEIN:
                                nTerm.Add(mod.getNTerminusMass(MASS_TYPE.MASS_TYPE_MONO));
                                break;

                            case MOD_TYPES.MOD_TYPE_N_TERM_RESIDUE:
                                // N-term-residue mods contribute only when this residue is one
                                // they name. Plain N-term and protein N-term mods apply to every
                                // residue.
                                if(resToks.Contains(seqAcid))
                                    nTerm.Add(mod.getNTerminusMass(MASS_TYPE.MASS_TYPE_MONO));
                                break;
                        }
                            

                        switch ((MOD_TYPES)mod.getModificationType())
                        {
                            case MOD_TYPES.MOD_TYPE_C_TERM:
                            case MOD_TYPES.MOD_TYPE_C_PROTEIN:
                                cTerm.Add(mod.getCTerminusMass(MASS_TYPE.MASS_TYPE_MONO));
                                break;

                            case MOD_TYPES.MOD_TYPE_C_TERM_RESIDUE:
                                if (resToks.Contains(seqAcid))
                                    cTerm.Add(mod.getCTerminusMass(MASS_TYPE.MASS_TYPE_MONO));
                                break;
                        }                        
                    }

                    // The bare hydrogen is dropped only by a fixed N-terminal mod. Variable
                    // N-terminal masses are added alongside it, so both the modified and
                    // unmodified termini get entries.
                    if (nIncludeH)
                        nTerm.Add(hydrogen);

                    // Unmodified C-terminal group is OH, 1.0078 + 15.9949 = 17.0027. A fixed
                    // C-terminal mod replaces it; variable ones are added beside it.
                    if (cIncludeOH)
                        cTerm.Add(hydrogen + oxygen);

                    // Each N-terminal mass gives one entry per series the instrument supports. For
                    // a bare hydrogen (1.0078): B = 0.0, A = 1.0078 - 29.0027 = -27.9949, C =
                    // 1.0078 + 17.0265 = 18.0343.
                    foreach (double mass in nTerm)
                    {
                        // nTerm masses            
                        if (pIsc.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_A_SERIES))
                            termSeqs.AddTerminal(seq, "A series", PurifierIonSeries.IonSeries_e.ionASeries, mass - processedA);

                        if (pIsc.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_B_SERIES))
                            termSeqs.AddTerminal(seq, "B series", PurifierIonSeries.IonSeries_e.ionBSeries, mass - processedB);

                        if (pIsc.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_C_SERIES))
                            termSeqs.AddTerminal(seq, "C series", PurifierIonSeries.IonSeries_e.ionCSeries, mass + processedC);
                    }

                    // cTerm masses
                    foreach (double mass in cTerm)
                    {
                        if (pIsc.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_X_SERIES))
                            termSeqs.AddTerminal(seq, "X series", PurifierIonSeries.IonSeries_e.ionXSeries, mass + processedX);

                        if (pIsc.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Y_SERIES))
                            termSeqs.AddTerminal(seq, "Y series", PurifierIonSeries.IonSeries_e.ionYSeries, mass + processedB);

                        if (pIsc.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_SERIES))
                            termSeqs.AddTerminal(seq, "Z series", PurifierIonSeries.IonSeries_e.ionZSeries, mass - processedC);

                        if (pIsc.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_PLUS_1))
                            termSeqs.AddTerminal(seq, "Z+1 series", PurifierIonSeries.IonSeries_e.ionZ1Series, mass - processedC + processedB);

                        if (pIsc.InSet(ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Z_PLUS_2))
                            termSeqs.AddTerminal(seq, "Z+2 series", PurifierIonSeries.IonSeries_e.ionZ2Series, mass - processedC + 2.0 * processedB);
                    }
                }
            }

            return termSeqs;
        }

        public PurifierSequence MakeTerminalResidues(ms_denovo_params srchParams)
        {
            return MakeTerminalResidues(srchParams.ToMascotSearchPreferences());
        }
    }


    /// <summary>
    /// Enumerate collection of amino acids for each proposed sequence
    /// </summary>
    public class PurifierAminoAcids : IEnumerable<PurifierAminoAcid>
    {
        /// <summary>
        /// number of amino acids in sequence
        /// </summary>
        public int Count
        {
            get { return aaList_.Count; }
        }

        /// <summary>
        /// retrieve amino acid as index
        /// </summary>
        /// <param name="index">the index</param>
        /// <returns>the requested amino acid</returns>
        public PurifierAminoAcid this[int index]
        {
            get
            {
                return aaList_[index];
            }
        }


        /// <summary>
        /// the mono mass of the combined peptide
        /// </summary>
        public double MonoMass
        {
            get
            {
                double mass = 0.0;
                foreach (PurifierAminoAcid aa in aaList_)
                {
                    mass += aa.MonoMass;
                }
                return mass;
            }
        }

        /// <summary>
        /// The avg mass of the combined peptide
        /// </summary>
        public double AvgMass
        {
            get
            {
                double mass = 0.0;
                foreach (PurifierAminoAcid aa in aaList_)
                {
                    mass += aa.AvgMass;
                }
                return mass;
            }
        }
		
        /// <summary>
        /// The calculated series based on the first and last amino acids
        /// </summary>
        public PurifierIonSeries.IonSeries_e TerminalSeries
        {
            get
            {
                // The series is taken over all amino acids. Non-terminal ones report Unknown and
                // are ignored, so one terminal residue decides the result, and two give Ambiguous.
                PurifierIonSeriesCalc sc = new PurifierIonSeriesCalc();
                foreach (PurifierAminoAcid aa in aaList_)
                {
                    sc.Add(aa.TerminalSerie);
                }
                return sc.Current;
            }
        }

        /// <summary>
        /// Collate the seq string
        /// </summary>
        public string Sequence
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach(PurifierAminoAcid aa in aaList_)
                {
                    sb.Append(aa.Residue);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Collate the modified seq string with modifyed annotation
        /// </summary>
        public string SequenceMod
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (PurifierAminoAcid aa in aaList_)
                {
                    char aaSeq = aa.Residue[0];
                    sb.Append(aaSeq);
                    // Ambiguous residues are written without annotation even when flagged
                    // modified. Only the first character of each residue is written.
                    if (aa.IsModified && !aa.IsAmbiguous)
                    {
                        sb.Append("(");
                        sb.Append(aa.ModifiedName);
                        sb.Append(")");
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The constructor
        /// </summary>
        public PurifierAminoAcids()
        {
            aaList_ = new List<PurifierAminoAcid>();
        }

        /// <summary>
        /// Remove all amino acids
        /// </summary>
        public void Clear()
        {
            aaList_.Clear();
        }

        /// <summary>
        /// add the amino acid to the seq
        /// </summary>
        /// <param name="amino">the amino acid</param>
        public void Add(PurifierAminoAcid amino)
        {
            aaList_.Add(amino);
        }

        /// <summary>
        /// Enumerate the underlying amino acid list
        /// </summary>
        /// <returns>the enumerator</returns>
        public IEnumerator<PurifierAminoAcid> GetEnumerator()
        {
            return aaList_.GetEnumerator();
        }

        /// <summary>
        /// Interface method
        /// </summary>
        /// <returns>number</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return aaList_.GetEnumerator();
        }

        private List<PurifierAminoAcid> aaList_;
    }

    /// <summary>
    /// Peptide amino acid class
    /// </summary>
    public class PurifierAminoAcid
    {
        /// <summary>
        /// The avg mass of the residue and any modifications
        /// </summary>
        public double AvgMass { get; set; }

        /// <summary>
        /// The mono mass of the residue and any modifications
        /// </summary>
        public double MonoMass { get; set; }

        /// <summary>
        /// The legal residue name
        /// </summary>
        public string Residue { get; set; }

        /// <summary>
        /// The long name
        /// </summary>
        public string LongName { get; set; }

        /// <summary>
        /// If the residue has been modified, the string can be returned
        /// </summary>
        public string ModifiedName { get; set; }

        /// <summary>
        /// If this is 1/X or B/Z Ambiguous amino acid this is the first residue
        /// </summary>
        public PurifierAminoAcid AmbiguousResidue1 { get; set; }

        /// <summary>
        /// If this is 1/X or B/Z Ambiguous amino acid this is the second residue
        /// </summary>
        public PurifierAminoAcid AmbiguousResidue2 { get; set; }

        /// <summary>
        /// If the residue has been modified then this will return true
        /// </summary>
        public bool IsModified
        {
            get
            {
                return modified_;
            }
        }

        /// <summary>
        /// If this is 1/X or B/Z Ambiguous amino acid this will be true
        /// </summary>
        public bool IsAmbiguous
        {
            get
            {
                return ambiguous_;
            }
        }

        /// <summary>
        /// If the residue has terminal modifications this will return true
        /// </summary>
        public bool IsTerminal
        {
            get
            {
                return terminal_;
            }
        }

        /// <summary>
        /// The modification delta
        /// </summary>
        public double Delta { get; private set; }

        /// <summary>
        /// if the modification has a neutral loss present this value
        /// is the specific lost mass
        /// </summary>
        public double NeutralLoss { get; set; }

        /// <summary>
        /// if the modification has a neutral loss present this value
        /// is the index of the neutral loss
        /// </summary>
        public int NeutralLossIndex { get; set; }

        /// <summary>
        /// The name of the terminal series
        /// </summary>
        public string SeriesName
        {
            get
            {
                return seriesName_;
            }
        }

        /// <summary>
        /// The temrinal ion serie of the amino acid
        /// </summary>
        public PurifierIonSeries.IonSeries_e TerminalSerie
        {
            get
            {
                return ionSerie_;
            }
        }

        /// <summary>
        /// The terminal mass of the amino acid
        /// </summary>
        public double TerminalMass
        {
            get
            {
                return termMass_;
            }
        }

        /// <summary>
        /// If only one modification is present this can be returned. If more 
        /// than one modification is present "Various", or if specific fragmetation is
        /// required, it will return "SummedMod"
        /// </summary>
        public string SummedModName { get; set; }

        /// <summary>
        /// A representation of the summed modification in mass if more 
        /// than one modification is present
        /// </summary>
        public double SummedModDelta { get; set; }

        /// <summary>
        /// A representation of the summed modification neutral loss if more 
        /// than one modification is present
        /// </summary>
        public double SummedModNeutralLoss { get; set; }

        /// <summary>
        /// A representation of the summed modification netural loss index if more 
        /// than one modification is present
        /// </summary>
        public int SummedModNeutralLossIndex { get; set; }

        /// <summary>
        /// The constructor
        /// </summary>
        public PurifierAminoAcid()
        {
        }

        /// <summary>
        /// The copy constructor
        /// </summary>
        /// <param name="source">the copy source</param>
        public PurifierAminoAcid(PurifierAminoAcid source)
        {
            this.CopyFrom(source);
        }

        /// <summary>
        /// copy the peptide object
        /// </summary>
        /// <param name="source">the copy obhect</param>
        /// <returns>True if successful, false on failure</returns>
        public bool CopyFrom(PurifierAminoAcid source)
        {
            // Copies the masses, names, flags, ambiguity links and neutral loss. Delta, terminal
            // mass, ion series and the Summed fields are not copied. The ambiguity residues are
            // shared references. A null source leaves this object unchanged and returns false.
            if (source != null)
            {
                this.MonoMass = source.MonoMass;
                this.AvgMass = source.AvgMass;
                this.Residue = source.Residue;
                this.LongName = source.LongName;
                this.ModifiedName = source.ModifiedName;
                this.modified_ = source.IsModified;
                this.ambiguous_ = source.IsAmbiguous;
                this.AmbiguousResidue1 = source.AmbiguousResidue1;
                this.AmbiguousResidue2 = source.AmbiguousResidue2;
                this.NeutralLossIndex = source.NeutralLossIndex;
                this.NeutralLoss = source.NeutralLoss;
                this.terminal_ = source.IsTerminal;
                this.seriesName_ = source.SeriesName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Apply modification to the residue
        /// </summary>
        /// <param name="title">The mod title</param>
        /// <param name="delta">The delta</param>
        /// <param name="neutralLossIndex">The neutral loss present</param>
        /// <param name="neutralLoss">The neutral loss</param>
        public void Modify(string title, double delta, int neutralLossIndex, double neutralLoss)
        {
            // A second modification is recorded in the Summed fields, and its delta and loss also
            // go into MonoMass and Delta. A later one overwrites the Summed fields but still adds
            // to the masses. AvgMass is never changed here.
            if (modified_ == true)
            {
                this.SummedModName = title;
                this.SummedModDelta = delta;
                this.SummedModNeutralLoss = neutralLoss;
                this.SummedModNeutralLossIndex = neutralLossIndex;
                this.MonoMass += delta;
                this.Delta += delta;
                this.MonoMass -= SummedModNeutralLoss;
            }
            else
            {
                this.modified_ = true;
                this.ModifiedName = title;
                this.MonoMass += delta;
                this.Delta += delta;
                this.NeutralLossIndex = neutralLossIndex;
                this.NeutralLoss = neutralLoss;
                // The neutral loss is subtracted from the mono mass. Example: delta 79.9663 with
                // loss 97.9769 on S (87.0320) gives 69.0214.
                this.MonoMass -= NeutralLoss;
            }
        }

        /// <summary>
        /// Make the residue ambiguous. 
        /// </summary>
        /// <param name="residue1">The first residue</param>
        /// <param name="residue2">The second residue</param>
        public void MakeAmbiguous(PurifierAminoAcid residue1, PurifierAminoAcid residue2)
        {
            // Set ambiguous flag
            ambiguous_ = true;
            AmbiguousResidue1 = residue1;
            AmbiguousResidue2 = residue2;

            if ((AmbiguousResidue1 != null) && (AmbiguousResidue2 != null))
            {
                MonoMass = (AmbiguousResidue1.MonoMass + AmbiguousResidue2.MonoMass) / 2;
                AvgMass = (AmbiguousResidue1.AvgMass + AmbiguousResidue2.AvgMass) / 2;
            }

            // If either is modified than this is modified
            modified_ = ((AmbiguousResidue1 != null) && (AmbiguousResidue1.IsModified == true)) ||
                        ((AmbiguousResidue2 != null) && (AmbiguousResidue2.IsModified == true));

            // If either is terminal than this is terminal
            terminal_ = ((AmbiguousResidue1 != null) && (AmbiguousResidue1.IsTerminal == true)) ||
                        ((AmbiguousResidue2 != null) && (AmbiguousResidue2.IsTerminal == true));
        }

        /// <summary>
        /// Make the residue terminal and apply terminal mods
        /// </summary>
        /// <param name="ionSeries">The residues ion series</param>
        /// <param name="seriesName">The name of the series</param>
        /// <param name="termMass">the termnal mass</param>
        public void SetTerminal(PurifierIonSeries.IonSeries_e ionSeries, string seriesName, double termMass)
        {
            // The terminal mass is added to MonoMass but not to AvgMass. Calling this twice adds
            // it twice.
            terminal_ = true;
            MonoMass += termMass;
            termMass_ = termMass;
            seriesName_ = seriesName;
            ionSerie_ = ionSeries;
        }

        private bool ambiguous_;
        private bool modified_;
        private bool terminal_;
        private string seriesName_;
        private double termMass_;
        private PurifierIonSeries.IonSeries_e ionSerie_;
    }

    /// <summary>
    /// Series calcualtion class. Used to decifer what series are possible.
    /// </summary>
    public class PurifierIonSeriesCalc
    {
        /// <summary>
        /// the constructor
        /// </summary>
        public PurifierIonSeriesCalc()
        {
            Reset();
        }

        /// <summary>
        /// Reset the class
        /// </summary>
        public void Reset()
        {
            ionSeries_ = PurifierIonSeries.IonSeries_e.ionSeriesUnknown;
        }

        /// <summary>
        /// Add series and compare with current, if the ion series is
        /// not the same, flag a series ambiguity
        /// </summary>
        /// <param name="newIonSeries">The series to be added</param>
        public void Add(PurifierIonSeries.IonSeries_e newIonSeries)
        {
            // Unknown never changes the state. The first known series or Ambiguous becomes
            // current. Once a series is set, any further known series makes it Ambiguous, and
            // Ambiguous is final until Reset.
            if (ionSeries_ == PurifierIonSeries.IonSeries_e.ionSeriesUnknown)
            {
                if (newIonSeries == PurifierIonSeries.IonSeries_e.ionSeriesAmbiguous)
                {
                    ionSeries_ = PurifierIonSeries.IonSeries_e.ionSeriesAmbiguous;
                }
                else if (newIonSeries != PurifierIonSeries.IonSeries_e.ionSeriesUnknown)
                {
                    ionSeries_ = newIonSeries;
                }
            }
            else if (ionSeries_ != PurifierIonSeries.IonSeries_e.ionSeriesAmbiguous)
            {
                if (newIonSeries == PurifierIonSeries.IonSeries_e.ionSeriesAmbiguous)
                {
                    ionSeries_ = PurifierIonSeries.IonSeries_e.ionSeriesAmbiguous;
                }
                else if (newIonSeries != PurifierIonSeries.IonSeries_e.ionSeriesUnknown)
                {
                    ionSeries_ = PurifierIonSeries.IonSeries_e.ionSeriesAmbiguous;
                }
            }
        }

        /// <summary>
        /// compare the passed series with the current, if none set or
        /// current is ambiguous it will return true 
        /// </summary>
        /// <param name="ionSeries">the series to test</param>
        /// <returns>If this series is compatable with the current return true</returns>
        public bool SameAsCurrent(PurifierIonSeries.IonSeries_e ionSeries)
        {
            // Unknown or Ambiguous on either side counts as compatible. Otherwise the two series
            // must be equal.
            bool same = false;
            if (ionSeries_ == PurifierIonSeries.IonSeries_e.ionSeriesAmbiguous)
            {
                same = true;
            }
            else if (ionSeries_ == PurifierIonSeries.IonSeries_e.ionSeriesUnknown)
            {
                same = true;
            }
            else if (ionSeries == PurifierIonSeries.IonSeries_e.ionSeriesAmbiguous)
            {
                same = true;
            }
            else if (ionSeries == PurifierIonSeries.IonSeries_e.ionSeriesUnknown)
            {
                same = true;
            }
            else if (ionSeries == ionSeries_)
            {
                same = true;
            }
            return same;
        }

        /// <summary>
        /// Is the passed series the complament of the current series?
        /// </summary>
        /// <param name="ionSeries">the series to test</param>
        /// <returns>if the passed series is compatible or the current set is ambigious/unknown then return true</returns>
        public bool ComplementToCurrent(PurifierIonSeries.IonSeries_e ionSeries)
        {
            // The pairs are A/X, B/Y, C with Z or Z+1, X/A, Y/B and Z/C. Z+1 as current, and Z+2
            // on either side, never pair.
            if ((ionSeries_ == PurifierIonSeries.IonSeries_e.ionSeriesUnknown) ||
                (ionSeries_ == PurifierIonSeries.IonSeries_e.ionSeriesAmbiguous))
            {
                return true;
            }

            bool complimentary = false;
            if (ionSeries_ == PurifierIonSeries.IonSeries_e.ionASeries)
            {
                complimentary = ionSeries == PurifierIonSeries.IonSeries_e.ionXSeries;
            }

            if (ionSeries_ == PurifierIonSeries.IonSeries_e.ionBSeries)
            {
                complimentary = ionSeries == PurifierIonSeries.IonSeries_e.ionYSeries;
            }

            if (ionSeries_ == PurifierIonSeries.IonSeries_e.ionCSeries)
            {
                complimentary = (ionSeries == PurifierIonSeries.IonSeries_e.ionZSeries) ||
                    (ionSeries == PurifierIonSeries.IonSeries_e.ionZ1Series);
            }

            if (ionSeries_ == PurifierIonSeries.IonSeries_e.ionXSeries)
            {
                complimentary = ionSeries == PurifierIonSeries.IonSeries_e.ionASeries;
            }

            if (ionSeries_ == PurifierIonSeries.IonSeries_e.ionYSeries)
            {
                complimentary = ionSeries == PurifierIonSeries.IonSeries_e.ionBSeries;
            }

            if (ionSeries_ == PurifierIonSeries.IonSeries_e.ionZSeries)
            {
                complimentary = ionSeries == PurifierIonSeries.IonSeries_e.ionCSeries;
            }

            return complimentary;
        }

        /// <summary>
        /// Get the current series
        /// </summary>
        public PurifierIonSeries.IonSeries_e Current
        {
            get
            {
                return ionSeries_;
            }
        }

        private PurifierIonSeries.IonSeries_e ionSeries_;
    }

    /// <summary>
    /// Peptide combination
    /// a single sequence, annotatable by de novo experimental data
    /// </summary>
    public class PurifierDenovoComb
    {
        /// <summary>
        /// The sequence of the de novo combiniation
        /// </summary>
        public PurifierSequence Sequence
        {
            get
            {
                return sequence_;
            }
            set
            {
                sequence_ = value;
            }
        }

        /// <summary>
        /// The number of peaks
        /// </summary>
        public int Count
        {
            get
            {
                return peakInfo_.Count;
            }
        }

        /// <summary>
        /// constuctor
        /// </summary>
        public PurifierDenovoComb()
        {
            peakInfo_ = new List<PeakInfo>();
        }


        /// <summary>
        /// Add peak to peak info array
        /// </summary>
        /// <param name="peakId">the id of the peak</param>
        /// <param name="ion">the charge state</param>
        /// <param name="peakMz">the mz</param>
        public void AddPeak(long peakId, long ion, double peakMz)
        {
            peakInfo_.Add(new PeakInfo(peakId, ion, peakMz));
        }

        /// <summary>
        /// Get the peak at the requested index
        /// </summary>
        /// <param name="idx">the id of the peak</param>
        /// <param name="peakId">the id of the peak</param>
        /// <param name="ion">the charge state</param>
        /// <param name="peakMz">the mz</param>
        /// <returns>True if id is in range, false on failure</returns>
        public bool GetPeak(int idx, out long peakId, out long ion, out double peakMz)
        {
            // An out-of-range index returns false with -1 in every out value, so callers must
            // check the result.
            if ((idx >= 0) && (idx < Count))
            {
                PeakInfo info = peakInfo_[idx];
                peakId = info.PeakId;
                ion = info.Ion;
                peakMz = info.PeakMz;
                return true;
            }
            else
            {
                peakId = -1;
                ion = -1;
                peakMz = -1.0;
                return false;
            }
        }

        private PurifierSequence sequence_;
        private List<PeakInfo> peakInfo_;
    }

    /// <summary>
    /// An array of PurifierDenovoComb classes
    /// </summary>
    public class PurifierDenovoCombs : IEnumerable<PurifierDenovoComb>
    {
        /// <summary>
        /// The collated sequence of the peptide
        /// </summary>
        public string FullSequence
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (PurifierDenovoComb comb in combs_)
                {
                    PurifierSequence seq = comb.Sequence;
                    PurifierSequence cSeq = seq.CompactSequence;
                    string seqStr = cSeq.Sequence;
                    // Combinations are separated by single spaces, with no leading space.
                    if (sb.Length > 0)
                        sb.Append(" ");
                    sb.Append(seqStr);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The collated short sequence of the peptide. If only
        /// single amino acid present, just return that residue
        /// </summary>
        public string ShortSequence
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (PurifierDenovoComb comb in combs_)
                {
                    PurifierSequence seq = comb.Sequence;
                    PurifierSequence cSeq = seq.CompactSequence;
                    // Each combination contributes one character: its residue when the compact
                    // sequence holds exactly one, otherwise "-".
                    if (cSeq.Count() == 1)
                    {
                        sb.Append(cSeq.Sequence);
                    }
                    else
                    {
                        sb.Append("-");
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The collated sequence of the peptide, with modificaitons
        /// </summary>
        public string FullSequenceMod
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (PurifierDenovoComb comb in combs_)
                {
                    PurifierSequence seq = comb.Sequence;
                    PurifierSequence cSeq = seq.CompactSequence;
                    if (sb.Length > 0)
                        sb.Append(" ");
                    sb.Append(cSeq.SequenceMod);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The constructor
        /// </summary>
        public PurifierDenovoCombs()
        {
            combs_ = new List<PurifierDenovoComb>();
        }

        /// confirmed residues should have the variable names removed
        /// from the modified string
        public string GetFullSequenceVarModsOnly(string[] fixedMods,
            bool addSpaces = true)
        {
            StringBuilder sb = new StringBuilder();

            foreach (PurifierDenovoComb comb in combs_)
            {
                PurifierSequence seq = comb.Sequence;
                PurifierSequence cSeq = seq.CompactSequence;
                string seqString = cSeq.SequenceMod;

                // Do not change my case seeing as this is coming
                // from a legacy string.
                foreach (string mod in fixedMods)
                {
                    if (seqString.IndexOf(mod) > -1)
                    {
                        seqString = seqString.Replace(String.Format("({0})", mod), "");
                    }
                }

                // With addSpaces false the combinations are joined with no separator.
                if (addSpaces && (sb.Length > 0))
                    sb.Append(" ");

                sb.Append(seqString);
            }

            return sb.ToString();            
        }
        /// <summary>
        /// Add the sequence combination class to the list
        /// </summary>
        /// <param name="combination">the combination sequence</param>
        /// <returns>if successful return true, otherwise return false</returns>
        public bool Add(PurifierDenovoComb combination)
        {
            // A null combination is ignored.
            if (combination != null)
            {
                combs_.Add(combination);
            }
            return false;
        }

        /// <summary>
        /// Get the peptide combination at the index
        /// </summary>
        /// <param name="idx">the index to retrieve</param>
        /// <returns>the requested object</returns>
        public PurifierDenovoComb GetItem(int idx)
        {
            // Throws for an index outside 0..Count-1.
            return combs_[idx];
        }

        /// <summary>
        /// number of combinations
        /// </summary>
        public int Count
        {
            get
            {
                return combs_.Count;
            }
        }

        private List<PurifierDenovoComb> combs_;

        public IEnumerator<PurifierDenovoComb> GetEnumerator()
        {
            return combs_.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return combs_.GetEnumerator();
        }
    }
}
