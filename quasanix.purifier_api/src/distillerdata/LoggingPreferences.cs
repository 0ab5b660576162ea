/*
 * Holds logging preferences: on/off switches, a general log-level value, and four per-component
 * levels that follow the general value until each is given its own. The default constructor loads
 * defaults, falling back to the default logging monitor's mask for the general level. The copy
 * constructor and ParseXML both assign the general level before the per-component ones, which
 * decides whether each component ends up following it or holding its own value. ToXML writes
 * effective values, and every setter notifies only on change.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using quasanix.purifier_api.internalclasses;
using quasanix.msparser;
using PurifierApiExtensionMethods;
namespace quasanix.purifier_api.distillerdata
{
    public class LoggingPreferences : INotifyPropertyChanged
    {
        private const string PurifierXmlNamespace_s = "http://schemas.example/xmlns/schema/distiller_preferences_1";

        #region properties


        public bool Logging
        {
            get
            {
                return logging_;
            }

            set
            {
                if (logging_ != value)
                {
                    logging_ = value;
                    RaisePropertyChanged("Logging");
                }
            }
        }

        /// <summary>
        /// Changing this raises only "LogLevels", even though every unset component level below
        /// then reports the new value too.
        /// </summary>
        public int LogLevels
        {
            get
            {
                return logLevels_;
            }

            set
            {
                if (logLevels_ != value)
                {
                    logLevels_ = value;
                    RaisePropertyChanged("LogLevels");
                }
            }
        }


        /// <summary>
        /// An unset component level reports LogLevels. The setter compares against that effective
        /// value, so assigning a number equal to it stores nothing. With LogLevels 5 and this level
        /// unset, setting 5 keeps it unset, and it reports 7 once LogLevels becomes 7. Setting 3
        /// instead stores 3, and it no longer follows. No property path returns it to unset.
        /// </summary>
        public int DistillerLogLevels
        {
            get
            {
                if (distillerLogLevels_.HasValue)
                {
                    return distillerLogLevels_.Value;
                }
                return LogLevels;
            }

            set
            {
                if (DistillerLogLevels != value)
                {
                    distillerLogLevels_ = value;
                    RaisePropertyChanged("DistillerLogLevels");
                }
            }
        }

        /// <summary>
        /// This and the next two levels use the same fallback to LogLevels and the same setter rule
        /// as DistillerLogLevels, each with its own nullable field.
        /// </summary>
        public int MDROLogLevels
        {
            get
            {
                if (mdroLogLevels_.HasValue)
                {
                    return mdroLogLevels_.Value;
                }
                return LogLevels;
            }

            set
            {
                if (MDROLogLevels != value)
                {
                    mdroLogLevels_ = value;
                    RaisePropertyChanged("MDROLogLevels");
                }
            }
        }

        public int MSParserLogLevels
        {
            get
            {
                if (parserLogLevels_.HasValue)
                {
                    return parserLogLevels_.Value;
                }
                return LogLevels;
            }

            set
            {
                if (MSParserLogLevels != value)
                {
                    parserLogLevels_ = value;
                    RaisePropertyChanged("MSParserLogLevels");
                }
            }
        }

        public int MSQuantLibLogLevels
        {
            get
            {
                if (quantlibLogLevels_.HasValue)
                {
                    return quantlibLogLevels_.Value;
                }
                return LogLevels;
            }

            set
            {
                if (MSQuantLibLogLevels != value)
                {
                    quantlibLogLevels_ = value;
                    RaisePropertyChanged("MSQuantLibLogLevels");
                }
            }
        }

        public bool DeleteLogFile
        {
            get
            {
                return delete_;
            }

            set
            {
                if (delete_ != value)
                {
                    delete_ = value;
                    RaisePropertyChanged("DeleteLogFile");
                }
            }
        }

        public bool DisplayLogPane
        {
            get
            {
                return displayPane_;
            }

            set
            {
                if (displayPane_ != value)
                {
                    displayPane_ = value;
                    RaisePropertyChanged("DisplayLogPane");
                }
            }
        }

        public bool LogToFile
        {
            get
            {
                return logToFile_;
            }

            set
            {
                if (logToFile_ != value)
                {
                    logToFile_ = value;
                    RaisePropertyChanged("LogToFile");
                }
            }
        }

        #endregion properties

        /// <summary>
        /// Each switch is assigned only when its default setting is found; otherwise it stays
        /// false. The four component levels are left unset, so they follow LogLevels from the
        /// start.
        /// </summary>
        public LoggingPreferences()
        {
            PurifierSettings pSettings = PurifierSettings.GetDefaultSettings();
            bool temp;
            if (pSettings.TryGetBoolValue(PurifierSettings.SettingsNames_e.Logging, out temp))
            {
                Logging = temp;
            }
            if (pSettings.TryGetBoolValue(PurifierSettings.SettingsNames_e.DeleteLogFile, out temp))
            {
                DeleteLogFile = temp;
            }
            if (pSettings.TryGetBoolValue(PurifierSettings.SettingsNames_e.DisplayLogPane, out temp))
            {
                DisplayLogPane = temp;
            }
            if (pSettings.TryGetBoolValue(PurifierSettings.SettingsNames_e.LogToFile, out temp))
            {
                LogToFile = temp;
            }
            int tempI;
            if (pSettings.TryGetIntValue(PurifierSettings.SettingsNames_e.LogLevels, out tempI))
            {
                LogLevels = tempI;
            }
            else
            {
                // When no default log level is configured, the mask currently held by the default
                // logging monitor is used instead, so LogLevels is assigned on both paths.
                LogLevels = ms_loggingmonitor.getDefaultMonitor().getLogMask();
            }
        }

        /// <summary>
        /// LogLevels is copied before the component levels, and the setter rule then applies. A
        /// source component equal to the source's LogLevels, whether inherited or set explicitly,
        /// compares equal and stays unset in the copy, following the copy's LogLevels afterwards.
        /// For example, source LogLevels 4 with DistillerLogLevels explicitly 4 gives a copy whose
        /// Distiller level is unset.
        /// </summary>
        public LoggingPreferences(LoggingPreferences source)
        {
            Logging = source.Logging;
            LogLevels = source.LogLevels;
            DeleteLogFile = source.DeleteLogFile;
            DisplayLogPane = source.DisplayLogPane;
            LogToFile = source.LogToFile;
            DistillerLogLevels = source.DistillerLogLevels;
            MDROLogLevels = source.MDROLogLevels;
            MSParserLogLevels = source.MSParserLogLevels;
            MSQuantLibLogLevels = source.MSQuantLibLogLevels;
        }

        /// <summary>
        /// Component levels are written as their effective values, so an unset one is saved as the
        /// LogLevels number. Parsing that element back reproduces the same reported levels.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement preferences)
        {
            XmlElement lPref = doc.CreateElement("loggingTab", PurifierXmlNamespace_s);
            lPref.SetAttribute("Logging", Logging.ToOneOrZero());
            lPref.SetAttribute("LogLevels", LogLevels.ToString());
            lPref.SetAttribute("DeleteLogFile", DeleteLogFile.ToOneOrZero());
            lPref.SetAttribute("DisplayLogPane", DisplayLogPane.ToOneOrZero());
            lPref.SetAttribute("LogToFile", LogToFile.ToOneOrZero());
            lPref.SetAttribute("DistillerLogLevels", DistillerLogLevels.ToString());
            lPref.SetAttribute("MDROLogLevels", MDROLogLevels.ToString());
            lPref.SetAttribute("MSParserLogLevels", MSParserLogLevels.ToString());
            lPref.SetAttribute("MSQuantLibLogLevels", MSQuantLibLogLevels.ToString());
            preferences.AppendChild(lPref);
        }

        /// <summary>
        /// Null or whitespace input, or text with no "loggingTab" element, changes nothing.
        /// </summary>
        internal void ParseXML(string xml)
        {
            if (!string.IsNullOrWhiteSpace(xml))
                using (XmlReader xReader = XmlReader.Create(new StringReader(xml)))
                {
                    if (xReader.ReadToFollowing("loggingTab"))
                    {
                        // The four switches are assigned unconditionally from GetBooleanValue. The
                        // numeric levels below change only when their attribute is present and
                        // parses as an integer.
                        Logging = MSUtils.GetBooleanValue(xReader.GetAttribute("Logging"));
                        DeleteLogFile = MSUtils.GetBooleanValue(xReader.GetAttribute("DeleteLogFile"));
                        DisplayLogPane = MSUtils.GetBooleanValue(xReader.GetAttribute("DisplayLogPane"));
                        LogToFile = MSUtils.GetBooleanValue(xReader.GetAttribute("LogToFile"));
                        int temp;
                        if (Int32.TryParse(xReader.GetAttribute("LogLevels"), out temp))
                        {
                            LogLevels = temp;
                        }
                        string distillerLogLevels = xReader.GetAttribute("DistillerLogLevels");
                        string mdroLogLevels = xReader.GetAttribute("MDROLogLevels");
                        string parserLogLevels = xReader.GetAttribute("MSParserLogLevels");
                        string quantlibLogLevels = xReader.GetAttribute("MSQuantLibLogLevels");
                        // LogLevels is parsed above these, so each comparison uses the new general
                        // level. On an object whose component levels are unset, a saved component
                        // equal to the saved LogLevels stays unset and keeps following it.
                        if (int.TryParse(distillerLogLevels, out temp))
                        {
                            DistillerLogLevels = temp;
                        }
                        if (int.TryParse(mdroLogLevels, out temp))
                        {
                            MDROLogLevels = temp;
                        }
                        if (int.TryParse(parserLogLevels, out temp))
                        {
                            MSParserLogLevels = temp;
                        }
                        if (int.TryParse(quantlibLogLevels, out temp))
                        {
                            MSQuantLibLogLevels = temp;
                        }
                    }
                }
        }


        #region property changed

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged([CallerMemberName] string property = "")
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion property changed

        #region members
        private int logLevels_;
        private bool logging_;
        private bool delete_;
        private bool displayPane_;
        private bool logToFile_;
        /// <summary>
        /// Null means the component has no level of its own and reports logLevels_ instead.
        /// </summary>
        private int? distillerLogLevels_;
        private int? mdroLogLevels_;
        private int? parserLogLevels_;
        private int? quantlibLogLevels_;
        #endregion members
    }
}
