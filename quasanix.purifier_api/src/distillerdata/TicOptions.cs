/*
 * Holds the chromatogram tab's display settings as change-notifying properties. The constructor
 * loads their starting values from the default PurifierSettings, and the class round-trips them
 * through a ticTab XML element. ToXML appends ticTab with one attribute per setting plus a Spots
 * child listing each spot, and ParseXML reads that shape back, so the attribute names in the two
 * methods must stay in step. Every property setter compares first and raises PropertyChanged
 * through RaisePropertyChanged only on a real change, except that Units2 stays silent on changes
 * away from 0. The Spots list is shared state: the constructor fills it, ParseXML clears and
 * refills it, and SetSpotStyle edits it in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Chromatogram display preferences. Defaults come from the settings, and ParseXML can then
    /// override them.
    /// </summary>
    public class TicOptions : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields start at false or 0. The constructor then overwrites all of them except
        /// units2_, which no setting feeds, so only ParseXML or the Units2 setter changes it.
        /// </summary>
        private bool overView_;        
        private int clrScan_;          
        private int clrText_;          
        private int drawMethod_;       
        private int clrBackground_;    
        private bool autoArrange_;       
        private int clrGrid_;          
        private int cursorStyle_;      
        private int clrCursor_;        
        private int units_;            
        private int units2_;           
        private bool interpolateDepScans_;
        private bool interpolateCalibScans_;      

        public bool OverView
        {
            get { return overView_; }
            set
            {
                // The equality check means that assigning the same value fires nothing, so
                // ParseXML reapplying an unchanged attribute stays silent. The other setters,
                // apart from Units2, follow this same pattern.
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
        public int ClrCursor
        {
            get { return clrCursor_; }
            set
            {
                if (clrCursor_ != value)
                {
                    clrCursor_ = value;
                    RaisePropertyChanged("ClrCursor");
                }
            }
        }
        public int Units
        {
            get { return units_; }
            set
            {
                if (units_ != value)
                {
                    units_ = value;
                    RaisePropertyChanged("Units");
                }
            }
        }
        public int Units2
        {
            get { return units2_; }
            set
            {
                if (units2_ != value)
                {
                    // The first change away from 0 raises no notification; only later changes do.
                    bool wasnull = (0 == units2_);
                    units2_ = value;
                    // Since wasnull tests the old value, every change that starts from 0 is
                    // silent, not just the first one: setting 3, then 0, then 5 notifies only for
                    // the step from 3 to 0.
                    if (!wasnull)
                    {
                        RaisePropertyChanged("Units2");
                    }
                }
            }
        }
        public bool InterpolateDepScans
        {
            get { return interpolateDepScans_; }
            set
            {
                if (interpolateDepScans_ != value)
                {
                    interpolateDepScans_ = value;
                    RaisePropertyChanged("InterpolateDepScans");
                }
            }
        }
        public bool InterpolateCalibScans
        {
            get { return interpolateCalibScans_; }
            set
            {
                if (interpolateCalibScans_ != value)
                {
                    interpolateCalibScans_ = value;
                    RaisePropertyChanged("InterpolateCalibScans");
                }
            }
        }
        public int CursorStyle
        {
            get { return cursorStyle_; }
            set
            {
                if (cursorStyle_ != value)
                {
                    cursorStyle_ = value;
                    RaisePropertyChanged("CursorStyle");
                }
            }
        }
        /// <summary>
        /// Each spot pairs a colour (Item1) with a style (Item2), written as clr and Style.
        /// </summary>
        public List<Tuple<int, int>> Spots { get; set; }

        /// <summary>
        /// Each setter runs here before any handler can be attached, so loading the defaults raises
        /// no PropertyChanged events.
        /// </summary>
        public TicOptions()
        {
            Spots = new List<Tuple<int, int>>();
            PurifierSettings settings = PurifierSettings.GetDefaultSettings();
            // Boolean settings are read without a fallback argument, so whatever GetBoolValue
            // returns for a missing key is used as is, unlike the integer settings below.
            OverView = settings.GetBoolValue(PurifierSettings.SettingsNames_e.TicTab_OverView);
            // The current field value, 0 at this point, is the fallback when the setting is
            // absent.
            CursorStyle = settings.GetIntValue(PurifierSettings.SettingsNames_e.TicTab_CursorStyle, CursorStyle);
            ClrScan = settings.GetIntValue(PurifierSettings.SettingsNames_e.TicTab_ClrScan, ClrScan);
            ClrText = settings.GetIntValue(PurifierSettings.SettingsNames_e.TicTab_ClrText, ClrText);
            ClrCursor = settings.GetIntValue(PurifierSettings.SettingsNames_e.TicTab_ClrCursor, ClrCursor);
            DrawMethod = settings.GetIntValue(PurifierSettings.SettingsNames_e.TicTab_DrawMethod, DrawMethod);
            ClrBackground = settings.GetIntValue(PurifierSettings.SettingsNames_e.TicTab_ClrBackground, ClrBackground);
            AutoArrange = settings.GetBoolValue(PurifierSettings.SettingsNames_e.TicTab_AutoArrange);
            Units = settings.GetIntValue(PurifierSettings.SettingsNames_e.TicTab_Units, Units);
            ClrGrid = settings.GetIntValue(PurifierSettings.SettingsNames_e.TicTab_ClrGrid, ClrGrid);
            InterpolateDepScans = settings.GetBoolValue(PurifierSettings.SettingsNames_e.TicTab_InterpolateDepScans);
            InterpolateCalibScans = settings.GetBoolValue(PurifierSettings.SettingsNames_e.TicTab_InterpolateCalibScans);

            string spots = settings.GetStringValue(PurifierSettings.SettingsNames_e.TicTab_Spots);
            // Spots found here are appended to the empty list created above, and a blank or
            // whitespace-only setting leaves that list empty.
            if (!string.IsNullOrWhiteSpace(spots))
            {
                // The setting is a flat list of values read in pairs, e.g. "5,1,7,2" gives (5,1)
                // and (7,2). An odd count makes pairs[i + 1] throw IndexOutOfRangeException.
                var pairs = spots.SplitCSV().ToArray();
                for (int i = 0; i < pairs.Length; i += 2)
                {
                    // Both the colour and the style of each pair are converted with ToInt, with 0
                    // given as the fallback.
                    Spots.Add(new Tuple<int, int>(pairs[i].ToInt(0), pairs[i + 1].ToInt(0)));
                }
            }
        }

        /// <summary>
        /// Only replaces an existing slot. An index at or past Count returns false and adds
        /// nothing.
        /// </summary>
        public bool SetSpotStyle(Tuple<int, int> style, int index)
        {
            // A negative index passes this check, and the list indexer then throws
            // ArgumentOutOfRangeException. With Count 3, index 2 replaces the last spot and index
            // 3 returns false.
            if (index < Spots.Count)
            {
                // Tuple is immutable, so a spot changes by swapping the whole entry. The
                // notification names Spots as a whole and carries no index.
                Spots[index] = style;
                RaisePropertyChanged("Spots");
                return true;
            }
            return false;
        }
        /// <summary>
        /// Appends a new ticTab element on each call, so calling it twice on the same preferences
        /// element gives two ticTab siblings, and ParseXML takes its settings from the first one it
        /// meets.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement preferences)
        {
            XmlElement tic = doc.CreateElement("ticTab", PurifierConstants.NS_DISTILLER_PREFERENCES_1);
            preferences.AppendChild(tic);
            // Integers are written as decimal text through string concatenation, and booleans
            // through ToOneOrZero. XML attribute names are case-sensitive, so ParseXML must ask
            // for exactly these spellings, such as clrBackground but AutoArrange.
            tic.SetAttribute("AutoArrange", AutoArrange.ToOneOrZero());
            tic.SetAttribute("clrBackground", "" + ClrBackground);
            tic.SetAttribute("clrCursor", "" + ClrCursor);
            tic.SetAttribute("clrGrid", "" + ClrGrid);
            tic.SetAttribute("clrScan", "" + ClrScan);
            tic.SetAttribute("clrText", "" + ClrText);
            tic.SetAttribute("CursorStyle", "" + CursorStyle);
            tic.SetAttribute("DrawMethod", "" + DrawMethod);
            tic.SetAttribute("InterpolateCalibScans", InterpolateCalibScans.ToOneOrZero());
            tic.SetAttribute("InterpolateDepScans", InterpolateDepScans.ToOneOrZero());
            tic.SetAttribute("OverView", OverView.ToOneOrZero());
            tic.SetAttribute("Units", "" + Units);
            // Units2 is left out while it is 0, matching ParseXML, which only sets it when the
            // attribute is present.
            if (0 != Units2)
            {
                tic.SetAttribute("Units2", "" + Units2);
            }
            // The Spots wrapper is written even when the list is empty. Each Spot follows list
            // order, which ParseXML restores by appending in document order.
            XmlElement spots = doc.CreateElement("Spots", PurifierConstants.NS_DISTILLER_PREFERENCES_1);
            tic.AppendChild(spots);
            foreach (var spot in Spots)
            {
                XmlElement spotElem = doc.CreateElement("Spot", PurifierConstants.NS_DISTILLER_PREFERENCES_1);
                spotElem.SetAttribute("clr", "" + spot.Item1);
                spotElem.SetAttribute("Style", "" + spot.Item2);
                spots.AppendChild(spotElem);
            }
        }

        internal void ParseXML(string xml)
        {
            // Spots are cleared even when xml is empty, so an empty input leaves no spots.
            Spots.Clear();
            // When xml is blank, every other property keeps its value and only Spots is affected.
            if (!string.IsNullOrWhiteSpace(xml))
            {
                using (StringReader sr = new StringReader(xml))
                {
                    // On malformed XML the reader throws XmlException during reading. By then
                    // Spots has already been cleared, and any properties assigned before the error
                    // keep their new values.
                    using (XmlReader rd = XmlReader.Create(sr))
                    {
                        // If no ticTab element exists, nothing below runs: the properties keep
                        // their values and Spots stays empty. Once it is found, GetAttribute reads
                        // the attributes of the element the reader now sits on.
                        if(rd.ReadToFollowing("ticTab"))
                        {
                            // Integer attributes fall back to their current values, but the
                            // boolean ones are always reassigned from whatever ToBool returns for
                            // a missing attribute.
                            OverView = rd.GetAttribute("OverView").ToBool();
                            CursorStyle = rd.GetAttribute("CursorStyle").ToInt(CursorStyle);
                            ClrScan = rd.GetAttribute("clrScan").ToInt(ClrScan);
                            ClrText = rd.GetAttribute("clrText").ToInt(ClrText);
                            ClrCursor = rd.GetAttribute("clrCursor").ToInt(ClrCursor);
                            DrawMethod = rd.GetAttribute("DrawMethod").ToInt(DrawMethod);
                            ClrBackground = rd.GetAttribute("clrBackground").ToInt(ClrBackground);
                            AutoArrange = rd.GetAttribute("AutoArrange").ToBool();
                            Units = rd.GetAttribute("Units").ToInt(Units);
                            string u2 = rd.GetAttribute("Units2");
                            if (!u2.IsNullOrWhiteSpace())
                            {
                                // Because this goes through the setter, a parsed value replacing 0
                                // stays silent, while one replacing a nonzero value notifies.
                                Units2 = u2.ToInt(Units2);
                            }
                            ClrGrid = rd.GetAttribute("clrGrid").ToInt(ClrGrid);
                            InterpolateDepScans = rd.GetAttribute("InterpolateDepScans").ToBool();
                            InterpolateCalibScans = rd.GetAttribute("InterpolateCalibScans").ToBool();

                            // Spot elements are read from anywhere after ticTab, not only from
                            // inside it.
                            while(rd.ReadToFollowing("Spot"))
                            {
                                // Adding to the list raises no PropertyChanged, so listeners get
                                // no notification for spots loaded here, unlike with SetSpotStyle.
                                // A missing clr or Style attribute goes to ToInt with 0 as the
                                // fallback.
                                Spots.Add(
                                    new Tuple<int, int>(
                                        rd.GetAttribute("clr").ToInt(0), 
                                        rd.GetAttribute("Style").ToInt(0)));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// RaisePropertyChanged raises this synchronously with the changed property's name, so
        /// handlers run on the thread that assigned the property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string property)
        {
            // The null check skips raising when no handler is attached, as during construction.
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(property)); }
        }
    }
}
