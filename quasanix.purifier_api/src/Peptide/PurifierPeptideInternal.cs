/*
 * Wraps a peptide record and the search options it came from, and exposes the peptide through the
 * IPurifierPeptide interface, with constant values for the scoring fields. The peptide is built
 * empty, from an existing record, or from the first combination at each peak of a de novo
 * solution. The variable modification list from GetVarMods is the shared index space: the de novo
 * constructor resolves modification indices against the options' variable list, and
 * PrepareForFragmentation numbers each modified position by its place in the list GetVarMods
 * returns. GetPurifierSequence matches each residue and its neutral loss digit against modified
 * residues built from the configuration files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using quasanix.msparser;
using quasanix.purifier_api.legacy;
using quasanix.purifier_api.config;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Sequence;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.distillerdata;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.Peptide
{
    /// <summary>
    /// Extended PeptideT class
    /// </summary>
    public class PurifierPeptideInternal : IPurifierPeptide
    {
        /// <summary>
        /// The wrapped peptide record; every sequence, modification and neutral loss value is read
        /// from or written to it.
        /// </summary>
        PeptideT intPeptide_;
        /// <summary>
        /// Search options that supply the fixed and variable modification names used by
        /// GetFixedMods and GetVarMods.
        /// </summary>
        SearchOptions srchOptions_;

        #region Properties
        public bool IsSpectralLibraryMatch
        {
            get { return false; }
        }

        public int? ProjectIndex { get; internal set; }

        public int? PeakListId { get; internal set; }

        /// <summary>
        /// A flatsequence including any named modifications
        /// </summary>
        public string Sequence
        {
            get { return intPeptide_.Sequence; }
        }
        public string DecoratedSequence
        {
            get
            {
                // One flag per position: index 0 is the N-terminus, 1..n the residues, and the
                // last index the C-terminus; '1' marks a modified position.
                StringBuilder strBuilder = new StringBuilder(new string('0', Sequence.Length + 2));
                if (!String.IsNullOrWhiteSpace(intPeptide_.NTermModification))
                {
                    strBuilder[0] = '1';
                }

                if (!String.IsNullOrWhiteSpace(intPeptide_.CTermModification))
                {
                    strBuilder[strBuilder.Length - 1] = '1';
                }

                if (intPeptide_.ModMap != null)
                {
                    for (int i = 1; i <= Sequence.Length; i++)
                    {
                        if (intPeptide_.ModMap.IsResidueModified(i))
                        {
                            strBuilder[i] = '1';
                        }
                    }
                }

                StringBuilder seqBuilder = new StringBuilder();

                // Flagged termini become "&.", flagged residues become "&" plus the residue,
                // unflagged residues are copied and unflagged termini emit nothing. For "PEK" with
                // an N-terminal mod and residue 3 modified, the flags are "10010" and the result
                // is "&.PE&K".
                for (int i = 0; i < strBuilder.Length; i++)
                {
                    if (strBuilder[i] != '0')
                    {
                        if (i == 0 || i == strBuilder.Length - 1)
                        {
                            seqBuilder.Append("&.");
                        }
                        else
                        {
                            seqBuilder.Append("&").Append(Sequence[i - 1]);
                        }
                    }
                    else
                    {
                        if (i > 0 && i < strBuilder.Length - 1)
                        {
                            seqBuilder.Append(Sequence[i - 1]);
                        }
                    }
                }

                return seqBuilder.ToString();
            }
        }

        public bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// The scoring and spectrum values from here down are constants (-1, null or empty); this
        /// type carries no match score.
        /// </summary>
        public double MrCalc
        {
            get { return -1.0; }
        }
        public double MrExp
        {
            get { return -1.0; }
        }
        public double MoverZ
        {
            get { return -1.0; }
        }
        public double Delta
        {
            get { return -1.0; }
        }
        public double Expect
        {
            get { return -1.0; }
        }
        public int? IonScore
        {
            get { return null; }
        }
        public int? Charge
        {
            get { return null; }
        }
        public string ComponentStr
        {
            get { return string.Empty; }
        }
        public int Query
        {
            get { return -1; }
        }
        public int Rank
        {
            get { return -1; }
        }

        public PurifierPeptideType_e Type
        {
            get { return PurifierPeptideType_e.Internal; }
        }

        public string NeutralLossString
        {
            get { return intPeptide_.NeutralLossesString; }
        }

        public PeptideT InternalPeptide { get { return intPeptide_; } }
        #endregion

        #region Constructors
       /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="options"></param>
        public PurifierPeptideInternal(SearchOptions options)
        {
            // Empty record with zero numbers and empty strings, so Sequence and the modification
            // strings are empty until set.
            intPeptide_ = new PeptideT(0, 0, "", "", "", "");
            srchOptions_ = options;
        }

        public PurifierPeptideInternal(PeptideT pep, SearchOptions options)
        {
            intPeptide_ = pep;
            srchOptions_ = options;
        }

        // Create a peptide from a denovo fragment solution. The resulting peptide is a flattened
        // sequence. If mods are not from predefined list and will need to be added separately
        public PurifierPeptideInternal(ms_denovo_solution devSol, ms_denovo_params options, MascotConfigFiles configFiles)
        {
            srchOptions_ = DenovoExtensionMethods.ToMascotSearchPreferences(options);
            intPeptide_ = new PeptideT(0, 0, "", "", "", "");

            ReadOnlyCollection<string> var_mods = this.srchOptions_.GetVariableModifications();
            ReadOnlyCollection<string> fixed_mods = this.srchOptions_.GetFixedModifications();

            int seqIndex = 0;
            ms_denovo_sol x = devSol.GetDenovoSol();
            StringBuilder strBuilder = new StringBuilder();
            // Only the first combination of each peak is used, because of the break after its
            // atoms; atoms from all peaks are appended in order.
            foreach (ms_denovo_solpeak denovpeak in x)
            {
                foreach (ms_denovo_combination combination in denovpeak.Combs)
                {
                    foreach (ms_denovo_atom denAtom in combination.Atoms)
                    {
                        strBuilder.Append(denAtom.Res);
                        // seqIndex is the 1-based position of the residue just appended, which is
                        // the position numbering the ModMap uses.
                        seqIndex++;
                        if(denAtom.Mod >= 0)
                        {
                            // Mod is an index into the search options' variable modification list;
                            // a negative value means the atom is unmodified.
                            this.intPeptide_.ModMap.AddModification(seqIndex, var_mods[(Int32)denAtom.Mod]);
                        }

                        if(denAtom.TermMod >= 0)
                        {
                            // A terminal mod on the first atom overall is taken as N-terminal; on
                            // any later atom it is stored as C-terminal.
                            if(seqIndex == 1)
                            {
                                this.InternalPeptide.NTermModification = var_mods[(Int32)denAtom.TermMod];
                            }
                            else
                            {
                                this.InternalPeptide.CTermModification = var_mods[(Int32)denAtom.TermMod];
                            }
                        }
                    }
                    break;
                }
            }
            intPeptide_.Sequence = strBuilder.ToString();
        }
        #endregion

        /// <summary>
        /// This method uncombines the peptide sequence and modification map and then
        /// recombines it in a format to handle neutral losses
        /// </summary>
        /// <param name="msctConfig"></param>
        /// <returns></returns>
        public PurifierSequence GetPurifierSequence(MascotConfigFiles msctConfig)
        {
            List<string> fixMods = GetFixedMods();
            List<string> varMods = GetVarMods();
            return GetPurifierSequence(fixMods, varMods, msctConfig);
        }

        public PurifierSequence GetPurifierSequence(List<string> fixedMods, List<string> varMods, MascotConfigFiles msctConfig)
        {
            // starting place, first get all the modded sequences for the fixed an variable modifications
            ModdedResidues moddedResidues = new ModdedResidues(msctConfig, null);
            // List of candidate residue groups for the given fixed and variable mods; each group's
            // first element is what the loop below compares against.
            PurifierSequence moddedAminoAcids = moddedResidues.MakeModdedResidues(fixedMods, varMods);
            PurifierSequence purifierSeq = new PurifierSequence();

            for (int i = 0; i < Sequence.Length; i++)
            {
                int neutralLoss = 0;

                if (!String.IsNullOrWhiteSpace(intPeptide_.NeutralLosses))
                {
                    // Reads the neutral loss digit at the residue's position, so '2' gives index
                    // 2; an empty or whitespace string leaves every residue at 0.
                    neutralLoss = intPeptide_.NeutralLosses[i] - '0';
                }

                //each amino acid can have index 0 to 3 depending on which nl are applied
                PurifierAminoAcids purifierAa = new PurifierAminoAcids();
                // ModMap positions are 1-based, hence i + 1.
                bool isMod = intPeptide_.ModMap.IsResidueModified(i + 1);
                string residue = Sequence[i].ToString();
                // looking for the right match in the list of mods
                foreach (PurifierAminoAcids aa in moddedAminoAcids)
                {
                    PurifierAminoAcid ma = aa[0];
                    String mod = ma.Residue;

                    // The first matching group ends the search; for an unmodified residue any
                    // group with the same residue letter (ignoring case) is accepted.
                    if (residue.EqualsIgnoreCase(mod))
                    {
                        //If this residue is modified then we need to worry about neutral losses
                        if (isMod)
                        {
                            // A modified residue needs a modified candidate whose neutral loss
                            // index equals this residue's digit, and whose modification resolves
                            // in the mod file with a matching clean or full title.
                            if (ma.IsModified && (neutralLoss == ma.NeutralLossIndex))
                            {
                                // There might be multiple mods that alter on the residue name based on the moification
                                // specific neutral loss
                                string modName = ma.ModifiedName;
                                ms_modification mod2 = msctConfig.ModFile.GetModification(ma);
                                if (mod2 == null)
                                {
                                    MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(),
                                        ms_loggingmonitor.Level_e.MSERROR, ms_loggingmonitor.Source_e.SOURCE_PARSER, 0,
                                        String.Format("Unable to find modification {0} in mod file", modName), 0);
                                    // An unresolved candidate is logged and skipped, and the
                                    // search moves on to the next group.
                                    continue;
                                }

                                if (!mod2.GetCleanTitle().EqualsIgnoreCase(modName) &&
                                        !mod2.getTitle().EqualsIgnoreCase(modName))
                                {
                                    continue;
                                }
                                purifierAa.Add(ma);
                                break;
                            }
                        }
                        else
                        {
                            purifierAa.Add(ma);
                            break;
                        }
                    }
                }
                // Added even when no candidate matched, in which case the group is empty, so the
                // result has one group per residue.
                purifierSeq.AddToBack(purifierAa);
            }
            return purifierSeq;
        }


        public vectori PrepareNeutralLossVector()
        {
            vectori nlVect = new vectori();

            // Each character becomes its digit value, e.g. "0020" gives 0, 0, 2, 0; an empty or
            // whitespace string gives an empty vector.
            string nlString = NeutralLossString;
            if (!String.IsNullOrWhiteSpace(nlString))
            {
                for (int i = 0; i < nlString.Length; i++)
                {
                    nlVect.Add(nlString[i] - '0');
                }
            }
            return nlVect;
        }

        public void PrepareForFragmentation(MascotConfigFiles mscConfig,
            out ms_modvector varMods, out vectori modsvector)
        {
            varMods = new ms_modvector();
            modsvector = new vectori();

            try
            {
                //  We need to construct modification vector list from our spectrum peak list. The purpose here is to
                // identify the modifications and their place in the peak list using an index. The index is used for mass
                // calculations in the peptide fragmenter. So although we don't need modification objects here, we do need to
                // access ms_mod and ms_modvector objects.
                foreach (string modName in GetVarMods())
                {
                    ms_modification mod;
                    mod = mscConfig.ModFile.getModificationByName(modName);

                    if (mod != null)
                    {
                        varMods.appendModification(mod);
                    }
                    else
                    {
                        // Caught below and logged, so the caller gets varMods as filled so far and
                        // an empty modsvector instead of an exception.
                        throw EnumerationExtensions.GenerateException(ErrorCodes_e.ERR_MODIFICATION_MISSING, modName);
                    }
                }

                // One slot per residue plus the two termini: slot 0 is the N-terminus and slot
                // Sequence.Length + 1 the C-terminus.
                var peakCnt = Sequence.Length + 2;
                for (int i = 0; i < peakCnt; i++)
                {
                    modsvector.Add(0);
                }

                if (!String.IsNullOrWhiteSpace(intPeptide_.NTermModification))
                {
                    // Stored values are 1-based indices into varMods, and 0 means unmodified. With
                    // varMods [A, B] and residue 2 carrying B, slot 2 becomes 2.
                    modsvector[0] = varMods.IndexOf(intPeptide_.NTermModification) + 1;
                }

                for (int i = 1; i <= Sequence.Length; i++)
                {
                    if (intPeptide_.ModMap.IsResidueModified(i))
                    {
                        string mod = intPeptide_.ModMap.GetModification(i);
                        modsvector[i] = varMods.IndexOf(mod) + 1;
                    }
                }

                if (!String.IsNullOrWhiteSpace(intPeptide_.CTermModification))
                {
                    modsvector[peakCnt-1] = varMods.IndexOf(intPeptide_.CTermModification) + 1;
                }

            }
            catch (Exception e)
            {
                MsParserExtensionMethods.LogException(PurifierApiEnvironment.LoggingMonitor,
                    e, ms_loggingmonitor.Source_e.SOURCE_PARSER, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }

        /// <summary>
        /// Copy of the options' fixed modifications; a null list gives an empty result.
        /// </summary>
        public List<string> GetFixedMods()
        {
            List<string> fixedMods = new List<string>();
            if (srchOptions_.GetFixedModifications() != null)
            {
                fixedMods.AddRange(srchOptions_.GetFixedModifications());
            }
            return fixedMods;
        }

        public List<string> GetVarMods()
        {
            // Options' variable modifications first, then the N- and C-terminal modifications if
            // they are not already present, so no terminal name appears twice.
            List<string> varMods = new List<string>();
            if (srchOptions_.GetVariableModifications() != null)
            {
                varMods.AddRange(srchOptions_.GetVariableModifications());
            }

            if (!String.IsNullOrWhiteSpace(intPeptide_.NTermModification) && !varMods.Contains(intPeptide_.NTermModification))
            {
                varMods.Add(intPeptide_.NTermModification);
            }

            if (!String.IsNullOrWhiteSpace(intPeptide_.CTermModification) && !varMods.Contains(intPeptide_.CTermModification))
            {
                varMods.Add(intPeptide_.CTermModification);
            }
            return varMods;
        }
    }
}
