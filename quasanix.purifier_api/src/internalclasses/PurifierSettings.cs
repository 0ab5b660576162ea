/*
 * Holds the program's named settings in one dictionary keyed by SettingsNames_e, fills it with
 * built-in defaults, a value read from the registry and a resolved rst file path, applies
 * overrides from an ini file, and hands values out through typed getters. The constructor runs
 * initialise, which assigns the defaults before it reads override.ini. The boxed type of each
 * default (bool, int, double or string) is what later decides how an override is parsed and which
 * typed getter can return it. GetDefaultSettings lazily creates one shared instance, which
 * SetDefaultSettings can replace, and two static mutexes are exposed so other code can serialise
 * its access.
 */
using System;
using System.Collections.Generic;
using System.Threading;
    
using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier_api.settings;

using Alphaleonis.Win32.Filesystem;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.internalclasses
{
    /// <summary>
    /// Each instance owns its own dictionary, so changing one instance's values does not affect the
    /// shared default instance or any other instance.
    /// </summary>
    public class PurifierSettings
    {
        /// <summary>
        /// Static and unnamed, so this one mutex is shared by every instance but only within this
        /// process; nothing in this class takes it, and it is only handed out through RstFileMutex.
        /// </summary>
        private static System.Threading.Mutex rstMutex_ = new System.Threading.Mutex();
        internal static System.Threading.Mutex RstFileMutex { get { return rstMutex_; } }
        /// <summary>
        /// Like the rst mutex, this one is static and process-local, and is exposed only through
        /// ReportingIniMutex.
        /// </summary>
        private static System.Threading.Mutex reportIniMutex_ = new System.Threading.Mutex();
        internal static System.Threading.Mutex ReportingIniMutex { get { return reportIniMutex_; } }

        //AddMGFRawScansParameter no longer used: the parameter is always added.
        //However we have kept it in the list so that users can still load old .ini files

        public enum SettingsNames_e : int
        {
            /// <summary>
            /// The numeric value of each member is its key in override.ini (the override loop
            /// writes (int)setting as a decimal string), so reordering or renumbering members would
            /// make existing ini files point at different settings. The implicit values count up
            /// one per line from here, reaching 176 at RDPMouseNotOverInputRedirectionPeriod.
            /// </summary>
            AddMGFRawScansParameter = 0,
            MGFSeparateRawFileParams = 1,
            MGFUserParams = 2,
            UseSNRatioAsIntensity = 3,
            TitleTimeUnits = 4,
            PeakListFormat,
            ClrResidues,
            NumDeciScan,
            MaxThread,
            AutoArrange,
            ClrModResidues,
            NumDeciTable,
            FontSize,
            Logging,
            LogLevels,
            DeleteLogFile,
            DisplayLogPane,
            LogToFile,
            DeNovoMissOnePeak,
            DeNovoSolutions,
            DeNovoShowComplement,
            DeNovoEnzymeType,
            DeNovoErrTolTag,
            DeNovoClrSuggested,
            DeNovoTolU,
            DeNovoITolU,
            DeNovoTol,
            DeNovoITol,
            DeNovoMissed,
            DeNovoEnzyme,
            DeNovoInstrument,
            DeNovoModifications,
            FragTabToolTip,
            FragTabClrNTerm,
            FragTabClrCTerm,
            FragTabLabel,
            FragTabITolU,
            FragTabITol,
            FragTabModifications,
            FragTabIonsSeries,
            FragTabOrientation,
            FragTabBarHeight,
            FragTabShapeHeight,
            FragTabShapeColour,
            FragTabBarHeightMode,
            FragTabBarColour,
            FragTabShape,
            FragTabBar,
            FragTabShapeHeightMode,
            DigestTabEnzyme,
            DigestTabTol,
            DigestTabTolU,
            DigestTabPFA,
            DigestTabModifications,
            DigestTabCharges,
            DigestTabClrPeak,
            DigestTabClrLine,
            PeakListFormat_MassTypeFragment,
            PeakListFormat_MassTypePMF,
            PeakListFormat_ProcOptHeader,
            PeakListFormat_IncScanName,
            PeakListFormat_SinglePeakList,
            PeakListFormat_IncScanLabel,
            MascotSrchTab_ReportTop,
            MascotSrchTab_Modifications,
            MascotSrchTab_IonSeries,
            MascotSrchTab_TOLU,
            MascotSrchTab_ITOLU,
            MascotSrchTab_Taxonomy,
            MascotSrchTab_Database,
            MascotSrchTab_TOL,
            MascotSrchTab_ITOL,
            MascotSrchTab_PFA,
            MascotSrchTab_ProtMass,
            MascotSrchTab_Enzyme,
            MascotSrchTab_Instrument,
            MascotSrchTab_Quantitation,
            MascotSrchTab_ErrTol,
            MascotSrchTab_Decoy,
            MascotSrchTab_PepIsotopeError,
            MascotImport_QuantMethod,
            MascotImport_FirstTime,
            MascotImport_RequireBoldRed,
            MascotImport_ShowSameset,
            MascotImport_ShowSubset,
            MascotImport_LoadUnassigned,
            MascotImport_ScoringType,
            MascotImport_ReportTop,
            MascotImport_ProteinGrouping,
            MascotImport_IonsScoreCutoff,
            MascotImport_ErrTolPeptide,
            MascotImport_Percolator,
            MascotImport_ScoreExpectCutoff,
            MascotImport_ShowSamesetFamily,
            MascotImport_ShowSubsetFamily,
            MascotImport_SigThreshold,
            MascotImport_MatchedRho,
            MascotImport_AllChargeStatesThreshold,
            MascotImport_XICThreshold,
            MascotImport_XICWidthThreshold,
            MascotImport_IsolatedPrecThreshold,
            MascotImport_XICSmoothing,
            MascotImport_SimpleRatio,
            Associations_1,
            Associations_2,
            Associations_3,
            Associations_4,
            Associations_5,
            Associations_6,
            Associations_7,
            Associations_8,
            Associations_9,
            Associations_10,
            Associations_11,
            Associations_12,
            Associations_13,
            Associations_14,
            Associations_15,
            MassDeltaPrefs,
            TicTab_OverView,
            TicTab_InterpolateDepScans,
            TicTab_CursorStyle,
            TicTab_ClrScan,
            TicTab_ClrText,
            TicTab_InterpolateCalibScans,
            TicTab_ClrCursor,
            TicTab_DrawMethod,
            TicTab_ClrBackground,
            TicTab_AutoArrange,
            TicTab_Units,
            TicTab_ClrGrid,
            TicTab_Spots,
            ScanTab_MaxCharge,
            ScanTab_OverView,
            ScanTab_ChargeTicks,
            ScanTab_ClrScan,
            ScanTab_ClrText,
            ScanTab_DrawMethod,
            ScanTab_ChargeDistance,
            ScanTab_ClrBackground,
            ScanTab_AutoArrange,
            ScanTab_ClrGrid,
            ScanTab_ClrChargeState,
            ScanTab_ClrDistance,
            BlastServers,
            MSBlastServers,
            GlobalPrefs_SpectrumBar,
            GlobalPrefs_PeaklistBar,
            GlobalPrefs_Calculator,
            GlobalPrefs_AnalysisBar,
            GlobalPrefs_DatasetExp,
            GlobalPrefs_LargeIcons,
            GlobalPrefs_ToolBar,
            GlobalPrefs_StatusBar,
            QuantTable_Columns,
            PeakListFormat_OutputInstrumentDissType,
            PeakListFormat_MultiplePrecursors,
            PeakListFormat_TitleIncludePSICV,
            PeakListFormat_OutputInstrumentChoice,
            PeakListFormat_OutputInstrument,
            MS1Quantitation_Save_Format,
            Max_Display_Charge_State,
            MaxPeptideMass,
            RstFileLocation,
            LicensingURL,
            UpdatesURL,
            ConcatenatedDecoyTags,
            MascotImport_MinPeptideLenInPeptideSummary,
            MascotImport_SpectralLibraryDisplayOption,
            PythonExecutablePath,
            RExecutablePath,
            EnableRDPRedrawMitigation,
            RDPRedrawSuppressionThresholdInSeconds,
            RDPMouseOverOutputRedirectionPeriod,
            RDPMouseOverInputRedirectionPeriod,
            RDPMouseNotOverOutputRedirectionPeriod,
            RDPMouseNotOverInputRedirectionPeriod,
            /// <summary>
            /// The explicit values that follow pin the numbers. CacheCleanThresholdInDays restarts
            /// the count at 177, giving UseMDROProcessingOptionsPropertySheet 178,
            /// QuantLibFileDebugOptions 179 and Associations_16 180. ForceRDPMode keeps 181,
            /// CMDAppRawVerificationFailWarning 182, LFQQuantMaxProjectsToSetPeakListsMetaData 183,
            /// OFFLINE_CASE 184, VISIBLE_TOOLBAR_PROCESSING_OPTIONS 185 and VMModelIDText 186, so
            /// no two distinct settings share a value.
            /// </summary>
            ForceRDPMode = 181,
            CacheCleanThresholdInDays = 177,
            UseMDROProcessingOptionsPropertySheet,
            QuantLibFileDebugOptions,
            Associations_16,
            VMModelIDText = 186,
            CMDAppRawVerificationFailWarning = 182,
            LFQQuantMaxProjectsToSetPeakListsMetaData,
            /// <summary>The offline registration case text printed on the registration form.</summary>
            OFFLINE_CASE,
            /// <summary>Shows the processing options group on the toolbar instead of the single edit item.</summary>
            VISIBLE_TOOLBAR_PROCESSING_OPTIONS,
            // The desktop program's names for settings above.
            FilesCachingDaysAmounts = CacheCleanThresholdInDays, PurifierUseWLapProcOptsDlg = UseMDROProcessingOptionsPropertySheet,
            /// <summary>
            /// Each alias has the same integer as the member it is set to, so a dictionary lookup
            /// or an ini key through either name reaches the same entry; for example,
            /// FilesCachingDaysAmounts and CacheCleanThresholdInDays both read the value stored
            /// under 177.
            /// </summary>
            RDPRedrawMitigationEnabled = EnableRDPRedrawMitigation, REPORT_PEPTIDE_MAX_MASSSETTING = MaxPeptideMass, USER_RST_FILE = RstFileLocation
        }


        /// <summary>
        /// Shared instance returned by GetDefaultSettings; it stays null until the first call, or
        /// until SetDefaultSettings assigns it.
        /// </summary>
        private static PurifierSettings defaultSettings_;

        //------------------------------------------------------------------------
        static public PurifierSettings GetDefaultSettings()
        {
            // The first call builds a new instance, which runs the full initialise, including the
            // rst file search and the override.ini read. Later calls return that same object.
            if (defaultSettings_ == null)
                defaultSettings_ = new PurifierSettings();

            return defaultSettings_;
        }
        /// <summary>
        /// Replaces the shared instance for every later GetDefaultSettings call. Passing null makes
        /// the next GetDefaultSettings call build a fresh instance.
        /// </summary>
        static public void SetDefaultSettings(PurifierSettings settings)
        {
            defaultSettings_ = settings;
        }

        //------------------------------------------------------------------------
        public PurifierSettings()
        {
            // All defaults, the registry value, the rst path and the overrides are set here, so a
            // new instance is complete before any getter runs.
            initialise();
        }
        //------------------------------------------------------------------------
        private void initialise()
        {
            // A fresh dictionary per call. Any key not assigned below is absent, so the getters
            // return their fallbacks for it; for example, Associations_1 and Associations_12 are
            // never set here.
            settings_ = new Dictionary<SettingsNames_e, object>();
            // Several defaults are kept as strings of digits or comma-separated lists. They are
            // stored as strings, so only TryGetStringValue and GetStringValue return them
            // directly, and no parsing happens in this class.
            settings_[SettingsNames_e.PeakListFormat_OutputInstrumentDissType] = "1000000";
            settings_[SettingsNames_e.FragTabIonsSeries] = "8,13";
            settings_[SettingsNames_e.QuantTable_Columns] = "1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1";
            // These toolbar flags are boxed ints, not bools. GetIntValue returns 1 for them, and
            // GetBoolValue reaches them only through MSUtils.GetBooleanValue on the text "1".
            settings_[SettingsNames_e.GlobalPrefs_SpectrumBar] = 1;
            settings_[SettingsNames_e.GlobalPrefs_PeaklistBar] = 1;
            settings_[SettingsNames_e.GlobalPrefs_Calculator] = 1;
            settings_[SettingsNames_e.GlobalPrefs_AnalysisBar] = 1;
            settings_[SettingsNames_e.GlobalPrefs_DatasetExp] = 1;
            settings_[SettingsNames_e.GlobalPrefs_ToolBar] = 1;
            settings_[SettingsNames_e.GlobalPrefs_StatusBar] = 1;
            settings_[SettingsNames_e.MSBlastServers] = "1,\"http://genetics.bwh.harvard.edu/msblast/\",\"SEQUENCE\"";
            settings_[SettingsNames_e.BlastServers] = "1,\"http://www.ncbi.nlm.nih.gov/blast/Blast.cgi\",\"ALIGNMENTS=50&AUTO_FORMAT=Semiauto&DATABASE=nr&DESCRIPTIONS=50&EXPECT=20000&FORMAT_OBJECT=Alignment&FORMAT_TYPE=HTML&GAPCOSTS=9+1&I_THRESH=0.001&MATRIX_NAME=PAM30&NCBI_GI=on&PAGE=Proteins&PROGRAM=blastp&QUERY=<<<SEQUENCE>>>&SERVICE=plain&SHOW_OVERVIEW=on&WORD_SIZE=2\",\"ALIGNMENTS=50&AUTO_FORMAT=Semiauto&CDD_SEARCH=on&COMPOSITION_BASED_STATISTICS=on&DATABASE=nr&DESCRIPTIONS=50&EXPECT=10&FILTER=L&FORMAT_OBJECT=Alignment&FORMAT_TYPE=HTML&GAPCOSTS=11+1&I_THRESH=0.001&MATRIX_NAME=BLOSUM62&NCBI_GI=on&PAGE=Proteins&PROGRAM=blastp&QUERY=<<<SEQUENCE>>>&SERVICE=plain&SHOW_OVERVIEW=on&WORD_SIZE=3\"";
            settings_[SettingsNames_e.ScanTab_MaxCharge] = 5;
            // Boxed bool values like this one can be read directly by TryGetBoolValue and
            // GetBoolValue.
            settings_[SettingsNames_e.ScanTab_OverView] = true;
            settings_[SettingsNames_e.ScanTab_ChargeTicks] = 3;
            settings_[SettingsNames_e.ScanTab_ClrScan] = 200; /* Blue */
            settings_[SettingsNames_e.ScanTab_ChargeDistance] = 3;
            settings_[SettingsNames_e.ScanTab_ClrBackground] = 16777215; /* White */
            settings_[SettingsNames_e.ScanTab_AutoArrange] = true;
            settings_[SettingsNames_e.ScanTab_ClrChargeState] = 51200; /* Dark Green */
            settings_[SettingsNames_e.ScanTab_ClrDistance] = 16711680; /* red */
            settings_[SettingsNames_e.TicTab_OverView] = true;
            settings_[SettingsNames_e.TicTab_InterpolateDepScans] = true;
            settings_[SettingsNames_e.TicTab_CursorStyle] = 2;
            settings_[SettingsNames_e.TicTab_ClrScan] = 13132900; 
            settings_[SettingsNames_e.TicTab_InterpolateCalibScans] = true;
            settings_[SettingsNames_e.TicTab_ClrBackground] = 16777215; /* White */
            settings_[SettingsNames_e.TicTab_AutoArrange] = true;
            settings_[SettingsNames_e.TicTab_Units] = 3;
            settings_[SettingsNames_e.TicTab_Spots] = "0,0,200,1,3329330,4,13107200,3,65480,4";
            settings_[SettingsNames_e.MassDeltaPrefs] = "Oxidation,15.995,Acetylation,42.011,Acrylamide adduct,71.037,Phosphorylation,79.966";
            settings_[SettingsNames_e.Associations_2] = "2,0,\"API III\",\"API-III.opt\",1,\"QStar\",\"QStar.opt\",0,\"QTrap\",\"QTrap.opt\"";
            settings_[SettingsNames_e.Associations_3] = "3,1,Esquire,Esquire.opt,0,Esquire - get charge from survey scan,Esquire_high_quality.opt";
            settings_[SettingsNames_e.Associations_4] = "4,0,M@ldi,M@ldi.opt,1,QTof,QTof.opt";
            settings_[SettingsNames_e.Associations_5] = "5,0,LCQ without zoom scans,LCQ_no_zoom.opt,1,Triple play,LCQ_plus_zoom.opt,0,LTQ FT,LTQ FT.opt,0,Orbitrap_low_res_MS2,Orbitrap_low_res_MS2.opt,0,Orbitrap_high_res_MS2,Orbitrap_high_res_MS2.opt,Orbitrap low res MS2,Orbitrap_low_res_MS2.opt,0,Orbitrap high res MS2,Orbitrap_high_res_MS2.opt";
            settings_[SettingsNames_e.Associations_6] = "6,0,Voyager MS,Voyager_MS.opt,0,Voyager PSD,Voyager_PSD.opt,1,Voyager 4700,Voyager_4700.opt";
            settings_[SettingsNames_e.Associations_7] = "7,1,LC/MSD Trap,Agilent_LC_MSD.opt,0,LC/MSD Trap - get charge from survey scan,Agilent_LC_MSD_high_quality.opt";
            settings_[SettingsNames_e.Associations_8] = "8,1,XMASS/XTOF MS,XMASS-XTOF_MS.opt,0,XMASS/XTOF PSD,XMASS-XTOF_PSD.opt,0,Apex_FT,Apex_FT.opt,0,Bruker XMASS (FTMS),Apex_FT.opt";
            settings_[SettingsNames_e.Associations_9] = "9,0,ESI,ESI-text.opt,1,MALDI,MALDI-text.opt";
            settings_[SettingsNames_e.Associations_10] = "10,1,Shimadzu_Axima_CFR,Shimadzu_Axima_CFR.opt,0,Shimadzu_Axima_QIT,Shimadzu_Axima_QIT.opt";
            settings_[SettingsNames_e.Associations_11] = "11,1,Shimadzu_LCMS-IT-TOF,Shimadzu_LCMS-IT-TOF.opt";
            settings_[SettingsNames_e.Associations_13] = "13,1,LC_MSD_TOF_MALDI,LC_MSD_TOF_MALDI.opt,0,LC_MSD_TOF_ESI,LC_MSD_TOF_ESI.opt,0,\"Agilent, LC/MSD TOF (MALDI)\",LC_MSD_TOF_MALDI.opt,0,\"Agilent, LC/MSD TOF (ESI)\",LC_MSD_TOF_ESI.opt";
            settings_[SettingsNames_e.Associations_14] = "14,1,Apex_FT,Apex_FT.opt,0,Bruker Apex (FTMS),Apex_FT.opt";
            settings_[SettingsNames_e.Associations_15] = "15,1,Agilent Q-TOF,Apex_FT.opt";
            settings_[SettingsNames_e.Associations_16] = "16,1,TDF,BrukerTIMS.opt";

            /***
             **** MS Distiller only
             ***/
            settings_[SettingsNames_e.MascotImport_ScoringType] = "auto"; // auto, ions1, peptide
            settings_[SettingsNames_e.MascotImport_ShowSameset] = true;
            settings_[SettingsNames_e.MascotImport_FirstTime] = true;
            settings_[SettingsNames_e.MascotImport_ProteinGrouping] = "auto"; // auto, yes, no

            settings_[SettingsNames_e.MascotImport_ErrTolPeptide] = true;
            // Stored as a double, so TryGetDoubleValue and GetDoubleValue return 0.05, while
            // GetIntValue falls back to its default because the boxed type is not int.
            settings_[SettingsNames_e.MascotImport_SigThreshold] = 0.05;
            settings_[SettingsNames_e.MascotImport_MinPeptideLenInPeptideSummary] = 5;
            settings_[SettingsNames_e.MascotImport_SpectralLibraryDisplayOption] = "integrated"; // integrated or overlay
            settings_[SettingsNames_e.MascotImport_MatchedRho] = 0.9;
            settings_[SettingsNames_e.MascotImport_AllChargeStatesThreshold] = 0.2;
            settings_[SettingsNames_e.MascotImport_XICThreshold] = 0.1;
            settings_[SettingsNames_e.MascotImport_XICWidthThreshold] = 250.0;
            settings_[SettingsNames_e.MascotImport_IsolatedPrecThreshold] = 0.5;
            settings_[SettingsNames_e.MascotImport_XICSmoothing] = 3.0;
            settings_[SettingsNames_e.MGFUserParams] = true;
            settings_[SettingsNames_e.UseSNRatioAsIntensity] = false;
            settings_[SettingsNames_e.TitleTimeUnits] = 3;
            settings_[SettingsNames_e.PeakListFormat] = 0;
            settings_[SettingsNames_e.ClrResidues] = 0;
            settings_[SettingsNames_e.NumDeciScan] = 3;
            // Kept as an int, so GetIntValue returns -1 here rather than its default argument.
            settings_[SettingsNames_e.MaxThread] = -1;
            settings_[SettingsNames_e.AutoArrange] = true;
            settings_[SettingsNames_e.ClrModResidues] = 13107200; /* Red */
            settings_[SettingsNames_e.NumDeciTable] = 3;
            settings_[SettingsNames_e.FontSize] = 10;
            settings_[SettingsNames_e.Logging] = true;
            settings_[SettingsNames_e.DeleteLogFile] = true;
            settings_[SettingsNames_e.DisplayLogPane] = false;
            settings_[SettingsNames_e.LogToFile] = true;

            /***
             **** De Novo
             ***/
            settings_[SettingsNames_e.DeNovoMissOnePeak] = false;
            // The ints and doubles in this block keep their boxed types, so each one is only
            // reachable through the matching typed getter or as text through GetStringValue.
            settings_[SettingsNames_e.DeNovoSolutions] = 10;
            settings_[SettingsNames_e.DeNovoShowComplement] = false;
            settings_[SettingsNames_e.DeNovoEnzymeType] = 1;
            settings_[SettingsNames_e.DeNovoErrTolTag] = false;
            settings_[SettingsNames_e.DeNovoClrSuggested] = 126332256;
            settings_[SettingsNames_e.DeNovoTolU] = "Da";
            settings_[SettingsNames_e.DeNovoITolU] = "Da";
            settings_[SettingsNames_e.DeNovoTol] = 0.3;
            settings_[SettingsNames_e.DeNovoITol] = 0.3;
            settings_[SettingsNames_e.DeNovoMissed] = 2;
            settings_[SettingsNames_e.DeNovoEnzyme] = "Trypsin/P";
            settings_[SettingsNames_e.DeNovoInstrument] = "Default";

            /***
             **** Fragment Frame
             ***/
            settings_[SettingsNames_e.FragTabToolTip] = "%25l %25c (%25m)";
            settings_[SettingsNames_e.FragTabClrNTerm] = 51200;
            settings_[SettingsNames_e.FragTabClrCTerm] = 13107200;
            settings_[SettingsNames_e.FragTabLabel] = "%25l";
            settings_[SettingsNames_e.FragTabITolU] = "Da";
            settings_[SettingsNames_e.FragTabITol] = 0.3;
            settings_[SettingsNames_e.FragTabOrientation] = 1;
            settings_[SettingsNames_e.FragTabBarHeight] = 0;
            settings_[SettingsNames_e.FragTabShapeHeight] = 80;
            settings_[SettingsNames_e.FragTabShapeColour] = 200;
            settings_[SettingsNames_e.FragTabBarHeightMode] = 0;
            settings_[SettingsNames_e.FragTabBarColour] = 0;
            settings_[SettingsNames_e.FragTabShape] = 1;
            settings_[SettingsNames_e.FragTabBar] = 1;
            settings_[SettingsNames_e.FragTabShapeHeightMode] = 2;

            /***
             **** Digest Frame
             ***/
            settings_[SettingsNames_e.DigestTabEnzyme] = "Trypsin/P";
            settings_[SettingsNames_e.DigestTabTol] = 0.3;
            settings_[SettingsNames_e.DigestTabTolU] = "Da";
            settings_[SettingsNames_e.DigestTabPFA] = 2;
            settings_[SettingsNames_e.DigestTabCharges] = "0100000";
            settings_[SettingsNames_e.DigestTabClrPeak] = 255;
            settings_[SettingsNames_e.DigestTabClrLine] = 8355711;

            /***
             **** PeakListFormat
             ***/
            settings_[SettingsNames_e.PeakListFormat_MassTypeFragment] = 0;
            settings_[SettingsNames_e.PeakListFormat_MassTypePMF] = 1;
            settings_[SettingsNames_e.PeakListFormat_ProcOptHeader] = true;
            settings_[SettingsNames_e.PeakListFormat_IncScanName] = true;
            settings_[SettingsNames_e.PeakListFormat_SinglePeakList] = true;
            settings_[SettingsNames_e.PeakListFormat_IncScanLabel] = true;

            /***
             **** Mascot Search Frame
             ***/
            settings_[SettingsNames_e.MascotSrchTab_ReportTop] = "Auto";
            settings_[SettingsNames_e.MascotSrchTab_TOLU] = "Da";
            settings_[SettingsNames_e.MascotSrchTab_ITOLU] = "Da";
            settings_[SettingsNames_e.MascotSrchTab_TOL] = 0.3;
            settings_[SettingsNames_e.MascotSrchTab_ITOL] = 0.3;
            settings_[SettingsNames_e.MascotSrchTab_PFA] = 2;
            settings_[SettingsNames_e.MascotSrchTab_Instrument] = "Default";
            settings_[SettingsNames_e.MascotSrchTab_Enzyme] = "Trypsin/P";

            /***
             **** MS1 Quantitation options
             ***/
            settings_[SettingsNames_e.MS1Quantitation_Save_Format] = "cdb";

            /***
             **** PKLWriter options
             ***/
            settings_[SettingsNames_e.PeakListFormat_TitleIncludePSICV] = false;
            settings_[SettingsNames_e.PeakListFormat_MultiplePrecursors] = false;

            /***
            **** App Settings from Registry
            ***/
            settings_[SettingsNames_e.MaxPeptideMass] = RegistryHelper.ReadString("Settings", "MaxPeptideMass", "110000", RegistryHelper.RegistryKey_e.Distiller).ToDouble(0d);
            // The rst file is looked for in the roaming, then the local, then the common
            // application-data folder. The first place where the file exists becomes the stored
            // path.
            string rstFileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"QuasaNix\Mascot Distiller\Distiller.rst");
            if (File.Exists(rstFileLocation))
                settings_[SettingsNames_e.RstFileLocation] = rstFileLocation;
            else
            {
                rstFileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"QuasaNix\Mascot Distiller\Distiller.rst");
                if (File.Exists(rstFileLocation))
                    settings_[SettingsNames_e.RstFileLocation] = rstFileLocation;
                else
                {
                    // Reached only when neither per-user copy exists. A file found in the common
                    // folder is copied into a per-user folder rather than used in place.
                    rstFileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"QuasaNix\Mascot Distiller\Distiller.rst");
                    if (File.Exists(rstFileLocation))
                    {
                        // The roaming target directory is created first, because File.Copy needs
                        // the destination folder to exist. The copy cannot collide with an
                        // existing file here, since the roaming file was already checked and found
                        // absent.
                        string appdata = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"QuasaNix\Mascot Distiller\Distiller.rst");
                        Directory.CreateDirectory(Path.GetDirectoryName(appdata));
                        File.Copy(rstFileLocation, appdata);
                        // If the roaming copy did not appear, the local application-data folder is
                        // tried as the destination instead. That attempt does not create its
                        // directory first.
                        if (File.Exists(appdata))
                        {
                            rstFileLocation = appdata;
                        }
                        else
                        {
                            appdata = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"QuasaNix\Mascot Distiller\Distiller.rst");
                            File.Copy(rstFileLocation, appdata);
                            if (File.Exists(appdata))
                                rstFileLocation = appdata;
                        }
                    }
                    // Covers the case where no copy was made or the common file is also absent.
                    // The roaming path becomes the fallback, even though no file exists there yet.
                    if (rstFileLocation.IsNullOrWhiteSpace() || !File.Exists(rstFileLocation))
                        rstFileLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"QuasaNix\Mascot Distiller\Distiller.rst");

                    // The parent folder of the chosen path is created if needed. This lets later
                    // writers create the file at the stored path.
                    DirectoryInfo directoryInfo = Directory.GetParent(rstFileLocation);
                    if (!directoryInfo.Exists)
                    {
                        directoryInfo.Create();
                    }
                    // In this branch the path is stored whether or not the file exists, so
                    // RstFileLocation is always set once initialise finishes.
                    settings_[SettingsNames_e.RstFileLocation] = rstFileLocation;
                }
            }
            settings_[SettingsNames_e.LicensingURL] = "https://licensing.example/licensing/register";
            settings_[SettingsNames_e.UpdatesURL] = "https://updates.example/cgi/update_avail?prod={0}&ver={1}";

          
       
            /***
            **** App overrides via Ini file
            ***/
            settings_[SettingsNames_e.ConcatenatedDecoyTags] = "_REVERSE,###REV###,_RANDOM,###RANDOM###,REV_,RND_,_DECOY,###DECOY###";           
            // Stored as written, as a relative string. This class does not resolve it against any
            // directory.
            settings_[SettingsNames_e.PythonExecutablePath] = @"./python-3.6.5-embed-win-amd64/python.exe";
            // An empty string is stored rather than leaving the key absent, so TryGetStringValue
            // returns true with "" for it.
            settings_[SettingsNames_e.RExecutablePath] = string.Empty;
            settings_[SettingsNames_e.EnableRDPRedrawMitigation] = true;
            settings_[SettingsNames_e.RDPMouseNotOverInputRedirectionPeriod] = 500.0;
            settings_[SettingsNames_e.RDPMouseNotOverOutputRedirectionPeriod] = 500.0;
            settings_[SettingsNames_e.RDPMouseOverInputRedirectionPeriod] = 30.0;
            settings_[SettingsNames_e.RDPMouseOverOutputRedirectionPeriod] = 75.0;
            settings_[SettingsNames_e.RDPRedrawSuppressionThresholdInSeconds] = 1.0;
            settings_[SettingsNames_e.ForceRDPMode] = false;
            // An int default, so an override for key 177 is read with ReadInt, falling back to 30.
            settings_[SettingsNames_e.CacheCleanThresholdInDays] = 30;
            settings_[SettingsNames_e.UseMDROProcessingOptionsPropertySheet] = false;
            settings_[SettingsNames_e.QuantLibFileDebugOptions] = 0;
            settings_[SettingsNames_e.VMModelIDText] = "Virtual Machine,VMware Virtual Platform,VirtualBox";
            settings_[SettingsNames_e.CMDAppRawVerificationFailWarning] = true;
            // An int default, so an override for key 183 goes through ReadInt.
            settings_[SettingsNames_e.LFQQuantMaxProjectsToSetPeakListsMetaData] = 12; // up to 12 experiments, 

            // The overrides are read last, so they replace defaults set above. Only the settings
            // named in the array below can be overridden this way.
            string iniFile = Path.Combine(PurifierApiEnvironment.ProgramDataDirectory, "override.ini");
            if (File.Exists(iniFile))
            {
                // The ini file is only read after File.Exists succeeds, so a missing override.ini
                // leaves every default untouched.
                ms_ini_file init = new ms_ini_file(iniFile, false);
                // Only these keys are checked. Any other key in the ini file is ignored, including
                // RExecutablePath and PythonExecutablePath.
                foreach (SettingsNames_e setting in new SettingsNames_e[] {
                    SettingsNames_e.LicensingURL,
                    SettingsNames_e.UpdatesURL,
                    SettingsNames_e.ConcatenatedDecoyTags,  
							   SettingsNames_e.EnableRDPRedrawMitigation,
                    SettingsNames_e.RDPMouseNotOverInputRedirectionPeriod,
                    SettingsNames_e.RDPMouseNotOverOutputRedirectionPeriod,
                    SettingsNames_e.RDPMouseOverInputRedirectionPeriod,
                    SettingsNames_e.RDPMouseOverOutputRedirectionPeriod,
                    SettingsNames_e.RDPRedrawSuppressionThresholdInSeconds,
                    SettingsNames_e.CacheCleanThresholdInDays,
                    SettingsNames_e.UseMDROProcessingOptionsPropertySheet,
                    SettingsNames_e.QuantLibFileDebugOptions,
                    SettingsNames_e.ForceRDPMode,
                    SettingsNames_e.VMModelIDText,
                    SettingsNames_e.CMDAppRawVerificationFailWarning,
                    SettingsNames_e.LFQQuantMaxProjectsToSetPeakListsMetaData })
                {
                    // The key is the enum's integer written in decimal under the Settings section.
                    // For example, CacheCleanThresholdInDays is looked up as "177" and
                    // EnableRDPRedrawMitigation as "171".
                    string keystring = "" + (int)setting;
                    if (init.KeyExists(keystring, "Settings"))
                    {
                        // The current default's boxed type picks the parser. A setting with no
                        // default, or a null one, skips the typed branches and is stored as raw
                        // text.
                        object settingvalue = settings_.ContainsKey(setting) ? settings_[setting] : null;
                        if (settingvalue != null)
                        {
                            try
                            {
                                // A bool default is replaced by the key's text converted with
                                // ToBool, so the stored value stays a bool.
                                if (settingvalue is bool)
                                {
                                    settings_[setting] = init.ReadKey(keystring, "Settings", 1024, "").ToBool();
                                    // The continue skips the raw-string assignment below, which
                                    // would otherwise overwrite the typed value. If a conversion
                                    // throws, the catch also continues, so the previous default is
                                    // kept.
                                    continue;
                                }
                                else if (settingvalue is double)
                                {
                                    // A double default becomes the parsed text, with 0 passed as
                                    // the fallback argument. For example, a value of "2.5" for key
                                    // "174" sets RDPMouseNotOverInputRedirectionPeriod to 2.5.
                                    settings_[setting] = init.ReadKey(keystring, "Settings", 1024, "").ToDouble(0d);
                                    continue;
                                }
                                else if (settingvalue is int)
                                {
                                    // An int default is read with ReadInt, using the current
                                    // default as its fallback. For example, "60" under "177" sets
                                    // the cache threshold to 60, and if the key cannot be read as
                                    // an int, whatever ReadInt returns for its fallback is stored.
                                    settings_[setting] = init.ReadInt(keystring, "Settings", (int)settingvalue);
                                    continue;
                                }
                            }
                            catch { continue; }
                        }
                        // Reached for string defaults and for settings without a default. The
                        // key's text, read with a length argument of 1024, replaces the value; for
                        // example, LicensingURL and VMModelIDText are replaced this way.
                        settings_[setting] = init.ReadKey(keystring, "Settings", 1024, "");
                    }
                }
            }
        }
        /// <summary>
        /// Succeeds only when the stored object is a boxed double; an int such as
        /// CacheCleanThresholdInDays (30) returns false. The out value is -1 whenever it fails.
        /// </summary>
        public bool TryGetDoubleValue(SettingsNames_e setting, out double val)
        {
            val = -1;
            if (settings_.ContainsKey(setting) && settings_[setting] is double)
            {
                val = (double)settings_[setting];
                return true;
            }
            return false;
        }
        /// <summary>
        /// Succeeds only for a boxed int, so a double such as DeNovoTol (0.3) or MaxPeptideMass
        /// returns false with val set to -1.
        /// </summary>
        public bool TryGetIntValue(SettingsNames_e setting, out int val)
        {
            val = -1;
            if (settings_.ContainsKey(setting) && settings_[setting] is int)
            {
                val = (int)settings_[setting];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the other Try methods, this returns true for any key that is present. A non-bool
        /// value is converted through MSUtils.GetBooleanValue on its string form; for example,
        /// GlobalPrefs_ToolBar's int 1 is passed as "1".
        /// </summary>
        public bool TryGetBoolValue(SettingsNames_e setting, out bool val)
        {
            // A missing key leaves val false and returns false.
            val = false;
            if (settings_.ContainsKey(setting))
            {
                if (settings_[setting] is bool)
                {
                    val = (bool)settings_[setting];
                }
                else
                {
                    val = MSUtils.GetBooleanValue("" + settings_[setting]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Succeeds only for stored strings, so numeric or bool entries return false with val set
        /// to "". RExecutablePath returns true with "".
        /// </summary>
        public bool TryGetStringValue(SettingsNames_e setting, out string val)
        {
            val = "";
            if (settings_.ContainsKey(setting) && settings_[setting] is string)
            {
                val = (string)settings_[setting];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works for every stored type by calling ToString. For example, a double 0.3 becomes its
        /// text form under the current culture and a bool becomes "True" or "False". A missing key
        /// gives "".
        /// </summary>
        public string GetStringValue(SettingsNames_e setting)
        {
            if (settings_.ContainsKey(setting))
            {
                return settings_[setting].ToString();
            }
            return "";
        }

        /// <summary>
        /// A boxed bool is returned directly. Anything else, including a missing key (which gives
        /// ""), is converted by MSUtils.GetBooleanValue from the text that GetStringValue produces.
        /// </summary>
        public bool GetBoolValue(SettingsNames_e setting)
        {
            if (settings_.ContainsKey(setting) && settings_[setting] is bool)
            {
                return (bool)settings_[setting];
            }
            return MSUtils.GetBooleanValue(this.GetStringValue(setting));
        }

        /// <summary>
        /// Returns the stored int, or defaultValue when the key is missing or holds a different
        /// type. For example, GetIntValue(MaxPeptideMass, 7) returns 7 because that entry is a
        /// double.
        /// </summary>
        public int GetIntValue(SettingsNames_e setting, int defaultValue = 0)
        {
            int val;
            if (TryGetIntValue(setting, out val)) return val;
            return defaultValue;
        }

        /// <summary>
        /// Returns the stored double, or defaultValue for a missing key or a non-double. For
        /// example, GetDoubleValue(ScanTab_MaxCharge) returns 0, because 5 is stored as an int.
        /// </summary>
        public double GetDoubleValue(SettingsNames_e setting, double defaultValue = 0)
        {
            double val;
            if (TryGetDoubleValue(setting, out val)) return val;
            return defaultValue;
        }
        //------------------------------------------------------------------------
        Dictionary<SettingsNames_e, object> settings_;
    }
}
