/*
 * Edits a TicOptions object through a WPF panel, covering per-scan-type marker colour and shape,
 * interpolation, line or solid drawing, unit, overview and auto-range flags, cursor style and five
 * plot colours. MsInitialise copies the stored values into bindable properties, builds each
 * combo's item list and binds the combo's selection two-way to the panel. ApplyChanges copies the
 * edited values back into a TicOptions. The marker combos share one selection pair: choosing a
 * scan type shows that type's stored shape and colour, and choosing a shape writes it to the
 * selected type's field, both handled in ticPreferencesPanel_PropertyChanged. The bindable value
 * setters raise PropertyChanged only when the value differs.
 */
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.distillerdata;
using ScanViewLib;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for TICPreferencesPanel.xaml
    /// </summary>
    public partial class TICPreferencesPanel : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Options being edited; MsInitialise and ApplyChanges fall back to it when no
        /// DistillerData2 is passed.
        /// </summary>
        private TicOptions preferences_;
        /// <summary>
        /// The comparison is by reference, so assigning a different TicOptions instance reloads
        /// every field and rebuilds the combo lists through MsInitialise, while reassigning the
        /// same instance does nothing. The setter raises no notification itself; MsInitialise ends
        /// with an all-properties notification.
        /// </summary>
        public TicOptions TICPreferences { get { return preferences_; } set { if (preferences_ != value) { preferences_ = value; MsInitialise(); } } }

        /// <summary>
        /// Label and header texts come from the Purifier resource strings; they are read-only and
        /// raise no notifications of their own.
        /// </summary>
        public string MarkersHeader { get { return Purifier.TXT_MARKERS; } }
        public string ScanTypeText { get { return Purifier.TXT_SCAN_TYPE; } }
        public string ShapeText { get { return Purifier.TXT_SHAPE; } }

        public string InterpolationHeader { get { return Purifier.TXT_INTERPOLATION; } }
        public string DependentScansText { get { return Purifier.TXT_DEPENDENT_SCANS; } }
        public string CalibrationScansText { get { return Purifier.TXT_CALIBRATION_SCANS; } }

        public string DrawAsHeader { get { return Purifier.TXT_DRAW_AS; } }
        public string SolidText { get { return Purifier.IDM_SOLID; } }
        public string LineText { get { return Purifier.IDM_LINE; } }

        public string UnitHeader { get { return Purifier.TXT_UNIT; } }

        public string OverviewHeader { get { return Purifier.TXT_OVERVIEW_SCAN; } }
        public string AutoRangeYHeader { get { return Purifier.IDM_AUTO_RANGE_Y; } }

        public string CursorStyleHeader { get { return Purifier.TXT_CURSOR_STYLE; } }

        /// <summary>
        /// Replaced with a new collection on each MsInitialise call; the setter raises nothing, and
        /// MsInitialise also assigns the list straight to the combo's ItemsSource.
        /// </summary>
        public ObservableCollection<Tuple<SpotTypes, string>> ScanTypes { get; set; }
        private Tuple<SpotTypes, string> currentScanType_ = null;
        public Tuple<SpotTypes, string> CurrentScanType
        {
            get
            {
                // Until a scan type is chosen, the getter lazily creates a None entry, so
                // ClrCurrentMarker and the handler can read Item1 without a null check; None is
                // not in ScanTypes, so no combo item matches it.
                if (currentScanType_ == null)
                {
                    currentScanType_ = new Tuple<SpotTypes, string>(SpotTypes.None, SpotTypes.None.ToDisplayString());
                }
                return currentScanType_;
            }
            // Tuple has no != operator, so this compares references and a new tuple with equal
            // items still counts as a change and raises the notification that drives
            // ticPreferencesPanel_PropertyChanged.
            set { if (currentScanType_ != value) { currentScanType_ = value; raisePropertyChanged(); } }
        }

        /// <summary>
        /// Per-scan-type marker colours, held here until ApplyChanges stores each with its shape
        /// through SetSpotStyle.
        /// </summary>
        private Color clrCalibrate_;
        public Color ClrCalibrate { get { return clrCalibrate_; } set { if (clrCalibrate_ != value) { clrCalibrate_ = value; raisePropertyChanged(); } } }
        private Color clrMSMS_;
        public Color ClrMSMS { get { return clrMSMS_; } set { if (clrMSMS_ != value) { clrMSMS_ = value; raisePropertyChanged(); } } }
        private Color clrSurvey_;
        public Color ClrSurvey { get { return clrSurvey_; } set { if (clrSurvey_ != value) { clrSurvey_ = value; raisePropertyChanged(); } } }
        private Color clrZoom_;
        public Color ClrZoom { get { return clrZoom_; } set { if (clrZoom_ != value) { clrZoom_ = value; raisePropertyChanged(); } } }

        /// <summary>
        /// Routes the single marker colour editor to whichever of the four colour fields matches
        /// the selected scan type.
        /// </summary>
        public Color ClrCurrentMarker
        {
            get
            {
                switch (CurrentScanType.Item1)
                {
                    // Reached for None, the lazy default before a scan type is picked: the getter
                    // shows opaque black and the setter stores nothing.
                    default:
                        return System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
                    case SpotTypes.Calibrate:
                        return ClrCalibrate;
                    case SpotTypes.Msms:
                        return ClrMSMS;
                    case SpotTypes.Survey:
                        return ClrSurvey;
                    case SpotTypes.Zoom:
                        return ClrZoom;
                }
            }
            set
            {
                switch (CurrentScanType.Item1)
                {
                    default:
                        break;
                    case SpotTypes.Calibrate:
                        // The inner setter raises its own name, for example ClrCalibrate; this
                        // also raises ClrCurrentMarker so the editor bound to it updates.
                        if (ClrCalibrate != value) { ClrCalibrate = value; raisePropertyChanged(); }
                        break;
                    case SpotTypes.Msms:
                        if (ClrMSMS != value) { ClrMSMS = value; raisePropertyChanged(); }
                        break;
                    case SpotTypes.Survey:
                        if (ClrSurvey != value) { ClrSurvey = value; raisePropertyChanged(); }
                        break;
                    case SpotTypes.Zoom:
                        if (ClrZoom != value) { ClrZoom = value; raisePropertyChanged(); }
                        break;
                }
            }
        }

        /// <summary>
        /// The shape combo's single selection; ticPreferencesPanel_PropertyChanged copies values
        /// between it and the four per-type style fields below.
        /// </summary>
        public ObservableCollection<Tuple<MarkerStyles, string>> MarkerStyles { get; set; }
        private Tuple<MarkerStyles, string> currentMarkerStyle_ = null;
        public Tuple<MarkerStyles, string> CurrentMarkerStyle
        {
            get { return currentMarkerStyle_; }
            set { if (currentMarkerStyle_ != value) { currentMarkerStyle_ = value; raisePropertyChanged(); } }
        }

        /// <summary>
        /// Per-scan-type marker shapes, written to TicOptions together with the matching colour in
        /// ApplyChanges.
        /// </summary>
        private MarkerStyles styleCalibrate_;
        public MarkerStyles StyleCalibrate { get { return styleCalibrate_; } set { if (styleCalibrate_ != value) { styleCalibrate_ = value; raisePropertyChanged(); } } }
        private MarkerStyles styleMSMS_;
        public MarkerStyles StyleMSMS { get { return styleMSMS_; } set { if (styleMSMS_ != value) { styleMSMS_ = value; raisePropertyChanged(); } } }
        private MarkerStyles styleSurvey_;
        public MarkerStyles StyleSurvey { get { return styleSurvey_; } set { if (styleSurvey_ != value) { styleSurvey_ = value; raisePropertyChanged(); } } }
        private MarkerStyles styleZoom_;
        public MarkerStyles StyleZoom { get { return styleZoom_; } set { if (styleZoom_ != value) { styleZoom_ = value; raisePropertyChanged(); } } }

        private bool interpolateDepScans_;
        public bool InterpolateDepScans { get { return interpolateDepScans_; } set { if (interpolateDepScans_ != value) { interpolateDepScans_ = value; raisePropertyChanged(); } } }

        private bool interpolateCalibScans_;
        public bool InterpolateCalibScans { get { return interpolateCalibScans_; } set { if (interpolateCalibScans_ != value) { interpolateCalibScans_ = value; raisePropertyChanged(); } } }

        /// <summary>
        /// Line and solid share one field, so the two properties are always opposite; each setter
        /// raises both names so both bound controls refresh.
        /// </summary>
        private bool lineChecked_;
        public bool IsLineChecked { get { return lineChecked_; } set { if (lineChecked_ != value) { lineChecked_ = value; raisePropertyChanged(); raisePropertyChanged("IsSolidChecked"); } } }
        /// <summary>
        /// Example: with lineChecked_ true, setting IsSolidChecked to true passes lineChecked_ ==
        /// value and sets lineChecked_ to false; setting it to the value it already reports fails
        /// the test and does nothing.
        /// </summary>
        public bool IsSolidChecked { get { return !lineChecked_; } set { if (lineChecked_ == value) { lineChecked_ = !value; raisePropertyChanged(); raisePropertyChanged("IsLineChecked"); } } }

        public ObservableCollection<Tuple<UnitTypes, string>> Units { get; set; }
        /// <summary>
        /// Null until MsInitialise, and stays null when the stored unit is none of the four listed;
        /// ApplyChanges reads Item1 from it directly.
        /// </summary>
        private Tuple<UnitTypes, string> currentUnitType_;
        public Tuple<UnitTypes, string> CurrentUnit
        {
            get { return currentUnitType_; }
            set { if (currentUnitType_ != value) { currentUnitType_ = value; raisePropertyChanged(); } }
        }

        private bool overviewTic_;
        public bool IsOverviewTic { get { return overviewTic_; } set { if (overviewTic_ != value) { overviewTic_ = value; raisePropertyChanged(); } } }

        private bool autorangeY_;
        public bool IsAutoRange { get { return autorangeY_; } set { if (autorangeY_ != value) { autorangeY_ = value; raisePropertyChanged(); } } }

        public ObservableCollection<Tuple<CursorStyles, string>> CursorStyles { get; set; }
        /// <summary>
        /// Null until MsInitialise, and stays null when the stored integer matches none of the five
        /// listed styles; ApplyChanges reads Item1 from it directly.
        /// </summary>
        private Tuple<CursorStyles, string> cursorStyle_;
        public Tuple<CursorStyles, string> CursorStyle
        {
            get { return cursorStyle_; }
            set { if (cursorStyle_ != value) { cursorStyle_ = value; raisePropertyChanged(); } }
        }

        /// <summary>
        /// The field is named for the axis but is exposed as ClrGrid; its editor is labelled with
        /// TXT_AXIS and ApplyChanges writes it to ClrGrid.
        /// </summary>
        private Color clrAxis_;
        public Color ClrGrid { get { return clrAxis_; } set { if (clrAxis_ != value) { clrAxis_ = value; raisePropertyChanged(); } } }

        private Color clrScan_;
        public Color ClrScan { get { return clrScan_; } set { if (clrScan_ != value) { clrScan_ = value; raisePropertyChanged(); } } }

        private Color clrCursor_;
        public Color ClrCursor { get { return clrCursor_; } set { if (clrCursor_ != value) { clrCursor_ = value; raisePropertyChanged(); } } }

        private Color clrText_;
        public Color ClrText { get { return clrText_; } set { if (clrText_ != value) { clrText_ = value; raisePropertyChanged(); } } }

        private Color clrBackground_;
        public Color ClrBackground { get { return clrBackground_; } set { if (clrBackground_ != value) { clrBackground_ = value; raisePropertyChanged(); } } }

        public TICPreferencesPanel()
        {
            InitializeComponent();
            // Attaches the reference page path to this panel through HelpProvider.
            HelpProvider.SetHelpString(this, "Documents/Reference/Pref_Tic.htm");
        }

        /// <summary>
        /// Copies the edited values into the TicOptions of the given DistillerData2, or into
        /// TICPreferences when none is passed. It only writes; nothing on the panel reloads
        /// afterward. MsInitialise must have run first, and CurrentUnit and CursorStyle must be
        /// non-null because Item1 is read from both.
        /// </summary>
        protected internal void ApplyChanges(DistillerData2 preferences = null)
        {
            TicOptions currentPref = preferences != null ? preferences.TicPrefs : TICPreferences;

            currentPref.InterpolateDepScans = InterpolateDepScans;
            currentPref.InterpolateCalibScans = InterpolateCalibScans;

            // Each scan type's shape and colour are stored together; colours go out through
            // ToColorRef, where MsInitialise reads them with ToWpfColor.
            currentPref.SetSpotStyle(SpotTypes.Calibrate, StyleCalibrate, ClrCalibrate);
            currentPref.SetSpotStyle(SpotTypes.Msms, StyleMSMS, ClrMSMS);
            currentPref.SetSpotStyle(SpotTypes.Survey, StyleSurvey, ClrSurvey);
            currentPref.SetSpotStyle(SpotTypes.Zoom, StyleZoom, ClrZoom);

            // DrawMethod 0 means line and 1 solid; MsInitialise treats only 0 as line, so any
            // other stored value loads as solid.
            currentPref.DrawMethod = IsLineChecked ? 0 : 1;

            currentPref.SetUnits(CurrentUnit.Item1);

            currentPref.AutoArrange = IsAutoRange;
            currentPref.OverView = IsOverviewTic;
            // Stored as the enum's integer value; MsInitialise casts it back to CursorStyles.
            currentPref.CursorStyle = (int)CursorStyle.Item1;

            currentPref.ClrGrid = ClrGrid.ToColorRef();
            currentPref.ClrScan = ClrScan.ToColorRef();
            currentPref.ClrCursor = ClrCursor.ToColorRef();
            currentPref.ClrText = ClrText.ToColorRef();
            currentPref.ClrBackground = ClrBackground.ToColorRef();
        }

        /// <summary>
        /// Loads a TicOptions into the panel, from the given DistillerData2 or else TICPreferences,
        /// and rebuilds every combo list and selection binding. Order matters in the marker
        /// section: the colours, the MarkerStyles list and the four style fields must all be set
        /// before CurrentScanType, because that assignment fires the handler that looks up the
        /// selected type's shape.
        /// </summary>
        internal void MsInitialise(DistillerData2 preferences = null)
        {
            TicOptions currentPref = preferences != null ? preferences.TicPrefs : TICPreferences;

            //------- Markers -------

            // Unique list for scan type and bind to the scan type combo
            this.ScanTypes = new ObservableCollection<Tuple<SpotTypes, string>>();
            // Insertion order fixes the combo indices: Calibrate 0, Msms 1, Survey 2, Zoom 3; the
            // default selection below uses index 2.
            this.ScanTypes.Add(new Tuple<SpotTypes, string>(SpotTypes.Calibrate, SpotTypes.Calibrate.ToDisplayString()));
            this.ScanTypes.Add(new Tuple<SpotTypes, string>(SpotTypes.Msms, SpotTypes.Msms.ToDisplayString()));
            this.ScanTypes.Add(new Tuple<SpotTypes, string>(SpotTypes.Survey, SpotTypes.Survey.ToDisplayString()));
            this.ScanTypes.Add(new Tuple<SpotTypes, string>(SpotTypes.Zoom, SpotTypes.Zoom.ToDisplayString()));
            this.scanTypeCombo_.ItemsSource = this.ScanTypes;
            // With no SelectedValuePath, SelectedValue is the item itself, so each selection
            // pushes the whole tuple into CurrentScanType.
            this.scanTypeCombo_.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, new System.Windows.Data.Binding("CurrentScanType") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            // Hooks the handler that keeps the shape combo and colour editor in step with the scan
            // type; it has to be attached before CurrentScanType is assigned below.
            this.PropertyChanged += new PropertyChangedEventHandler(this.ticPreferencesPanel_PropertyChanged);

            // From GetSpotMarkerClr
            ClrCalibrate = currentPref.GetSpotMarkerClr(SpotTypes.Calibrate).ToWpfColor();
            ClrMSMS = currentPref.GetSpotMarkerClr(SpotTypes.Msms).ToWpfColor();
            ClrSurvey = currentPref.GetSpotMarkerClr(SpotTypes.Survey).ToWpfColor();
            ClrZoom = currentPref.GetSpotMarkerClr(SpotTypes.Zoom).ToWpfColor();

            // Unique list for marker style and bind to the style combo
            this.MarkerStyles = new ObservableCollection<Tuple<MarkerStyles, string>>();
            this.MarkerStyles.Add(new Tuple<MarkerStyles, string>(ScanViewLib.MarkerStyles.CrossMarker, ScanViewLib.MarkerStyles.CrossMarker.ToDisplayString()));
            this.MarkerStyles.Add(new Tuple<MarkerStyles, string>(ScanViewLib.MarkerStyles.DotMarker, ScanViewLib.MarkerStyles.DotMarker.ToDisplayString()));
            this.MarkerStyles.Add(new Tuple<MarkerStyles, string>(ScanViewLib.MarkerStyles.PlusMarker, ScanViewLib.MarkerStyles.PlusMarker.ToDisplayString()));
            this.MarkerStyles.Add(new Tuple<MarkerStyles, string>(ScanViewLib.MarkerStyles.NormalMarker, ScanViewLib.MarkerStyles.NormalMarker.ToDisplayString()));
            this.MarkerStyles.Add(new Tuple<MarkerStyles, string>(ScanViewLib.MarkerStyles.X_small, ScanViewLib.MarkerStyles.X_small.ToDisplayString()));

            // From GetSpotMarkerStyle
            StyleCalibrate = currentPref.GetSpotMarkerStyle(SpotTypes.Calibrate);
            StyleMSMS = currentPref.GetSpotMarkerStyle(SpotTypes.Msms);
            StyleSurvey = currentPref.GetSpotMarkerStyle(SpotTypes.Survey);
            StyleZoom = currentPref.GetSpotMarkerStyle(SpotTypes.Zoom);

            // The shape combo's selection is bound to CurrentMarkerStyle, the shared property that
            // the handler maps onto the per-type fields.
            this.scanShapeCombo_.ItemsSource = this.MarkerStyles;
            this.scanShapeCombo_.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, new System.Windows.Data.Binding("CurrentMarkerStyle") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });

            // Selects Survey, index 2. The handler then selects Survey's stored shape and
            // refreshes ClrCurrentMarker. Each call builds fresh tuples, so the reference check in
            // the setter always sees a change and the handler runs on every reload.
            CurrentScanType = ScanTypes[2];

            InterpolateDepScans = currentPref.InterpolateDepScans;
            InterpolateCalibScans = currentPref.InterpolateCalibScans;

            // Only DrawMethod 0 selects line; IsSolidChecked follows from the same field.
            IsLineChecked = currentPref.DrawMethod == 0;

            //------- Unit -------
            // Unique list for unit and bind to the unit combo
            this.Units = new ObservableCollection<Tuple<UnitTypes, string>>();
            this.Units.Add(new Tuple<UnitTypes, string>(UnitTypes.Pts, UnitTypes.Pts.ToDisplayString()));
            this.Units.Add(new Tuple<UnitTypes, string>(UnitTypes.Min, UnitTypes.Min.ToDisplayString()));
            this.Units.Add(new Tuple<UnitTypes, string>(UnitTypes.Msecs, UnitTypes.Msecs.ToDisplayString()));
            this.Units.Add(new Tuple<UnitTypes, string>(UnitTypes.Secs, UnitTypes.Secs.ToDisplayString()));
            this.unitCombo_.ItemsSource = this.Units;
            this.unitCombo_.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, new System.Windows.Data.Binding("CurrentUnit") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });

            // From GetUnits
            UnitTypes curUnit = currentPref.GetUnits();
            // FirstOrDefault yields null when the stored unit matches none of the four entries,
            // leaving the unit combo with no selection.
            CurrentUnit = Units.Where(u => u.Item1 == curUnit).FirstOrDefault();

            //------- Other -------
            IsOverviewTic = currentPref.OverView;
            IsAutoRange = currentPref.AutoArrange;
            // Unique list for cursor style and bind to the style combo
            this.CursorStyles = new ObservableCollection<Tuple<CursorStyles, string>>();
            this.CursorStyles.Add(new Tuple<CursorStyles, string>(ScanViewLib.CursorStyles.Cross, ScanViewLib.CursorStyles.Cross.ToDisplayString()));
            this.CursorStyles.Add(new Tuple<CursorStyles, string>(ScanViewLib.CursorStyles.Cursor, ScanViewLib.CursorStyles.Cursor.ToDisplayString()));
            this.CursorStyles.Add(new Tuple<CursorStyles, string>(ScanViewLib.CursorStyles.None, ScanViewLib.CursorStyles.None.ToDisplayString()));
            this.CursorStyles.Add(new Tuple<CursorStyles, string>(ScanViewLib.CursorStyles.Vertical, ScanViewLib.CursorStyles.Vertical.ToDisplayString()));
            this.CursorStyles.Add(new Tuple<CursorStyles, string>(ScanViewLib.CursorStyles.Horizontal, ScanViewLib.CursorStyles.Horizontal.ToDisplayString()));
            this.styleCombo_.ItemsSource = this.CursorStyles;
            this.styleCombo_.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, new System.Windows.Data.Binding("CursorStyle") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });

            // From GetCursorStyle
            ScanViewLib.CursorStyles prefStyle = (ScanViewLib.CursorStyles)currentPref.CursorStyle;
            // The integer stored by ApplyChanges is cast back and matched against the five
            // entries; no match gives null.
            CursorStyle = CursorStyles.Where(s => s.Item1 == prefStyle).FirstOrDefault();

            this.ClrGrid = currentPref.ClrGrid.ToWpfColor();
            // Each plot colour editor gets a converter built from its own label text.
            this.clrGridEdit_.DisplayTextConverter = new DisplayTextColourConverter(Purifier.TXT_AXIS);

            this.ClrScan = currentPref.ClrScan.ToWpfColor();
            this.clrScanEdit_.DisplayTextConverter = new DisplayTextColourConverter(Purifier.TXT_SCAN);

            this.ClrCursor = currentPref.ClrCursor.ToWpfColor();
            this.clrCursorEdit_.DisplayTextConverter = new DisplayTextColourConverter(Purifier.TXT_CURSOR);

            this.ClrText = currentPref.ClrText.ToWpfColor();
            this.clrTextEdit_.DisplayTextConverter = new DisplayTextColourConverter(Purifier.TXT_TEXT);

            this.ClrBackground = currentPref.ClrBackground.ToWpfColor();
            this.clrBackgroundEdit_.DisplayTextConverter = new DisplayTextColourConverter(Purifier.TXT_BACKGROUND);

            // An empty property name tells WPF bindings that every property changed, so all
            // bindings on the panel re-read their sources, including the lists replaced above,
            // whose setters raise nothing.
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// Links the marker controls through the panel's own notifications. A new CurrentScanType
        /// relabels the colour editor, refreshes ClrCurrentMarker and selects that type's stored
        /// shape. A new CurrentMarkerStyle stores the shape in the selected type's field. Selecting
        /// a type re-enters through the CurrentMarkerStyle branch, which writes back the same
        /// style, so no further change is raised.
        /// </summary>
        private void ticPreferencesPanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender test limits this to the panel's own notifications; the empty name raised
            // by MsInitialise matches neither branch.
            if (sender == this && e.PropertyName.Equals("CurrentScanType"))
            {
                // The colour editor's label follows the display text of the selected scan type.
                this.scanColourEdit_.DisplayTextConverter = new DisplayTextColourConverter(CurrentScanType.Item1.ToDisplayString());
                // ClrCurrentMarker has no field of its own, so this notification makes the colour
                // editor re-read the selected type's colour.
                raisePropertyChanged("ClrCurrentMarker");

                // Any type other than Calibrate, Msms and Survey maps to StyleZoom, including the
                // lazy None default.
                ScanViewLib.MarkerStyles targetStyle =
                    CurrentScanType.Item1 == SpotTypes.Calibrate ? StyleCalibrate :
                            CurrentScanType.Item1 == SpotTypes.Msms ? StyleMSMS :
                                    CurrentScanType.Item1 == SpotTypes.Survey ? StyleSurvey : StyleZoom;

                // This is null if the stored style is not one of the five in MarkerStyles. The
                // next branch then leaves the stored style as it is.
                CurrentMarkerStyle = MarkerStyles.Where(m => m.Item1 == targetStyle).FirstOrDefault();
            }
            else if (sender == this && e.PropertyName.Equals("CurrentMarkerStyle") && CurrentMarkerStyle != null)
            {
                // Having to set it this convoluted way because the combo box makes a new tuples everyt ime instead of being pointed to some
                // tuples that are set during initialisation and hence it confuses it
                if (CurrentScanType.Item1 == SpotTypes.Calibrate) { StyleCalibrate = CurrentMarkerStyle.Item1; }
                else if (CurrentScanType.Item1 == SpotTypes.Msms) { StyleMSMS = CurrentMarkerStyle.Item1; }
                else if (CurrentScanType.Item1 == SpotTypes.Survey) { StyleSurvey = CurrentMarkerStyle.Item1; }
                else if (CurrentScanType.Item1 == SpotTypes.Zoom) { StyleZoom = CurrentMarkerStyle.Item1; }
            }
        }

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters call this with no
        /// argument; an explicit name is passed where one property must notify for another, as
        /// IsLineChecked and IsSolidChecked do.
        /// </summary>
        private void raisePropertyChanged([CallerMemberName] string property = "")
        {
            // The handler list is checked for subscribers before invoking, since the event is null
            // until a binding or the panel's own handler attaches.
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
