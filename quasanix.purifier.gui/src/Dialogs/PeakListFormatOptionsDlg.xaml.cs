/*
 * Backs a WPF panel of peak-list output options: it copies a DistillerData2's PeakListPrefs into
 * bindable properties, lets the bound controls change them, and writes them back. Setting
 * Preferences stores the object, takes its default server into mascotServer and calls
 * MsInitialise. MsInitialise loads the options, refills the instrument-name and dissociation-type
 * lists, and finally raises PropertyChanged with an empty name so every binding refreshes.
 * ApplyChanges does the reverse and copies the current values into either a passed DistillerData2
 * or the one in Preferences. The multiple-precursor option depends on the server passing the
 * IsNewerThanOrSame(2, 4, 101) check, and the three-way mass-type choices for fragment and PMF
 * peaks each share one field.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DevExpress.Xpf.Core;

using quasanix.msparser;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;


namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for PeakListFormatOptionsDlg.xaml
    /// </summary>
    public partial class PeakListFormatOptionsDlg : UserControl, INotifyPropertyChanged
    {
        #region PROPMENBERS
        /// <summary>
        /// Server whose version gates the multiple-precursor option. It is null until Preferences
        /// or MsInitialise(preferences) supplies one, and while it is null that option reads false
        /// and is disabled.
        /// </summary>
        MascotServer server_ = null;
        /// <summary>
        /// A new server raises both multiple-precursor properties because their getters depend on
        /// it, even though multiplePrecursors_ itself does not change.
        /// </summary>
        MascotServer mascotServer
        {
            get{ return server_; }
            set
            {
                if (server_ != value)
                {
                    server_ = value;
                    raisePropertyChanged("IsMultiplePrecursorsEnabled");
                    raisePropertyChanged("IsMultiplePrecursors");
                }
            }
        }

        /// <summary>
        /// Reads through Preferences on each access, so it throws if Preferences is null.
        /// MsInitialise and ApplyChanges use it only when they are called without an argument.
        /// </summary>
        PeakListFormatPreferences peakListPreferences { get { return Preferences.PeakListPrefs; } }

        bool includeScanLabel_ = false;
        bool singlePeakList_ = false;
        bool useSNRatioAsIntensity_ = false;
        bool multiplePrecursors_ = false;
        /// <summary>
        /// The fragment and PMF fields each hold one of three mass types and back three radio-style
        /// booleans. Both start at Mr.
        /// </summary>
        mdroapi.mdroMassType_e fragmentMassType_ = mdroapi.mdroMassType_e.mdroMassTypeMr;
        mdroapi.mdroMassType_e pmfMassType_ = mdroapi.mdroMassType_e.mdroMassTypeMr;
        bool procOptsInHeader_ = false;
        bool userParams_ = false;
        bool outputInstrument_ = false;
        string outputInstrumentChoice_ = string.Empty;
        /// <summary>
        /// Entry selected from OutputInstrumentDissTypes, or null when none is chosen. ApplyChanges
        /// stores null as -1.
        /// </summary>
        Tuple<mdroapi.mdroMSCVDissociationTypes_e, string> outputInstrumentDissType_;
        bool incScanName_ = false;
        bool titleIncludePSICSV_ = false;
        bool outputCustomParameters_ = false;
        string customParameters_;
        bool outputFragmentCharge_ = false;
        bool outputIonMobility_ = false;
        #endregion PROPMENBERS

        #region RESOURCE_PROPERTIES
        /// <summary>
        /// Localised label texts for the XAML, read from the resource class on each access. They
        /// raise no change notification.
        /// </summary>
        public string OptionsHeader { get { return resources.Purifier.TXT_OPTIONS; } }
        public string FragIonsHeader { get { return resources.Purifier.IDS_FRAGIONS_MSMS_PKL; } }
        public string PMFHeader { get { return resources.Purifier.IDS_PMF_PKL; } }
        public string MrHeader { get { return resources.Purifier.IDS_OUTPUT_MR; } }
        public string MHHeader { get { return resources.Purifier.IDS_OUTPUT_MHPLUS; } }
        public string MZHeader { get { return resources.Purifier.IDS_OUTPUT_MZ; } }
        public string SingleForMultiChargeHeader { get { return resources.Purifier.IDS_PKL_MULTI_PREC_CHARGES; } }
        public string SNHeader { get { return resources.Purifier.IDS_PKL_SN_FOR_AREA; } }
        public string MultiPrecursorsHeader { get { return resources.Purifier.IDS_PKL_MULTI_PREC; } }
        public string MGFHeader { get { return resources.Purifier.IDS_PKL_MGF_PARAMETERS; } }
        public string ScanTitleHeader { get { return resources.Purifier.IDS_PKL_INCLUDE_IN_SCAN_TITLE; } }
        public string RawFilePathHeader { get { return resources.Purifier.IDS_RAW_FILE_PATH; } }
        public string ScanTypeHeader { get { return resources.Purifier.IDS_SCAN_TYPE; } }
        public string ProcOptsInHeader { get { return resources.Purifier.IDS_PKL_PROC_OPTS_HEADER; } }
        public string UserParamsHeader { get { return resources.Purifier.IDS_PKL_ALLOW_USER_PARAMS; } }
        public string ScanRangeHeader { get { return resources.Purifier.IDS_PKL_INC_SCAN_RANGE; } }
        public string OutputInstrumentHeader { get { return resources.Purifier.IDS_PKL_OUTPUT_INSTRUMENT; } }
        public string For { get { return resources.Purifier.TXT_FOR; } }
        public string Scans { get { return resources.Purifier.TXT_SCANS; } }
        public string OutputCustomParametersHeader { get { return resources.Purifier.IDH_OUTPUT_CUSTOM_PARAMETERS; } }
        public string IonMobilityInfoHeader { get { return resources.Purifier.IDH_ION_MOBILITY_INFO; } }
        public string OutputFragmentIonChargeHeader { get { return resources.Purifier.IDH_FRAGMENT_ION_CHARGE; } }
        #endregion RESOURCE_PROPERTIES

        #region DEPENDENCY_DATA_ITEMS
        DistillerData2 preferences_;
        /// <summary>
        /// Expects a non-null value, because its default server is read at once. mascotServer is
        /// set before MsInitialise runs, since loading needs the server for the instrument list and
        /// the multiple-precursor check. Assigning the same object again does nothing and does not
        /// reload.
        /// </summary>
        public DistillerData2 Preferences
        { 
            get {return preferences_; }
            set
            {
                if (preferences_ != value)
                {
                    preferences_ = value; 
					mascotServer = preferences_.DefaultMascotServer;
                    MsInitialise();
                }
            }
        }
        #endregion DEPENDENCY_DATA_ITEMS

        #region ACCESSORS

        public Boolean IsSinglePeakList
        {
            get { return singlePeakList_; }
            set
            {
                if (singlePeakList_ != value)
                {
                    singlePeakList_ = value;
                    raisePropertyChanged("IsSinglePeakList");
                }
            }
        }
        /// <summary>
        /// Always true, so no condition disables the single-peak-list option.
        /// </summary>
        public Boolean IsSinglePeakListEnabled { get { return true; } }

        public Boolean IsUseSN
        {
            get { return useSNRatioAsIntensity_; }
            set
            {
                if (useSNRatioAsIntensity_ != value)
                {
                    useSNRatioAsIntensity_ = value;
                    raisePropertyChanged("IsUseSN");
                }
            }
        }
        
        public Boolean IsMultiplePrecursors
        {
            // Returns false when no server is set or the server fails the IsNewerThanOrSame(2, 4,
            // 101) check, whatever multiplePrecursors_ holds, so ApplyChanges then saves false.
            // The setter compares against the field, not against this getter.
            get { return mascotServer != null && mascotServer.IsNewerThanOrSame(2, 4, 101) && multiplePrecursors_; }
            set
            {
                if (multiplePrecursors_ != value)
                {
                    multiplePrecursors_ = value;
                    raisePropertyChanged("IsMultiplePrecursors");
                }
            }
        }

        /// <summary>
        /// Same server test as IsMultiplePrecursors, without the stored choice. mascotServer's
        /// setter raises the change for it.
        /// </summary>
        public Boolean IsMultiplePrecursorsEnabled
        {
            get { return mascotServer != null && mascotServer.IsNewerThanOrSame(2, 4, 101); }
        }

        /// <summary>
        /// Radio-button behaviour. Setting false is ignored. Setting true switches the shared field
        /// and raises all three fragment properties, so the other two buttons uncheck. Example:
        /// with fragmentMassType_ at Mr, setting IsFragmentMZ to true makes IsFragmentMr read false
        /// and IsFragmentMZ read true.
        /// </summary>
        public Boolean IsFragmentMr
        {
            get { return fragmentMassType_ == mdroapi.mdroMassType_e.mdroMassTypeMr; }
            set
            {
                if (value == true && fragmentMassType_ != mdroapi.mdroMassType_e.mdroMassTypeMr)
                {
                    fragmentMassType_ = mdroapi.mdroMassType_e.mdroMassTypeMr;
                    raisePropertyChanged("IsFragmentMr");
                    raisePropertyChanged("IsFragmentMHPlus");
                    raisePropertyChanged("IsFragmentMZ");
                }
            }
        }

        public Boolean IsFragmentMHPlus
        {
            get { return fragmentMassType_ == mdroapi.mdroMassType_e.mdroMassTypeMHPlusNeg; }
            set
            {
                if (value == true && fragmentMassType_ != mdroapi.mdroMassType_e.mdroMassTypeMHPlusNeg)
                {
                    fragmentMassType_ = mdroapi.mdroMassType_e.mdroMassTypeMHPlusNeg;
                    raisePropertyChanged("IsFragmentMr");
                    raisePropertyChanged("IsFragmentMHPlus");
                    raisePropertyChanged("IsFragmentMZ");
                }
            }
        }

        public Boolean IsFragmentMZ
        {
            get { return fragmentMassType_ == mdroapi.mdroMassType_e.mdroMassTypeMZ; }
            set
            {
                if (value == true && fragmentMassType_ != mdroapi.mdroMassType_e.mdroMassTypeMZ)
                {
                    fragmentMassType_ = mdroapi.mdroMassType_e.mdroMassTypeMZ;
                    raisePropertyChanged("IsFragmentMr");
                    raisePropertyChanged("IsFragmentMHPlus");
                    raisePropertyChanged("IsFragmentMZ");
                }
            }
        }

        /// <summary>
        /// Same pattern as the fragment properties, applied to pmfMassType_ and the three PMF
        /// booleans.
        /// </summary>
        public Boolean IsPMFMr
        {
            get { return pmfMassType_ == mdroapi.mdroMassType_e.mdroMassTypeMr; }
            set
            {
                if (value == true && pmfMassType_ != mdroapi.mdroMassType_e.mdroMassTypeMr)
                {
                    pmfMassType_ = mdroapi.mdroMassType_e.mdroMassTypeMr;
                    raisePropertyChanged("IsPMFMr");
                    raisePropertyChanged("IsPMFMHPlus");
                    raisePropertyChanged("IsPMFMZ");
                }
            }
        }

        public Boolean IsPMFMHPlus
        {
            get { return pmfMassType_ == mdroapi.mdroMassType_e.mdroMassTypeMHPlusNeg; }
            set
            {
                if (value == true && pmfMassType_ != mdroapi.mdroMassType_e.mdroMassTypeMHPlusNeg)
                {
                    pmfMassType_ = mdroapi.mdroMassType_e.mdroMassTypeMHPlusNeg;
                    raisePropertyChanged("IsPMFMr");
                    raisePropertyChanged("IsPMFMHPlus");
                    raisePropertyChanged("IsPMFMZ");
                }
            }
        }

        public Boolean IsPMFMZ
        {
            get { return pmfMassType_ == mdroapi.mdroMassType_e.mdroMassTypeMZ; }
            set
            {
                if (value == true && pmfMassType_ != mdroapi.mdroMassType_e.mdroMassTypeMZ)
                {
                    pmfMassType_ = mdroapi.mdroMassType_e.mdroMassTypeMZ;
                    raisePropertyChanged("IsPMFMr");
                    raisePropertyChanged("IsPMFMHPlus");
                    raisePropertyChanged("IsPMFMZ");
                }
            }
        }

        public Boolean IsProcOptsInHeader
        {
            get { return procOptsInHeader_; }
            set
            {
                if (procOptsInHeader_ != value)
                {
                    procOptsInHeader_ = value;
                    raisePropertyChanged("IsProcOptsInHeader");
                }
            }
        }

        public Boolean IsUserParameters
        {
            get { return userParams_; }
            set
            {
                if (userParams_ != value)
                {
                    userParams_ = value;
                    raisePropertyChanged("IsUserParameters");
                }
            }
        }

        public Boolean IsIncScanLabel
        {
            get { return includeScanLabel_; }
            set
            {
                if (includeScanLabel_ != value)
                {
                    includeScanLabel_ = value;
                    raisePropertyChanged("IsIncScanLabel");
                }
            }
        }

        public Boolean IsOutputInstrument
        {
            get { return outputInstrument_; }
            set
            {
                if (outputInstrument_ != value)
                {
                    outputInstrument_ = value;
                    raisePropertyChanged("IsOutputInstrument");
                }
            }
        }
        /// <summary>
        /// MsInitialise fills this from the server's fragmentation-rules file. The collection
        /// object is kept and only cleared and refilled, so bindings keep the same instance.
        /// </summary>
        public ObservableCollection<string> InstrumentNames { get; set; }

        /// <summary>
        /// The saved choice is assigned as it is, with no check that it appears in InstrumentNames.
        /// </summary>
        public string OutputInstrumentChoice
        {
            get { return outputInstrumentChoice_; }
            set
            {
                if (outputInstrumentChoice_ != value)
                {
                    outputInstrumentChoice_ = value;
                    raisePropertyChanged("OutputInstrumentChoice");
                }
            }
        }
        /// <summary>
        /// Rebuilt by each MsInitialise with ten fixed entries, each pairing a dissociation type
        /// with its display text.
        /// </summary>
        public ObservableCollection<Tuple<mdroapi.mdroMSCVDissociationTypes_e, string>> OutputInstrumentDissTypes { get; set; }
        /// <summary>
        /// System.Tuple does not overload !=, so this compares references. Each rebuild of
        /// OutputInstrumentDissTypes creates new tuples, so selecting an entry with equal values
        /// after a reload still counts as a change.
        /// </summary>
        public Tuple<mdroapi.mdroMSCVDissociationTypes_e, string> OutputInstrumentDissType
        {
            get { return outputInstrumentDissType_; }
            set
            {
                if (outputInstrumentDissType_ != value)
                {
                    outputInstrumentDissType_ = value;
                    raisePropertyChanged("OutputInstrumentDissType");
                }
            }
        }

        public Boolean IncScanName
        {
            get { return incScanName_; }
            set
            {
                if (incScanName_ != value)
                {
                    incScanName_ = value;
                    raisePropertyChanged("IncScanName");
                }
            }
        }

        public Boolean TitleIncludePSICSV
        {
            get { return titleIncludePSICSV_; }
            set
            {
                if (titleIncludePSICSV_ != value)
                {
                    titleIncludePSICSV_ = value;
                    raisePropertyChanged("TitleIncludePSICSV");
                }
            }
        }

        public Boolean IsOutputCustomParameters
        {
            get { return outputCustomParameters_; }
            set
            {
                if (outputCustomParameters_ != value)
                {
                    outputCustomParameters_ = value;
                    raisePropertyChanged("IsOutputCustomParameters");
                }
            }
        }

        /// <summary>
        /// Edited through the popup that customParamsClick opens rather than in place.
        /// </summary>
        public string CustomParameters
        {
            get { return customParameters_; }
            set
            {
                if (customParameters_ != value)
                {
                    customParameters_ = value;
                    raisePropertyChanged("CustomParameters");
                }
            }
        }

        public Boolean IsOutputFragmentCharge
        {
            get { return outputFragmentCharge_; }
            set
            {
                if (outputFragmentCharge_ != value)
                {
                    outputFragmentCharge_ = value;
                    raisePropertyChanged("IsOutputFragmentCharge");
                }
            }
        }
        public Boolean IsOutputIonMobility
        {
            get { return outputIonMobility_; }
            set
            {
                if (outputIonMobility_ != value)
                {
                    outputIonMobility_ = value;
                    raisePropertyChanged("IsOutputIonMobility");
                }
            }
        }
        #endregion ACCESSORS

        /// <summary>
        /// The two collections are created before InitializeComponent, so they already exist when
        /// the XAML loads. The help string ties the panel to its reference page.
        /// </summary>
        public PeakListFormatOptionsDlg()
        {
            InstrumentNames = new ObservableCollection<string>();
            OutputInstrumentDissTypes = new ObservableCollection<Tuple<mdroapi.mdroMSCVDissociationTypes_e, string>>();
            InitializeComponent();
            HelpProvider.SetHelpString(this, "Documents/Reference/Pref_Format.htm");
        }

        #region EVENTS
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every call in this class passes the name explicitly. Without one, CallerMemberName would
        /// supply the calling member's name. The null check covers the case where nothing has
        /// subscribed.
        /// </summary>
        void raisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]String property = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion EVENTS

        #region INTERFACE_TO_DATA
        /// <summary>
        /// update data from ui
        /// </summary>
        internal void ApplyChanges(DistillerData2 preferences = null)
        {
            // The argument, when given, decides where the values go. Otherwise they go to the
            // current Preferences, which must then be set.
            PeakListFormatPreferences prefs = preferences != null ? preferences.PeakListPrefs : peakListPreferences;

            prefs.SinglePeakList = IsSinglePeakList;
            prefs.UseSNRatioAsIntensity = IsUseSN;
            // Written through the getter, so an absent or unsupported server saves false even if
            // the box was ticked earlier.
            prefs.MultiplePrecursors = IsMultiplePrecursors;
            // Mass types are copied from the fields, not from the six boolean properties.
            prefs.MassTypeFragment = fragmentMassType_;
            prefs.MassTypePMF = pmfMassType_;
            prefs.ProcOptHeader = IsProcOptsInHeader;
            prefs.MGFUserParams = IsUserParameters;
            prefs.IncScanLabel = IsIncScanLabel;
            prefs.OutputInstrument = IsOutputInstrument;
            prefs.OutputInstrumentChoice = OutputInstrumentChoice;
            // -1 stands for no selection, and MsInitialise restores a selection only for values
            // above -1. Example: with no entry chosen the saved value is -1; choosing the
            // beam-type entry saves that enum's integer value, which MsInitialise matches on Item1
            // when it reloads.
            prefs.OutputInstrumentDissType = OutputInstrumentDissType != null ? (Int32)OutputInstrumentDissType.Item1 : -1;
            prefs.IncScanName = IncScanName;
            prefs.TitleIncludePSICSV = TitleIncludePSICSV;
            prefs.OutputCustomParameters = IsOutputCustomParameters;
            // When CustomParameters.IsNullOrWhiteSpace() is true, an empty string is stored in
            // place of the text.
            prefs.CustomParameters = CustomParameters.IsNullOrWhiteSpace() ? string.Empty : CustomParameters;
            prefs.OutputFragmentCharge = IsOutputFragmentCharge;
            prefs.OutputIonMobility = IsOutputIonMobility;
        }

        /// <summary>
        /// Initialise UI
        /// </summary>
        internal void MsInitialise(DistillerData2 preferences = null)
        {
            try
            {
                // A passed DistillerData2 replaces the server but not Preferences. Later calls
                // made without an argument read Preferences again.
                if (preferences != null)
                    mascotServer = preferences.DefaultMascotServer;
                // Without an argument this goes through Preferences. If that fails, the exception
                // jumps to the outer catch, where it is logged and reported, and none of the later
                // options load.
                PeakListFormatPreferences prefs = preferences != null ? preferences.PeakListPrefs : peakListPreferences;
                IsSinglePeakList = prefs.SinglePeakList;
                IsIncScanLabel = prefs.IncScanLabel;
                IsUseSN = prefs.UseSNRatioAsIntensity;
                // The stored choice is kept even when the server cannot use it. The getter then
                // hides it and ApplyChanges would save false.
                IsMultiplePrecursors = prefs.MultiplePrecursors;
                // Assigned straight to the fields, with no notification. The empty-name
                // PropertyChanged at the end refreshes the radio buttons.
                fragmentMassType_ = prefs.MassTypeFragment;
                pmfMassType_ = prefs.MassTypePMF;
                IsProcOptsInHeader = prefs.ProcOptHeader;
                IsUserParameters = prefs.MGFUserParams;
                IsOutputInstrument = prefs.OutputInstrument;

                // The instrument list is filled only when a server with configuration files is
                // present.
                InstrumentNames.Clear();
                if (mascotServer != null && mascotServer.ConfigFiles != null && mascotServer.ConfigFiles.TaxonomyFile != null)
                {
                    // The list is cleared above, so each call to MsInitialise shows the server's
                    // instrument names once.
                    for (int i = 0; i < mascotServer.ConfigFiles.FragRulesFile.getNumberOfInstruments(); i++)
                        InstrumentNames.Add(mascotServer.ConfigFiles.FragRulesFile.getInstrumentName(i));

                    // Restored only inside this branch, so without usable server configuration the
                    // previous OutputInstrumentChoice stays.
                    OutputInstrumentChoice = prefs.OutputInstrumentChoice;
                }

                // A failure while building the dissociation list is logged and reported here, and
                // loading still continues with IncScanName and the options after it.
                try
                {
                    // One ScanExtInfo instance supplies the display text for all ten entries.
                    mdroapi.IScanExtInfo siscanextinfo = new mdroapi.ScanExtInfo();
                    
                    // As with the instrument names, the list is cleared and refilled on every
                    // call. Each entry pairs the enum value with the display text that
                    // scanExtInfo returns for it. The combo box shows that text through Item2.
                    OutputInstrumentDissTypes.Clear();
                    OutputInstrumentDissTypes.Add(createDissociationTuple(mdroapi.mdroMSCVDissociationTypes_e.mdroCollisionInducedDissociation, siscanextinfo));
                    OutputInstrumentDissTypes.Add(createDissociationTuple(mdroapi.mdroMSCVDissociationTypes_e.mdroBeamTypeCID, siscanextinfo));
                    OutputInstrumentDissTypes.Add(createDissociationTuple(mdroapi.mdroMSCVDissociationTypes_e.mdroElectronCaptureDissociation, siscanextinfo));
                    OutputInstrumentDissTypes.Add(createDissociationTuple(mdroapi.mdroMSCVDissociationTypes_e.mdroElectronTransferDissociation, siscanextinfo));
                    OutputInstrumentDissTypes.Add(createDissociationTuple(mdroapi.mdroMSCVDissociationTypes_e.mdroInfraredMultiphotonDissociation, siscanextinfo));
                    OutputInstrumentDissTypes.Add(createDissociationTuple(mdroapi.mdroMSCVDissociationTypes_e.mdroInSourceCollisionInducedDissociation, siscanextinfo));
                    OutputInstrumentDissTypes.Add(createDissociationTuple(mdroapi.mdroMSCVDissociationTypes_e.mdroPhotoDissociation, siscanextinfo));
                    OutputInstrumentDissTypes.Add(createDissociationTuple(mdroapi.mdroMSCVDissociationTypes_e.mdroPulsedQDissociation, siscanextinfo));
                    OutputInstrumentDissTypes.Add(createDissociationTuple(mdroapi.mdroMSCVDissociationTypes_e.mdroUnknownDissociation, siscanextinfo));
                    OutputInstrumentDissTypes.Add(createDissociationTuple(mdroapi.mdroMSCVDissociationTypes_e.mdroAnyDissociationValue, siscanextinfo));

                    // The saved value is the enum's integer, as ApplyChanges writes it.
                    // FirstOrDefault gives null when no entry matches, which clears the selection.
                    // At -1 the current selection is left as it was.
                    if (prefs.OutputInstrumentDissType > -1)
                        OutputInstrumentDissType = OutputInstrumentDissTypes.Where(d => (int)d.Item1 == prefs.OutputInstrumentDissType).FirstOrDefault();
                }
                catch (Exception fault)
                {
                    // This inner catch reports under the GUI source. The outer catch reports under
                    // the API source.
                    PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException(fault, ms_loggingmonitor.Source_e.PurifierGUI, quasanix.purifier_api.internalclasses.PurifierApiEnvironment.IsLogExceptionStackTrace );
                    PurifierGUISettings.PurifierApplication.ReportException(fault, ms_loggingmonitor.Source_e.PurifierGUI);
                }

                IncScanName = prefs.IncScanName;
                TitleIncludePSICSV = prefs.TitleIncludePSICSV;
                IsOutputCustomParameters = prefs.OutputCustomParameters;
                CustomParameters = prefs.CustomParameters;
                IsOutputFragmentCharge = prefs.OutputFragmentCharge;
                IsOutputIonMobility = prefs.OutputIonMobility;
                // An empty property name tells WPF that all properties changed. That covers the
                // mass-type fields assigned without notification, and any setter that raised
                // nothing because the loaded value equalled the old one.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));// forces [xaml] notify refresh
            }
            catch (Exception e){
                // Any failure in loading ends here. Options already assigned keep their new
                // values, and the rest keep their earlier ones.
                quasanix.purifier_api.internalclasses.PurifierApiEnvironment.LoggingMonitor.LogException(e, ms_loggingmonitor.Source_e.PurifierAPI,
                    quasanix.purifier_api.internalclasses.PurifierApiEnvironment.IsLogExceptionStackTrace);
                PurifierGUISettings.PurifierApplication.ReportException(e, ms_loggingmonitor.Source_e.PurifierAPI);
            }
        }

        private Tuple<mdroapi.mdroMSCVDissociationTypes_e, string> createDissociationTuple(mdroapi.mdroMSCVDissociationTypes_e dissType,mdroapi.IScanExtInfo scanExtInfo)
        {
            // Item1 is what ApplyChanges saves as an integer. Item2 is the text the indexer of
            // scanExtInfo returns for that type.
            return new Tuple<mdroapi.mdroMSCVDissociationTypes_e, string>(dissType, scanExtInfo[dissType]);
        }
        #endregion INTERFACE_TO_DATA

        #region EVENTS
        /// <summary>
        /// Opens a modal editor for CustomParameters with only an OK button. The property changes
        /// only when the dialog returns true, so closing it any other way leaves the text as it
        /// was.
        /// </summary>
        private void customParamsClick(object sender, RoutedEventArgs e)
        {
            DXDialog dlg = new DXDialog(resources.Purifier.IDS_CUSTOM_PARAMETERS, DialogButtons.Ok);
            Border border = new Border { Padding = new Thickness(5) };
            // Courier, wrapping and AcceptsReturn allow multi-line parameter text to be typed and
            // read in columns.
            TextBox tb = new TextBox { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, 
                FontFamily = new FontFamily("Courier"), FontSize = 12.0, TextWrapping = TextWrapping.Wrap,  AcceptsReturn = true };
            border.Child = tb;
            tb.Width = 350;
            dlg.Content = border;
            // Only the width follows the content, which is the 350-wide box plus its padding. The
            // height is handled below.
            dlg.SizeToContent = SizeToContent.Width;
            tb.Text = CustomParameters.IsNullOrWhiteSpace() ? string.Empty : CustomParameters;
            // Short texts get a fixed height of 300. Example: a 40-character text gives Height
            // 300, while a 250-character text leaves Height unset here.
            if (tb.Text.Length < 100)
                dlg.Height = 300;
            // The nearest parent Window becomes the owner, so CenterOwner places the dialog over
            // it.
            dlg.Owner = this.FindParent<Window>();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Only a true result copies the edited text back. ApplyChanges later saves it to the
            // preferences.
            if (dlg.BusyShowDialog() == true)
                CustomParameters = tb.Text;
        }
        #endregion EVENTS
    }
}
