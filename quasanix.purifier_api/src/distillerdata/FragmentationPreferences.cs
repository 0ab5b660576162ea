using System.ComponentModel;
using System.IO;
using System.Xml;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;


namespace quasanix.purifier_api.distillerdata
{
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
}
