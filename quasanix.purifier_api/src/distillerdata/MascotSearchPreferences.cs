/*
 * Gathers search settings: a report-size value plus nested SearchOptions and MascotImportOptions
 * objects. The constructor fills them from the program's default settings, and ToSubmitOptions
 * flattens them into name/value pairs keyed by SearchMimeNames_e member names. ToXML and ParseXML
 * write and read a "mascotSearchTab" element whose inner content the two nested objects handle
 * themselves. Unlike the other preference classes, this one raises no change notifications.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
    public class MascotSearchPreferences
    {
        private const string PurifierXmlNamespace_s = "http://schemas.example/xmlns/schema/distiller_preferences_1";

        public string ReportTop { get; set; }

        public SearchOptions SearchOptions { get; set; }

        public MascotImportOptions ImportOptions { get; set; }

        /// <summary>
        /// The nested objects are created first because the default settings are written into them.
        /// Modifications and ion series are added only when their settings exist, and numeric
        /// values only when their settings are found; string and flag values are taken as returned.
        /// </summary>
        public MascotSearchPreferences()
        {
            SearchOptions = new SearchOptions();
            ImportOptions = new MascotImportOptions();

            PurifierSettings purifierSettings = PurifierSettings.GetDefaultSettings();

            ReportTop = purifierSettings.GetStringValue(PurifierSettings.SettingsNames_e.MascotSrchTab_ReportTop);
            string tempS;
            if (purifierSettings.TryGetStringValue(PurifierSettings.SettingsNames_e.MascotSrchTab_Modifications, out tempS))
            {
                SearchOptions.AddModifications(tempS);
            }
            if (purifierSettings.TryGetStringValue(PurifierSettings.SettingsNames_e.MascotSrchTab_IonSeries, out tempS))
            {
                SearchOptions.AddIonsSeries(tempS);
            }
            SearchOptions.TolU = purifierSettings.GetStringValue(PurifierSettings.SettingsNames_e.MascotSrchTab_TOLU);
            SearchOptions.ITolU = purifierSettings.GetStringValue(PurifierSettings.SettingsNames_e.MascotSrchTab_ITOLU);
            SearchOptions.Taxonomy = purifierSettings.GetStringValue(PurifierSettings.SettingsNames_e.MascotSrchTab_Taxonomy);
            SearchOptions.Database = purifierSettings.GetStringValue(PurifierSettings.SettingsNames_e.MascotSrchTab_Database);
            SearchOptions.Enzyme = purifierSettings.GetStringValue(PurifierSettings.SettingsNames_e.MascotSrchTab_Enzyme);
            SearchOptions.Instrument = purifierSettings.GetStringValue(PurifierSettings.SettingsNames_e.MascotSrchTab_Instrument);
            SearchOptions.Quantitation = purifierSettings.GetStringValue(PurifierSettings.SettingsNames_e.MascotSrchTab_Quantitation);
            SearchOptions.ErrorTolerant = purifierSettings.GetBoolValue(PurifierSettings.SettingsNames_e.MascotSrchTab_ErrTol);
            SearchOptions.Decoy = purifierSettings.GetBoolValue(PurifierSettings.SettingsNames_e.MascotSrchTab_Decoy);
            int tempI;
            if (purifierSettings.TryGetIntValue(PurifierSettings.SettingsNames_e.MascotSrchTab_PFA, out tempI))
            {
                SearchOptions.Missed = tempI;
            }
            if (purifierSettings.TryGetIntValue(PurifierSettings.SettingsNames_e.MascotSrchTab_PepIsotopeError, out tempI))
            {
                SearchOptions.PepIsotopeError = tempI;
            }

            double tempD;
            if (purifierSettings.TryGetDoubleValue(PurifierSettings.SettingsNames_e.MascotSrchTab_TOL, out tempD))
            {
                SearchOptions.Tol = tempD;
            }
            if (purifierSettings.TryGetDoubleValue(PurifierSettings.SettingsNames_e.MascotSrchTab_ITOL, out tempD))
            {
                SearchOptions.ITol = tempD;
            }
            if (purifierSettings.TryGetDoubleValue(PurifierSettings.SettingsNames_e.MascotSrchTab_ProtMass, out tempD))
            {
                SearchOptions.ProtMass = tempD;
            }
        }

        /// <summary>
        /// Each key is the enum member name given by ToString, such as "REPORT" for
        /// SearchMimeNames_e.REPORT. A new dictionary is built on every call, so edits to it do not
        /// flow back into these preferences.
        /// </summary>
        public Dictionary<string, string> ToSubmitOptions()
        {
            Dictionary<string, string> submitOptions = new Dictionary<string, string>();
            // A null or blank ReportTop, or "auto" in any letter case, is sent as "Auto"; anything
            // else is sent as stored.
            if (ReportTop.IsNullOrWhiteSpace() || ReportTop.EqualsIgnoreCase("auto"))
            {
                submitOptions[SearchMimeNames_e.REPORT.ToString()] = "Auto";
            }
            else
            {
                submitOptions[SearchMimeNames_e.REPORT.ToString()] = ReportTop;
            }
            submitOptions[SearchMimeNames_e.DB.ToString()] = SearchOptions.Database;
            submitOptions[SearchMimeNames_e.CLE.ToString()] = SearchOptions.Enzyme;
            submitOptions[SearchMimeNames_e.DECOY.ToString()] = SearchOptions.Decoy.ToOneOrZero();
            submitOptions[SearchMimeNames_e.ERRORTOLERANT.ToString()] = SearchOptions.ErrorTolerant.ToOneOrZero();
            // Format and format version are fixed values, independent of any setting.
            submitOptions[SearchMimeNames_e.FORMAT.ToString()] = "Mascot generic";
            submitOptions[SearchMimeNames_e.FORMVER.ToString()] = "1.01";
            submitOptions[SearchMimeNames_e.INSTRUMENT.ToString()] = SearchOptions.Instrument;

            StringBuilder fixedMods = new StringBuilder();
            StringBuilder varMods = new StringBuilder();

            // Each modification is a pair of a name and a fixed flag: true goes to the fixed list
            // and false to the variable list. Names are quoted and comma-separated. For example,
            // fixed "A" with variable "B" and "C" gives MODS "\"A\"" and IT_MODS "\"B\",\"C\"".
            foreach (var modification in SearchOptions.Modifications)
            {
                StringBuilder appendTo;
                if (modification.Item2)
                {
                    appendTo = fixedMods;
                }
                else
                {
                    appendTo = varMods;
                }
                // A comma is added only before the second and later names of the same list, so
                // neither list starts with a comma.
                if (appendTo.Length > 0)
                {
                    appendTo.Append(",");
                }
                appendTo.AppendFormat("\"{0}\"", modification.Item1);
            }
            // A key is added only when its list is non-empty, so with no fixed modifications MODS
            // is absent from the dictionary rather than present with an empty value.
            if (fixedMods.Length > 0)
            {
                submitOptions[SearchMimeNames_e.MODS.ToString()] = fixedMods.ToString();
            }
            if (varMods.Length > 0)
            {
                submitOptions[SearchMimeNames_e.IT_MODS.ToString()] = varMods.ToString();
            }
            // Tolerances use ToString with the invariant culture, so the decimal separator is
            // always a point whatever the machine's locale.
            submitOptions[SearchMimeNames_e.ITOL.ToString()] = SearchOptions.ITol.ToString(CultureInfo.InvariantCulture);
            submitOptions[SearchMimeNames_e.ITOLU.ToString()] = SearchOptions.ITolU;
            submitOptions[SearchMimeNames_e.PEP_ISOTOPE_ERROR.ToString()] = SearchOptions.PepIsotopeError.ToString();
            submitOptions[SearchMimeNames_e.PFA.ToString()] = SearchOptions.Missed.ToString();
            submitOptions[SearchMimeNames_e.QUANTITATION.ToString()] = SearchOptions.Quantitation;
            submitOptions[SearchMimeNames_e.TAXONOMY.ToString()] = SearchOptions.Taxonomy;
            submitOptions[SearchMimeNames_e.TOL.ToString()] = SearchOptions.Tol.ToString(CultureInfo.InvariantCulture);
            submitOptions[SearchMimeNames_e.TOLU.ToString()] = SearchOptions.TolU;

            // A null or blank crosslinking value is sent as an empty string, so this key is always
            // present.
            submitOptions[SearchMimeNames_e.CROSSLINKING.ToString()] = (SearchOptions.Crosslinking.IsNullOrWhiteSpace()) ? string.Empty : SearchOptions.Crosslinking;

            return submitOptions;
        }

        /// <summary>
        /// The new element goes under the given parent, and both nested objects then write their
        /// own children into it. SearchOptions receives the namespace explicitly; ImportOptions
        /// does not.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement preferences)
        {
            XmlElement msPrefs = doc.CreateElement("mascotSearchTab", PurifierXmlNamespace_s);
            msPrefs.SetAttribute("ReportTop", ReportTop);
            preferences.AppendChild(msPrefs);
            SearchOptions.ToXML(doc, msPrefs, PurifierXmlNamespace_s);
            ImportOptions.ToXML(doc, msPrefs);
        }

        /// <summary>
        /// ReportTop is read before ReadOuterXml because that call moves the reader past the
        /// element. The whole element text is then handed to both nested objects to pick out their
        /// own parts. An absent ReportTop attribute sets null, which ToSubmitOptions sends as
        /// "Auto".
        /// </summary>
        internal void ParseXML(string xml)
        {
            if (!string.IsNullOrWhiteSpace(xml))
            {
                using (XmlReader xReader = XmlReader.Create(new System.IO.StringReader(xml)))
                {
                    if (xReader.ReadToFollowing("mascotSearchTab"))
                    {
                        this.ReportTop = xReader.GetAttribute("ReportTop");
                        string mSrchPref = xReader.ReadOuterXml();
                        this.SearchOptions.ParseXML(mSrchPref);
                        this.ImportOptions.ParseXML(mSrchPref);
                    }
                }
            }
        }

    }
}
