using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using quasanix.msparser;
using quasanix.purifier_api.config;
using quasanix.purifier_api.legacy;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.Sequence;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.Peptide
{

    /// <summary>
    /// This class wraps a Mascot peptide, giving it Purify friendly properties.
    /// </summary>
    public class PurifierPeptideMascot : IPurifierPeptide, ICrossLinkMatch, IDisposable
    {
        #region members
        private bool disposed_ = false;

        private ms_peptide peptide_ = null;
        private int? peaklistId_ = null;

        /// <summary>
        /// True if this is a spectral library match.
        /// True if result.MascotResFile.LIBRARY_HIT_TYPE_SPECTRAL
        /// </summary>
        private bool spectralLibraryMatch_ = false;

        protected int query_;
        protected int rank_;
        protected Search result_;

        //prevent excessive recalculation of these
        private bool? monolink_ = null;
        private bool? looplink_ = null;
        private bool? intactXlink_ = null;
        #endregion // members

        #region Properties
        protected bool disposed
        {
            get { return disposed_; }
        }

        /// <summary>
        /// The Mascot search result that contains this peptide.
        /// </summary>
        public Search SearchResult
        {
            get { return result_; }
        }

        /// <summary>
        /// The ms_peptide returned from Mascot for this query and rank.<br/>
        /// This method must run a query to retrieve the correct peptide object based on the query and rank.<br/>
        /// This results in a <see cref="NullReferenceException"/> with stack trace raised by any Mascot .NET code failing.<br/>
        /// This exception should be converted to a <see cref="PurifierApiInternalException"/> with command or workflow specific error code.<br/>
        /// This exception message remains available for diagnostic purposes as the <see cref="Exception.InnerException"/> property.<br/>
        /// These ~15 lines here are an example of this pattern.
        /// </summary>
        public ms_peptide MascotPeptide
        {
            get
            {
                ms_peptide mascotPeptide = null;

                try
                {
                    // After disposal, or once the owning result is gone, the peptide is reported
                    // as null, not looked up.
                    if (disposed_)
                    {
                        return null;
                    }

                    if ((SearchResult == null) || SearchResult.Disposed)
                    {
                        return null;
                    }

                    if (peptide_ == null)
                    {
                        bool dummy = false;

                        if (!result_.Loaded)
                        {
                            // The result is loaded on demand. The out flag is not examined; only
                            // Loaded decides whether the lookup proceeds.
                            result_.Load(out dummy, true);
                        }
                        if (result_.Loaded)
                        {
                            // The peptide found here is returned directly and is not stored in
                            // peptide_. Each access repeats the GetPeptide lookup.
                            if (SearchResult.PeptidesManager.GetPeptide(query_, rank_, out mascotPeptide))
                            {
                                return mascotPeptide;
                            }
                        }
                    }

                    return peptide_;
                }
                catch (NullReferenceException ex)
                {
                    PurifierApiInternalException exPurifier = ex.ToPurifierException();
                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LEVEL_ERROR, ms_loggingmonitor.Source_e.msSourceScaffoldResults, (int)exPurifier.ErrorCode, exPurifier.Message);
                }
                return null;
            }
        }

        public bool IsValid
        {
            get
            {
                if (disposed_)
                {
                    return false;
                }

                // MascotPeptide is evaluated twice, so the lookup runs twice when the first call
                // succeeds.
                return ((MascotPeptide != null) && MascotPeptide.getAnyMatch());
            }
        }

        /// <summary>Spectral library match is true if <code>IsValid</code> returns true and the current result object has
        /// <code>AnyPeptideSummarySpectralLibrary == true</code> and if<code>result.MascotResFile.LIBRARY_HIT_TYPE_SPECTRAL</code> returns true.
        /// </summary>
        public bool IsSpectralLibraryMatch
        {
            get
            {
                return this.spectralLibraryMatch_;
            }
        }

        /// <summary>
        /// True if this peptide has an Intact crosslink
        /// </summary>
        public bool IsIntactCrosslink
        {
            get
            {
                // The value is computed once and cached for the life of the object. Later changes
                // to the result's cross-linking settings are not seen.
                if (!this.intactXlink_.HasValue)
                {
                    if (!SearchResult.IsCrossLinking || !SearchResult.CrossLinkingMethod.IsInterLinkingEnabled())
                    {
                        this.intactXlink_ = false;
                    }
                    else
                    {
                        // Any linked peptide at all makes this an intact cross-link.
                        this.intactXlink_ = (MascotPeptide.getNumberOfLinkedPeptides() > 0);
                    }
                }
                return (bool)this.intactXlink_;
            }
        }

        /// <summary>
        /// True if this peptide is a loop link.
        /// <p>This is true if any of the VarMods are loop linked, and false if there are no linked VarMods.</p>
        /// </summary>
        public bool IsLooplink
        {
            get
            {
                if (this.looplink_ == null)
                {
                    if (!SearchResult.IsCrossLinking || !SearchResult.CrossLinkingMethod.IsLooplinkingEnabled())
                    {
                        this.looplink_ = false;
                    }
                    else
                    {
                        ms_linker_site_vector linkerSites = MascotPeptide.getLoopLinks(ms_peptide.PSM.PSM_COMPLETE);
                        string varmodsStr = MascotPeptide.getVarModsStr();

                        // The loop stops at the first variable-mod position that is loop linked,
                        // because looplink_ stops being null once a link is found.
                        for (int i = 0; i < varmodsStr.Length && this.looplink_ == null; i++)
                        {
                            int? modIndex = varmodsStr[i].ToModIndex();
                            if (modIndex != null)
                            {
                                if ((null != modIndex) && (0 != modIndex))
                                {
                                    if (0 < linkerSites.getVarModIdxOfLinkedSite(ms_peptide.PSM.PSM_COMPLETE, i))
                                    {
                                        this.looplink_ = true;
                                    }
                                }
                            }
                        }

                        // If no linked site was found, false is cached so the search is not
                        // repeated.
                        if (this.looplink_ == null)
                        {
                            this.looplink_ = false;
                        }
                    }

                }
                return (bool)this.looplink_;
            }
        }

        /// <summary>
        /// True if this peptide is a monolink.
        /// </summary>
        public bool IsMonolink
        {
            get
            {
                if (this.monolink_ == null)
                {
                    if (!SearchResult.IsCrossLinking || !SearchResult.CrossLinkingMethod.IsMonolinkingEnabled())
                    {
                        this.monolink_ = false;
                    }
                    else
                    {
                        string varmodsStr = MascotPeptide.getVarModsStr();
                        string monolinkStr = MascotPeptide.getMonoLinkStr();
                        // With no monolink string, false is set here. That makes the loop
                        // condition fail at once, so monolinkStr is never indexed.
                        if (monolinkStr.IsNullOrWhiteSpace())
                        {
                            this.monolink_ = false;
                        }

                        for (int i = 0; i < varmodsStr.Length && this.monolink_ == null; i++)
                        {
                            int? modIndex = varmodsStr[i].ToModIndex();
                            if (modIndex != null)
                            {
                                if ((null != modIndex) && (0 != modIndex))
                                {
                                    // The monolink string is indexed by the same position as the
                                    // varmods string, so the two strings must have matching
                                    // layouts.
                                    int? monoIndex = monolinkStr[i].ToModIndex();
                                    if ((null != modIndex) && (null != monoIndex))
                                    {
                                        // The temporary modification is disposed after testing;
                                        // only its existence matters here.
                                        using (ms_modification monoMod = SearchResult.Mascotresfile.getMonoLinkModification((int)modIndex, (int)monoIndex))
                                        {
                                            if (monoMod != null)
                                            {
                                                this.monolink_ = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // No monolink position was found, so false is cached.
                        if (this.monolink_ == null)
                        {
                            this.monolink_ = false;
                        }
                    }
                }
                return (bool)this.monolink_;
            }
        }

        /// <summary>
        /// An array of link sites representing the links in this peptide.<br/>
        /// If this peptide is not an intact link, the returned array is empty.
        /// </summary>
        public ms_linker_site_vector InterLinkSites
        {
            get
            {
                if (IsIntactCrosslink)
                {
                    return this.MascotPeptide.getIntactLinks();
                }
                else
                {
                    // Returns an empty vector, not null, so callers can iterate without checking.
                    return new ms_linker_site_vector();
                }
            }
        }

        /// <summary>
        /// An array of ms_modification representing the cross link Modifications in this peptide.
        /// </summary>
        public ms_modvector CrossLinkModifications
        {
            get
            {
                ms_modvector modvec = new ms_modvector();

                // No monolink string means no cross-link modifications, and an empty vector is
                // returned.
                if (!MascotPeptide.getMonoLinkStr().IsNullOrWhiteSpace())
                {
                    string varmodsStr = MascotPeptide.getVarModsStr();// e.g. "0002000000000000000x00000000000000000000000"
                    string monolinkStr = MascotPeptide.getMonoLinkStr();// e.g. "0200000000000000000000000000000000000000000"

                    for (int i = 0; i < varmodsStr.Length; i++)
                    {
                        int? modIndex = varmodsStr[i].ToModIndex();
                        if (modIndex != null)
                        {
                            if ((null != modIndex) && (0 != modIndex))
                            {
                                int? monoIndex = monolinkStr[i].ToModIndex();
                                if (monoIndex != null)
                                {
                                    // The monolink modification is looked up from the varmod index
                                    // together with the monolink index at the same position.
                                    ms_modification monoMod = SearchResult.Mascotresfile.getMonoLinkModification((int)modIndex, (int)monoIndex);
                                    if (monoMod != null)
                                    {
                                        modvec.appendModification(monoMod);
                                    }
                                }

                            }
                        }
                    }
                }

                return modvec;
            }
        }

        /// <summary>
        /// Returns the monolink Modification at residue, by index.
        /// </summary>
        /// <param name="residue">The index of the residue within the peptide to test.</param>
        /// <returns></returns>
        public ms_modification GetMonoLinkModification(int residue)
        {
            if (!MascotPeptide.getMonoLinkStr().IsNullOrWhiteSpace())
            {
                string varmodsStr = MascotPeptide.getVarModsStr();// e.g. "0002000000000000000x00000000000000000000000"
                string monolinkStr = MascotPeptide.getMonoLinkStr();// e.g. "0200000000000000000000000000000000000000000"

                if ((residue < 0) || (residue > varmodsStr.Length))
                {
                    throw new IndexOutOfRangeException();
                }

                int? modIndex = varmodsStr[residue].ToModIndex();
                int? monoIndex = monolinkStr[residue].ToModIndex();

                // A position whose characters do not decode as mod indices returns null, which
                // IsResidueMonoLink reports as false.
                if ((null != modIndex) && (null != monoIndex))
                {
                    return SearchResult.Mascotresfile.getMonoLinkModification((int)modIndex, (int)monoIndex);
                }
            }

            return null;
        }

        /// <summary>
        /// Tests whether residue is the start of a loop link site, by index.
        /// </summary>
        /// <param name="residue">The index of the residue within the peptide to test.</param>
        /// <returns></returns>
        public bool IsResidueLoopLinkStart(int residue)
        {
            if (IsLooplink)
            {
                string varmodsStr = MascotPeptide.getVarModsStr();// e.g. "0002000000000000000x00000000000000000000000"

                if ((residue < 0) || (residue > varmodsStr.Length))
                {
                    throw new IndexOutOfRangeException();
                }

                // Only a position carrying a variable mod can start a loop link.
                int? modIndex = varmodsStr[residue].ToModIndex();
                if ((null != modIndex) && (modIndex > 0))
                {
                    ms_linker_site_vector linkSites = MascotPeptide.getLoopLinks(ms_peptide.PSM.PSM_COMPLETE);
                    return (0 < linkSites.getVarModIdxOfLinkedSite(ms_peptide.PSM.PSM_COMPLETE, residue));
                }
            }

            return false;
        }

        /// <summary>
        /// Tests whether residue is the end of a loop link site, by index.
        /// </summary>
        /// <param name="residue">The index of the residue within the peptide to test.</param>
        /// <returns></returns>
        public bool IsResidueLoopLinkEnd(int residue)
        {
            if (IsLooplink)
            {
                ms_linker_site_vector linkSites = MascotPeptide.getLoopLinks(ms_peptide.PSM.PSM_COMPLETE);
                if (linkSites.size() > 0)
                {
                    for (int i = 0; i < linkSites.size(); i++)
                    {
                        ms_linker_site site = linkSites.get(i);
                        // A residue counts as an end if it is either end of any loop-link site.
                        if ((site.getSiteFrom() == residue) || (site.getSiteTo() == residue))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Tests whether residue is a mono link site, by index.
        /// </summary>
        /// <param name="residue">The index of the residue within the peptide to test.</param>
        /// <returns>true if there is a monolink at the position, false otherwise</returns>
        public bool IsResidueMonoLink(int residue)
        {
            return (null != GetMonoLinkModification(residue));
        }

        /// <summary>
        /// Returns the loop link site corresponding to this position.
        /// </summary>
        /// <param name="residue">The index of the residue within the peptide to test.</param>
        /// <returns></returns>
        public ms_linker_site GetLoopLinkSite(int residue)
        {
            ms_linker_site linkSite = null;

            if (IsLooplink)
            {
                ms_linker_site_vector linkSites = MascotPeptide.getLoopLinks(ms_peptide.PSM.PSM_COMPLETE);
                if (linkSites.size() > 0)
                {
                    // Returns the first loop-link site touching the residue, or null if none does.
                    for (int i = 0; (i < linkSites.size()) && (null == linkSite); i++)
                    {
                        ms_linker_site site = linkSites.get(i);
                        if ((site.getSiteFrom() == residue) || (site.getSiteTo() == residue))
                        {
                            linkSite = site;
                        }
                    }
                }
            }

            return linkSite;
        }

        /// <summary>
        /// Gets the residue where linkage originates.
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public char GetLinkerSiteFromResidue(ms_linker_site site)
        {
            // Link site positions are 1-based, hence the - 1. getLinkFrom selects which linked
            // peptide's sequence is indexed.
            return MascotPeptide.getPeptideStr(true, site.getLinkFrom())[site.getSiteFrom() - 1];
        }


        /// <summary>
        /// Gets the residue where linkage terminates.
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public char GetLinkerSiteToResidue(ms_linker_site site)
        {
            // Uses the same 1-based indexing as GetLinkerSiteFromResidue, on the peptide named by
            // getLinkTo.
            return MascotPeptide.getPeptideStr(true, site.getLinkTo())[site.getSiteTo() - 1];
        }


        /// <summary>
        /// The peptide sequence as a string.
        /// </summary>
        public string Sequence
        {
            get
            {
                if (MascotPeptide != null)
                {
                    return MascotPeptide.getPeptideStr();
                }
                return string.Empty;
            }
        }

        /// <summary>The peptide sequence as a string with Modification attachment sites marked by an &amp; before the associated residues.
        /// <p>Terminal modifications are marked with &amp;.</p>
        /// </summary>
        virtual public string DecoratedSequence
        {
            get
            {
                if (MascotPeptide != null)
                {
                    string seq = this.Sequence;
                    string varModsStr = MascotPeptide.getVarModsStr();// e.g. "0002000000000000000x00000000000000000000000"
                    string summedModsStr = MascotPeptide.getSummedModsStr();

                    StringBuilder strBuilder = new StringBuilder();

                    for (int ix = 0; ix < varModsStr.Length; ix++)
                    {
                        // The summed-mods string may be shorter than the varmods string, hence the
                        // length guard. A position is marked if either string has a non-zero entry
                        // there.
                        if ((varModsStr[ix] != '0') || ((ix < summedModsStr.Length) && (summedModsStr[ix] != '0')))
                        {
                            // The first and last positions are the termini and have no residue, so
                            // a terminal mod is written as "&.". Residue positions are offset by
                            // one, so seq[ix - 1]. For example, seq "AB" with varmods "0010" gives
                            // "A&B".
                            if ((ix == 0) || (ix == (varModsStr.Length - 1)))
                            {// N-term or C-Term
                                strBuilder.Append("&.");
                            }
                            else
                            {
                                strBuilder.Append("&").Append(seq[ix - 1]);
                            }
                        }
                        else
                        {
                            // Unmodified terminal positions add nothing; only residues are
                            // written.
                            if ((ix > 0) && (ix < (varModsStr.Length - 1)))
                            {
                                strBuilder.Append(seq[ix - 1]);
                            }
                        }
                    }
                    return strBuilder.ToString();
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// The calculated mass of this peptide.
        /// </summary>
        public double MrCalc
        {
            get
            {
                if (MascotPeptide != null)
                {
                    return MascotPeptide.getMrCalc();
                }
                return 0;
            }
        }

        /// <summary>
        /// The Mr of this mass.
        /// </summary>
        virtual public double MrExp
        {
            get
            {
                if (MascotPeptide != null)
                {
                    return MascotPeptide.getMrExperimental();
                }

                return -1;
            }
        }


        /// <summary>
        /// The mass to charge ratio of this peptide.
        /// </summary>
        public double MoverZ
        {
            get
            {
                if (MascotPeptide != null)
                {
                    return MascotPeptide.getObserved();
                }
                return -1;
            }
        }


        /// <summary>
        /// The delta.
        /// </summary>
        public double Delta
        {
            get
            {
                if (MascotPeptide != null)
                {
                    return MascotPeptide.getDelta();
                }
                return -1;
            }
        }

        /// <summary>
        /// The expect value of this peptide.
        /// </summary>
        public double Expect
        {
            get
            {
                if (MascotPeptide != null)
                {
                    return SearchResult.Summary.getPeptideExpectationValue(MascotPeptide.getIonsScore(), Query, Rank);
                }
                return -1;
            }
        }

        /// <summary>
        /// The ions score of this peptide.
        /// </summary>
        public int? IonScore
        {
            get
            {
                if (MascotPeptide != null)
                {
                    // A null AnyPeptideSummaryMatches is treated as no matches, and no score is
                    // returned.
                    if (SearchResult.AnyPeptideSummaryMatches != null)
                    {
                        if ((bool)SearchResult.AnyPeptideSummaryMatches)
                        {
                            // Adding 0.5 and truncating rounds a non-negative score to the nearest
                            // integer. For example, 42.5 becomes 43 and 42.4 becomes 42.
                            return (int)(MascotPeptide.getIonsScore() + 0.5);
                        }
                    }
                }
                return null;
            }
        }


        /// <summary>
        /// The charge of this peptide.
        /// </summary>
        public int? Charge
        {
            get
            {
                if (MascotPeptide != null)
                {
                    return MascotPeptide.getCharge();
                }
                return null;
            }
        }


        /// <summary>
        /// The COMPONENT value for this peptide.
        /// </summary>
        virtual public string ComponentStr
        {
            get
            {
                return SearchResult.PeptidesManager.GetPeptideComponent(Query, Rank);
            }
        }


        /// <summary>
        /// The query index of this peptide.
        /// </summary>
        public int Query
        {
            get
            {
                return query_;
            }
        }


        /// <summary>
        /// The rank of this peptide.
        /// </summary>
        public int Rank
        {
            get
            {
                return rank_;
            }
        }

        /// <summary>
        /// The type of this IPurifierPeptide.
        /// </summary>
        public PurifierPeptideType_e Type
        {
            get
            {
                return PurifierPeptideType_e.Mascot;
            }
        }

        /// <summary>
        /// The neutral loss string.
        /// </summary>
        public string NeutralLossString
        {
            get
            {
                if (MascotPeptide != null)
                {
                    return MascotPeptide.getPrimaryNlStr();
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Identifies the peaklist containing the peaks for this peptide - an index into the peaklist array
        /// </summary>
        public int? PeakListId
        {
            get
            {
                Tuple<int, int> indexReference;

                // The peaklist index is looked up once and cached. If the lookup fails, it stays
                // null and is tried again on the next access.
                if (peaklistId_ == null)
                {
                    if (SearchResult.PeptidesManager.GetQueryPeakListIndex(Query, out indexReference))
                    {
                        peaklistId_ = indexReference.Item2;
                    }

                }
                return this.peaklistId_;
            }

            internal set
            {
                // The value is assigned only when it differs from the current one.
                if (peaklistId_ != value)
                {
                    peaklistId_ = value;
                }
            }
        }

        /// <summary>
        /// The index of the project results window where this peptide originates from.
        /// </summary>
        public int? ProjectIndex { get; internal set; }
        #endregion // Properties

        #region Initialization/Destruction
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="query">The query index for this peptide.</param>
        /// <param name="rank">The rank of this peptide for this query.</param>
        /// <param name="result">The Mascot result object that contains this peptide.</param>
        public PurifierPeptideMascot(int query, int rank, Search result)
        {
            result_ = result;
            query_ = query;
            rank_ = rank;

            // This subscription holds a reference from the result to this object. Dispose removes
            // it.
            result_.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(result__PropertyChanged);

            //update the SL match
            if (result.AnyPeptideSummarySpectralLibrary == true)
            {
                //To display SL hits in the Mascot ResultsPage, users must set "Integrate Spectral Library matches..."
                if (result.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED
                    || result.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.SL_ONLY)
                {
                    //SL_ONLY implies SL hit
                    if (result.SpectralLibraryDisplaySettings == MascotSearchDisplaySettings.SpectralLibrary_e.SL_ONLY)
                    {
                        // With SL_ONLY display, every hit is a library hit, so the peptide is not
                        // queried.
                        this.spectralLibraryMatch_ = true;
                    }
                    else
                    {
                        // Under INTEGRATED display, each hit says whether it came from the
                        // library. Reading this in the constructor may load the result.
                        this.spectralLibraryMatch_ = this.MascotPeptide.getIsFromLibrary();
                    }
                }
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~PurifierPeptideMascot()
        {
            Dispose(false);
        }
        #endregion // Initialization/Destruction

        #region Public Functions
        /// <summary>
        /// Gets the Purify sequence representation for this peptide, using the modifications found in this peptide.
        /// </summary>
        /// <param name="msctConfig">The set of configuration files to use.</param>
        /// <returns>The Purify sequence representation of this peptide.</returns>
        public PurifierSequence GetPurifierSequence(MascotConfigFiles msctConfig)
        {
            // Library hits take their modifications from the library string, so the fixed and
            // variable lists passed on are empty.
            if (IsSpectralLibraryMatch)
            {
                return GetPurifierSequence(new List<string>(), new List<string>(), msctConfig);
            }

            // Cached modification names are used without regenerating them.
            var fixedMods = SearchResult.FixedModifications.GetModificationNames();//cached is OK
            var varMods = SearchResult.VariableModifications.GetModificationNames();

            return GetPurifierSequence(fixedMods, varMods, msctConfig);
        }

        /// <summary>
        /// Gets the Purify sequence representation for this peptide, using the modifications found in this peptide.
        /// </summary>
        /// <param name="fixedMods">The fixed modifications for this search.</param>
        /// <param name="varMods">The unused variable modifications for this search.</param>
        /// <param name="msctConfig">The set of configuration files to use.</param>
        /// <returns>The Purify sequence representation of this peptide.</returns>
        virtual public PurifierSequence GetPurifierSequence(List<string> fixedMods, List<string> varMods, MascotConfigFiles msctConfig)
        {
            if (IsSpectralLibraryMatch)
            {
                return getPurifierSequenceSL(msctConfig);
            }
            else
            {
                return getPurifierSequenceFASTA(fixedMods, varMods, msctConfig);
            }
        }

        #region private sequence functions

        /// <summary>
        /// Gets the <see cref="PurifierSequence"/> for this peptide hit originating from a FASTA database search.<br/>
        /// For each amino acid in <see cref="this.Sequence"/> create an equivalent <see cref="PurifierAminoAcid"/>,
        /// based on modifications/link sites if present.
        /// </summary>
        /// <param name="fixedMods"></param>
        /// <param name="varMods"></param>
        /// <param name="msctConfig"></param>
        /// <returns></returns>
        private PurifierSequence getPurifierSequenceFASTA(List<string> fixedMods, List<string> varMods, MascotConfigFiles msctConfig)
        {
            PurifierSequence purifierSeq = new PurifierSequence();
            ModdedResidues residues = null;

            // Cross-linked searches pass the linking method so that linker residues are included
            // among the modded residues.
            if (SearchResult.IsCrossLinking)
            {
                residues = new ModdedResidues(msctConfig, SearchResult.CrossLinkingMethod);
            }
            else
            {
                residues = new ModdedResidues(msctConfig, null);
            }

            PurifierSequence allModdedResidues = residues.MakeModdedResidues(fixedMods, varMods);

            //Using the full set of Modded Residues we create an array of Purify Modded residues that correspond to the peptide.
            string pepSeq = this.Sequence;
            string varModsStr = MascotPeptide.getVarModsStr().ToUpper();//Format is N-term to C-Term, position.  0 means not modified, 1-9 and a-z reference the indices of modifications that have been applied from the VarMods list. X is a summed modification. 
            string primaryNlStr = MascotPeptide.getPrimaryNlStr();// e.g. "0000000000000000000000000000000000000000000000"

            for (int peptideIndex = 0; peptideIndex < pepSeq.Length; peptideIndex++)
            {
                int neutralLossIndex = 0;
                if (!primaryNlStr.IsNullOrWhiteSpace())
                {
                    // The primary neutral-loss string has one more leading position than the
                    // sequence because position 0 is the N-terminus, so residue peptideIndex is
                    // read at peptideIndex + 1. An empty string leaves neutralLossIndex at 0,
                    // meaning no loss.
                    neutralLossIndex = (primaryNlStr[peptideIndex + 1] - '0');//Priamry NL is indexed from 0 to the length of the sequence + 2. Because the offsets don't match up, the 0's score the extra ions - it's dumb, but that's life.
                }

                PurifierAminoAcids currentModdedResidues = new PurifierAminoAcids();

                // The varmods string uses the same layout as the neutral-loss string: position 0
                // is the N-terminus, positions 1 to Length are the residues, and the last position
                // is the C-terminus. For example, residue 0 of "PEPTIDE" is read at varModsStr[1].
                int? modIndex = varModsStr[peptideIndex + 1].ToModIndex();
                if (!modIndex.HasValue && varModsStr[peptideIndex + 1] == 'X')
                {
                    // An 'X' marks a summed modification and has no digit index, so it is mapped
                    // to varMods.Count. That selects the last name in varMods. For example, with 3
                    // variable mods, 'X' gives index 3, which is varMods[2].
                    modIndex = varMods.Count;
                }

                // Mod indices are 1-based and 0 means unmodified. Index 2 therefore names
                // varMods[1].
                string currentModName = (modIndex.HasValue && (modIndex.Value > 0)) ? varMods[modIndex.Value - 1] : string.Empty;

                string currentAa = this.Sequence[peptideIndex].ToString();

                // The checks run in order: loop-link start, then loop-link end, then monolink,
                // then ordinary mods. A residue that matches an earlier case never reaches the
                // later ones.
                if (this.IsLooplink && this.IsResidueLoopLinkStart(peptideIndex + 1))
                {
                    ms_modification loopLinkMod = this.GetMonoLinkModification(peptideIndex + 1);
                    PurifierAminoAcid loopLinkAminoAcid = (from a in PurifierApiExtensionMethods.PurifierApiExtensionMethods.CreateStandard(msctConfig)
                                                           where ((a[0].Residue).EqualsIgnoreCase(currentAa))
                                                           select a[0]).FirstOrDefault();
                    if (loopLinkAminoAcid != null)
                    {
                        // The loop-link start carries the linker mass delta.
                        loopLinkAminoAcid.Modify(PurifierApiExtensionMethods.PurifierApiExtensionMethods.GetReadableLoopLinkModification(this, peptideIndex + 1), (loopLinkMod != null) ? loopLinkMod.getDelta(MASS_TYPE.MASS_TYPE_MONO) : 0, 0 /* modificationIndex */, 0.0 /* neutralLoss */);
                        currentModdedResidues.Add(loopLinkAminoAcid);
                    }
                }
                else if (this.IsLooplink && this.IsResidueLoopLinkEnd(peptideIndex + 1))
                {
                    //Here we find the loop link aminoAcid
                    PurifierAminoAcid loopLinkAminoAcid = (from a in PurifierApiExtensionMethods.PurifierApiExtensionMethods.CreateStandard(msctConfig)
                                                           where ((a[0].Residue).EqualsIgnoreCase(currentAa))
                                                           select a[0]).FirstOrDefault();
                    if (loopLinkAminoAcid != null)
                    {
                        // The loop-link end gets a mass of 0, so the linker mass is counted only
                        // once, at the start residue.
                        loopLinkAminoAcid.Modify(PurifierApiExtensionMethods.PurifierApiExtensionMethods.GetReadableLoopLinkModification(this, peptideIndex + 1), 0 /*monoIsotopicMass*/, 0 /* modificationIndex */, 0.0 /* neutralLoss */);
                        currentModdedResidues.Add(loopLinkAminoAcid);
                    }
                }
                else if (this.IsMonolink && this.IsResidueMonoLink(peptideIndex + 1))
                {
                    ms_modification mono = this.GetMonoLinkModification(peptideIndex + 1);
                    if (mono != null)
                    {
                        PurifierAminoAcid monoLinkAminoAcid = (from a in PurifierApiExtensionMethods.PurifierApiExtensionMethods.CreateStandard(msctConfig)
                                                               where ((a[0].Residue).EqualsIgnoreCase(currentAa))
                                                               select a[0]).FirstOrDefault();
                        if (monoLinkAminoAcid != null)
                        {
                            // The monolink mass is applied with modification index 0 and no
                            // neutral loss.
                            monoLinkAminoAcid.Modify(/*modifiedName*/ mono.getTitle(), /*monoIsotopicMass*/ mono.getDelta(MASS_TYPE.MASS_TYPE_MONO), 0 /* modificationIndex */, 0.0 /* neutralLoss */);
                            currentModdedResidues.Add(monoLinkAminoAcid);
                        }
                    }


                }
                else
                {
                    foreach (PurifierAminoAcids residue in allModdedResidues)
                    {
                        PurifierAminoAcid aa = residue[0];
                        System.String toResAa = aa.Residue;

                        if (currentAa.EqualsIgnoreCase(toResAa))
                        {
                            if (!currentModName.IsNullOrWhiteSpace())
                            {
                                // A candidate matches if its neutral-loss index equals the one at
                                // this position, or if the position has no loss and the candidate
                                // has a loss of 0.
                                if (aa.IsModified && ((neutralLossIndex == aa.NeutralLossIndex) || ((neutralLossIndex == 0) && (aa.NeutralLoss == 0.0))))
                                {
                                    System.String peptideModificationTitle = aa.ModifiedName;

                                    //Here we try a cheap option first:
                                    //Get the modification, from the purify modification file.
                                    //This is a binary search for the modification name, so it is very fast. 
                                    //Note: the modification may not be unique. There are about 370 unique modifications.
                                    ms_modification modification = msctConfig.ModFile.getModificationByName(peptideModificationTitle);

                                    if (modification == null)
                                    {
                                        modification = PurifierApiExtensionMethods.MsParserExtensionMethods.GetModification(msctConfig.ModFile, aa);
                                    }

                                    // The candidate is kept only if the mod-file entry's clean
                                    // title or full title equals the variable mod named at this
                                    // position.
                                    if (modification == null || (!(modification.GetCleanTitle().EqualsIgnoreCase(currentModName)) && !(modification.getTitle().EqualsIgnoreCase(currentModName))))
                                    {
                                        continue;
                                    }

                                    currentModdedResidues.Add(aa);
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                // An unmodified position takes the first entry whose residue
                                // matches.
                                currentModdedResidues.Add(aa);
                                break;
                            }
                        }
                    }
                }

                // An empty PurifierAminoAcids is still appended when nothing matched, keeping
                // sequence positions aligned with the peptide.
                purifierSeq.AddToBack(currentModdedResidues);
            }

            return purifierSeq;
        }

        /// <summary>
        /// Gets the <see cref="PurifierSequence"/> for this peptide hit originating from a Spectral Library search.<br/>
        /// For each amino acid in <see cref="this.Sequence"/> create an equivalent <see cref="PurifierAminoAcid"/>,
        /// based on modifications/link sites if present.
        /// </summary>
        /// <param name="msctConfig"></param>
        /// <returns></returns>
        private PurifierSequence getPurifierSequenceSL(MascotConfigFiles msctConfig)
        {
            PurifierSequence purifierSeq = new PurifierSequence();
            ModdedResidues residues = new ModdedResidues(msctConfig, null);

            List<string> varModNames = new List<string>();
            string libraryModString = SearchResult.PeptideSummary.getLibraryModString(this.Query, this.Rank);
            Dictionary<int, string> modPositions = new Dictionary<int, string>();

            //Parse the SL ModString
            if (!libraryModString.IsNullOrWhiteSpace())
            {
                string[] libraryModEntries = libraryModString.SplitCSV();
                foreach (string strModEntry in libraryModEntries)
                {
                    string[] entryElements = strModEntry.Split(':');
                    PurifierApiExtensionMethods.MsParserExtensionMethods.LogMessage(ms_loggingmonitor.getDefaultMonitor(), strModEntry, ms_loggingmonitor.Source_e.msSourceScaffoldResults, ms_loggingmonitor.Level_e.LEVEL_DETAILED);

                    int residuePosition = entryElements[0].ToInt(0);
                    // Library position 0 is the N-terminus and Length + 1 is the C-terminus. Both
                    // are clamped onto the first or last residue so that Sequence[residuePosition
                    // - 1] stays in range. For example, with a 7-residue peptide, position 8
                    // becomes 7.
                    if (residuePosition == 0)
                    {
                        residuePosition = 1;
                    }
                    else if (residuePosition > this.Sequence.Length)
                    {
                        residuePosition = this.Sequence.Length;
                    }

                    int libraryModIndex = entryElements[1].ToInt(0);

                    //Here the library modification name is taken from the param entries
                    //Libraries do not record precise mod names, these are taken from the params list
                    //A search was done with a set of fixed and variable mods, and the library mod indexes are mapped onto these
                    //E.g. index 2 is the variable mod at index 0 - in this case these indices reference these mods rather than the
                    //fixed mods or the list of variable mods actually present at the site. (We could probably improve this 
                    //in the event that a library mod doesn't match this mod name, but for now, this works for the common case 
                    //of undesignated sites with matching mod definitions.)
                    string libraryModName = SearchResult.SearchParams.getLibraryModName(libraryModIndex);

                    //Only look for and use a library modification at this location if
                    //the library modification name is not blank.
                    if (!libraryModName.IsNullOrWhiteSpace())
                    {
                        //Here we look at the UMOD file, the unimod mod file referenced by the parameters-
                        //AKA the params entry "MODS_UNIMOD_FILE".
                        if (msctConfig.UmodFile != null)
                        {
                            // Without a Unimod file, library mods are ignored entirely.
                            ms_umod_modification umod = msctConfig.UmodFile.getModificationByName(libraryModName);
                            if (umod != null)
                            {
                                //There is a unimod name for this library mod, we will attempt to find the best fit mod from the mods file
                                //We want exact matches for fixed mods, so we look for them first
                                ms_modification unimodMod = PurifierApiExtensionMethods.MsParserExtensionMethods.GetModificationByUnimodName(msctConfig.ModFile, libraryModName, this.Sequence[residuePosition - 1]);
                                if (null == unimodMod)
                                {
                                    // The lookup order is Unimod name first, then modification
                                    // title at this residue, then the terminal entries listed in
                                    // the Unimod mod-file list.
                                    if (PurifierApiExtensionMethods.MsParserExtensionMethods.TryFindModificationByName(msctConfig.ModFile, libraryModName, this.Sequence[residuePosition - 1], out unimodMod))
                                    {
                                        PurifierApiExtensionMethods.MsParserExtensionMethods.LogMessage(ms_loggingmonitor.getDefaultMonitor(), unimodMod.getTitle(), ms_loggingmonitor.Source_e.msSourceScaffoldResults, ms_loggingmonitor.Level_e.LEVEL_DETAILED);
                                    }
                                    else
                                    {
                                        //Try and find an entry from the umod file to use in our sequence.
                                        //We may not find a specific modification if it is a position based mod (N-term, C-term etc)
                                        using (VectorString modList = umod.getModFileList())
                                        {
                                            // The raw, unclamped position is read again here,
                                            // because after clamping a terminal entry looks the
                                            // same as a mod on the first or last residue.
                                            bool isNTerm = ((residuePosition == 1) && (0 == PurifierApiExtensionMethods.ExtensionMethods.ToInt(entryElements[0], 0)));
                                            bool isCTerm = ((residuePosition == this.Sequence.Length) && (PurifierApiExtensionMethods.ExtensionMethods.ToInt(entryElements[0], 0) == (this.Sequence.Length + 1)));
                                            if (isNTerm || isCTerm)
                                            {
                                                foreach (string mod in modList)
                                                {
                                                    if ((isNTerm && mod.Contains("N-term")) || (isCTerm && mod.Contains("C-term")))
                                                    {
                                                        unimodMod = msctConfig.ModFile.getModificationByName(mod);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                //If we found a modification at this position
                                if (unimodMod != null)
                                {
                                    // Each modification title is added to varModNames only once,
                                    // however many positions carry it.
                                    if (!varModNames.Contains(unimodMod.getTitle()))
                                    {
                                        //A new type of varmod, so include it in the list of varmods for this search.
                                        varModNames.Add(unimodMod.getTitle());
                                    }
                                    // If two library entries name the same position, the later one
                                    // replaces the earlier one in modPositions.
                                    modPositions[residuePosition] = unimodMod.getTitle();
                                }
                                else
                                {
                                    if (!varModNames.Contains(libraryModName))
                                    {
                                        //A new type of varmod, so include it in the list of varmods for this search.
                                        varModNames.Add(libraryModName);
                                    }
                                    modPositions[residuePosition] = libraryModName;
                                }
                            }
                            else
                            {
                                //There is a library mod name, but it is not in the unimod file.
                                //Here we do a direct lookup on the mods file by name, but only if 
                                //it's a known good mod at this site

                                ms_modification foundMod;
                                if (PurifierApiExtensionMethods.MsParserExtensionMethods.TryFindModificationByName(msctConfig.ModFile, libraryModName, this.Sequence[residuePosition - 1], out foundMod))
                                {
                                    if (!varModNames.Contains(foundMod.getTitle()))
                                    {
                                        //A new type of varmod, so include it in the list of varmods for this search.
                                        varModNames.Add(foundMod.getTitle());
                                    }
                                    modPositions[residuePosition] = foundMod.getTitle();
                                }
                                else
                                {
                                    //Chances are it was a dead end match
                                    SearchResult.addError(ErrorCodes_e.ERR_LIBRARY_MOD_UNAVAILABLE, string.Format(ErrorMessages.ERR_LIBRARY_MOD_UNAVAILABLE, libraryModName));
                                }
                            }
                        }

                    }
                }
            }

            //Generate variable modded residues
            PurifierSequence allModdedResidues = residues.MakeModdedResidues(new List<string>(), varModNames);

            //Using the full set of Modded Residues we create an array of Purify Modded residues that correspond to the peptide.
            string pepSeq = this.Sequence;

            for (int peptideIndex = 0; peptideIndex < pepSeq.Length; peptideIndex++)
            {
                PurifierAminoAcids currentModdedResidues = new PurifierAminoAcids();

                // modPositions is keyed by 1-based residue position, hence peptideIndex + 1.
                string currentModName = (modPositions.ContainsKey(peptideIndex + 1)) ? modPositions[peptideIndex + 1] : string.Empty;

                string currentAa = this.Sequence[peptideIndex].ToString();

                { //support for the construct - "else"
                    foreach (PurifierAminoAcids residue in allModdedResidues)
                    {
                        PurifierAminoAcid aa = residue[0];
                        System.String toResAa = aa.Residue;

                        if (currentAa.EqualsIgnoreCase(toResAa))
                        {
                            if (!currentModName.IsNullOrWhiteSpace())
                            {
                                if (aa.IsModified)
                                {
                                    System.String peptideModificationTitle = aa.ModifiedName;

                                    //Here we try a cheap option first:
                                    //Get the modification, from the purify modification file.
                                    //This is a binary search for the modification name, so it is very fast. 
                                    //Note: the modification may not be unique. There are about 370 unique modifications.
                                    ms_modification modification = msctConfig.ModFile.getModificationByName(peptideModificationTitle);

                                    if (modification == null)
                                    {
                                        modification = PurifierApiExtensionMethods.MsParserExtensionMethods.GetModification(msctConfig.ModFile, aa);
                                    }

                                    if (modification == null || (!(modification.GetCleanTitle().EqualsIgnoreCase(currentModName)) && !(modification.getTitle().EqualsIgnoreCase(currentModName))))
                                    {
                                        continue;
                                    }

                                    currentModdedResidues.Add(aa);
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                currentModdedResidues.Add(aa);
                                break;
                            }
                        }
                    }
                }

                purifierSeq.AddToBack(currentModdedResidues);
            }

            return purifierSeq;
        }

        #endregion // private sequence functions

        /// <summary>
        /// Gets the ms_vector of neutral loss ints from the Mascot Peptide.
        /// </summary>
        /// <returns>The ms_vector of neutral loss ints.</returns>
        public vectori PrepareNeutralLossVector()
        {
            vectori nls = new vectori();

            if (IsSpectralLibraryMatch)
            {
                // Library hits have no neutral losses, so this returns one zero per varmods
                // position, giving the same length as the varmods string.
                string varModsStr = MascotPeptide.getVarModsStr().ToUpper();
                for (int i = 0; i < varModsStr.Length; i++)
                {
                    nls.Add(0);
                }
            }
            else
            {
                string nlStr = NeutralLossString;

                if (!nlStr.IsNullOrWhiteSpace())
                {
                    for (int i = 0; i < nlStr.Length; i++)
                    {
                        // Each neutral-loss character is a single digit giving its index. For
                        // example, '2' gives 2.
                        int index = nlStr[i] - '0';
                        nls.Add(index);
                    }
                }
            }

            return nls;
        }


        /// <summary>
        /// Adds variable and summed modification references to modvec, references to relevant neutral losses to nls, etc...
        /// modvec is a vector of indices of modifications that have been applied across the peptide - each numeral represents one of the search varmods, or 'x' for a summed mod, or 0 for no mod.
        /// nls is a vector of neutral loss indices, which reference one of the VARIABLE_MOD_NEUTRALLOSS_*_MODS params.
        /// summedVec and summedNls are exactly the same, but used for summed modifications rather than variable mods.
        /// </summary>
        /// <param name="modvec">vector containing variable modification indices</param>
        /// <param name="nls">vector containing neutral loss indices</param>
        /// <param name="summedVec">vector containing summod modification indices</param>
        /// <param name="summedNls">vector containing summed mod neutral loss indices</param>
        /// <param name="numVarMods">the number of variable mods</param>
        public void PrepareForFragments(vectori modvec, vectori nls, vectori summedVec, vectori summedNls, int numVarMods)
        {
            if (IsSpectralLibraryMatch)
            {
                //Here we construct a mod vector of the appropriate type.
                //Create a set of spoof varmod references
                using (ms_modvector libraryModifications = new ms_modvector())
                {
                    // The indices written into modvec refer to libraryModifications. That vector
                    // is disposed when this block ends, and only the index vectors are kept.
                    TryPrepareForFragmentsSL(SearchResult.ProjectManager.MascotConfigFiles, libraryModifications, modvec, nls, summedVec, summedNls);
                }
            }
            else
            {
                prepareForFragmentsFASTA(modvec, nls, summedVec, summedNls, numVarMods);
            }
        }

        internal bool TryPrepareForFragmentsSL(MascotConfigFiles msctConfig, ms_modvector modifications, vectori modvec, vectori nls, vectori summedVec, vectori summedNl)
        {
            if (IsSpectralLibraryMatch)
            {
                // A leading zero entry in each vector stands for the N-terminus, so residue i
                // lands at vector index i, matching the varmods string layout.
                modvec.Add(0);
                nls.Add(0);
                summedVec.Add(0);
                summedNl.Add(0);

                //Here we try for the most part to find a single library mod at a time as a mod vector entry.
                //This works fine until we reach overlapping single residue library modifications.
                //It would probably work fine if we had multi-residue modification options, so that we could find an entirely unique 
                //mod that describes the combined library modification. 

                //We assume that there could be overlapping modifications - in which case we need to have a unique mod for the combined mod.
                //we also must assume therefore that there is not a mod name to use - only unimod has mod names, so previous unimod lookups
                //may not be applicable.
                //We can do a PEAK lookup, but that only resolves mods that exist in the peaklist, and we assume we would also need to 
                //resolve mods that exist in the library, but not in the peaklist.
                string libraryModString = SearchResult.PeptideSummary.getLibraryModString(this.Query, this.Rank);
                MascotPeptide.getVarModsStr().ToUpper();

                Dictionary<int, int> modPositions = new Dictionary<int, int>();

                if (!libraryModString.IsNullOrWhiteSpace())
                {
                    string[] libraryModEntries = libraryModString.SplitCSV();
                    foreach (string strModEntry in libraryModEntries)
                    {
                        string[] entryElements = strModEntry.Split(':');
                        int residuePosition = entryElements[0].ToInt(0);
                        int libraryModIndex = entryElements[1].ToInt(0);
                        modPositions[residuePosition] = libraryModIndex;
                    }
                }

                //Try find a mod for each library mod
                TryPrepareSLModVector(msctConfig, modifications);

                for (int i = 1; i <= this.Sequence.Length; i++)
                {
                    if (modPositions.ContainsKey(i))
                    {
                        int libraryModIndex = modPositions[i];
                        string libraryModName = SearchResult.SearchParams.getLibraryModName(libraryModIndex);

                        ms_modification unimodMod = PurifierApiExtensionMethods.MsParserExtensionMethods.GetModificationByUnimodName(msctConfig.ModFile, libraryModName, this.Sequence[i - 1]);
                        if (unimodMod != null)
                        {
                            //Index as 1...size
                            if (!PurifierApiExtensionMethods.MsParserExtensionMethods.Contains(modifications, unimodMod))
                            {
                                modifications.appendModification(unimodMod);
                            }

                            // Entries in modvec are 1-based positions in modifications, because 0
                            // means no modification.
                            int modIndex = modifications.IndexOf(unimodMod) + 1;

                            modvec.Add(modIndex);
                            nls.Add(0);
                            summedVec.Add(0);
                            summedNl.Add(0);
                        }
                        else
                        {
                            //Chances are it was a dead end match
                            SearchResult.addError(ErrorCodes_e.ERR_LIBRARY_MOD_UNAVAILABLE, string.Format(ErrorMessages.ERR_LIBRARY_MOD_UNAVAILABLE, libraryModName));

                            // An unresolved library mod still adds a zero entry, so later residues
                            // keep their positions.
                            modvec.Add(0);
                            nls.Add(0);
                            summedVec.Add(0);
                            summedNl.Add(0);
                        }
                    }
                    else
                    {
                        modvec.Add(0);
                        nls.Add(0);
                        summedVec.Add(0);
                        summedNl.Add(0);
                    }
                }
                // A trailing zero entry stands for the C-terminus. After it, each vector holds
                // Sequence.Length + 2 entries.
                modvec.Add(0);
                nls.Add(0);
                summedVec.Add(0);
                summedNl.Add(0);
                return true;

            }
            return false;
        }

        internal bool TryPrepareSLModVector(MascotConfigFiles msctConfig, ms_modvector modifications)
        {
            //Note - currently this mod file is only well formed to generate library hit based modvectors.
            modifications.clearModifications();

            if (IsSpectralLibraryMatch)
            {
                //Here we try for the most part to find a single library mod at a time as a mod vector entry.
                //This works fine until we reach overlapping single residue library modifications.
                //It would probably work fine if we had multi-residue modification options, so that we could find an entirely unique 
                //mod that describes the combined library modification. 

                //We assume that there could be overlapping modifications - in which case we need to have a unique mod for the combined mod.
                //we also must assume therefore that there is not a mod name to use - only unimod has mod names, so previous unimod lookups
                //may not be applicable.
                //We can do a PEAK lookup, but that only resolves mods that exist in the peaklist, and we assume we would also need to 
                //resolve mods that exist in the library, but not in the peaklist.
                string libraryModString = SearchResult.PeptideSummary.getLibraryModString(this.Query, this.Rank);
                MascotPeptide.getVarModsStr().ToUpper();

                Dictionary<int, int> modPositions = new Dictionary<int, int>();
                if (!libraryModString.IsNullOrWhiteSpace())
                {
                    string[] libraryModEntries = libraryModString.SplitCSV();
                    foreach (string strModEntry in libraryModEntries)
                    {
                        string[] entryElements = strModEntry.Split(':');
                        int residuePosition = entryElements[0].ToInt(0);
                        int libraryModIndex = entryElements[1].ToInt(0);
                        modPositions[residuePosition] = libraryModIndex;
                    }


                    //Try find a mod for each library mod
                    for (int i = 1; i <= this.Sequence.Length; i++)
                    {
                        if (modPositions.ContainsKey(i))
                        {
                            int libraryModIndex = modPositions[i];
                            string libraryModName = SearchResult.SearchParams.getLibraryModName(libraryModIndex);

                            ms_modification unimodMod = PurifierApiExtensionMethods.MsParserExtensionMethods.GetModificationByUnimodName(msctConfig.ModFile, libraryModName, this.Sequence[i - 1]);
                            if (unimodMod != null)
                            {
                                //Index as 1...size
                                if (!PurifierApiExtensionMethods.MsParserExtensionMethods.Contains(modifications, unimodMod))
                                {
                                    modifications.appendModification(unimodMod);
                                }
                            }
                            else
                            {
                                //Chances are it was a dead end match
                                SearchResult.addError(ErrorCodes_e.ERR_LIBRARY_MOD_UNAVAILABLE, string.Format(ErrorMessages.ERR_LIBRARY_MOD_UNAVAILABLE, libraryModName));
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        private void prepareForFragmentsFASTA(vectori modvec, vectori nls, vectori summedVec, vectori summedNls, int numVarMods)
        {
            //Create the modvec.

            string varModsStr = MascotPeptide.getVarModsStr().ToLower();//Format is N-term to C-Term, position.  Note: Variables mod indexes are 1-included but we use it that way.
            string primaryNlStr = MascotPeptide.getPrimaryNlStr();// e.g. "0000000000000000000000000000000000000000000000"

            for (int i = 0; i < varModsStr.Length; i++)
            {
                //Note - we use 0 based indexing because that is what the fragment object expects, and we do not use effective mod indexes.
                if (varModsStr[i] >= '0' && varModsStr[i] <= '9')
                {
                    // Digits '0' to '9' give indices 0 to 9 unchanged.
                    modvec.Add(varModsStr[i] - '0');
                }
                else if (varModsStr[i] >= 'a' && varModsStr[i] <= 'w')
                {
                    // Letters 'a' to 'w' continue the digit range, so 'a' gives 10 and 'c' gives
                    // 12. The string is lower-cased first so upper-case letters decode the same
                    // way.
                    modvec.Add(varModsStr[i] - 'a' + 10);
                }
                else if (varModsStr[i] == 'x')
                {
                    // A summed modification ('x') is given numVarMods, which points one past the
                    // last ordinary variable mod index.
                    modvec.Add(numVarMods);
                }

                // The neutral-loss string may be shorter than the varmods string. Positions beyond
                // its end add no entry to nls.
                if (i < primaryNlStr.Length)
                {
                    nls.Add(primaryNlStr[i] - '0');
                }
            }

            string varModSummedStr = MascotPeptide.getSummedModsStr().ToLower();//Format is N-term to C-Term, position.  Note: Variables mod indexes are 1-included but we use it that way.

            for (int i = 0; i < varModSummedStr.Length; i++)
            {
                // Note - we use 0 based indexing because that is what the fragment object expects, and we do not use effective mod indexes.
                if (varModSummedStr[i] >= '\0' && varModSummedStr[i] <= '9')
                {
                    summedVec.Add(varModSummedStr[i] - '0');
                }
                else if (varModSummedStr[i] >= 'a' && varModSummedStr[i] <= 'w')
                {
                    summedVec.Add(varModSummedStr[i] - 'a' + 10);
                }
                else if (varModSummedStr[i] == 'x')
                {
                    summedVec.Add(numVarMods);
                }
                // Summed modifications always get a neutral-loss entry of 0, keeping summedNls the
                // same length as summedVec.
                summedNls.Add(0);
            }
        }
        #endregion // Public Functions

        #region Event Handlers
        void result__PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.EqualsIgnoreCase("loaded") && (sender == result_) && !result_.Loaded)
            {
                // When the owning result is unloaded, any held peptide is dropped. The next
                // MascotPeptide access then reloads the result.
                peptide_ = null;
            }
        }
        #endregion // Event Handlers

        #region IDisposable Members
        /// <summary>
        /// IDisposable::Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Finalization is skipped once cleanup has run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleans up Managed and Unmanaged resources.
        /// </summary>
        /// <param name="disposing">True if the Disposing variable should be set to true.</param>
        /// <filterPriority>2</filterPriority>
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer path passes false, so it releases nothing and does not set disposed_.
            // Only an explicit Dispose unsubscribes and marks the object disposed.
            if (!disposed_)
            {// If you need thread safety, use a lock around these  
                // operations, as well as in your methods that use the resource.  
                if (disposing)
                {
                    if (SearchResult != null)
                    {
                        // Removing the handler stops the result from referencing this object.
                        SearchResult.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(result__PropertyChanged);
                    }
                    peptide_ = null;
                    // Indicate that the instance has been disposed.  
                    disposed_ = true;
                }
            }
        }
        #endregion IDisposable Members
    }
}
