/*
 * Holds general-tab display and thread preferences as change-notifying properties, filled either
 * from the program's default settings or from a "generalTab" XML element. The default constructor
 * loads defaults through initialise. ParseXML lays values read from XML over whatever the object
 * already holds. ToXML writes the same attribute names back, so an element it writes can be parsed
 * again.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
    public class GeneralPreferences : INotifyPropertyChanged
    {
        private const string PurifierXmlNamespace_s = "http://schemas.example/xmlns/schema/distiller_preferences_1";

        /// <summary>
        /// Each property below stores into its private field and raises PropertyChanged with its
        /// own name only on a real change, so assigning the current value again notifies nobody.
        /// </summary>
        public int ClrResidues
        {
            get
            {
                return clrResidues_;
            }

            set
            {
                if (clrResidues_ != value)
                {
                    clrResidues_ = value;
                    RaisePropertyChanged("ClrResidues");
                }
            }
        }

        public int NumDeciScan
        {
            get
            {
                return numDeciScan_;
            }

            set
            {
                if (numDeciScan_ != value)
                {
                    numDeciScan_ = value;
                    RaisePropertyChanged("NumDeciScan");
                }
            }
        }

        public bool AutoArrange
        {
            get
            {
                return autoArrange_;
            }

            set
            {
                if (autoArrange_ != value)
                {
                    autoArrange_ = value;
                    RaisePropertyChanged("AutoArrange");
                }
            }
        }

        public int ClrModResidues
        {
            get
            {
                return clrModResidues_;
            }

            set
            {
                if (clrModResidues_ != value)
                {
                    clrModResidues_ = value;
                    RaisePropertyChanged("ClrModResidues");
                }
            }
        }

        public int NumDeciTable
        {
            get
            {
                return numDeciTable_;
            }

            set
            {
                if (numDeciTable_ != value)
                {
                    numDeciTable_ = value;
                    RaisePropertyChanged("NumDeciTable");
                }
            }
        }

        public int FontSize
        {
            get
            {
                return fontSize_;
            }

            set
            {
                if (fontSize_ != value)
                {
                    fontSize_ = value;
                    RaisePropertyChanged("FontSize");
                }
            }
        }

        public int MaxThread
        {
            get
            {
                return maxThread_;
            }

            set
            {
                if (maxThread_ != value)
                {
                    maxThread_ = value;
                    RaisePropertyChanged("MaxThread");
                }
            }
        }

        public GeneralPreferences()
        {
            initialise();
        }

        /// <summary>
        /// Copies through the setters without calling initialise, so the new object takes the
        /// source's values rather than the defaults. No handler can be attached yet, so the events
        /// raised here reach no one.
        /// </summary>
        public GeneralPreferences(GeneralPreferences source)
        {
            ClrResidues = source.ClrResidues;
            NumDeciScan = source.NumDeciScan;
            AutoArrange = source.AutoArrange;
            ClrModResidues = source.ClrModResidues;
            NumDeciTable = source.NumDeciTable;
            FontSize = source.FontSize;
            MaxThread = source.MaxThread;
        }

        /// <summary>
        /// Null or whitespace input is ignored and leaves current values untouched rather than
        /// resetting them. initialise treats an empty string as the request to load defaults, so
        /// that input must not reach it from here.
        /// </summary>
        public void ParseXML(string xml)
        {
            if ( !String.IsNullOrWhiteSpace(xml))
            {
                initialise(xml);
            }
        }

        /// <summary>
        /// Appends a "generalTab" element in the preferences namespace under the given parent. The
        /// attribute names, with their mixed casing such as "clrResidues" beside "NumDeciScan", are
        /// exactly the ones initialise reads. Renaming one here but not there would lose that value
        /// on the next parse.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement preferences)
        {
            XmlElement genColours = doc.CreateElement("generalTab", PurifierXmlNamespace_s);
            genColours.SetAttribute("clrResidues", ClrResidues.ToString());
            genColours.SetAttribute("NumDeciScan", NumDeciScan.ToString());
            genColours.SetAttribute("AutoArrange", this.AutoArrange.ToOneOrZero());
            genColours.SetAttribute("clrModResidues", this.ClrModResidues.ToString());
            genColours.SetAttribute("NumDeciTable", this.NumDeciTable.ToString());
            genColours.SetAttribute("FontSize", this.FontSize.ToString());
            genColours.SetAttribute("MaxThread", this.MaxThread.ToString());
            preferences.AppendChild(genColours);
        }

        #region property changed event
        /// <summary>
        /// The property name is passed explicitly by each setter; the null check skips the call
        /// when nothing is subscribed.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Members

        /// <summary>
        /// An empty or whitespace argument, which is the default, loads the program's default
        /// settings; any other string is parsed as XML. In both branches a value is assigned only
        /// when it is available and parses, so a missing setting or attribute leaves the property
        /// as it was.
        /// </summary>
        private void initialise(string xml = "")
        {
            if ( String.IsNullOrWhiteSpace(xml))
            {
                // Each TryGet call yields a usable result only on success, so a setting absent
                // from the defaults keeps its field at 0 or false on a freshly constructed object.
                PurifierSettings pSettings = PurifierSettings.GetDefaultSettings();
                int temp;
                if (pSettings.TryGetIntValue(PurifierSettings.SettingsNames_e.ClrResidues, out temp))
                {
                    ClrResidues = temp;
                }
                if (pSettings.TryGetIntValue(PurifierSettings.SettingsNames_e.NumDeciScan, out temp))
                {
                    NumDeciScan = temp;
                }
                if (pSettings.TryGetIntValue(PurifierSettings.SettingsNames_e.ClrModResidues, out temp))
                {
                    ClrModResidues = temp;
                }
                if (pSettings.TryGetIntValue(PurifierSettings.SettingsNames_e.NumDeciTable, out temp))
                {
                    NumDeciTable = temp;
                }
                if (pSettings.TryGetIntValue(PurifierSettings.SettingsNames_e.FontSize, out temp))
                {
                    FontSize = temp;
                }
                if (pSettings.TryGetIntValue(PurifierSettings.SettingsNames_e.MaxThread, out temp))
                {
                    MaxThread = temp;
                }
                bool tempBool;
                if (pSettings.TryGetBoolValue(PurifierSettings.SettingsNames_e.AutoArrange, out tempBool))
                {
                    AutoArrange = tempBool;
                }
            }
            else
            {
                // ReadToFollowing moves to the first element named "generalTab" anywhere in the
                // string; if there is none, nothing is changed.
                using (XmlReader xReader = XmlReader.Create(new StringReader(xml)))
                {
                    if (xReader.ReadToFollowing("generalTab"))
                    {
                        // GetAttribute returns null for an absent attribute, and int.TryParse then
                        // fails, so that property keeps its value. For example, text lacking
                        // "FontSize" leaves FontSize unchanged while the other attributes still
                        // load.
                        string clrResdiues = xReader.GetAttribute("clrResidues");
                        string numDeciScan = xReader.GetAttribute("NumDeciScan");
                        string maxThread = xReader.GetAttribute("MaxThread");
                        string autoArrange = xReader.GetAttribute("AutoArrange");
                        string clrModResidues = xReader.GetAttribute("clrModResidues");
                        string numDeciTable = xReader.GetAttribute("NumDeciTable");
                        string fontSize = xReader.GetAttribute("FontSize");
                        // Unlike the integer values, AutoArrange is assigned without a success
                        // check, taking whatever GetBooleanValue returns for the attribute text,
                        // including when the attribute is absent.
                        AutoArrange = MSUtils.GetBooleanValue(autoArrange);
                        int temp;
                        if (int.TryParse(clrResdiues, out temp))
                        {
                            ClrResidues = temp;
                        }
                        if (int.TryParse(numDeciScan, out temp))
                        {
                            NumDeciScan = temp;
                        }
                        if (int.TryParse(maxThread, out temp))
                        {
                            MaxThread = temp;
                        }
                        if (int.TryParse(clrModResidues, out temp))
                        {
                            ClrModResidues = temp;
                        }
                        if (int.TryParse(numDeciTable, out temp))
                        {
                            NumDeciTable = temp;
                        }
                        if (int.TryParse(fontSize, out temp))
                        {
                            FontSize = temp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backing fields for the properties; they start at 0 and false until a constructor or
        /// ParseXML assigns them.
        /// </summary>
        private int clrResidues_;
        private int numDeciScan_;
        private bool autoArrange_;
        private int clrModResidues_;
        private int numDeciTable_;
        private int fontSize_;
        private int maxThread_;
        #endregion Members
    }
}
