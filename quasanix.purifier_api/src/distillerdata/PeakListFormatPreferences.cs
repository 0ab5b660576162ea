/*
 * Holds the peak-list output choices as change-notifying properties and moves them between default
 * settings, one preferences XML element and copies of itself. The parameterless constructor seeds
 * some of the properties from PurifierSettings. ToXML writes every property as an attribute of one
 * peaklistformatTab element, and ParseXML reads that element back. The copy constructor clones by
 * writing the source to a standalone document and parsing the resulting text, so the attribute
 * names in ToXML and ParseXML must stay in step for a value to survive a copy. Every setter
 * compares before storing and calls RaisePropertyChanged only on a real change.
 */
using System;
using System.Xml;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
    public class PeakListFormatPreferences : System.ComponentModel.INotifyPropertyChanged
    {
        #region Data fields

        /// <summary>
        /// ToXML writes the integer value of this enum, and ParseXML casts a parsed integer
        /// straight back to it.
        /// </summary>
        private mdroapi.mdroMassType_e massTypeFragment_;
        /// <summary>
        /// average or monoisotopic mass
        /// </summary>
        public mdroapi.mdroMassType_e MassTypeFragment
        {
            get { return massTypeFragment_; }
            set
            {
                // Comparing first means assigning the value it already holds raises no
                // PropertyChanged, so assigning the same mass type twice in a row notifies at most
                // once.
                if(massTypeFragment_ != value)
                {
                    massTypeFragment_ = value;
                    // No argument is passed, so CallerMemberName supplies "MassTypeFragment" as
                    // the property name in the event.
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Has its own settings key and XML attribute, so this mass type can be set independently
        /// of MassTypeFragment.
        /// </summary>
        private mdroapi.mdroMassType_e massTypePMF_;
        /// <summary>
        /// average or monoisotopic mass
        /// </summary>
        public mdroapi.mdroMassType_e MassTypePMF
        {
            get { return massTypePMF_; }
            set
            {
                if(massTypePMF_ != value)
                {
                    massTypePMF_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The initial false is replaced from settings by the parameterless constructor; the copy
        /// constructor gets the value from ParseXML instead.
        /// </summary>
        private bool procOptHeader_ = false;
        /// <summary>
        /// whether to output consolidated processing options to peak list header
        /// </summary>
        public bool ProcOptHeader
        {
            get { return procOptHeader_; }
            set
            {
                if(procOptHeader_ != value)
                {
                    procOptHeader_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool incScanName_ = false;
        /// <summary>
        /// whether to include scan name/number (like scan=_) in run_query_PeaksInfo data
        /// </summary>
        public bool IncScanName
        {
            get { return incScanName_; }
            set
            {
                if(incScanName_ != value)
                {
                    incScanName_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool incScanLabel_ = false;
        /// <summary>
        /// whether to include scan name/label "scans:..." in run_query_PeaksInfo data
        /// </summary>
        public bool IncScanLabel
        {
            get { return incScanLabel_; }
            set
            {
                if(incScanLabel_ != value)
                {
                    incScanLabel_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Follows the same compare-then-notify setter pattern as the properties above, as do all
        /// the properties below.
        /// </summary>
        private bool singlePeakList_ = false;
        /// <summary>
        /// whether to merge all scans into a single peak list
        /// </summary>
        public bool SinglePeakList
        {
            get { return singlePeakList_; }
            set
            {
                if(singlePeakList_ != value)
                {
                    singlePeakList_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool mgfUserParams_ = false;
        /// <summary>
        /// whether to allow the user to set custom headers for the MGF peak lists in the Pre-processing Options tab
        /// </summary>
        public bool MGFUserParams
        {
            get { return mgfUserParams_; }
            set
            {
                if(mgfUserParams_ != value)
                {
                    mgfUserParams_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool useSNRatioAsIntensity_ = false;
        /// <summary>
        /// whether to set the peak list intensity to the SN ratio
        /// </summary>
        public bool UseSNRatioAsIntensity
        {
            get { return useSNRatioAsIntensity_; }
            set
            {
                if(useSNRatioAsIntensity_ != value)
                {
                    useSNRatioAsIntensity_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool multiplePrecursors_ = false;
        /// <summary>
        /// whether to list multiple precursors
        /// </summary>
        public bool MultiplePrecursors
        {
            get { return multiplePrecursors_; }
            set
            {
                if(multiplePrecursors_ != value)
                {
                    multiplePrecursors_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The property name ends in PSICSV, but both the settings key and the XML attribute are
        /// spelled TitleIncludePSICV, so those strings must be kept as they are when renaming.
        /// </summary>
        private bool titleIncludePSICV_ = false;
        public bool TitleIncludePSICSV
        {
            get { return titleIncludePSICV_; }
            set
            {
                if (titleIncludePSICV_ != value)
                {
                    titleIncludePSICV_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// ToXML writes this only when it is not null or whitespace; when the attribute is absent,
        /// ParseXML assigns the null that GetAttribute returns.
        /// </summary>
        private string outputInstrumentChoice_;
        /// <summary>
        /// instrument choice
        /// </summary>
        public string OutputInstrumentChoice
        {
            get { return outputInstrumentChoice_; }
            set
            {
                if(outputInstrumentChoice_ != value)
                {
                    outputInstrumentChoice_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The parameterless constructor does not seed this, so a fresh instance starts as false
        /// until ParseXML or a caller sets it.
        /// </summary>
        private bool outputInstrument_;
        /// <summary>
        /// whether to output the instrument
        /// </summary>
        public bool OutputInstrument
        {
            get { return outputInstrument_; }
            set
            {
                if(outputInstrument_ != value)
                {
                    outputInstrument_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// -1 serves as the unset value: the constructor falls back to it, ToXML omits the
        /// attribute for it, and ParseXML passes it to ToInt for the attribute read.
        /// </summary>
        private int outputInstrumentDissType_;
        public int OutputInstrumentDissType
        {
            get { return outputInstrumentDissType_; }
            set
            {
                if(outputInstrumentDissType_ != value)
                {
                    outputInstrumentDissType_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool outputCustomParameters_ = false;
        /// <summary>
        /// whether to output custom parameters
        /// </summary>
        public bool OutputCustomParameters
        {
            get { return outputCustomParameters_; }
            set
            {
                if(outputCustomParameters_ != value)
                {
                    outputCustomParameters_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Written through RoverURLEscape and read back through RoverURLUnescape, so those two must
        /// undo each other for the text to come through a copy unchanged.
        /// </summary>
        private string customParameters_;
        /// <summary>
        /// custom header parameters
        /// </summary>
        public string CustomParameters
        {
            get { return customParameters_; }
            set
            {
                if(customParameters_ != value)
                {
                    customParameters_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool outputFragmentCharge_ = false;
        /// <summary>
        /// whether to output fragment charge state in peak list
        /// </summary>
        public bool OutputFragmentCharge
        {
            get { return outputFragmentCharge_; }
            set
            {
                if(outputFragmentCharge_ != value)
                {
                    outputFragmentCharge_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Like OutputInstrument and the other output flags after it, this is set only by ParseXML
        /// or by callers, never from settings.
        /// </summary>
        private bool outputIonMobility_ = false;
        /// <summary>
        /// whether to output ion mobility in peak list
        /// </summary>
        public bool OutputIonMobility
        {
            get { return outputIonMobility_; }
            set
            {
                if(outputIonMobility_ != value)
                {
                    outputIonMobility_ = value;
                    RaisePropertyChanged();
                }
            }
        }

        #endregion



        /// <summary>
        /// Seeds the properties from the default PurifierSettings. OutputInstrumentChoice,
        /// OutputInstrument, OutputCustomParameters, CustomParameters, OutputFragmentCharge and
        /// OutputIonMobility are not read here and keep their field defaults.
        /// </summary>
        public PeakListFormatPreferences()
        {
            PurifierSettings settings = PurifierSettings.GetDefaultSettings();

            int massType;
            // A mass type changes only when its setting yields an integer; otherwise the field
            // stays at default(mdroMassType_e), which is 0.
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.PeakListFormat_MassTypeFragment, out massType))
            {
                this.MassTypeFragment = (mdroapi.mdroMassType_e)massType;
            }
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.PeakListFormat_MassTypePMF, out massType))
            {
                this.MassTypePMF = (mdroapi.mdroMassType_e)massType;
            }
            // These assignments go through the setters, but no handler can be attached before
            // construction ends, so no event reaches anyone here.
            this.ProcOptHeader = settings.GetBoolValue(PurifierSettings.SettingsNames_e.PeakListFormat_ProcOptHeader);
            this.IncScanName = settings.GetBoolValue(PurifierSettings.SettingsNames_e.PeakListFormat_IncScanName);
            this.IncScanLabel = settings.GetBoolValue(PurifierSettings.SettingsNames_e.PeakListFormat_IncScanLabel);
            this.SinglePeakList = settings.GetBoolValue(PurifierSettings.SettingsNames_e.PeakListFormat_SinglePeakList);
            this.MGFUserParams = settings.GetBoolValue(PurifierSettings.SettingsNames_e.MGFUserParams);
            this.UseSNRatioAsIntensity = settings.GetBoolValue(PurifierSettings.SettingsNames_e.UseSNRatioAsIntensity);
            this.MultiplePrecursors = settings.GetBoolValue(PurifierSettings.SettingsNames_e.PeakListFormat_MultiplePrecursors);
            this.TitleIncludePSICSV = settings.GetBoolValue(PurifierSettings.SettingsNames_e.PeakListFormat_TitleIncludePSICV);
            // -1 is the fallback when the setting is missing, and ToXML then treats it as unset
            // and leaves the attribute out.
            this.OutputInstrumentDissType = settings.GetIntValue(PurifierSettings.SettingsNames_e.PeakListFormat_OutputInstrumentDissType, -1);
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="source"></param>
        public PeakListFormatPreferences(PeakListFormatPreferences source)
        {
            // do a clone through XML, will also work if the class has lists
            XmlDocument doc = new XmlDocument();
            XmlNode declarationNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(declarationNode);
            // ToXML is called without a parent, so its element becomes the document element after
            // the declaration; this works only because the new document holds no other element.
            source.ToXML(doc);

            using (System.IO.StringWriter sw = new System.IO.StringWriter())
            {
                // This instance did not run the parameterless constructor, so any attribute that
                // ParseXML skips, such as a blank CustomParameters or an unparsable mass type,
                // leaves a field default rather than a settings value.
                doc.Save(sw);
                this.ParseXML(sw.GetStringBuilder().ToString());
            }
        }

        /// <summary>
        /// Appends one peaklistformatTab element in the preferences namespace, under preferences
        /// when given or as the document element otherwise, and stores each property on it as an
        /// attribute.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement preferences = null)
        {
            System.Xml.XmlElement el_peaklistformat_tab = doc.CreateElement("peaklistformatTab", PurifierServerAPI.DISTILLER_PREFERENCES_NS);
            if (preferences != null)
            {
                preferences.AppendChild(el_peaklistformat_tab);
            }
            else
            {
                doc.AppendChild(el_peaklistformat_tab);
            }

            // Booleans are converted with ToOneOrZero; ParseXML reads them back through
            // GetBooleanValue or ToBool.
            el_peaklistformat_tab.SetAttribute("IncScanLabel", ExtensionMethods.ToOneOrZero(this.IncScanLabel));
            el_peaklistformat_tab.SetAttribute("IncScanName", ExtensionMethods.ToOneOrZero(this.IncScanName));
            // The enum is cast to int, so a mass type whose value is 1 is written as "1".
            el_peaklistformat_tab.SetAttribute("MassTypeFragment", ((int)this.MassTypeFragment).ToString());
            el_peaklistformat_tab.SetAttribute("MassTypePMF", ((int)this.MassTypePMF).ToString());
            el_peaklistformat_tab.SetAttribute("MGFUserParams", ExtensionMethods.ToOneOrZero(this.MGFUserParams));
            el_peaklistformat_tab.SetAttribute("ProcOptHeader", ExtensionMethods.ToOneOrZero(this.ProcOptHeader));
            el_peaklistformat_tab.SetAttribute("SinglePeakList", ExtensionMethods.ToOneOrZero(this.SinglePeakList));
            el_peaklistformat_tab.SetAttribute("UseSNRatioAsIntensity", ExtensionMethods.ToOneOrZero(this.UseSNRatioAsIntensity));
            el_peaklistformat_tab.SetAttribute("MultiplePrecursors", ExtensionMethods.ToOneOrZero(this.MultiplePrecursors));
            el_peaklistformat_tab.SetAttribute("TitleIncludePSICV", ExtensionMethods.ToOneOrZero(this.TitleIncludePSICSV));
            // A blank choice is left out, so a copy ends up with null here rather than an empty or
            // whitespace string.
            if (!String.IsNullOrWhiteSpace(this.OutputInstrumentChoice))
            {
                el_peaklistformat_tab.SetAttribute("OutputInstrumentChoice", this.OutputInstrumentChoice);
            }
            el_peaklistformat_tab.SetAttribute("OutputInstrument", ExtensionMethods.ToOneOrZero(this.OutputInstrument));
            // For example, a value of 3 writes OutputInstrumentDissType="3", while -1 writes no
            // attribute at all.
            if (this.OutputInstrumentDissType != -1)
            {
                el_peaklistformat_tab.SetAttribute("OutputInstrumentDissType", this.OutputInstrumentDissType.ToString());
            }
            el_peaklistformat_tab.SetAttribute("OutputCustomParameters", ExtensionMethods.ToOneOrZero(this.OutputCustomParameters));
            // Unlike OutputInstrumentChoice, this attribute is written even when the value is
            // blank.
            el_peaklistformat_tab.SetAttribute("CustomParameters", ExtensionMethods.RoverURLEscape(this.CustomParameters));
            el_peaklistformat_tab.SetAttribute("OutputFragmentCharge", ExtensionMethods.ToOneOrZero(this.OutputFragmentCharge));
            el_peaklistformat_tab.SetAttribute("OutputIonMobility", ExtensionMethods.ToOneOrZero(this.OutputIonMobility));
        }

        /// <summary>
        /// Reads the first peaklistformatTab element found anywhere in xml and assigns properties
        /// from its attributes; empty or whitespace input, or input without that element, changes
        /// nothing.
        /// </summary>
        internal void ParseXML(string xml)
        {
            if (!String.IsNullOrWhiteSpace(xml))
            {
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(xml)))
                {
                    // ReadToFollowing matches the qualified name, and ToXML creates the element
                    // without a prefix, so it is found both in a standalone document and inside a
                    // larger preferences document.
                    if (reader.ReadToFollowing("peaklistformatTab"))
                    {
                        int dummy;
                        // A missing or non-numeric attribute fails TryParse and keeps the current
                        // value; any parsed integer is cast, even one that names no enum member.
                        if (Int32.TryParse(reader.GetAttribute("MassTypeFragment"), out dummy))
                        {
                            this.MassTypeFragment = (mdroapi.mdroMassType_e)dummy;
                        }
                        if (Int32.TryParse(reader.GetAttribute("MassTypePMF"), out dummy))
                        {
                            this.MassTypePMF = (mdroapi.mdroMassType_e)dummy;
                        }
                        // Unlike the mass types, the boolean attributes are always assigned, so
                        // whatever the helper returns for a missing attribute replaces the current
                        // value.
                        this.ProcOptHeader = MSUtils.GetBooleanValue(reader.GetAttribute("ProcOptHeader"));
                        this.IncScanName = MSUtils.GetBooleanValue(reader.GetAttribute("IncScanName"));
                        this.IncScanLabel = MSUtils.GetBooleanValue(reader.GetAttribute("IncScanLabel"));
                        this.SinglePeakList = MSUtils.GetBooleanValue(reader.GetAttribute("SinglePeakList"));
                        this.MGFUserParams = MSUtils.GetBooleanValue(reader.GetAttribute("MGFUserParams"));
                        this.UseSNRatioAsIntensity = MSUtils.GetBooleanValue(reader.GetAttribute("UseSNRatioAsIntensity"));
                        this.MultiplePrecursors = reader.GetAttribute("MultiplePrecursors").ToBool();
                        this.TitleIncludePSICSV = reader.GetAttribute("TitleIncludePSICV").ToBool();
                        // An absent attribute gives null, which is the form ToXML leaves out for a
                        // blank choice.
                        this.OutputInstrumentChoice = reader.GetAttribute("OutputInstrumentChoice");
                        this.OutputInstrument = reader.GetAttribute("OutputInstrument").ToBool();
                        // -1 is passed to ToInt here, the same value that ToXML treats as unset.
                        this.OutputInstrumentDissType = reader.GetAttribute("OutputInstrumentDissType").ToInt(-1);
                        this.OutputCustomParameters = reader.GetAttribute("OutputCustomParameters").ToBool();
                        // A blank or missing CustomParameters keeps the current value instead of
                        // clearing it; otherwise the text is restored through RoverURLUnescape.
                        string customParams = reader.GetAttribute("CustomParameters");
                        if (!String.IsNullOrWhiteSpace(customParams))
                        {
                            this.CustomParameters = customParams.RoverURLUnescape();
                        }
                        this.OutputFragmentCharge = reader.GetAttribute("OutputFragmentCharge").ToBool();
                        this.OutputIonMobility = reader.GetAttribute("OutputIonMobility").ToBool();
                    }
                }
            }
        }

        
        /// <summary>
        /// ParseXML assigns through the setters, so loading a document raises one event for each
        /// property whose value actually changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The compiler replaces the empty default with the calling member's name, so setters call
        /// this without an argument.
        /// </summary>
        private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = "")
        {
            if(PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }
    }
}
