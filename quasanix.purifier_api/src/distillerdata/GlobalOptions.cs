/*
 * Keeps eight boolean flags as change-notifying properties. The constructor reads all eight from
 * the program's default settings. ParseXML overwrites them from a "globalPrefs" element, and ToXML
 * writes that element back with the same attribute names, so output from one can be fed to the
 * other.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
    public class GlobalOptions : INotifyPropertyChanged
    {
        private const string PurifierXmlNamespace_s = "http://schemas.example/xmlns/schema/distiller_preferences_1";

        /// <summary>
        /// Every flag property follows the same pattern: the setter stores the value and notifies
        /// only when it differs from the stored one.
        /// </summary>
        public bool SpectrumBar
        {
            get { return spectrumBar_; }
            set 
            {
                if (spectrumBar_ != value)
                {
                    this.spectrumBar_ = value;
                    RaisePropertyChanged("SpectrumBar");
                }
            }
        }

        public bool PeaklistBar
        {
            get { return peaklistBar_; }
            set
            {
                if (peaklistBar_ != value)
                {
                    this.peaklistBar_ = value;
                    RaisePropertyChanged("PeaklistBar");
                }
            }
        }

        public bool Calculator
        {
            get { return calculator_; }
            set
            {
                if (calculator_ != value)
                {
                    this.calculator_ = value;
                    RaisePropertyChanged("Calculator");
                }
            }
        }

        public bool DatasetExp
        {
            get { return datasetExp_; }
            set
            {
                if (datasetExp_ != value)
                {
                    this.datasetExp_ = value;
                    RaisePropertyChanged("DatasetExp");
                }
            }
        }

        public bool AnalysisBar
        {
            get { return analysisBar_; }
            set
            {
                if ( analysisBar_ != value)
                {
                    this.analysisBar_ = value;
                    RaisePropertyChanged("AnalysisBar");
                }
            }
        }

        public bool StatusBar
        {
            get { return statusBar_; }
            set
            {
                if (statusBar_ != value)
                {
                    this.statusBar_ = value;
                    RaisePropertyChanged("StatusBar");
                }
            }
        }

        public bool LargeIcons
        {
            get { return largeIcons_; }
            set
            {
                if (largeIcons_ != value)
                {
                    this.largeIcons_ = value;
                    RaisePropertyChanged("LargeIcons");
                }
            }
        }

        public bool ToolBar
        {
            get { return toolBar_; }
            set
            {
                if (toolBar_ != value)
                {
                    this.toolBar_ = value;
                    RaisePropertyChanged("ToolBar");
                }
            }
        }

        /// <summary>
        /// Uses GetBoolValue rather than a TryGet form, so each of the eight flags is assigned
        /// whatever that call returns, with no separate branch for a missing setting. Events raised
        /// here reach no handler, since none can be attached before the constructor returns.
        /// </summary>
        public GlobalOptions()
        {
            PurifierSettings purifierSettings = PurifierSettings.GetDefaultSettings();
            this.SpectrumBar = purifierSettings.GetBoolValue(PurifierSettings.SettingsNames_e.GlobalPrefs_SpectrumBar);
            this.PeaklistBar = purifierSettings.GetBoolValue(PurifierSettings.SettingsNames_e.GlobalPrefs_PeaklistBar);
            this.Calculator = purifierSettings.GetBoolValue(PurifierSettings.SettingsNames_e.GlobalPrefs_Calculator); 
            this.DatasetExp = purifierSettings.GetBoolValue(PurifierSettings.SettingsNames_e.GlobalPrefs_DatasetExp); 
            this.AnalysisBar = purifierSettings.GetBoolValue(PurifierSettings.SettingsNames_e.GlobalPrefs_AnalysisBar); 
            this.StatusBar = purifierSettings.GetBoolValue(PurifierSettings.SettingsNames_e.GlobalPrefs_StatusBar); 
            this.LargeIcons = purifierSettings.GetBoolValue(PurifierSettings.SettingsNames_e.GlobalPrefs_LargeIcons); 
            this.ToolBar = purifierSettings.GetBoolValue(PurifierSettings.SettingsNames_e.GlobalPrefs_ToolBar);
        }

        /// <summary>
        /// The element is appended before its attributes are set. The appended node is the same
        /// object, so attributes added afterwards still appear in the document. Attribute names
        /// match those ParseXML reads, keeping a written element parseable.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement preferences)
        {
            XmlElement globalPrefrences = doc.CreateElement("globalPrefs", PurifierXmlNamespace_s);
            preferences.AppendChild(globalPrefrences);

            globalPrefrences.SetAttribute("AnalysisBar", this.AnalysisBar.ToOneOrZero() );
            globalPrefrences.SetAttribute("Calculator", this.Calculator.ToOneOrZero() );
            globalPrefrences.SetAttribute("DatasetExp", this.DatasetExp.ToOneOrZero() );
            globalPrefrences.SetAttribute("LargeIcons", this.LargeIcons.ToOneOrZero() );
            globalPrefrences.SetAttribute("PeaklistBar", this.PeaklistBar.ToOneOrZero() );
            globalPrefrences.SetAttribute("SpectrumBar", this.SpectrumBar.ToOneOrZero() );
            globalPrefrences.SetAttribute("StatusBar", this.StatusBar.ToOneOrZero() );
            globalPrefrences.SetAttribute("ToolBar", this.ToolBar.ToOneOrZero() );
        }

        /// <summary>
        /// Null or whitespace input, or text with no "globalPrefs" element, leaves all eight flags
        /// unchanged.
        /// </summary>
        internal void ParseXML(string xml)
        {
            if ( !String.IsNullOrWhiteSpace(xml))
            {
                using (XmlReader xReader = XmlReader.Create(new StringReader(xml)))
                {
                    if (xReader.ReadToFollowing("globalPrefs"))
                    {
                        // All eight flags are assigned unconditionally from the ToBool extension
                        // applied to each attribute string. An absent attribute yields a null
                        // string, so that flag gets whatever ToBool gives for null rather than
                        // keeping its previous value.
                        this.SpectrumBar = xReader.GetAttribute("SpectrumBar").ToBool();
                        this.PeaklistBar = xReader.GetAttribute("PeaklistBar").ToBool();
                        this.Calculator = xReader.GetAttribute("Calculator").ToBool() ;
                        this.DatasetExp = xReader.GetAttribute("DatasetExp").ToBool() ;
                        this.AnalysisBar = xReader.GetAttribute("AnalysisBar").ToBool() ;
                        this.StatusBar   = xReader.GetAttribute("StatusBar").ToBool() ;
                        this.LargeIcons  = xReader.GetAttribute("LargeIcons").ToBool() ;
                        this.ToolBar     = xReader.GetAttribute("ToolBar").ToBool() ;
                    }
                }
            }
        }
        #region property changed
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter passes its property name explicitly, so the CallerMemberName default is not
        /// used; the null check skips the call when nothing is subscribed.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string property = "")
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region members
        /// <summary>
        /// Backing fields, all false until the constructor loads the defaults.
        /// </summary>
        private bool spectrumBar_;
        private bool peaklistBar_;
        private bool calculator_;
        private bool datasetExp_;
        private bool analysisBar_;
        private bool statusBar_;
        private bool largeIcons_;
        private bool toolBar_;
        #endregion members
    }
}
