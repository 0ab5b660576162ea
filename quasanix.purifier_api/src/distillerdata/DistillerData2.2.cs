using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.msparser;
using quasanix.msquantlib;
using PurifierApiExtensionMethods;
using DataTable = System.Data.DataTable;


namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Used to persist a range of scans that were processed from a file.
    /// </summary>
    public struct ProcessedScanRange
    {
        #region Public Properties
        /// <value>The minimum number of the scan in the range.</value>
        /// <remarks>Will default to -1 if an invalid value is assigned</remarks>
        public int MinScanNumber { get; internal set; }

        /// <value>The maximum number of the scan in the range.</value>
        /// <remarks>Will default to -1 if an invalid value is assigned</remarks>
        public int MaxScanNumber { get; internal set; }
        #endregion

        #region Public Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="minScan">Minimum scan</param>
        /// <param name="maxScan">maximum scan</param>
        public ProcessedScanRange(int minScan, int maxScan)
        {
            // Any value below -1 is clamped to -1, so -1 is the single marker for an unset or
            // invalid scan; for example (-5, 20) is stored as (-1, 20).
            this.MinScanNumber = (minScan >= -1 ? minScan : -1);
            this.MaxScanNumber = (maxScan >= -1 ? maxScan : -1);
        }
        #endregion 
    } // struct ProcessedScanRange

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
            this.Parameters = new ms_denovo_params("");

            PurifierSettings settings = PurifierSettings.GetDefaultSettings();
            // Each TryGet writes straight into the parameter field; the settings call decides what
            // is left there when the key is absent.
            settings.TryGetBoolValue(PurifierSettings.SettingsNames_e.DeNovoMissOnePeak, out this.Parameters.missOnePeak_);
            settings.TryGetIntValue(PurifierSettings.SettingsNames_e.DeNovoSolutions, out this.Parameters.denovoSolutions_);
            settings.TryGetBoolValue(PurifierSettings.SettingsNames_e.DeNovoShowComplement, out this.Parameters.showComplement_);

            // The stored value is an int and is cast straight to the enum; a number outside the
            // enum's defined values is kept as is, not rejected.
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
                if (!string.IsNullOrWhiteSpace(mods))
                {
                    // One malformed modification string must not stop the preferences from
                    // loading, so the error is logged and the remaining defaults stand.
                    try
                    {
                        // format of mods string is 'name,fixed;name,variable' 
                        string[] modsArray = mods.Split(';');
                        foreach (var modParam in modsArray)
                        {
                            string[] tempModsParam = modParam.Split(',');
                            // Each entry must hold a comma; an entry without one throws
                            // IndexOutOfRange, which the catch below turns into a log message.
                            // Entries added before the bad one are kept.
                            this.Parameters.modifications_.AddModification(MSUtils.GetBooleanValue(tempModsParam[1]), tempModsParam[0]);
                        }
                    }
                    catch (Exception e)
                    {
                        PurifierApiInternalException pe = e.ToPurifierException();
                        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.L_minimal, ms_loggingmonitor.Source_e.S_ui_events, (int)pe.ErrorCode, string.Format("Format of default DeNovo modifications string '{0}' is invalid.", mods));
                    }
                }
                else
                {
                    // An empty or missing stored modification string means no default
                    // modifications, so any modifications the parameters started with are removed.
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
            this.Parameters = new ms_denovo_params("");
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(docNode);

            (source ?? this).ToXML(doc);
            // Copying goes through an XML round trip so the new object shares no references with
            // the source; anything ToXML does not write is not copied.
            using (StringWriter sr = new StringWriter())
            {
                doc.Save(sr);
                // Saving to a StringWriter declares UTF-16 in the output, which the parser accepts
                // because it reads from a string rather than bytes.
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
            denovo_node.SetAttribute("MissOnePeak", Parameters.GetMISSONEPEAK().ToOneOrZero());
            denovo_node.SetAttribute("DenovoSolutions", Parameters.GetMAXSOLUTIONS() + "");
            denovo_node.SetAttribute("ShowComplement", Parameters.GetSHOWCOMPLEMENT().ToOneOrZero());
            denovo_node.SetAttribute("EnzymeType", ((int)Parameters.GetENZYMETYPE()) + "");
            denovo_node.SetAttribute("ErrorTag", Parameters.GetERRORTOLERANTTAG().ToOneOrZero());
            denovo_node.SetAttribute("clrSuggestSeq", Parameters.GetCLRSUGGESTSEQ() + "");
            denovo_node.SetAttribute("UseJCode", Parameters.IsUseJCode.ToOneOrZero());
            denovo_node.SetAttribute("UseOCode", Parameters.IsUseOCode.ToOneOrZero());
            denovo_node.SetAttribute("UseUCode", Parameters.IsUseUCode.ToOneOrZero());

            // With no preferences element the tab becomes the document root, which only works on a
            // document that has no root element yet.
            if (preferences != null)
                preferences.AppendChild(denovo_node);
            else
                doc.AppendChild(denovo_node);

            XmlElement rover_so_node = doc.CreateElement("SearchOptions", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            rover_so_node.SetAttribute("PepUnit", Parameters.GetTOLU());
            // The fixed values here fill the shared search options layout; de novo has no
            // database, decoy or quantitation settings of its own.
            rover_so_node.SetAttribute("ErrorTolerant", "0");
            rover_so_node.SetAttribute("FragUnit", Parameters.GetITOLU());
            rover_so_node.SetAttribute("PepIsotopeError", "0");
            rover_so_node.SetAttribute("Database", "");
            // The tolerances are written as Base64 text rather than decimal, so readers of this
            // node must decode them the same way.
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
                // Modification indices start at 1, so the loop runs 1 to the count inclusive; with
                // a count of 3 it asks for names 1, 2 and 3.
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
                for (int index = Parameters.GetNUMVARMODS(), i = 1; i <= index; i++)
                {
                    XmlElement dtagmod = doc.CreateElement("Mod", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
                    dtagmod.SetAttribute("Name", Parameters.GetVarModsName(i));
                    dtagmod.SetAttribute("type", "var");
                    dtag_mods.AppendChild(dtagmod);
                }
            }

            // The Modifications node was already appended at creation; appending the same node
            // again moves it to the end of SearchOptions, which is where it already is.
            rover_so_node.AppendChild(dtag_mods);
        }

        /// <summary>
        /// Parse a string that contains xml and use that to create a DenovoTagPreferences object
        /// </summary>
        /// <param name="xml">The XML string</param>
        internal void ParseXML(string xml)
        {
            if (!string.IsNullOrWhiteSpace(xml))
            {
                Parameters.Initialise(xml);
            }
        }
        #endregion
    }

    /// <summary>
    /// Class that holds data for the fragmentation tab
    /// </summary>
    public class FragmentationPreferences : INotifyPropertyChanged
    {
        #region Private Fields
        private int clrNTerm_;
        private int clrCTerm_;
        #endregion

        #region Public Properties

        /// <summary>
        /// Ions series and modification selected for the fragmentSearch component
        /// </summary>
        public SearchOptions FragmentationOptions { get; set; }

        /// <summary>
        /// Properties of the mass mark fragment drawing
        /// </summary>
        public MassMarkLayout MMLayout { get; set; }

        /// <summary>
        /// Tooltip to be displayed for the fragmentation panel
        /// </summary>
        public string Tooltip { get; set; }

        /// <summary>
        /// Color used for displaying the fragment N-terminal side of the sequence
        /// </summary>
        public int ClrNTerm
        {
            get { return clrNTerm_; }
            set
            {
                // The event fires only on a real change, so setting the same colour again does not
                // notify listeners.
                if (clrNTerm_ != value)
                {
                    clrNTerm_ = value;
                    RaisePropertyChanged("ClrNTerm");
                }
            }
        }

        /// <summary>
        /// Color used for displaying the fragment C-terminal side of the sequence
        /// </summary>
        public int ClrCTerm
        {
            get { return clrCTerm_; }
            set
            {
                if (clrCTerm_ != value)
                {
                    clrCTerm_ = value;
                    RaisePropertyChanged("ClrCTerm");
                }
            }
        }

        /// <summary>
        /// Allows the button to be labelled something else other than Fragment Search
        /// </summary>
        public string Label { get; set; }

        #endregion

        #region Public Constructors
        /// <summary>
        /// Parameterless default constructor
        /// </summary>
        public FragmentationPreferences()
        {
            FragmentationOptions = new SearchOptions();
            MMLayout = new MassMarkLayout();

            PurifierSettings settings = PurifierSettings.GetDefaultSettings();

            // Set fragtab rover properties
            this.Tooltip = settings.GetStringValue(PurifierSettings.SettingsNames_e.FragTabToolTip).URLUnescape();
            this.Label = settings.GetStringValue(PurifierSettings.SettingsNames_e.FragTabLabel).URLUnescape();

            // Stored values are applied only when they parse, so missing or invalid settings leave
            // the field at its built-in default.
            int tmpClrCTerm;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.FragTabClrCTerm, out tmpClrCTerm))
                this.ClrCTerm = tmpClrCTerm;

            int tmpClr;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.FragTabClrNTerm, out tmpClr))
                this.ClrNTerm = tmpClr;

            // Set FragmentOptions
            this.FragmentationOptions.ITolU = settings.GetStringValue(PurifierSettings.SettingsNames_e.FragTabITolU);
            double tmpItol;
            if (settings.TryGetDoubleValue(PurifierSettings.SettingsNames_e.FragTabITol, out tmpItol))
                this.FragmentationOptions.ITol = tmpItol;

            string tmpMods;
            if (settings.TryGetStringValue(PurifierSettings.SettingsNames_e.FragTabModifications, out tmpMods))
                this.FragmentationOptions.AddModifications(tmpMods);

            string tmpSeries;
            if (settings.TryGetStringValue(PurifierSettings.SettingsNames_e.FragTabIonsSeries, out tmpSeries))
                this.FragmentationOptions.AddIonsSeries(tmpSeries);

            // Set MMLayout
            int tmpOrientation;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.FragTabOrientation, out tmpOrientation))
                this.MMLayout.Orientation = tmpOrientation;

            int tmpBarHeight;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.FragTabBarHeight, out tmpBarHeight))
                this.MMLayout.BarHeight = tmpBarHeight;

            int tmpShapeHeight;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.FragTabShapeHeight, out tmpShapeHeight))
                this.MMLayout.ShapeHeight = tmpShapeHeight;

            int tmpShapeColour;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.FragTabShapeColour, out tmpShapeColour))
                this.MMLayout.ShapeColour = tmpShapeColour;

            int tmpBarHeightMode;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.FragTabBarHeightMode, out tmpBarHeightMode))
                this.MMLayout.BarHeightMode = tmpBarHeightMode;

            int tmpBarColour;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.FragTabBarColour, out tmpBarColour))
                this.MMLayout.BarColour = tmpBarColour;

            int tmpShape;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.FragTabShape, out tmpShape))
                this.MMLayout.Shape = tmpShape;

            int tmpBar;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.FragTabBar, out tmpBar))
                this.MMLayout.Bar = tmpBar;

            int tmpShapeHeightMode;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.FragTabShapeHeightMode, out tmpShapeHeightMode))
                this.MMLayout.ShapeHeightMode = tmpShapeHeightMode;
        }        
        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="source">The object to copy</param>
        public FragmentationPreferences(FragmentationPreferences source)
        {
            FragmentationOptions = new SearchOptions();
            MMLayout = new MassMarkLayout();

            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(docNode);

            // Unlike the de novo copy, a null source here throws a NullReferenceException.
            source.ToXML(doc);
            using (StringWriter sr = new StringWriter())
            {
                doc.Save(sr);
                this.ParseXML(sr.GetStringBuilder().ToString());
            }
        }
       
        #endregion

        #region Internal Methods
        /// <summary>
        /// Save the FragmentationPreferences properties to the xml document
        /// </summary>
        /// <param name="doc">The xml doc where we need to save to.</param>
        /// <param name="preferences">If this node is not null we save the values of 
        /// this object into it.  That is the values are not saved as a new node.</param>
        internal void ToXML(XmlDocument doc, XmlElement preferences = null)
        {
            XmlElement fragment_node = doc.CreateElement("fragmentTab", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");

            // Tooltip and Label are escaped on write and unescaped on read so that any character
            // survives as an attribute value.
            fragment_node.SetAttribute("Tooltip", Tooltip.RoverURLEscape());
            fragment_node.SetAttribute("clrNTerm", string.Concat((object)ClrNTerm));
            fragment_node.SetAttribute("clrCTerm", string.Concat((object)ClrCTerm));
            fragment_node.SetAttribute("Label", Label.RoverURLEscape());

            if (preferences != null)
                preferences.AppendChild(fragment_node);
            else
                doc.AppendChild(fragment_node);

            FragmentationOptions.ToXML(doc, fragment_node, "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            MMLayout.ToXML(doc, fragment_node, "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");

        }

        /// <summary>
        /// Parse a string that contains xml and use that to create a FragmentationPreferences object
        /// </summary>
        /// <param name="xml">The XML string</param>
        internal void ParseXML(string xml)
        {
            if (!string.IsNullOrWhiteSpace(xml))
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    // Only the first fragmentTab element is read; later ones in the same string
                    // are ignored.
                    if (reader.ReadToFollowing("fragmentTab"))
                    {
                        this.Tooltip = reader.GetAttribute("Tooltip");
                        // A missing attribute leaves Tooltip null rather than falling back to the
                        // stored default.
                        if (!this.Tooltip.IsNullOrWhiteSpace()) this.Tooltip = this.Tooltip.URLUnescape();

                        int tmpClrNTerm;
                        if (int.TryParse(reader.GetAttribute("clrNTerm"), out tmpClrNTerm))
                            this.ClrNTerm = tmpClrNTerm;

                        int tmpClrCTerm;
                        if (int.TryParse(reader.GetAttribute("clrCTerm"), out tmpClrCTerm))
                            this.ClrCTerm = tmpClrCTerm;
                        this.Label = reader.GetAttribute("Label");
                        if (!this.Label.IsNullOrWhiteSpace()) this.Label = this.Label.URLUnescape();

                        // ReadOuterXml must come after all the GetAttribute calls because it moves
                        // the reader past the element.
                        string node = reader.ReadOuterXml();
                        // Both children parse the same outer fragment, and each finds its own node
                        // inside it.
                        FragmentationOptions.ParseXML(node);
                        MMLayout.ParseXML(node);
                    }
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// PropertyChange event.
        /// Fires when one of the terminal colours changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

    /// <summary>
    /// Class that represents the disgest preferences.
    /// </summary>
    public class DigestPreferences
    {
        #region Public Properties
        /// <summary>
        /// Basic disgest search options
        /// </summary>
        public SearchOptions SearchOptions { get; set; }

        /// <summary>
        /// This property is actually a string representation of an array of values we use to
        /// look up a mz value in the DigestWorkspace
        /// To help us with the search that happens onClick of a cell we search to see
        /// if the value is 0 then ignore that column
        /// </summary>
        public string Charges { get; set; }

        /// <summary>
        /// Active digest peak color.
        /// </summary>
        public int ClrPeak { get; set; }

        /// <summary>
        /// Active peak line color.
        /// </summary>
        public int ClrLine { get; set; }

        #endregion
        #region Public Constructors
        /// <summary>
        /// Class contructor.
        /// </summary>
        public DigestPreferences()
        {
            SearchOptions = new SearchOptions();
            PurifierSettings settings = PurifierSettings.GetDefaultSettings();
            // Set store the search options parameters
            this.SearchOptions.Enzyme = settings.GetStringValue(PurifierSettings.SettingsNames_e.DigestTabEnzyme);
            this.SearchOptions.TolU = settings.GetStringValue(PurifierSettings.SettingsNames_e.DigestTabTolU);

            double tmpTol;
            if (settings.TryGetDoubleValue(PurifierSettings.SettingsNames_e.DigestTabTol, out tmpTol))
                this.SearchOptions.Tol = tmpTol;

            int tmpMissed;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.DigestTabPFA, out tmpMissed))
                this.SearchOptions.Missed = tmpMissed;

            string tmpMods;
            if (settings.TryGetStringValue(PurifierSettings.SettingsNames_e.DigestTabModifications, out tmpMods))
                this.SearchOptions.AddModifications(tmpMods);

            this.Charges = settings.GetStringValue(PurifierSettings.SettingsNames_e.DigestTabCharges);

            int tmpClrPeak;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.DigestTabClrPeak, out tmpClrPeak))
                this.ClrPeak = tmpClrPeak;

            int tmpClrLine;
            if (settings.TryGetIntValue(PurifierSettings.SettingsNames_e.DigestTabClrLine, out tmpClrLine))
                this.ClrLine = tmpClrLine;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="source"></param>
        public DigestPreferences(DigestPreferences source)
        {
            SearchOptions = new SearchOptions();

            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(docNode);

            source.ToXML(doc);
            using (StringWriter sr = new StringWriter())
            {
                doc.Save(sr);
                this.ParseXML(sr.GetStringBuilder().ToString());
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Save the DigestPreferences properties to the xml document
        /// </summary>
        /// <param name="doc">The xml doc where we need to save to.</param>
        /// <param name="preferences">If this node is not null we save the values of 
        /// this object into it.  That is the values are not saved as a new node.</param>
        internal void ToXML(XmlDocument doc, XmlElement preferences = null)
        {
            XmlElement digest_node = doc.CreateElement("digestTab", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            // The element is attached before its attributes are set; the order does not change the
            // output.
            if (preferences != null)
                preferences.AppendChild(digest_node);
            else
                doc.AppendChild(digest_node);

            digest_node.SetAttribute("Charge", Charges);
            digest_node.SetAttribute("clrLine", ClrLine + "");
            digest_node.SetAttribute("clrPeak", ClrPeak + "");

            SearchOptions.ToXML(doc, digest_node, "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
        }

        /// <summary>
        /// Parse a string that contains xml and use that to create a DigestPreferences object
        /// </summary>
        /// <param name="xml">The XML string</param>
        internal void ParseXML(string xml)
        {
            if (!string.IsNullOrWhiteSpace(xml))
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    if (reader.ReadToFollowing("digestTab"))
                    {
                        // A missing Charge attribute sets Charges to null, which ToXML then leaves
                        // out the next time it writes.
                        this.Charges = reader.GetAttribute("Charge");

                        int tmpClrPeak;
                        if (int.TryParse(reader.GetAttribute("clrPeak"), out tmpClrPeak))
                            this.ClrPeak = tmpClrPeak;

                        int tmpClrLine;
                        if (int.TryParse(reader.GetAttribute("clrLine"), out tmpClrLine))
                            this.ClrLine = tmpClrLine;

                        string node = reader.ReadOuterXml();
                        SearchOptions.ParseXML(node);
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Wrapper class to handle processing options producing association lists.
    /// </summary>
    public class ProcessingOptions
    {
        #region Public Proterties
        /// <summary>
        /// Store the processing options data associated with the user's
        /// default preferences.
        /// </summary>
        public List<ProcOptList> Associations { get; set; }
        #endregion

        #region Public Constructors
        /// <summary>
        /// Default class constructor.
        /// </summary>
        public ProcessingOptions()
        {
            this.Associations = new List<ProcOptList>();

            PurifierSettings settings = PurifierSettings.GetDefaultSettings();
            // Settings hold at most 15 associations, named Associations_1 to Associations_15;
            // blank entries are skipped, so the list may be shorter and its positions shifted.
            for (int assocIndex = 1; assocIndex <= 15; assocIndex++)
            {
                try
                {
                    // Read any associations stored in the default settings
                    string assocString = "Associations_" + assocIndex;
                    // A number with no matching enum name throws here and that slot is skipped, so
                    // the rest still load.
                    PurifierSettings.SettingsNames_e set = (PurifierSettings.SettingsNames_e)Enum.Parse(typeof(PurifierSettings.SettingsNames_e), assocString);
                    string modPepsString = settings.GetStringValue(set);

                    if (!string.IsNullOrWhiteSpace(modPepsString))
                    {
                        ProcOptList opt = new ProcOptList();
                        opt.InitialiseFromString(modPepsString);
                        this.Associations.Add(opt);
                    }
                }
                catch (Exception)
                {
                    // If the "Associations_" string is formed incorrectly then Enum.Parse() will throw
                }
            }

        }
        #endregion 

        #region Internal Methods
        /// <summary>
        /// Save the processing options properties to the xml document.
        /// </summary>
        /// <param name="doc">The xml doc where we need to save to.</param>
        /// <param name="preferences">Must not be null, as this object does not
        /// exist on it's own.</param>
        internal void ToXML(XmlDocument doc, XmlElement preferences)
        {
            // node
            XmlElement processingOption_node = doc.CreateElement("processingOptionTab", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            XmlElement associations_node = doc.CreateElement("Associations", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            processingOption_node.AppendChild(associations_node);

            // The preferences element is required; passing null throws, because this tab has no
            // root form of its own.
            preferences.AppendChild(processingOption_node);

            foreach (var item in Associations)
            {
                item.ToXML(doc, associations_node);
            }
        }

        /// <summary>
        /// Parse a string that contains xml and use that to fill the associations of this ProcessingOptions object
        /// </summary>
        /// <param name="xml">The XML string</param>
        internal void ParseXML(string xml)
        {
            // Associations are cleared first, so parsing replaces the list and does not add to it,
            // even when the string is empty.
            this.Associations.Clear();

            if (!string.IsNullOrWhiteSpace(xml))
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    // ReadOuterXml leaves the reader after each element, possibly on the next
                    // ProcOptList, which the loop then takes without reading further.
                    while ((reader.NodeType == XmlNodeType.Element && reader.Name == "ProcOptList") || reader.ReadToFollowing("ProcOptList"))
                    {
                        ProcOptList asssociationPref = new ProcOptList();
                        asssociationPref.ParseXML(reader.ReadOuterXml());

                        this.Associations.Add(asssociationPref);
                    }
                }
            }
        }
        #endregion        
    }
}
