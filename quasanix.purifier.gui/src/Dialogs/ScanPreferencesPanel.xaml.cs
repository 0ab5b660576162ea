/*
 * Mirrors one ScanOptions object into bindable properties for the scan preferences panel,
 * converting each stored colour reference to a WPF Color and back. Assigning ScanPreferences, or
 * calling MsInitialise with another preferences object, copies every option into the backing
 * fields and then raises one change notification with an empty name, so all bindings refresh at
 * once. The user's edits change only the fields, and ApplyChanges writes them back into a
 * ScanOptions object. The line and solid drawing choices share the single lineChecked_ flag, so
 * they can never both be true.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.distillerdata;

namespace quasanix.purifier.gui.Dialogs {
	/// <summary>
	/// Interaction logic for ScanPreferencesPanel.xaml
	/// </summary>
	public partial class ScanPreferencesPanel : UserControl, INotifyPropertyChanged {
		#region fields
		/// <summary>
		/// Source object that MsInitialise and a parameterless ApplyChanges read from and write to.
		/// </summary>
		ScanOptions preferences_;

		Color scanBackgroundColour_;
		Color axisColour_;
		Color scanColour_;
		Color textColour_;
		bool lineChecked_;
		bool overviewScan_;
		bool autorangeY_;
		Color distanceColour_;
		int maxCharge_;
		int chargeState_;
		Color chargeColour_;
		int noTicks_;
		#endregion

		#region properties
		public string DrawAsHeader { get { return resources.Purifier.TXT_DRAW_AS; } }
		public string SolidHeader { get { return resources.Purifier.IDM_SOLID; } }
		public string LineHeader { get { return resources.Purifier.IDM_LINE; } }
		public string OverviewHeader { get { return resources.Purifier.TXT_OVERVIEW_SCAN; } }
		public string AutoRangeYHeader { get { return resources.Purifier.IDM_AUTO_RANGE_Y; } }
		public string DistanceRulerHeader { get { return resources.Purifier.TXT_DISTANCE_RULER; } }
		public string ChargeStateText { get { return resources.Purifier.TXT_CHARGE_STATE; } }
		public string ChargeStateRulerHeader { get { return resources.Purifier.TXT_CHARGE_STATE_RULER; } }
		public string MaxChargeStateTxt { get { return resources.Purifier.TXT_MAX_CHARGE_STATE; } }
		public string TicksTxt { get { return resources.Purifier.TXT_NUMBER_TICKS; } }

		/// <summary>
		/// The setter compares references, so assigning the instance already held does not reload
		/// the fields; a different instance overwrites every edit not yet applied.
		/// </summary>
		public ScanOptions ScanPreferences {
			get {
				return preferences_;
			}
			set {
				if (preferences_ != value) {
					preferences_ = value;
					this.MsInitialise();
				}
			}
		}

		public Color ClrBackground {
			get {
				return scanBackgroundColour_;
			}
			set {
				if (scanBackgroundColour_ != value) {
					scanBackgroundColour_ = value;
					raisePropertyChanged();
				}
			}
		}

		public Color ClrGrid {
			get {
				return axisColour_;
			}
			set {
				if (axisColour_ != value) {
					axisColour_ = value;
					raisePropertyChanged();
				}
			}
		}

		public Color ClrScan {
			get {
				return scanColour_;
			}
			set {
				if (scanColour_ != value) {
					scanColour_ = value;
					raisePropertyChanged();
				}
			}
		}

		public Color ClrText {
			get {
				return textColour_;
			}
			set {
				if (textColour_ != value) {
					textColour_ = value;
					raisePropertyChanged();
				}
			}
		}


		public Color ClrDistance {
			get {
				return distanceColour_;
			}
			set {
				if (distanceColour_ != value) {
					distanceColour_ = value;
					raisePropertyChanged();
				}
			}
		}

		public Color ClrChargeState {
			get {
				return chargeColour_;
			}
			set {
				if (chargeColour_ != value) {
					chargeColour_ = value;
					raisePropertyChanged();
				}
			}
		}

		public bool IsLineChecked {
			get {
				return lineChecked_;
			}
			set {
				if (lineChecked_ != value) {
					lineChecked_ = value;
					raisePropertyChanged();
					raisePropertyChanged("IsSolidChecked");
				}
			}
		}

		/// <summary>
		/// Derived from lineChecked_ rather than stored. The setter changes state only when the
		/// solid state differs from value: with line drawing on, setting true makes lineChecked_
		/// false. Both names are raised so the two radio buttons stay in step.
		/// </summary>
		public bool IsSolidChecked {
			get {
				return !lineChecked_;
			}
			set {
				if (lineChecked_ == value) {
					lineChecked_ = !value;
					raisePropertyChanged();
					raisePropertyChanged("IsLineChecked");
				}
			}
		}

		public bool IsOverviewScan {
			get {
				return overviewScan_;
			}
			set {
				if (overviewScan_ != value) {
					overviewScan_ = value;
					raisePropertyChanged();
				}
			}
		}

		public bool IsAutoRange {
			get {
				return autorangeY_;
			}
			set {
				if (autorangeY_ != value) {
					autorangeY_ = value;
					raisePropertyChanged();
				}
			}
		}

		public int MaxCharge {
			get {
				return maxCharge_;
			}
			set {
				if (maxCharge_ != value) {
					maxCharge_ = value;
					raisePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Backed by chargeState_ and stored to and read from ScanOptions.ChargeDistance.
		/// </summary>
		public int ChargeDistance {
			get {
				return chargeState_;
			}
			set {
				if (chargeState_ != value) {
					chargeState_ = value;
					raisePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Backed by noTicks_ and stored to and read from ScanOptions.ChargeTicks.
		/// </summary>
		public int ChargeTicks {
			get {
				return noTicks_;
			}
			set {
				if (noTicks_ != value) {
					noTicks_ = value;
					raisePropertyChanged();
				}
			}
		}
		#endregion

		#region construction
		public ScanPreferencesPanel()
		{
			InitializeComponent();
            HelpProvider.SetHelpString(this, "Documents/Reference/Pref_Scan.htm");
		}

		#endregion

		#region methods
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// With no argument this writes into ScanPreferences, which must already be assigned.
		/// Passing a DistillerData2 writes into its ScanPrefs instead and leaves ScanPreferences
		/// untouched.
		/// </summary>
		protected internal void ApplyChanges(DistillerData2 preferences = null) {
			ScanOptions scanPreferences = preferences != null ? preferences.ScanPrefs : ScanPreferences;
			scanPreferences.ClrBackground = ClrBackground.ToColorRef();
			scanPreferences.ClrGrid = ClrGrid.ToColorRef();
			scanPreferences.ClrScan = ClrScan.ToColorRef();
			scanPreferences.ClrText = ClrText.ToColorRef();
			// Only two draw methods are produced: any value other than DrawAsLine that
			// MsInitialise loaded shows as solid and is written back here as DrawAsSolid.
			scanPreferences.DrawMethod = IsLineChecked ? (int)ScanViewLib.DrawMethods.DrawAsLine : (int)ScanViewLib.DrawMethods.DrawAsSolid;
			scanPreferences.OverView = IsOverviewScan;
            // The panel's IsAutoRange value is stored in the AutoArrange field.
            scanPreferences.AutoArrange = IsAutoRange;
			scanPreferences.ClrDistance = ClrDistance.ToColorRef();
			scanPreferences.MaxCharge = MaxCharge;
			scanPreferences.ChargeDistance = ChargeDistance;
			scanPreferences.ClrChargeState = ClrChargeState.ToColorRef();
			scanPreferences.ChargeTicks = ChargeTicks;
		}

		/// <summary>
		/// Each setter below raises its own notification only when the value differs. The
		/// empty-name notification at the end then refreshes every binding, including the
		/// resource-backed header properties.
		/// </summary>
		internal void MsInitialise(DistillerData2 preferences = null) {
			ScanOptions scanPreferences = preferences != null ? preferences.ScanPrefs : ScanPreferences;
			ClrBackground = scanPreferences.ClrBackground.ToWpfColor();
			ClrGrid = scanPreferences.ClrGrid.ToWpfColor();
			ClrScan = scanPreferences.ClrScan.ToWpfColor();
			ClrText = scanPreferences.ClrText.ToWpfColor();
			ClrDistance = scanPreferences.ClrDistance.ToWpfColor();
			IsLineChecked = scanPreferences.DrawMethod == (int)ScanViewLib.DrawMethods.DrawAsLine;
			IsOverviewScan = scanPreferences.OverView;
			IsAutoRange = scanPreferences.AutoArrange;
			ChargeDistance = scanPreferences.ChargeDistance;
			MaxCharge = scanPreferences.MaxCharge;
			ClrChargeState = scanPreferences.ClrChargeState.ToWpfColor();
			ChargeTicks = scanPreferences.ChargeTicks;

			// Fresh converters are created on every call. They give each colour editor its
			// caption.
			scanBgColourControl_.DisplayTextConverter = new DisplayTextColourConverter(resources.Purifier.TXT_BACKGROUND);
			scanGridClrControl_.DisplayTextConverter = new DisplayTextColourConverter(resources.Purifier.TXT_AXIS);
			scanScanClrControl_.DisplayTextConverter = new DisplayTextColourConverter(resources.Purifier.TXT_SCAN);
			scanTextClrControl_.DisplayTextConverter = new DisplayTextColourConverter(resources.Purifier.TXT_TEXT);
			distanceClrControl_.DisplayTextConverter = new DisplayTextColourConverter(resources.Purifier.TXT_DISTANCE);
			clrChargeStateEditor_.DisplayTextConverter = new DisplayTextColourConverter(resources.Purifier.TXT_CHARGE);

			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
			}
		}

		/// <summary>
		/// CallerMemberName fills in the calling property's name, so the setters pass no argument.
		/// </summary>
		void raisePropertyChanged([CallerMemberName] string property = "") {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}
		#endregion
	}
}
