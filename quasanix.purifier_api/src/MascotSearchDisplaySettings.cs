/*
 * Holds the display options for a search report (protein grouping and scoring, thresholds, subset
 * and sameset display, spectral library and crosslink modes) and converts them to and from
 * msparser flag words and stored search entries. An instance starts from init() defaults and may
 * then take values from a config datfile, a stored distiller search entry, a results parameter
 * object or import options. UpdateSettings(ms_mascotresfile) then checks those values against the
 * actual result file: it replaces Auto grouping and scoring and sets the library and crosslink
 * modes. Until it runs, Auto values stay as they are. The resolved state goes out as flag words
 * through Parameters, ToDistillerDataSearch and ToCSV. searchHasNoSL_ is set only by that resfile
 * update, and when it is true, flags2 leaves out the library bits.
 */
namespace quasanix.purifier_api
{
    using System;
    using System.Text;
    using System.Windows.Forms;
    using quasanix.msparser;
    using quasanix.purifier_api.distillerdata;
    using quasanix.purifier_api.errors;
    using PurifierApiExtensionMethods;

    /// <summary>
    /// Mutable settings object. Every init overload and constructor writes through the property
    /// setters, so the clamping in ShowSubsets and SignificanceThreshold applies to every source of
    /// values.
    /// </summary>
    public class MascotSearchDisplaySettings
    {
        /// <summary>
        /// Auto is a placeholder that UpdateSettings(resfile) turns into Family or Standard.
        /// toMsParser and init(rovSettings) translate only Auto, Standard and Family; every other
        /// member goes out as the default grouping. Values run Auto=0 to NoSelection=4, so PSM is 5
        /// and the upper-case aliases share the numbers of the names they repeat.
        /// </summary>
        public enum ProteinGrouping_e
        {
            Auto,
            Standard,
            Family,
            /// <summary>No protein grouping.</summary>
            None,
            /// <summary>No grouping chosen: the grouping of the result file is kept.</summary>
            NoSelection,
            // The desktop program's names for the same groupings.
            AUTO = Auto, STANDARD = Standard, FAMILY = Family, UNGROUPED = None,
            /// <summary>Peptide-spectrum matches listed without protein grouping.</summary>
            PSM = NoSelection + 1
        }

        /// <summary>
        /// Auto is turned into Standard or MudPIT by UpdateSettings(resfile). BestScoringPeptide
        /// has no msparser counterpart in toMsParser and goes out as the default scoring. The
        /// aliases share values, so they compare and convert exactly like the names they repeat.
        /// </summary>
        public enum ProteinScoring_e
        {
            Auto,
            MudPIT,
            Standard,
            /// <summary>A protein scores as its best scoring peptide.</summary>
            BestScoringPeptide,
            // The desktop program's names for the same scorings.
            AUTO = Auto, MUDPIT = MudPIT, MUDPIT_SCORING = MudPIT, STANDARD = Standard, STANDARD_SCORING = Standard
        }

        /// <summary>
        /// FASTA_ONLY is value 0, which is why ToDistillerDataSearch can turn a null option into
        /// FASTA_ONLY with "?? 0". NONE has no case in toMsParser and goes out as eSpecLibNotDef.
        /// init(rovSettings) reads that back as null, not NONE.
        /// </summary>
        public enum SpectralLibrary_e
        {
            FASTA_ONLY,
            SL_ONLY,
            INTEGRATED,
            /// <summary>No spectral library option.</summary>
            NONE,
            // The desktop program's names for the same report types.
            FASTA_ONLY_REPORT = FASTA_ONLY, MascotOnly = FASTA_ONLY, LIBRARY_ONLY_REPORT = SL_ONLY, SpectralLibraryOnly = SL_ONLY,
            INTEGRATED_REPORT = INTEGRATED, SpectralLibrarySearch = INTEGRATED
        }

        /// <summary>
        /// Bits of the peptide summary flags2 value (see GetPeptideSummaryFlags2).
        /// </summary>
        [Flags]
        public enum PeptideSummaryFlags2_e : uint
        {
            /// <summary>The bit GetPeptideSummaryFlags2 always sets; a report works its value out itself.</summary>
            IsErrorMsg1opt1 = 0x0002u
        }

        /// <summary>
        /// Default 0.05. The SignificanceThreshold setter keeps it above zero.
        /// </summary>
        private double signThreshold_ = 0.05d;
        /// <summary>
        /// Starts true and init() does not reset it, so only the rov entry, import options or a
        /// copy change it.
        /// </summary>
        private bool samesets_ = true;
        /// <summary>
        /// Exposed both directly and through IsFamilyShowSamesets; both paths change the same
        /// value.
        /// </summary>
        public bool familySamesets_ = true;
        /// <summary>
        /// Starts true. UpdateSettings(resfile) can change it from the result file version, and
        /// UpdateChimericDupes from the peak-list preference. It controls bit 0x0100 of flags2.
        /// </summary>
        private bool specifyRemoveChimericDupes_ = true;

        /// <summary>
        /// Chooses between protein-summary flags and the peptide-summary flag pair in Parameters
        /// and ToDistillerDataSearch. No init overload sets it, so it starts false.
        /// </summary>
        public bool IsProteinSummary { get; set; }

        /// <summary>
        /// Query-count limit (300 by default, or from the datfile) at and above which
        /// UpdateSettings(resfile) resolves Auto grouping to Family. Read by the copy constructor
        /// and AreDisplaySettingsIdentical.
        /// </summary>
        protected int ProteinFamilySwitch
        {
            get
            {
                return proteinFamilySwitch_;
            }
        }

        /// <summary>
        /// Queries-per-sequence ratio (0.001 by default, or from the datfile) below which Auto
        /// scoring becomes Standard for smaller searches.
        /// </summary>
        protected double MudpitSwitch
        {
            get
            {
                return mudpitSwitch_;
            }
        }

        protected bool IsSpecifyRemoveChimericDupes
        {
            get
            {
                return specifyRemoveChimericDupes_;
            }
        }

        public SpectralLibrary_e? SpectralLibraryMatchOptions { get; set; }

        /// <summary>
        /// Builds a new parameter object on each read, so later changes to this instance do not
        /// reach objects already handed out. Protein summaries get only the protein flag word;
        /// peptide summaries get flags and flags2. The significance threshold is passed as the
        /// minimum probability, and the single-hit and unigene file settings are always empty
        /// strings.
        /// </summary>
        public ms_mascotresults_params Parameters
        {
            get
            {
                ms_mascotresults_params p = new ms_mascotresults_params();
                if (IsProteinSummary)
                {
                    p.setFlags(GetProteinSummaryFlags());
                }
                else
                {
                    p.setFlags(getPeptideSummaryFlags1());
                    p.setFlags2(GetPeptideSummaryFlags2());
                }

                p.setIgnoreIonsScoreBelow(IgnoreIonsBelow);
                p.setMaxHitsToReport(ReportNumberHits);
                p.setMinPepLenInPeptideSummary(MinPeptideLenInPeptideSummary);
                p.setMinProbability(SignificanceThreshold);
                p.setSingleHit("");
                p.setUnigeneIndexFile("");
                return p;
            }
        }

        public ProteinScoring_e ProteinScoring { get; set; }
        public ProteinGrouping_e ProteinGrouping { get; set; }
        public bool IsCrosslinkingIntegrated { get; set; }
        public double IgnoreIonsBelow { get; set; }
        public bool IsShowSamesets { get { return samesets_; } set { samesets_ = value; } }
        public bool IsFamilyShowSamesets { get { return familySamesets_; } set { familySamesets_ = value; } }
        /// <summary>
        /// Fraction in the range 0 to 1. A value above zero sets subset bit 0x0002 in flags1
        /// outside family grouping.
        /// </summary>
        public double ShowSubsets
        {
            get
            {
                return subsets_;
            }
            set
            {
                // Out-of-range input is clamped, not rejected. For example, 1.7 becomes 1, -0.2
                // becomes 0 and 0.4 is kept. NaN fails both range tests and is not above 1, so it
                // becomes 0.
                subsets_ = value >= 0.0 && value <= 1.0 ? value : value > 1.0 ? 1 : 0;
            }
        }
        public bool IsFamilyShowSubsets
        {
            get
            {
                return familyShowSubsets_;
            }
            set
            {
                // The change test has no effect on the result; assigning the same value would
                // leave it unchanged anyway.
                if (familyShowSubsets_ != value)
                    familyShowSubsets_ = value;
            }
        }
       
        public bool IsRequireBoldRed { get; set; }
        /// <summary>
        /// Used as the minimum probability for reports and is read back from datfile, rov entry,
        /// params, import options or a quant method.
        /// </summary>
        public double SignificanceThreshold
        {
            get { return signThreshold_;}
            set
            {
                if (signThreshold_ != value)
                {
                    signThreshold_ = value;
                    // Zero or negative input falls back to 0.05, so setting 0 or -1 both give
                    // 0.05, while 0.01 is kept. Values above 1 are not limited.
                    if (signThreshold_ <= 0.0)
                        signThreshold_ = 0.05d; 
                }
            }
        }
        public int ReportNumberHits { get; set; }
        public bool IsPercolator { get; set; }
        public bool IsDisplayErrorTolPeptides { get; set; }
        public string PreferredTaxonomy { get; set; }
        public double FamilyDendrogramsCutAt { get; set; }
        public int MinPeptideLenInPeptideSummary { get; set; }
        public bool IsLoadUnassigned { get; set; }
        /// <summary>
        /// Only the rov and params init overloads set this, both to ascending query order. After
        /// init() alone it holds the enum's default value.
        /// </summary>
        public ms_mascotresults.sortBy SortUnassigned { get; set; }
        /// <summary>
        /// Set only by UpdateSettings(MascotImportOptions). The copy constructor,
        /// AreDisplaySettingsIdentical and ToCSV do not touch it.
        /// </summary>
        public TargetFDR TargetFDR { get; set; }

        /// <summary>
        /// Restores defaults for the grouping, scoring, threshold and display values. The sameset
        /// flags, chimeric-dupe flag, IsLoadUnassigned, SortUnassigned, TargetFDR and
        /// searchHasNoSL_ keep their current values, so calling it on a used instance does not
        /// clear them.
        /// </summary>
        private void init()
        {
            proteinFamilySwitch_ = 300;
            mudpitSwitch_ = 0.001;
            selectSwitch_ = 1000;
            // Auto grouping and scoring stay unresolved until UpdateSettings(resfile) sees the
            // query and sequence counts.
            this.ProteinGrouping = ProteinGrouping_e.Auto;
            ProteinScoring = ProteinScoring_e.Auto;
            FamilyDendrogramsCutAt = 0.0;
            IgnoreIonsBelow = 0.0;
            IsDisplayErrorTolPeptides = true;
            IsFamilyShowSubsets = false;
            IsPercolator = false;
            IsRequireBoldRed = false;
            PreferredTaxonomy = "All entries";
            ReportNumberHits = 0;
            // Goes through the clamping setter; 0 means no subsets, so flags1 leaves out bit
            // 0x0002.
            ShowSubsets = 0.0;
            SignificanceThreshold = 0.05d; 
            MinPeptideLenInPeptideSummary = 7;
            // A non-null default, so GetPeptideSummaryFlags2 adds no library bit until the mode is
            // changed.
            SpectralLibraryMatchOptions= SpectralLibrary_e.FASTA_ONLY;
            IsCrosslinkingIntegrated = false;
        }

        /// <summary>
        /// Applies the server-wide defaults after init(): ignore-ions cutoff, minimum peptide
        /// length, both switch thresholds, significance, bold red and subset fraction. Other fields
        /// keep the plain defaults.
        /// </summary>
        private void init(ms_datfile datfile)
        {
            init();
            IgnoreIonsBelow = datfile.getMascotOptions().getIgnoreIonsScoreBelow();             
            MinPeptideLenInPeptideSummary = datfile.getMascotOptions().getMinPepLenInPepSummary();
            mudpitSwitch_ = datfile.getMascotOptions().getMudpitSwitch();
            proteinFamilySwitch_ = datfile.getMascotOptions().getProteinFamilySwitch();
            selectSwitch_ = datfile.getMascotOptions().getSelectSwitch();
            // The setter replaces a non-positive datfile threshold with 0.05.
            SignificanceThreshold = datfile.getMascotOptions().getSigThreshold();
            IsRequireBoldRed = datfile.getMascotOptions().isRequireBoldRed();
            ShowSubsets = datfile.getMascotOptions().getShowSubsets();
        }

        /// <summary>
        /// Overlays a stored search entry without calling init() first, so any field the entry does
        /// not set keeps its current value. A null entry instead resets everything to the defaults
        /// through init(). That also replaces any datfile values loaded just before.
        /// </summary>
        private void init(ms_distiller_data_search rovSettings)
        {
            if (rovSettings == null)
            {
                init();
                return;
            }

            // Has no default case, so an unlisted grouping leaves ProteinGrouping as it was.
            switch (rovSettings.getProteinGrouping())
            {
                case (ms_distiller_data_search.eGrouping.eGDef):
                    ProteinGrouping = ProteinGrouping_e.Auto;
                    break;
                case (ms_distiller_data_search.eGrouping.eGProtein):
                    ProteinGrouping = ProteinGrouping_e.Family;
                    break;
                case (ms_distiller_data_search.eGrouping.eGSimple):
                    ProteinGrouping = ProteinGrouping_e.Standard;
                    break;
            }

            switch (rovSettings.getScoring())
            {
                case (ms_distiller_data_search.eScoring.eScDef):
                    ProteinScoring = ProteinScoring_e.Auto;
                    break;
                case (ms_distiller_data_search.eScoring.eScMudpit):
                    ProteinScoring = ProteinScoring_e.MudPIT;
                    break;
                case (ms_distiller_data_search.eScoring.eScStandard):
                    ProteinScoring = ProteinScoring_e.Standard;
                    break;
                default:
                    break;
            }
            
            // The entry's expect cut-off becomes the ignore-ions score limit.
            IgnoreIonsBelow = rovSettings.getScoreExpectCutOff();
            
            IsDisplayErrorTolPeptides = rovSettings.getErrTolPeptide();
            ShowSubsets = rovSettings.getShowSubset();
            IsFamilyShowSubsets = rovSettings.getShowSubsetFamily();
            IsPercolator = rovSettings.getPercolator();
            IsRequireBoldRed = rovSettings.getRequireBoldRed();
            ReportNumberHits = rovSettings.getReporttop();
            SignificanceThreshold = rovSettings.getSignificanceThreshold();
            IsLoadUnassigned = rovSettings.getLoadUnassigned();;
            IsShowSamesets = rovSettings.getShowSamesets();
            IsFamilyShowSamesets = rovSettings.getShowSamesetsFamily();
            SortUnassigned = ms_mascotresults.sortBy.sortByQueryAsc;

            // Any unlisted display option, including eSpecLibNotDef, becomes null.
            // UpdateSettings(resfile) can later infer a mode from the search's database types.
            switch (rovSettings.getSpectralLibraryDisplayOption())
            {
                case ms_distiller_data_search.eSpectralLibrary.eSpecLibFASTAOnly:
                    SpectralLibraryMatchOptions = SpectralLibrary_e.FASTA_ONLY;
                    break;
                case ms_distiller_data_search.eSpectralLibrary.eSpecLibSLOnly:
                    SpectralLibraryMatchOptions = SpectralLibrary_e.SL_ONLY;
                    break;
                case ms_distiller_data_search.eSpectralLibrary.eSpecLibIntegrated:
                    SpectralLibraryMatchOptions = SpectralLibrary_e.INTEGRATED;
                    break;
                default:
                    SpectralLibraryMatchOptions = null;
                    break;
            }

            // Reads back the bit that GetPeptideSummaryFlags2 sets for IsCrosslinkingIntegrated.
            if ((rovSettings.getPeptideSummaryFlags2() & 0x0800u) > 0)
                IsCrosslinkingIntegrated = true;
            else
                IsCrosslinkingIntegrated = false;

            // Only a positive length replaces the current value, so 0 keeps the default 7 or the
            // datfile length.
            if (rovSettings.getMinPepLenInPepSummary() > 0)
            {
                MinPeptideLenInPeptideSummary = rovSettings.getMinPepLenInPepSummary();
            }
        }

        /// <summary>
        /// Resets to defaults and then decodes the flag words produced by getPeptideSummaryFlags1
        /// and GetPeptideSummaryFlags2. Grouping always comes back as Family or Standard, never
        /// Auto.
        /// </summary>
        private void init(ms_mascotresults_params parameters)
        {
            init();
            // Bit 0x0800 is the family bit that getPeptideSummaryFlags1 sets for Family, together
            // with 0x0040, so family grouping here always means MudPIT scoring.
            if ((parameters.getFlags() & 0x0800u) > 0)
            {
                ProteinGrouping = ProteinGrouping_e.Family;
                ProteinScoring = ProteinScoring_e.MudPIT;
                // In the family branch 0x0002 means family subsets. ShowSubsets, IsRequireBoldRed
                // and IsDisplayErrorTolPeptides keep the init() values 0, false and true.
                if ((parameters.getFlags() & 0x0002u) > 0)
                    IsFamilyShowSubsets = true;
                else
                    IsFamilyShowSubsets = false;
            }
            else
            {
                ProteinGrouping = ProteinGrouping_e.Standard;
                if ((parameters.getFlags() & 0x0040u) > 0)
                    ProteinScoring = ProteinScoring_e.MudPIT;
                else
                    ProteinScoring = ProteinScoring_e.Standard;

                // The flag only says subsets were shown, not what fraction. After init()
                // ShowSubsets is 0, so a set bit gives 1.0 and a clear bit leaves 0.
                if ((parameters.getFlags() & 0x0002u) > 0 && ShowSubsets <= 0)
                    ShowSubsets = 1.0;
                IsRequireBoldRed = (parameters.getFlags() & 0x0008u) != 0;
                IsDisplayErrorTolPeptides = (parameters.getFlags() & 0x0100u) != 0;
            }
            IgnoreIonsBelow = parameters.getIgnoreIonsScoreBelow();
            // Bit 0x0001 of flags2 is the one GetPeptideSummaryFlags2 sets for Percolator.
            IsPercolator = (parameters.getFlags2() & 0x0001) != 0;
            MinPeptideLenInPeptideSummary = parameters.getMinPepLenInPeptideSummary();
            ReportNumberHits = parameters.getMaxHitsToReport();
            // Passes through the setter, so a stored minimum probability of 0 comes back as 0.05.
            SignificanceThreshold = parameters.getMinProbability();
            SortUnassigned = ms_mascotresults.sortBy.sortByQueryAsc;

            // INTEGRATED is checked first, so flags2 with both 0x0200 and 0x0400 decodes as
            // INTEGRATED. With neither bit the mode is FASTA_ONLY.
            if ((parameters.getFlags2() & 0x0200u) > 0)
                SpectralLibraryMatchOptions = SpectralLibrary_e.INTEGRATED;
            else if ((parameters.getFlags2() & 0x0400u) > 0)
                SpectralLibraryMatchOptions = SpectralLibrary_e.SL_ONLY;
            else
                SpectralLibraryMatchOptions = SpectralLibrary_e.FASTA_ONLY;

            if ((parameters.getFlags2() & 0x0800u) > 0)
                IsCrosslinkingIntegrated = true;
            else
                IsCrosslinkingIntegrated = false;
        }

        /// <summary>
        /// Backing store for ShowSubsets, always within 0 to 1 after the setter.
        /// </summary>
        private double subsets_;
        private bool familyShowSubsets_;
        private int proteinFamilySwitch_;
        private double mudpitSwitch_;
        /// <summary>
        /// Default 1000, or read from the datfile.
        /// </summary>
        private int selectSwitch_;

        public MascotSearchDisplaySettings()
        {
            init();
        }

        /// <summary>
        /// A null datfile gives the same state as the parameterless constructor.
        /// </summary>
        public MascotSearchDisplaySettings(ms_datfile datfile)
        {
            if (datfile != null)
                init(datfile);
            else
                init();
        }

        /// <summary>
        /// Datfile values first, then the search entry on top of them. Because init(rovSettings)
        /// calls init() when the entry is null, a null entry discards the datfile values.
        /// </summary>
        public MascotSearchDisplaySettings(ms_distiller_data_search rovSettings, ms_datfile datfile = null)
        {
            if (datfile != null)
                init(datfile);
            else
                init();

            init(rovSettings);
        }

        public MascotSearchDisplaySettings(ms_mascotresults_params parameters)
        {
            init(parameters);
        }

        /// <summary>
        /// Copies one instance into another through the setters. IsProteinSummary, TargetFDR and
        /// selectSwitch_ are not copied. searchHasNoSL_ stays null in the copy, so the copy's
        /// GetPeptideSummaryFlags2 depends only on SpectralLibraryMatchOptions.
        /// </summary>
        public MascotSearchDisplaySettings(MascotSearchDisplaySettings settings)
        {
            FamilyDendrogramsCutAt = settings.FamilyDendrogramsCutAt;
            IgnoreIonsBelow = settings.IgnoreIonsBelow;
            IsDisplayErrorTolPeptides = settings.IsDisplayErrorTolPeptides;
            IsPercolator = settings.IsPercolator;
            IsRequireBoldRed = settings.IsRequireBoldRed;
            MinPeptideLenInPeptideSummary = settings.MinPeptideLenInPeptideSummary;
            PreferredTaxonomy = settings.PreferredTaxonomy;
            ProteinGrouping = settings.ProteinGrouping;
            ProteinScoring = settings.ProteinScoring;
            mudpitSwitch_ = settings.MudpitSwitch;
            proteinFamilySwitch_ = settings.ProteinFamilySwitch;
            ReportNumberHits = settings.ReportNumberHits;
            ShowSubsets = settings.ShowSubsets;
            SignificanceThreshold = settings.SignificanceThreshold;
            specifyRemoveChimericDupes_ = settings.IsSpecifyRemoveChimericDupes;
            IsLoadUnassigned = settings.IsLoadUnassigned;
            IsShowSamesets = settings.IsShowSamesets;
            IsFamilyShowSamesets = settings.IsFamilyShowSamesets;
            IsFamilyShowSubsets = settings.IsFamilyShowSubsets;
            SortUnassigned = settings.SortUnassigned;
            SpectralLibraryMatchOptions = settings.SpectralLibraryMatchOptions;
            IsCrosslinkingIntegrated = settings.IsCrosslinkingIntegrated;
        }

        /// <summary>
        /// Applies import options. Text values are compared ignoring case: any grouping other than
        /// "auto" or "family" (such as "none") becomes Standard, and any scoring other than "auto"
        /// or "mudpit" becomes Standard. Minimum peptide length and crosslinking are not changed.
        /// </summary>
        public void UpdateSettings(MascotImportOptions parameters)
        {
            if (parameters.ProteinGrouping.EqualsIgnoreCase("auto"))
                ProteinGrouping = ProteinGrouping_e.Auto;
            else if (parameters.ProteinGrouping.EqualsIgnoreCase("family"))
                ProteinGrouping = ProteinGrouping_e.Family;
            else
                ProteinGrouping = ProteinGrouping_e.Standard;

            if (parameters.ScoringType.EqualsIgnoreCase("auto"))
                ProteinScoring = ProteinScoring_e.Auto;
            else if (parameters.ScoringType.EqualsIgnoreCase("mudpit"))
                ProteinScoring = ProteinScoring_e.MudPIT;
            else
                ProteinScoring = ProteinScoring_e.Standard;
            
            ShowSubsets = parameters.ShowSubset;
            IsRequireBoldRed = parameters.RequireBoldRed;
            IsShowSamesets = parameters.ShowSameset;
            IgnoreIonsBelow = parameters.ScoreExpectCutOff;
            IsDisplayErrorTolPeptides = parameters.ErrTolPeptide;
            IsFamilyShowSubsets = parameters.ShowSubsetFamily;
            IsPercolator = parameters.Percolator;
            ReportNumberHits = parameters.ReportTop;
            SignificanceThreshold = parameters.SignificanceThreshold;
            IsLoadUnassigned = parameters.LoadUnassignedList;
            IsFamilyShowSamesets = parameters.ShowSamesetFamily;
            // An absent display option keeps the current mode instead of clearing it.
            if (parameters.SpectralLibraryDisplayOption.HasValue)
                SpectralLibraryMatchOptions = parameters.SpectralLibraryDisplayOption.Value;
            // TargetFDR is replaced only when the option is on and an FDR object is given;
            // otherwise the earlier value stays.
            if (parameters.UseTargetFDR == true && parameters.TargetFDR != null)
                TargetFDR = new TargetFDR(parameters.TargetFDR.FDRTarget,parameters.TargetFDR.FDRType);
        }

        public void UpdateSettings(ms_mascotresults_params parameters)
        {
            // Goes through init(parameters), which resets to defaults first, so nothing from the
            // current state survives except the fields init() leaves alone.
            init(parameters);
        }

        public void UpdateSettings(ms_distiller_data_search rovSettings)
        {
            // Unlike the params update, this overlays the entry on the current state. A null entry
            // resets to defaults.
            init(rovSettings);
        }

        /// <summary>
        /// Resolves settings against an open result file. Run it after the other sources, because
        /// it is the only place Auto is resolved and it can override scoring, subsets, bold red,
        /// threshold, library mode and crosslinking.
        /// </summary>
        public void UpdateSettings(ms_mascotresfile resfile, bool useQuantMethod = false)
        {
            int numHits = resfile.getNumQueries();
            // The count used is the number of queries. With the default switch, 500 queries
            // resolve Auto to Family grouping and MudPIT scoring; explicit choices are left alone.
            if (numHits >= this.proteinFamilySwitch_)
            {
                if (ProteinGrouping == ProteinGrouping_e.Auto)
                    ProteinGrouping = ProteinGrouping_e.Family;
                if (ProteinScoring == ProteinScoring_e.Auto)
                    ProteinScoring = ProteinScoring_e.MudPIT;
            }
            else
            {
                if (ProteinGrouping == ProteinGrouping_e.Auto)
                    ProteinGrouping = ProteinGrouping_e.Standard;
                if (ProteinScoring == ProteinScoring_e.Auto)
                {
                    // Example with the default 0.001: 100 queries over 50000 sequences gives
                    // 0.002, so MudPIT; over 200000 it gives 0.0005, so Standard. With zero
                    // sequences the division gives infinity or NaN, neither is below the switch,
                    // and MudPIT is chosen.
                    if ((double)numHits / (double)resfile.getNumSeqsAfterTax() < mudpitSwitch_)
                        ProteinScoring = ProteinScoring_e.Standard;
                    else
                        ProteinScoring = ProteinScoring_e.MudPIT;
                }
            }

            // Error-tolerant display can only be switched off here, when the file was not an
            // error-tolerant search; it is never switched on.
            if (IsDisplayErrorTolPeptides && !resfile.isErrorTolerant())
                IsDisplayErrorTolPeptides = false;

            Version ver;
            // An unparseable version string keeps the current chimeric-dupe setting.
            if (Version.TryParse(resfile.getMascotVer(), out ver))
            {
                bool removeChimericDupes = true;
                // Versions before 2.4.100 turn the flag off. For example "2.4.1" has Build 1, and
                // "2.4" parses with Build -1, so both give false; "2.4.100" and "2.5" give true.
                if (ver.Major < 2 || (ver.Major == 2 && ver.Minor < 4) || (ver.Major == 2 && ver.Minor == 4 && ver.Build < 100))
                {
                    removeChimericDupes = false;
                }
                specifyRemoveChimericDupes_ = removeChimericDupes;
            }
            // Quantitation overrides apply only on request and come after the Auto resolution, so
            // they can replace even an explicit scoring choice.
            if (useQuantMethod)
            {
                ms_quant_method quantmethod = new ms_quant_method();
                if (resfile.getQuantitationMethod(quantmethod))
                {
                    // If the method exists but could not be loaded, a warning is logged at
                    // progress level with the parser's error text, and no quant values are
                    // applied.
                    if (resfile.getLastError() == ms_errs.ERR_MSP_QUANT_FAILEDLOAD)
                    {
                        ErrorCodes_e err = ErrorCodes_e.ERR_MSPARSER_WARNING;
                        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.PROGRESS, ms_loggingmonitor.Source_e.PARSER_RESULTS, ((int)err),
                            err.GetErrorString(resfile.getLastErrorString(), resfile.getLastError()), 0);
                    }
                    else
                    {
                        //try and set the protein scoring
                        if (quantmethod.haveProtScoreType())
                        {
                            // Any scoring type other than "standard" (case-insensitive) selects
                            // MudPIT.
                            if (quantmethod.getProtScoreType().EqualsIgnoreCase("standard"))
                            {
                                ProteinScoring = ProteinScoring_e.Standard;
                            }
                            else
                            {
                                ProteinScoring = ProteinScoring_e.MudPIT;
                            }
                        }
                        //try and set the show peptide sets
                        double showSetsOut;
                        // The text is parsed with the current culture. Unparseable text leaves
                        // ShowSubsets unchanged, and parsed values are clamped by the setter.
                        if (quantmethod.haveShowSubSets() && double.TryParse(quantmethod.getShowSubSets(), out showSetsOut))
                        {
                            ShowSubsets = showSetsOut;
                        }
                        if (quantmethod.haveRequireBoldRed())
                        {
                            IsRequireBoldRed = quantmethod.isRequireBoldRed();
                        }
                        //try and set the significance threshold
                        double sigThresholdOut;
                        if (quantmethod.haveSigThresholdValue() && double.TryParse(quantmethod.getSigThresholdValue(), out sigThresholdOut))
                        {
                            // The setter replaces a non-positive threshold with 0.05.
                            SignificanceThreshold = sigThresholdOut;
                        }
                    }
                }
            }

            // With no spectral library matches the mode is cleared and searchHasNoSL_ is set, so
            // flags2 carries no library bit and ToDistillerDataSearch sends FASTA-only.
            if (!resfile.anyPeptideSummaryMatches(ms_mascotresfile.section.SEC_LIBRARYSUMMARY))
            {
                searchHasNoSL_ =true;
                SpectralLibraryMatchOptions = null;
            }
            else
            {
                searchHasNoSL_ = false;
                if (resfile.isDatabaseTypeAvailable())
                {
                    // Only an unset mode is inferred; a mode already chosen is kept as it is, and
                    // searchHasNoSL_ stays false.
                    if (!SpectralLibraryMatchOptions.HasValue)
                    {
                        using (ms_searchparams sp = new ms_searchparams(resfile))
                        {
                            bool has5 = false;
                            bool hasSL = false;
                            // Database numbers are 1-based, and the loop stops as soon as both
                            // kinds have been seen.
                            for (int i = 1; i <= sp.getNumberOfDatabases(); i++)
                            {
                                var dbType = resfile.getDatabaseType(i);
                                // Both plain FASTA and 5-frame translated FASTA count as sequence
                                // databases.
                                if (dbType == DATABASE_TYPE.DBTYPE_5FRAMETRANS_FASTA || dbType == DATABASE_TYPE.DBTYPE_FASTA)
                                {
                                    has5 = true;
                                }
                                else if (dbType == DATABASE_TYPE.DBTYPE_SPECTRAL_LIBRARY)
                                {
                                    hasSL = true;
                                }
                                if (has5 && hasSL)
                                    break;
                            }
                            // FASTA plus library gives INTEGRATED, library alone gives SL_ONLY.
                            // With no library database the mode is FASTA_ONLY, and searchHasNoSL_
                            // is set even though library matches were found.
                            if (has5 && hasSL)
                            {
                                SpectralLibraryMatchOptions = SpectralLibrary_e.INTEGRATED;
                            }
                            else if (hasSL)
                            {
                                SpectralLibraryMatchOptions = SpectralLibrary_e.SL_ONLY;
                            }
                            else
                            {
                                SpectralLibraryMatchOptions = SpectralLibrary_e.FASTA_ONLY;
                                searchHasNoSL_ = true;
                            }
                        }
                    }
                }
            }

            // Crosslinking follows only the presence of crosslink summary matches, replacing any
            // value from earlier sources.
            if (resfile.anyPeptideSummaryMatches(ms_mascotresfile.section.SEC_CROSSLINKSUMMARY))
                IsCrosslinkingIntegrated = true;
            else
                IsCrosslinkingIntegrated = false;
        }

        /// <summary>
        /// Replaces the chimeric-dupe choice with the project's multiple-precursors peak-list
        /// preference. Calling it after UpdateSettings(resfile) overrides the version-based value;
        /// a null search changes nothing.
        /// </summary>
        public void UpdateChimericDupes(Search search)
        {
            if (search != null)
                specifyRemoveChimericDupes_ = search.ProjectManager.DistillerData.PeakListPrefs.MultiplePrecursors;
        }

        /// <summary>
        /// Null until UpdateSettings(resfile) runs. Only true suppresses the library bits, so null
        /// and false behave the same.
        /// </summary>
        private bool? searchHasNoSL_;

        /// <summary>
        /// Builds the first peptide-summary flag word from base bit 0x0400. Family grouping adds
        /// 0x0800 and 0x0040, plus 0x0002 when family subsets are on or purifier is false. Every
        /// other grouping, including an unresolved Auto, adds 0x0001 and the subset, bold-red and
        /// MudPIT bits. Example: Standard, ShowSubsets 0.5, MudPIT, no bold red, error-tolerant on
        /// gives 0x0543. Family with family subsets off and error-tolerant on gives 0x0D40.
        /// </summary>
        public uint getPeptideSummaryFlags1(bool purifier = true)
        {
            uint flags1 = 0x0400u;
            if(ProteinGrouping == ProteinGrouping_e.Family)
            {
                flags1 |= 0x0800u;
                flags1 |= 0x0040u;
                if (IsFamilyShowSubsets || !purifier)
                {
                    //peptide sets doesn't exist in families
                    flags1 |= 0x0002u;
                }
            }
            else
            {
                flags1 |= 0x0001u;
                if (this.ShowSubsets > 0.0)
                    flags1 |= 0x0002u;
                if (this.IsRequireBoldRed)
                    flags1 |= 0x0008u;
                if (this.ProteinScoring == ProteinScoring_e.MudPIT)
                    flags1 |= 0x0040u;
            }
            if (IsDisplayErrorTolPeptides)
            {
                // Added in both branches. init(parameters) reads it back only for non-family
                // flags.
                flags1 |= 0x0100u;
            }
            return flags1;

        }

        /// <summary>
        /// Builds the second peptide-summary flag word from base bit 0x0002. The defaults with
        /// purifier true (Standard, no Percolator, chimeric dupes on, FASTA_ONLY, no crosslinking)
        /// give 0x0142. INTEGRATED and SL_ONLY add 0x0200 or 0x0400, never both, and neither is
        /// added when searchHasNoSL_ is true.
        /// </summary>
        public uint GetPeptideSummaryFlags2(bool purifier = true)
        {
            uint flags2 = 0x0002u;
            if(purifier)
                flags2 |= 0x0040u;
            if (this.ProteinGrouping == ProteinGrouping_e.Family)
                flags2 |= 0x0008u;
            if (this.IsPercolator)
                flags2 |= 0x0001u;
            // Passing purifier false always sets this bit, whatever the chimeric-dupe setting.
            if (IsSpecifyRemoveChimericDupes || !purifier)
                flags2 |= 0x0100u;

            if (searchHasNoSL_ != true && this.SpectralLibraryMatchOptions == SpectralLibrary_e.INTEGRATED)
                flags2 |= 0x0200u;
            else if (searchHasNoSL_ != true && this.SpectralLibraryMatchOptions == SpectralLibrary_e.SL_ONLY)
                flags2 |= 0x0400u;
            if (IsCrosslinkingIntegrated)
                flags2 |= 0x0800u;
            return flags2;
        }

        /// <summary>
        /// A fixed word, 0x0403, that does not depend on any setting.
        /// </summary>
        public uint GetProteinSummaryFlags()
        {
            return 0x0400u | 0x0001u | 0x0002u;
        }

        /// <summary>
        /// Exact field-by-field comparison, with doubles compared by ==, so 0.05 and a computed
        /// 0.0500000001 differ. Two null library modes count as equal. IsProteinSummary, TargetFDR,
        /// selectSwitch_ and searchHasNoSL_ are not compared.
        /// </summary>
        public bool AreDisplaySettingsIdentical(MascotSearchDisplaySettings settings)
        {
            return FamilyDendrogramsCutAt == settings.FamilyDendrogramsCutAt &&
                IgnoreIonsBelow == settings.IgnoreIonsBelow &&
                IsDisplayErrorTolPeptides == settings.IsDisplayErrorTolPeptides &&
                IsPercolator == settings.IsPercolator &&
                IsRequireBoldRed == settings.IsRequireBoldRed &&
                MinPeptideLenInPeptideSummary == settings.MinPeptideLenInPeptideSummary &&
                PreferredTaxonomy == settings.PreferredTaxonomy &&
                ProteinGrouping == settings.ProteinGrouping &&
                ProteinScoring == settings.ProteinScoring &&
                mudpitSwitch_ == settings.MudpitSwitch &&
                proteinFamilySwitch_ == settings.ProteinFamilySwitch &&
                ReportNumberHits == settings.ReportNumberHits &&
                ShowSubsets == settings.ShowSubsets &&
                SignificanceThreshold == settings.SignificanceThreshold &&
                specifyRemoveChimericDupes_ == settings.IsSpecifyRemoveChimericDupes &&
                IsLoadUnassigned == settings.IsLoadUnassigned &&
                IsShowSamesets == settings.IsShowSamesets &&
                IsFamilyShowSamesets == settings.IsFamilyShowSamesets &&
                IsFamilyShowSubsets == settings.IsFamilyShowSubsets &&
                SortUnassigned == settings.SortUnassigned &&
                SpectralLibraryMatchOptions == settings.SpectralLibraryMatchOptions &&
                IsCrosslinkingIntegrated == settings.IsCrosslinkingIntegrated;
        }

        /// <summary>
        /// Writes the settings in a fixed order, separated by commas and without quoting. Enums
        /// appear by name, a null library mode as an empty field, and numbers and booleans are
        /// formatted with the current culture. The three flag words, computed with purifier true,
        /// are written as decimal, so 0x0403 appears as 1027.
        /// </summary>
        public string ToCSV()
        {

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}",FamilyDendrogramsCutAt);
            sb.AppendFormat(",{0}",IgnoreIonsBelow);
            sb.AppendFormat(",{0}",IsDisplayErrorTolPeptides);
            sb.AppendFormat(",{0}",IsPercolator);
            sb.AppendFormat(",{0}",IsRequireBoldRed);
            sb.AppendFormat(",{0}",MinPeptideLenInPeptideSummary);
            sb.AppendFormat(",{0}",PreferredTaxonomy);
            sb.AppendFormat(",{0}",ProteinGrouping);
            sb.AppendFormat(",{0}",ProteinScoring);
            sb.AppendFormat(",{0}",ReportNumberHits);
            sb.AppendFormat(",{0}",ShowSubsets);
            sb.AppendFormat(",{0}",SignificanceThreshold);
            sb.AppendFormat(",{0}",IsLoadUnassigned);
            sb.AppendFormat(",{0}",IsShowSamesets);
            sb.AppendFormat(",{0}",IsFamilyShowSamesets);
            sb.AppendFormat(",{0}",IsFamilyShowSubsets);
            sb.AppendFormat(",{0}",SpectralLibraryMatchOptions);
            sb.AppendFormat(",{0}", getPeptideSummaryFlags1(true));
            sb.AppendFormat(",{0}", GetPeptideSummaryFlags2(true));
            sb.AppendFormat(",{0}", GetProteinSummaryFlags());
            return sb.ToString();
        }

        /// <summary>The search entry for a search that is not loaded.</summary>
        public ms_distiller_data_search ToDistillerDataSearch(MascotServer server, string taskid)
        {
            // Same as the full overload with loaded false and an empty cache file name and quant
            // method XML.
            return ToDistillerDataSearch(server, taskid, false);
        }

        /// <summary>
        /// Packs the settings into a search entry. The argument order must match the msparser
        /// constructor, so fields cannot be reordered.
        /// </summary>
        public ms_distiller_data_search ToDistillerDataSearch(MascotServer server, string taskid, bool loaded, string cacheFileName = "", string quantMethodXML = "")
        {
            // The Percolator recalculation options come from the server's datfile when its config
            // is loaded, and are otherwise false.
            bool recalcPercolator = (server.ConfigFiles != null && server.ConfigFiles.DatFile != null) ?
                server.ConfigFiles.DatFile.getMascotOptions().isPercolatorUseProteins() : false;
            bool recalcRT = (server.ConfigFiles != null && server.ConfigFiles.DatFile != null) ?
                server.ConfigFiles.DatFile.getMascotOptions().isPercolatorUseRT() : false;
            
            // Protein summaries send the fixed protein flags and 0 for flags2. A null library mode
            // becomes 0, which is FASTA_ONLY, and so is stored as eSpecLibFASTAOnly.
            return new ms_distiller_data_search(taskid, loaded, cacheFileName, quantMethodXML, server.URL, server.Version,
                this.IsProteinSummary ? this.GetProteinSummaryFlags() : this.getPeptideSummaryFlags1(),
                this.IsProteinSummary ? 0 : this.GetPeptideSummaryFlags2(),
                IsRequireBoldRed, IsShowSamesets, ShowSubsets, IsLoadUnassigned,
                SignificanceThreshold, toMsParser(ProteinScoring), ReportNumberHits, IsDisplayErrorTolPeptides, toMsParser(ProteinGrouping),
                IsPercolator, IgnoreIonsBelow, IsFamilyShowSamesets, IsFamilyShowSubsets, toMsParser(this.SpectralLibraryMatchOptions ?? 0), recalcPercolator, recalcRT, MinPeptideLenInPeptideSummary);
        }

        /// <summary>
        /// BestScoringPeptide falls to the default case and is stored as eScDef, so reading the
        /// entry back gives Auto.
        /// </summary>
        private ms_distiller_data_search.eScoring toMsParser(MascotSearchDisplaySettings.ProteinScoring_e scoring)
        {
            switch (scoring)
            {
                case ProteinScoring_e.Auto:
                    return  ms_distiller_data_search.eScoring.eScDef;
                case ProteinScoring_e.MudPIT:
                    return ms_distiller_data_search.eScoring.eScMudpit;
                case ProteinScoring_e.Standard:
                    return ms_distiller_data_search.eScoring.eScStandard;
                default:
                    return ms_distiller_data_search.eScoring.eScDef;
            }
        }

        /// <summary>
        /// None, NoSelection and PSM are stored as eGDef, so init(rovSettings) reads them back as
        /// Auto.
        /// </summary>
        private ms_distiller_data_search.eGrouping toMsParser(MascotSearchDisplaySettings.ProteinGrouping_e grouping)
        {
            switch (grouping)
            {
                case ProteinGrouping_e.Auto:
					return ms_distiller_data_search.eGrouping.eGDef;
                case ProteinGrouping_e.Family:
                    return ms_distiller_data_search.eGrouping.eGProtein;
                case ProteinGrouping_e.Standard:
                    return ms_distiller_data_search.eGrouping.eGSimple;
                default:
                    return ms_distiller_data_search.eGrouping.eGDef;
            }
        }

        /// <summary>
        /// NONE is stored as eSpecLibNotDef, which init(rovSettings) turns into a null mode.
        /// </summary>
        private ms_distiller_data_search.eSpectralLibrary toMsParser(MascotSearchDisplaySettings.SpectralLibrary_e library)
        {
            switch (library)
            {
                case MascotSearchDisplaySettings.SpectralLibrary_e.FASTA_ONLY:
                    return ms_distiller_data_search.eSpectralLibrary.eSpecLibFASTAOnly;
                case MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED:
                    return ms_distiller_data_search.eSpectralLibrary.eSpecLibIntegrated;
                case MascotSearchDisplaySettings.SpectralLibrary_e.SL_ONLY:
                    return ms_distiller_data_search.eSpectralLibrary.eSpecLibSLOnly;
                default:
                    return ms_distiller_data_search.eSpectralLibrary.eSpecLibNotDef;
            }
        }
    }
}
