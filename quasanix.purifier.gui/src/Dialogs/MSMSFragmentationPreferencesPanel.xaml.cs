/*
 * Edits the fragmentation settings: the fragment tolerance value and unit, the mass-mark layout,
 * the N- and C-terminal colours, the ion series, and the fixed and variable modifications.
 * Settings are loaded from a FragmentationPreferences (the Preferences setter, or MSInitialise
 * with a DistillerData2) or from a FragmentT plus GUIProjectDocument, into working copies held in
 * notifying properties. Nothing reaches the source until ApplyChanges (preferences path) or
 * UpdateFragmentT (FragmentT path) copies the working values back. The ion-series and modification
 * dialogs read server configuration from ParentDlg when it is set, otherwise from document_, so
 * one of them must be set before those buttons are used.
 */
namespace quasanix.purifier.gui.Dialogs
{
    using quasanix.purifier.gui.Help;
    using PurifierApiExtensionMethods;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using quasanix.purifier.gui.Lib;
    using quasanix.purifier.gui.resources;
    using quasanix.purifier.gui.Utilities;
    using quasanix.purifier_api;
    using quasanix.purifier_api.distillerdata;
    using quasanix.purifier_api.Fragment;
    using DevExpress.Xpf.Editors;
    using quasanix.purifier_api.Rover;

    public partial class MSMSFragmentationPreferencesPanel : UserControl, INotifyPropertyChanged
    {
        #region Properties

        private string fragmentTolerance_;
        public string FragTolHeader { get { return Purifier.IDS_FRAG_TOLERANCE; } }
        public string NTermHeader { get { return Purifier.IDS_NTERM; } }
        public string CTermHeader { get { return Purifier.IDS_CTERM; } }
        public string DisplayIonsHeader { get { return Purifier.IDS_DISPLAYIONS; } }
        public string ModificationsHeader { get { return Purifier.TXT_MODIFICATIONS; } }
        public PreferencesDlg ParentDlg
        {
            get { return parentDlg_; }
            set
            {
                if (parentDlg_ != value)
                {
                    parentDlg_ = value;
                }
            }
        }
        /// <summary>
        /// Assigning a different object at once reloads every working value through MSInitialise()
        /// with no argument, which reads from this property.
        /// </summary>
        public FragmentationPreferences Preferences {
            get { return preferences_; }
            set
            {
                if (preferences_ != value)
                {
                    preferences_ = value;
                    MSInitialise();
                }
            }
        }
        /// <summary>
        /// Filled by the constructor with the display strings of the DA, PPM and MMU tolerance
        /// kinds, in that order; SelectedUnit holds one of these strings as loaded from the source
        /// tolerance.
        /// </summary>
        public List<string> Units { get; private set; }
        public string SelectedUnit
        {
            get { return selectedUnit_; }
            set
            {
                if (selectedUnit_ != value)
                {
                    selectedUnit_ = value;
                    raisePropertyChanged("SelectedUnit");
                }
            }
        }
        private string selectedUnit_;
        /// <summary>
        /// Set on each mouse-down on the layout renderer to whether the left button is pressed; the
        /// double-click handler reads it to decide whether the next left-button release should be
        /// swallowed.
        /// </summary>
        private bool mmLayoutLeftButton_;
        /// <summary>
        /// Set by a left-button double click and cleared by the next left-button release, so that
        /// release does not open the layout dialog.
        /// </summary>
        private bool mmLayoutDblClicked_;
        private FragmentationPreferences preferences_;
        private Color ntermColour_;
        public Color NTermColour
        {
            get { return ntermColour_; }
            set
            {
                if (ntermColour_ != value)
                {
                    ntermColour_ = value;
                    raisePropertyChanged("NTermColour");
                }
            }
        }
        private Color ctermColour_;
        public Color CTermColour
        {
            get { return ctermColour_; }
            set
            {
                if (ctermColour_ != value)
                {
                    ctermColour_ = value;
                    raisePropertyChanged("CTermColour");
                }
            }
        }
        /// <summary>
        /// Only numeric or blank text is stored; any other text is dropped without notification, so
        /// the stored value stays the last valid one.
        /// </summary>
        public string FragmentTolerance
        {
            get { return fragmentTolerance_; }
            set
            {
                if (fragmentTolerance_ != value)
                {
                    if (value.IsNumeric() || value.IsNullOrWhiteSpace())
                    {
                        fragmentTolerance_ = value;
                        raisePropertyChanged("FragmentTolerance");
                    }
                }
            }
        }
        /// <summary>
        /// Returns the renderer's own layout object, not a copy, so CopyFrom on it changes what the
        /// renderer holds and what ApplyChanges or UpdateFragmentT later write back.
        /// </summary>
        public MassMarkLayout MMLayout
        {
            get { return mmRenderer_.MassMarkLayout; }
        }
        private string selectedIonsSeriesText_;
        public string SelectedIonsString
        {
            get { return selectedIonsSeriesText_; }
            set
            {
                if (selectedIonsSeriesText_ != value)
                {
                    selectedIonsSeriesText_ = value;
                    raisePropertyChanged("SelectedIonsString");
                }
            }
        }
        private PurifierIonSeriesCollection selectedIonsSeries_;
        /// <summary>
        /// Replacing the collection with a different instance rebuilds the ion text block and
        /// SelectedIonsString; changing items inside the same instance does not refresh them.
        /// </summary>
        private PurifierIonSeriesCollection selectedIonsSeries
        {
            get { return selectedIonsSeries_; }
            set
            {
                if (selectedIonsSeries_ != value)
                {
                    selectedIonsSeries_ = value;
                    updateIonsSeriesText();
                }
            }

        }

        private PreferencesDlg parentDlg_;
        private string modsTT_;
        private List<string> variableMods_;
        private List<string> fixedMods_;
        private bool configAvailable_;
        private FragmentT fragmentation_;
        private GUIProjectDocument document_;
        /// <summary>
        /// Every read rebuilds the modifications text block as a side effect, so raising
        /// "ModificationsString" from the Mods and ITMods setters is what refreshes the displayed
        /// text.
        /// </summary>
        public string ModificationsString
        {
            get
            {
                updateModsText();
                return modsTT_;
            }
        }

		/// <summary>
		/// Mods holds the fixed modifications and ITMods the variable ones; both compare by
		/// reference, so callers assign new lists for the change to be raised.
		/// </summary>
		public List<string> Mods
		{
			get { return fixedMods_; }
			set
			{
				if (fixedMods_ != value)
				{
					fixedMods_ = value;
					raisePropertyChanged("Mods");
                    raisePropertyChanged("ModificationsString");
				}
			}
		}

        public List<string> ITMods
        {
            get { return variableMods_;}
            set
            {
                if (variableMods_ != value)
                {
                    variableMods_ = value;
                    raisePropertyChanged("ITMods");
                    raisePropertyChanged("ModificationsString");
                }
            }
        }

        public bool IsConfigAvailable
        {
            get { return configAvailable_; }
            set
            {
                if (configAvailable_ != value)
                {
                    configAvailable_ = value;
                    raisePropertyChanged("IsConfigAvailable");
                }
            }
        }

        #endregion Properties

        /// <summary>
        /// Units is filled before InitializeComponent; the two colour pickers are then given
        /// converters carrying the N-term and C-term header texts, and a help topic is attached to
        /// the panel.
        /// </summary>
        public MSMSFragmentationPreferencesPanel()
        {
            Units = new List<string>();
            Units.Add(ToleranceExtensionMethods.ToDisplayString(Tolerance.TOLERANCE.TOL_DA));
            Units.Add(ToleranceExtensionMethods.ToDisplayString(Tolerance.TOLERANCE.TOL_PPM));
            Units.Add(ToleranceExtensionMethods.ToDisplayString(Tolerance.TOLERANCE.TOL_MMU));
            InitializeComponent();
            nTermClr_.DisplayTextConverter = new DisplayTextColourConverter(NTermHeader);
            cTermClr_.DisplayTextConverter = new DisplayTextColourConverter(CTermHeader);
            HelpProvider.SetHelpString(this, "Documents/Reference/Pref_Frag.htm");
        }

        /// <summary>
        /// Use for main file you are doing a file specific config
        /// </summary>
        /// <param name="preferences"></param>
        internal void MSInitialise(DistillerData2 preferences = null)
        {
            // With no argument the source is Preferences, which must already be set; with a
            // DistillerData2 its FragmentationPrefs are read and Preferences is left untouched.
            FragmentationPreferences fragPrefsIn = (preferences == null) ? Preferences : preferences.FragmentationPrefs;
            FragmentTolerance = string.Format("{0}", fragPrefsIn.FragmentationOptions.FragmentTolerance.Value);
            SelectedUnit = fragPrefsIn.FragmentationOptions.FragmentTolerance.Unit;
            // The layout is copied into a new object so edits in this panel stay off the source
            // until ApplyChanges copies them back.
            var mmLayout = new MassMarkLayout();
            mmLayout.CopyFrom(fragPrefsIn.MMLayout);
            mmRenderer_.MassMarkLayout = mmLayout;
            NTermColour = fragPrefsIn.ClrNTerm.ToWpfColor();
            CTermColour = fragPrefsIn.ClrCTerm.ToWpfColor();
            selectedIonsSeries = new PurifierIonSeriesCollection(fragPrefsIn.FragmentationOptions.GetIonSeries());
            var fixedMod = fragPrefsIn.FragmentationOptions.GetFixedModifications();
            var variableMod = fragPrefsIn.FragmentationOptions.GetVariableModifications();
            // A null list from the source leaves the previously loaded Mods or ITMods in place
            // rather than clearing them.
            if (fixedMod != null)
            {
                Mods = new List<string>(fixedMod);
            }
            if (variableMod != null)
            {
                ITMods = new List<string>(variableMod);
            }
            // Configuration counts as available unless a DistillerData2 is passed whose default
            // server has no taxonomy file.
            IsConfigAvailable = true;
            if (preferences != null && preferences.DefaultMascotServer.ConfigFiles.TaxonomyFile == null)
            {
                IsConfigAvailable = false;
            }
        }
        

        /// <summary>
        /// Initialise the panel with the given fragmentation settings of a document.
        /// Nothing is done unless both are given.
        /// </summary>
        /// <param name="fragmentation"></param>
        /// <param name="document"></param>
        internal void MSInitialise(FragmentT fragmentation, GUIProjectDocument document)
        {
            // Does nothing unless both arguments are non-null.
            FragmentT fragmentIn = fragmentation;
            if (fragmentation != null && document != null)
            {
                // The handler moves to the new FragmentT only when the instance changes, so
                // calling again with the same FragmentT does not subscribe twice, and the old one
                // stops updating ITMods.
                if (fragmentation_ != fragmentation)
                {
                    if (fragmentation_ != null)
                    {
                        fragmentation_.SearchOptions.PropertyChanged -= searchOptions_PropertyChanged;
                    }
                    fragmentation_ = fragmentation;
                    fragmentation_.SearchOptions.PropertyChanged += searchOptions_PropertyChanged;
                }
                document_ = document;

                FragmentTolerance = string.Format("{0}", fragmentIn.SearchOptions.FragmentTolerance.Value);
                SelectedUnit = fragmentIn.SearchOptions.FragmentTolerance.Unit;

                // As in the preferences overload, the renderer gets a copy of the layout so the
                // FragmentT is only changed by UpdateFragmentT.
                var mmLayout = new MassMarkLayout();
                mmLayout.CopyFrom(fragmentIn.MMLayout);
                mmRenderer_.MassMarkLayout = mmLayout;
                NTermColour = fragmentIn.NTermClr.ToWpfColor();
                CTermColour = fragmentIn.CTermClr.ToWpfColor();
                selectedIonsSeries = new PurifierIonSeriesCollection(fragmentIn.SearchOptions.GetIonSeries());
                var fixedMod = fragmentIn.SearchOptions.GetFixedModifications();
                var variableMod = fragmentIn.SearchOptions.GetVariableModifications();
                if (fixedMod != null)
                {
                    Mods = new List<string>(fixedMod);
                }
                if (variableMod != null)
                {
                    ITMods = new List<string>(variableMod);
                }
                if (document != null)
                {
                    IsConfigAvailable = true;
                }
            }
        }
        
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void raisePropertyChanged([CallerMemberName]string property = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion INotifyPropertyChanged


        /// <summary>
        /// Writes the working values into the attached FragmentT; without one, set by the FragmentT
        /// overload of MSInitialise, nothing happens.
        /// </summary>
        internal void UpdateFragmentT()
        {
            if (fragmentation_ != null)
            {
                var thisFragmentT = fragmentation_;
                thisFragmentT.SearchOptions.FragmentTolerance.Value = FragmentTolerance.ToDouble(0.0);
                thisFragmentT.SearchOptions.FragmentTolerance.Unit = SelectedUnit;
                
                //Copy the settings out of the temporary mass mark layout 
                thisFragmentT.MMLayout.CopyFrom(mmRenderer_.MassMarkLayout);
                
                //Set layout fragment colors from colors chosen in this dialog.
                thisFragmentT.NTermClr = NTermColour.ToColorRef();
                thisFragmentT.CTermClr = CTermColour.ToColorRef();
                
                // Ion series are cleared and then re-added as the integer codes of each
                // MascotIonSeries, in the order of the panel's collection, so the target ends up
                // with exactly the panel's selection.
                thisFragmentT.SearchOptions.IonsSeries.Clear();
                foreach (PurifierIonSeries ionSeries in selectedIonsSeries)
                {
                    thisFragmentT.SearchOptions.AddIonsSeries((int)ionSeries.MascotIonSeries);
                }
                // If this raises a "Modifications" change on SearchOptions,
                // searchOptions_PropertyChanged reloads ITMods from it.
                thisFragmentT.SearchOptions.SetSelectedModifications(Mods, ITMods);
            }
        }

        /// <summary>
        /// Updates preferences from UI as the user may have just changed some values.
        /// </summary>
        internal void ApplyChanges(DistillerData2 preferences = null)
        {
            // The same write-back as UpdateFragmentT, but the target is the passed
            // DistillerData2's FragmentationPrefs, or Preferences when none is passed.
            FragmentationPreferences prefsToSet = (preferences != null) ? preferences.FragmentationPrefs : Preferences;

            prefsToSet.FragmentationOptions.FragmentTolerance.Value = FragmentTolerance.ToDouble(0.0);
            prefsToSet.FragmentationOptions.FragmentTolerance.Unit = SelectedUnit;
            prefsToSet.MMLayout.CopyFrom(mmRenderer_.MassMarkLayout);
            prefsToSet.ClrNTerm = NTermColour.ToColorRef();
            prefsToSet.ClrCTerm = CTermColour.ToColorRef();
            prefsToSet.FragmentationOptions.IonsSeries.Clear();
            foreach(PurifierIonSeries ionSeries in selectedIonsSeries)
            {
                prefsToSet.FragmentationOptions.AddIonsSeries((int)ionSeries.MascotIonSeries);
            }
            prefsToSet.FragmentationOptions.SetSelectedModifications(this.Mods, this.ITMods);
        }

        /// <summary>
        /// Opens the layout dialog on a single-click release unless a double click has just been
        /// recorded; in that case the flag is cleared and this release is ignored.
        /// </summary>
        private void mmRenderer__MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                if (mmLayoutDblClicked_)
                {
                    mmLayoutDblClicked_ = false;
                    return;
                }
                if (e.ClickCount == 1)
                {
                    // The dialog edits a copy; the renderer's layout changes only when the dialog
                    // returns true and its layout differs, and only then is "MMLayout" raised.
                    var mmLayout = new MassMarkLayout();
                    mmLayout.CopyFrom(MMLayout);
                    MassMarkLayoutDlg dlg = new MassMarkLayoutDlg(mmLayout);
                    dlg.Owner = this.FindParent<Window>();
                    var result = dlg.BusyShowDialog();
                    if (result.HasValue && result.Value)
                    {
                        if (!MMLayout.CheckEquality(dlg.MassMarkLayout))
                        {
                            MMLayout.CopyFrom(dlg.MassMarkLayout);
                            raisePropertyChanged("MMLayout");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the event handled; a double click with the left button pressed sets the flag that
        /// makes the next left-button release skip the dialog.
        /// </summary>
        private void mmRenderer__MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                if (mmLayoutLeftButton_)
                {
                    mmLayoutDblClicked_ = true;
                    return;
                }
                mmLayoutDblClicked_ = false;
            }
        }

        private void mmRenderer__MouseDown(object sender, MouseButtonEventArgs e)
        {
            mmLayoutLeftButton_ = (e.LeftButton == MouseButtonState.Pressed);
        }

        /// <summary>
        /// Only "Modifications" changes from the attached FragmentT's SearchOptions are handled,
        /// and only the variable list is reloaded; a null list becomes an empty one, so the
        /// displayed text is cleared.
        /// </summary>
        private void searchOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (fragmentation_ != null &&
                sender == fragmentation_.SearchOptions &&
                e.PropertyName == "Modifications")
            {
                var variableMods = fragmentation_.SearchOptions.GetVariableModifications();
                if (variableMods != null)
                {
                    ITMods = new List<string>(variableMods);
                }
                else
                {
                    ITMods = new List<string>();
                }
            }
        }

        /// <summary>
        /// Builds two strings from the series titles: the text block gets them all on one line
        /// joined by "; ", and SelectedIonsString also gets a line break once the counter passes
        /// three.
        /// </summary>
        private void updateIonsSeriesText()
        {
            tbSelectedIons_.Inlines.Clear();
            StringBuilder builder = new StringBuilder();
            StringBuilder builderToolTip = new StringBuilder();
            if (selectedIonsSeries != null)
            {
                var freeSpaces = 0;
                foreach (PurifierIonSeries ionSeries in selectedIonsSeries)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append("; ");
                        builderToolTip.Append("; ");
                    }
                    // The counter is reset to 0 after a break, so the first line holds three
                    // titles and later lines four: with titles a to e SelectedIonsString is "a; b;
                    // c; " then a break, then "d; e".
                    freeSpaces++;
                    if (freeSpaces > 3)
                    {
                        builder.Append("\r\n");
                        freeSpaces = 0;
                    }
                    builder.Append(ionSeries.Title);
                    builderToolTip.Append(ionSeries.Title);
                }
            }
            tbSelectedIons_.Inlines.Add(builderToolTip.ToString());
            SelectedIonsString = builder.ToString();
        }
        /// <summary>
        /// Writes fixed modifications as plain text joined by "; " and variable ones as an italic
        /// run, and sets modsTT_ to both together.
        /// </summary>
        private void updateModsText()
        {
            tbSelectedMods_.Inlines.Clear();
            if (fixedMods_ != null)
            {
                var fixedModsStrBuilder = new StringBuilder();
                foreach (var mod in fixedMods_)
                {
                    if (fixedModsStrBuilder.Length > 0)
                    {
                        fixedModsStrBuilder.Append("; ");
                    }
                    fixedModsStrBuilder.Append(mod);
                }
                modsTT_ = fixedModsStrBuilder.ToString();
                tbSelectedMods_.Inlines.Add(fixedModsStrBuilder.ToString());
            }
            if (variableMods_ != null)
            {
                var variableModsStrBuilder = new StringBuilder();
                foreach (var variableMod in variableMods_)
                {
                    // A variable entry is preceded by "; " when any fixed modifications exist or
                    // it is not the first; with fixed A, B and variable C the text is "A; B" then
                    // italic "; C", and modsTT_ is "A; B; C".
                    if ((fixedMods_ != null && fixedMods_.Count > 0) || variableModsStrBuilder.Length > 0)
                    {
                        variableModsStrBuilder.Append("; ");
                    }
                    variableModsStrBuilder.Append(variableMod);
                }
                modsTT_ += variableModsStrBuilder.ToString();
                tbSelectedMods_.Inlines.Add(new Run(variableModsStrBuilder.ToString())
                {
                    FontStyle = FontStyles.Italic
                });
            }
        }

        /// <summary>
        /// The dialog gets the current selection and all ion series offered by the default server,
        /// taken from ParentDlg's preferences or else from the document's project data; the
        /// selection is replaced only when the dialog returns true.
        /// </summary>
        private void btnDisplayIons__Click(object sender, RoutedEventArgs e)
        {
            IonSeriesDlg dlg = null;
            if (ParentDlg != null)
            {
                dlg = new IonSeriesDlg(selectedIonsSeries, ParentDlg.Preferences.DefaultMascotServer.ConfigFiles.AllIonsSeries, ParentDlg.Preferences);
            }
            else
            {
                dlg = new IonSeriesDlg(selectedIonsSeries, document_.ProjectManager.DistillerData.DefaultMascotServer.ConfigFiles.AllIonsSeries, document_.ProjectManager.DistillerData);
            }
            dlg.Owner = this.FindParent<Window>();
            var result = dlg.BusyShowDialog();
            if (result.HasValue && result.Value)
            {
                selectedIonsSeries = dlg.SelectedIonsSeries;
            }
        }

        private void modifications_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers building the dialog and is paused before it is shown modally.
            using (var waitCursor = new WaitCursor())
            {
                SelectModificationsDlg dlg = null;
                if (ParentDlg != null)
                {
                    dlg = new SelectModificationsDlg(ParentDlg.Preferences.DefaultMascotServer.ConfigFiles, Mods, ITMods, ParentDlg.Preferences.DefaultMascotServer, false, true);
                }
                else
                {
                    dlg = new SelectModificationsDlg(document_.ProjectManager.DistillerData.DefaultMascotServer.ConfigFiles, Mods, ITMods, document_.ProjectManager.DistillerData.DefaultMascotServer, false, true);
                }
                waitCursor.PauseWait();
                dlg.Owner = this.FindParent<Window>();
                var result = dlg.BusyShowDialog();
                if (result.HasValue && result.Value)
                {
                    // The chosen modifications are stored as their titles in new lists, so both
                    // setters raise their changes and the modifications text is rebuilt.
                    Mods = new List<string>(dlg.CurrentFixedMods.Select(m => m.Title));
                    ITMods = new List<string>(dlg.CurrentVariableMods.Select(m => m.Title));
                }
            }
        }
    }
}
