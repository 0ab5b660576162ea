/*
 * Holds scan display preferences as twelve observable properties backed by private fields. The
 * constructor fills them from PurifierSettings defaults. ParseXML can then overlay values saved in
 * the first "scanTab" element of an XML string, and ToXML writes them back as attributes of a new
 * "scanTab" element. Every assignment, including those in the constructor and ParseXML, goes
 * through a property setter, so change notification lives only in the setters and
 * RaisePropertyChanged. ToXML and ParseXML must use the same attribute names for a save and reload
 * to round-trip.
 */
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;
using System.ComponentModel;
using System.Xml;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Scan display preferences, seeded from the default settings and round-tripped through the
    /// "scanTab" element of the preferences XML.
    /// </summary>
    public class ScanOptions : INotifyPropertyChanged
    {
        #region Private fields

        /// <summary>
        /// The backing fields are assigned only inside their property setters, so every change
        /// passes through the equality check and notification there.
        /// </summary>
        private bool overView_;
        private int clrScan_;
        private int clrText_;
        private int drawMethod_;
        private int clrBackground_;
        private bool autoArrange_;
        private int clrGrid_;
        private int maxCharge_;
        private int chargeTicks_;
        private int chargeDistance_;
        private int clrChargeState_;
        private int clrDistance_;
        #endregion

        /// <summary>
        /// OverView is reloaded by ParseXML without a fallback, unlike the integer properties.
        /// </summary>
        public bool OverView
        {
            get { return overView_; }
            set
            {
                // Setters raise PropertyChanged only on a real change, so reassigning the same
                // value never notifies bindings.
                if (overView_ != value)
                {
                    overView_ = value;
                    RaisePropertyChanged("OverView");
                }
            }
        }
        public int ClrScan
        {
            get { return clrScan_; }
            set
            {
                if (clrScan_ != value)
                {
                    clrScan_ = value;
                    RaisePropertyChanged("ClrScan");
                }
            }
        }
        public int ClrText
        {
            get { return clrText_; }
            set
            {
                if (clrText_ != value)
                {
                    clrText_ = value;
                    RaisePropertyChanged("ClrText");
                }
            }
        }
        public int DrawMethod
        {
            get { return drawMethod_; }
            set
            {
                if (drawMethod_ != value)
                {
                    drawMethod_ = value;
                    RaisePropertyChanged("DrawMethod");
                }
            }
        }
        public int ClrBackground
        {
            get { return clrBackground_; }
            set
            {
                if (clrBackground_ != value)
                {
                    clrBackground_ = value;
                    RaisePropertyChanged("ClrBackground");
                }
            }
        }
        public bool AutoArrange
        {
            get { return autoArrange_; }
            set
            {
                if (autoArrange_ != value)
                {
                    autoArrange_ = value;
                    RaisePropertyChanged("AutoArrange");
                }
            }
        }
        public int ClrGrid
        {
            get { return clrGrid_; }
            set
            {
                if (clrGrid_ != value)
                {
                    clrGrid_ = value;
                    RaisePropertyChanged("ClrGrid");
                }
            }
        }
        public int MaxCharge
        {
            get { return maxCharge_; }
            set
            {
                if (maxCharge_ != value)
                {
                    maxCharge_ = value;
                    RaisePropertyChanged("MaxCharge");
                }
            }
        }
        public int ChargeTicks
        {
            get { return chargeTicks_; }
            set
            {
                if (chargeTicks_ != value)
                {
                    chargeTicks_ = value;
                    RaisePropertyChanged("ChargeTicks");
                }
            }
        }
        public int ChargeDistance
        {
            get { return chargeDistance_; }
            set
            {
                if (chargeDistance_ != value)
                {
                    chargeDistance_ = value;
                    RaisePropertyChanged("ChargeDistance");
                }
            }
        }
        public int ClrChargeState
        {
            get { return clrChargeState_; }
            set
            {
                if (clrChargeState_ != value)
                {
                    clrChargeState_ = value;
                    RaisePropertyChanged("ClrChargeState");
                }
            }
        }
        public int ClrDistance
        {
            get { return clrDistance_; }
            set
            {
                if (clrDistance_ != value)
                {
                    clrDistance_ = value;
                    RaisePropertyChanged("ClrDistance");
                }
            }
        }

        /// <summary>
        /// Every value starts from PurifierSettings defaults. A missing integer setting falls back
        /// to 0, so colour fields may be 0 until configured.
        /// </summary>
        public ScanOptions()
        {
            // Defaults are fetched on each construction and copied into the fields, so later
            // changes to the returned settings object do not reach this instance.
            PurifierSettings settings = PurifierSettings.GetDefaultSettings();

            // No handler can be attached while the constructor runs, so these setter calls change
            // the fields but raise no PropertyChanged event.
            MaxCharge = settings.GetIntValue(PurifierSettings.SettingsNames_e.ScanTab_MaxCharge, 0);
            // GetBoolValue is given no default argument here, so any value for a missing boolean
            // setting comes from PurifierSettings itself.
            OverView = settings.GetBoolValue(PurifierSettings.SettingsNames_e.ScanTab_OverView);
            ChargeTicks = settings.GetIntValue(PurifierSettings.SettingsNames_e.ScanTab_ChargeTicks, 0);
            ClrScan = settings.GetIntValue(PurifierSettings.SettingsNames_e.ScanTab_ClrScan, 0);
            ClrText = settings.GetIntValue(PurifierSettings.SettingsNames_e.ScanTab_ClrText, 0);
            DrawMethod = settings.GetIntValue(PurifierSettings.SettingsNames_e.ScanTab_DrawMethod, 0);
            ChargeDistance = settings.GetIntValue(PurifierSettings.SettingsNames_e.ScanTab_ChargeDistance, 0);
            ClrBackground = settings.GetIntValue(PurifierSettings.SettingsNames_e.ScanTab_ClrBackground, 0);
            AutoArrange = settings.GetBoolValue(PurifierSettings.SettingsNames_e.ScanTab_AutoArrange);
            ClrGrid = settings.GetIntValue(PurifierSettings.SettingsNames_e.ScanTab_ClrGrid, 0);
            ClrChargeState = settings.GetIntValue(PurifierSettings.SettingsNames_e.ScanTab_ClrChargeState, 0);
            ClrDistance = settings.GetIntValue(PurifierSettings.SettingsNames_e.ScanTab_ClrDistance, 0);
        }

        /// <summary>
        /// Writes one "scanTab" child under preferences. Attribute names must match the names
        /// ParseXML reads, including the lower-case "clr" prefix, or values are lost on reload.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement preferences)
        {
            // The element has no prefix, so its qualified name stays "scanTab" and ParseXML's
            // name-only ReadToFollowing still finds it despite the namespace.
            XmlElement scanTab = doc.CreateElement("scanTab", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            // Appending before setting attributes is harmless, because the attributes are added to
            // the same node that is already in the tree.
            preferences.AppendChild(scanTab);

            // Booleans are stored as "1"/"0" through ToOneOrZero, and ParseXML reads them back
            // through ToBool.
            scanTab.SetAttribute("AutoArrange", AutoArrange.ToOneOrZero());
            // Attribute order has no effect on reading, because ParseXML looks up each attribute
            // by name.
            scanTab.SetAttribute("ChargeDistance", ChargeDistance.ToString());
            scanTab.SetAttribute("ChargeTicks", ChargeTicks.ToString());
            scanTab.SetAttribute("clrBackground", ClrBackground.ToString());
            scanTab.SetAttribute("clrChargeState", ClrChargeState.ToString());
            scanTab.SetAttribute("clrDistance", ClrDistance.ToString());
            scanTab.SetAttribute("clrGrid", ClrGrid.ToString());
            scanTab.SetAttribute("clrScan", ClrScan.ToString());
            scanTab.SetAttribute("clrText", ClrText.ToString());
            scanTab.SetAttribute("DrawMethod", DrawMethod.ToString());
            scanTab.SetAttribute("MaxCharge", MaxCharge.ToString());
            // For example, OverView true is written as "1" and false as "0".
            scanTab.SetAttribute("OverView", OverView.ToOneOrZero());
        }

        /// <summary>
        /// Null, empty or whitespace XML leaves every value unchanged. Only the first "scanTab"
        /// element found is read.
        /// </summary>
        internal void ParseXML(string xml)
        {
            // A null, empty or whitespace string never reaches the XML reader.
            if (!string.IsNullOrWhiteSpace(xml))
            {
                // The reader is disposed when parsing ends, and an XmlException from malformed
                // input is not caught here, so it passes to the caller.
                using (XmlReader xmlReader = XmlReader.Create(new System.IO.StringReader(xml)))
                {
                    // The name is matched anywhere in the document, so "scanTab" may be the root
                    // or nested under preferences; if no such element exists, nothing changes.
                    if (xmlReader.ReadToFollowing("scanTab"))
                    {
                        // Each integer falls back to its current value when the attribute is
                        // missing or unparsable, so a partial file keeps the defaults from the
                        // constructor.
                        MaxCharge = xmlReader.GetAttribute("MaxCharge").ToInt(MaxCharge);
                        // The booleans have no fallback argument, so whatever ToBool returns for a
                        // missing attribute replaces the current value.
                        OverView = xmlReader.GetAttribute("OverView").ToBool();
                        // Each setter compares before storing, so reloading a file whose values
                        // equal the current ones raises no PropertyChanged events.
                        ChargeTicks = xmlReader.GetAttribute("ChargeTicks").ToInt(ChargeTicks);
                        ClrScan = xmlReader.GetAttribute("clrScan").ToInt(ClrScan);
                        ClrText = xmlReader.GetAttribute("clrText").ToInt(ClrText);
                        DrawMethod = xmlReader.GetAttribute("DrawMethod").ToInt(DrawMethod);
                        ChargeDistance = xmlReader.GetAttribute("ChargeDistance").ToInt(ChargeDistance);
                        ClrBackground = xmlReader.GetAttribute("clrBackground").ToInt(ClrBackground);
                        // As with OverView, AutoArrange takes whatever ToBool returns, even when
                        // the attribute is absent.
                        AutoArrange = xmlReader.GetAttribute("AutoArrange").ToBool();
                        ClrGrid = xmlReader.GetAttribute("clrGrid").ToInt(ClrGrid);
                        ClrChargeState = xmlReader.GetAttribute("clrChargeState").ToInt(ClrChargeState);
                        ClrDistance = xmlReader.GetAttribute("clrDistance").ToInt(ClrDistance);
                    }
                }
            }
        }

        /// <summary>
        /// Handlers receive this instance as sender and the property name string passed by the
        /// setter that changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When no handler is attached, as during the constructor, this does nothing.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                // The name sent is the literal string in each setter, so renaming a property also
                // requires changing that string, or bindings will miss the update.
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

}
