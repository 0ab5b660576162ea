/*
 * Holds de novo sequencing parameters (an ms_denovo_params) and moves them between three forms:
 * the default settings, an XML element tree, and a copy. The default constructor fills Parameters
 * field by field from PurifierSettings, and reads modifications from a 'name,fixed;name,variable'
 * text. The copy constructor writes the source out with ToXML into a fresh document, saves that
 * document as text, and has ParseXML hand the text to Parameters.Initialise, so the copy gets its
 * own parameter object. ToXML writes a denovotagTab element holding a SearchOptions element, whose
 * Modifications child lists the fixed mods and then the variable ones.
 */
using System;
using System.IO;
using System.Xml;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.msparser;
using PurifierApiExtensionMethods;


namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// De Novo tab preferences.
    /// </summary>
    public class DenovoTagPreferences
    {
        #region Public Properties
        /// <summary>
        /// Parameters of the denovo.
        /// </summary>
        public ms_denovo_params Parameters { get; set; }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public DenovoTagPreferences()
        {
            // A fresh parameter object built from empty text; the default settings below overwrite
            // its fields.
            this.Parameters = new ms_denovo_params("");

            PurifierSettings settings = PurifierSettings.GetDefaultSettings();
            // Each TryGet call writes straight into a parameter field through out, and by the
            // rules of out the field is assigned whether or not the setting exists.
            settings.TryGetBoolValue(PurifierSettings.SettingsNames_e.DeNovoMissOnePeak, out this.Parameters.missOnePeak_);
            settings.TryGetIntValue(PurifierSettings.SettingsNames_e.DeNovoSolutions, out this.Parameters.denovoSolutions_);
            settings.TryGetBoolValue(PurifierSettings.SettingsNames_e.DeNovoShowComplement, out this.Parameters.showComplement_);

            // The field is an enum, so the value is read into a local int first; the field is cast
            // and assigned only when the setting is found, and otherwise keeps the constructor's
            // value.
            int EnzymeType;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.DeNovoEnzymeType, out EnzymeType))
                this.Parameters.enzymeType_ = (ms_denovo_params.EnzymeType_e)EnzymeType;

            settings.TryGetBoolValue(PurifierSettings.SettingsNames_e.DeNovoErrTolTag, out this.Parameters.errorTolTag_);
            settings.TryGetIntValue(PurifierSettings.SettingsNames_e.DeNovoClrSuggested, out this.Parameters.clrSuggestSeq_);
            settings.TryGetStringValue(PurifierSettings.SettingsNames_e.DeNovoTolU, out this.Parameters.tolu_);
            settings.TryGetStringValue(PurifierSettings.SettingsNames_e.DeNovoITolU, out this.Parameters.itolu_);
            settings.TryGetDoubleValue(PurifierSettings.SettingsNames_e.DeNovoTol, out this.Parameters.tol_);
            settings.TryGetDoubleValue(PurifierSettings.SettingsNames_e.DeNovoITol, out this.Parameters.itol_);
            settings.TryGetIntValue(PurifierSettings.SettingsNames_e.DeNovoMissed, out this.Parameters.pfa_);
            settings.TryGetStringValue(PurifierSettings.SettingsNames_e.DeNovoEnzyme, out this.Parameters.enzyme_);
            settings.TryGetStringValue(PurifierSettings.SettingsNames_e.DeNovoInstrument, out this.Parameters.instrument_);

            string mods;
            if (settings.TryGetStringValue(PurifierSettings.SettingsNames_e.DeNovoModifications, out mods))
            {
                // A setting that is present but blank is handled like a missing one: the existing
                // modifications are cleared.
                if (!string.IsNullOrWhiteSpace(mods))
                {
                    try
                    {
                        // format of mods string is 'name,fixed;name,variable' 
                        string[] modsArray = mods.Split(';');
                        // For "A,1;B,0" the parts are "A,1" and "B,0"; item 0 is the name and item
                        // 1 gives the flag passed as AddModification's first argument.
                        foreach (var modParam in modsArray)
                        {
                            // A part without a comma, including the empty part after a trailing
                            // ';', has no item 1 and throws here; modifications added from earlier
                            // parts stay in place.
                            string[] tempModsParam = modParam.Split(',');
                            this.Parameters.modifications_.AddModification(MSUtils.GetBooleanValue(tempModsParam[1]), tempModsParam[0]);
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is only logged, with the code of its converted form, so a
                        // malformed setting never stops construction.
                        PurifierApiInternalException pe = e.ToPurifierException();
                        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.L_minimal, ms_loggingmonitor.Source_e.S_ui_events, (int)pe.ErrorCode, string.Format("Format of default DeNovo modifications string '{0}' is invalid.", mods));
                    }
                }
                else
                {
                    if (this.Parameters.modifications_ != null)
                        this.Parameters.modifications_.Clear();
                }
            }
            else
            {
                if (this.Parameters.modifications_ != null)
                    this.Parameters.modifications_.Clear();
            }

        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="source">The object to copy</param>
        public DenovoTagPreferences(DenovoTagPreferences source)
        {
            // With a null source, this object's own freshly built parameters are serialized, so
            // the result matches a parameter object built from empty text.
            this.Parameters = new ms_denovo_params("");
            XmlDocument doc = new XmlDocument();
            // The declaration goes in first; ToXML is then called without a parent element, so
            // denovotagTab becomes the document's root.
            XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(docNode);

            (source ?? this).ToXML(doc);
            using (StringWriter sr = new StringWriter())
            {
                doc.Save(sr);
                // The whole saved text, declaration included, is handed to Parameters.Initialise.
                this.ParseXML(sr.GetStringBuilder().ToString());
            }            
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Save the DeNovo parameter to provided xml doc.
        /// </summary>
        /// <param name="doc">The xml doc.</param>
        internal void ToXML(XmlDocument doc, XmlElement preferences = null)
        {
            // denovotag parent node
            XmlElement denovo_node = doc.CreateElement("denovotagTab", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            // Booleans are written as "1" or "0" by ToOneOrZero.
            denovo_node.SetAttribute("MissOnePeak", Parameters.GetMISSONEPEAK().ToOneOrZero());
            denovo_node.SetAttribute("DenovoSolutions", Parameters.GetMAXSOLUTIONS() + "");
            denovo_node.SetAttribute("ShowComplement", Parameters.GetSHOWCOMPLEMENT().ToOneOrZero());
            denovo_node.SetAttribute("EnzymeType", ((int)Parameters.GetENZYMETYPE()) + "");
            denovo_node.SetAttribute("ErrorTag", Parameters.GetERRORTOLERANTTAG().ToOneOrZero());
            denovo_node.SetAttribute("clrSuggestSeq", Parameters.GetCLRSUGGESTSEQ() + "");
            denovo_node.SetAttribute("UseJCode", Parameters.IsUseJCode.ToOneOrZero());
            denovo_node.SetAttribute("UseOCode", Parameters.IsUseOCode.ToOneOrZero());
            denovo_node.SetAttribute("UseUCode", Parameters.IsUseUCode.ToOneOrZero());

            // An XmlDocument holds only one root element, so writing without a parent needs a
            // document that has none yet, as the copy constructor's does.
            if (preferences != null)
                preferences.AppendChild(denovo_node);
            else
                doc.AppendChild(denovo_node);

            XmlElement rover_so_node = doc.CreateElement("SearchOptions", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            rover_so_node.SetAttribute("PepUnit", Parameters.GetTOLU());
            // These SearchOptions attributes are written as constants and do not depend on
            // Parameters.
            rover_so_node.SetAttribute("ErrorTolerant", "0");
            rover_so_node.SetAttribute("FragUnit", Parameters.GetITOLU());
            rover_so_node.SetAttribute("PepIsotopeError", "0");
            rover_so_node.SetAttribute("Database", "");
            // Both tolerances are written through ToBase64 rather than as decimal text.
            rover_so_node.SetAttribute("PepTol", Parameters.GetTOL().ToBase64());
            rover_so_node.SetAttribute("Decoy", "0");
            rover_so_node.SetAttribute("FragTol", Parameters.GetITOL().ToBase64());
            rover_so_node.SetAttribute("Missed", Parameters.GetPFA() + "");
            rover_so_node.SetAttribute("Enzyme", Parameters.GetCLE());
            rover_so_node.SetAttribute("Quantitation", "None");
            rover_so_node.SetAttribute("Instrument", Parameters.GetINSTRUMENT());

            denovo_node.AppendChild(rover_so_node);

            XmlElement dtag_mods = doc.CreateElement("Modifications", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            dtag_mods.SetAttribute("ICAT", "0");
            rover_so_node.AppendChild(dtag_mods);

            if (Parameters.GetNUMFIXEDMODS() > 0)
            {
                // Modification indices start at 1: with two fixed mods the names come from
                // GetFixedModsName(1) and GetFixedModsName(2).
                for (int index = Parameters.GetNUMFIXEDMODS(), i = 1; i <= index; i++)
                {
                    XmlElement dtagmod = doc.CreateElement("Mod", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
                    dtagmod.SetAttribute("Name", Parameters.GetFixedModsName(i));
                    dtagmod.SetAttribute("type", "fix");
                    dtag_mods.AppendChild(dtagmod);
                }
            }
            if (Parameters.GetNUMVARMODS() > 0)
            {
                // Variable mods follow the fixed ones in the same Modifications element, told
                // apart by their type attribute, "fix" or "var".
                for (int index = Parameters.GetNUMVARMODS(), i = 1; i <= index; i++)
                {
                    XmlElement dtagmod = doc.CreateElement("Mod", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
                    dtagmod.SetAttribute("Name", Parameters.GetVarModsName(i));
                    dtagmod.SetAttribute("type", "var");
                    dtag_mods.AppendChild(dtagmod);
                }
            }

            rover_so_node.AppendChild(dtag_mods);
        }

        /// <summary>
        /// Parse a string that contains xml and use that to create a DenovoTagPreferences object
        /// </summary>
        /// <param name="xml">The XML string</param>
        internal void ParseXML(string xml)
        {
            // Null or blank text leaves Parameters unchanged.
            if (!string.IsNullOrWhiteSpace(xml))
            {
                Parameters.Initialise(xml);
            }
        }
        #endregion
    }
}
