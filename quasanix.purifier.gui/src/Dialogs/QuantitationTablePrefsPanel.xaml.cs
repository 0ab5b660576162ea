/*
 * Holds one on/off flag per optional quantitation table column and moves those flags to and from
 * the QuantTablePrefs of a DistillerData2. Assigning Preferences loads every column's visibility
 * into fifteen bool properties through msInitialise. Each of those properties raises
 * PropertyChanged only when its value really changes, so listeners hear only real changes.
 * ApplyChanges runs the other way, writing every flag back with SetColumnVisibility, either to a
 * passed-in object or to Preferences. The header getters return resources.Purifier strings for
 * display, and the select-all handler ticks the panel's check boxes.
 */
using quasanix.purifier.gui.Utilities;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using quasanix.purifier_api.distillerdata;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for QuantitationTablePrefsPanel.xaml
    /// </summary>

    public partial class QuantitationTablePrefsPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The object msInitialise reads from and ApplyChanges writes to by default; it stays null
        /// until Preferences is assigned.
        /// </summary>
        private DistillerData2 preferences_;
        /// <summary>
        /// Each header getter reads resources.Purifier on every call rather than caching a value at
        /// construction.
        /// </summary>
        public string OptionalFieldsLabelHeader { get { return resources.Purifier.IDH_QUANT_TABLE_OPTIONAL; } }
        public string SelectAllHeader { get { return resources.Purifier.IDH_SELECT_ALL; } }

        /// <summary>
        /// These getters raise no PropertyChanged, so a binding to them will not pick up a later
        /// change in the resource value.
        /// </summary>
        public string ProteinHeader { get { return resources.Purifier.IDS_PROTEIN; } }
        public string PeptideHeader { get { return resources.Purifier.TXT_PEPTIDE; } }
        public string MascotMatchHeader { get { return resources.Purifier.IDH_MASCOT_MATCH; } }

        public string ProteinNoHeader { get { return resources.Purifier.IDS_PROTTABLE_NUM; } }
        public string ComponentHeader { get { return resources.Purifier.IDS_PEPTABLE_COMPONENT; } }
        public string DescriptionHeader { get { return resources.Purifier.IDS_PROTTABLE_DESCRIPTION; } }
        public string MassHeader { get { return resources.Purifier.IDS_PROTTABLE_MASS; } }
        public string ScoreHeader { get { return resources.Purifier.IDS_PROTTABLE_SCORE; } }
        public string CorrelationHeader { get { return resources.Purifier.IDS_MATCHTABLE_CORRELATION; } }
        public string FractionHeader { get { return resources.Purifier.IDS_MATCHTABLE_FRACTION; } }
        public string IntensityHeader { get { return resources.Purifier.IDS_MATCHTABLE_INTENSITY; } }
        public string ModificationsHeader { get { return resources.Purifier.IDS_MATCHTABLE_MODIFICATION; } }
        public string StdErrHeader { get { return resources.Purifier.IDS_MATCHTABLE_STDERR; } }
        public string DeltaHeader { get { return resources.Purifier.IDS_PEPTABLE_DELTA; } }
        public string MrCalcHeader { get { return resources.Purifier.IDS_PEPTABLE_MRCALC; } }
        public string ObservedHeader { get { return resources.Purifier.IDS_PEPTABLE_OBSERVED; } }
        public string RankHeader { get { return resources.Purifier.IDS_PEPTABLE_RANK; } }        

        /// <summary>
        /// Assigning reloads every flag from the new object through msInitialise, but only when the
        /// value differs by !=. Reassigning the same object does not reload, so flags edited since
        /// the last load are kept. Assigning null stores null and leaves every flag as it was,
        /// because msInitialise skips a null Preferences.
        /// </summary>
        internal DistillerData2 Preferences
        {
            get { return preferences_; }
            set
            {
                if (preferences_ != value)
                {
                    preferences_ = value;
                    msInitialise();
                }
            }
        }

        /// <summary>
        /// Every flag below follows this pattern: the setter ignores an unchanged value, otherwise
        /// stores it and raises PropertyChanged with the property's own name. That string must
        /// match the property name exactly for listeners to react.
        /// </summary>
        private bool proteinNo_;
        public bool IsProteinNoChecked
        {
            get { return proteinNo_; }
            set
            {
                if (proteinNo_ != value)
                {
                    proteinNo_ = value;
                    raisePropertyChanged("IsProteinNoChecked");
                }
            }
        }

        private bool component_;
        public bool IsComponentChecked
        {
            get { return component_; }
            set
            {
                if (component_ != value)
                {
                    component_ = value;
                    raisePropertyChanged("IsComponentChecked");
                }
            }
        }
        
        private bool description_;
        public bool IsDescriptionChecked
        {
            get { return description_; }
            set
            {
                if (description_ != value)
                {
                    description_ = value;
                    raisePropertyChanged("IsDescriptionChecked");
                }
            }
        }

        private bool mass_;
        public bool IsMassChecked
        {
            get { return mass_; }
            set
            {
                if (mass_ != value)
                {
                    mass_ = value;
                    raisePropertyChanged("IsMassChecked");
                }
            }
        }

        private bool score_;
        public bool IsScoreChecked
        {
            get { return score_; }
            set
            {
                if (score_ != value)
                {
                    score_ = value;
                    raisePropertyChanged("IsScoreChecked");
                }
            }
        }

        private bool correlation_;
        public bool IsCorrelationChecked
        {
            get { return correlation_; }
            set
            {
                if (correlation_ != value)
                {
                    correlation_ = value;
                    raisePropertyChanged("IsCorrelationChecked");
                }
            }
        }

        private bool fraction_;
        public bool IsFractionChecked
        {
            get { return fraction_; }
            set
            {
                if (fraction_ != value)
                {
                    fraction_ = value;
                    raisePropertyChanged("IsFractionChecked");
                }
            }
        }

        private bool intensity_;
        public bool IsIntensityChecked
        {
            get { return intensity_; }
            set
            {
                if (intensity_ != value)
                {
                    intensity_ = value;
                    raisePropertyChanged("IsIntensityChecked");
                }
            }
        }

        private bool modifications_;
        public bool IsModificationsChecked
        {
            get { return modifications_; }
            set
            {
                if (modifications_ != value)
                {
                    modifications_ = value;
                    raisePropertyChanged("IsModificationsChecked");
                }
            }
        }

        private bool stderr_;
        public bool IsStdErrChecked
        {
            get { return stderr_; }
            set
            {
                if (stderr_ != value)
                {                    
                    stderr_ = value;
                    raisePropertyChanged("IsStdErrChecked");
                }
            }
        }

        private bool delta_;
        public bool IsDeltaChecked
        {
            get { return delta_; }
            set
            {
                if (delta_ != value)
                {
                    delta_ = value;
                    raisePropertyChanged("IsDeltaChecked");
                }
            }
        }

        private bool mrcalc_;
        public bool IsMrCalcChecked
        {
            get { return mrcalc_; }
            set
            {
                if (mrcalc_ != value)
                {
                    mrcalc_ = value;
                    raisePropertyChanged("IsMrCalcChecked");
                }
            }
        }

        private bool observed_;
        public bool IsObservedChecked
        {
            get { return observed_; }
            set
            {
                if (observed_ != value)
                {
                    observed_ = value;
                    raisePropertyChanged("IsObservedChecked");
                }
            }
        }

        private bool rank_;
        public bool IsRankChecked
        {
            get { return rank_; }
            set
            {
                if (rank_ != value)
                {
                    rank_ = value;
                    raisePropertyChanged("IsRankChecked");
                }
            }
        }

        /// <summary>
        /// Maps to the PEPTIDE_SCORE column, separate from IsScoreChecked, which maps to SCORE.
        /// </summary>
        private bool peptideScore_;
        public bool IsPeptideScoreChecked
        {
            get { return peptideScore_; }
            set
            {
                if (peptideScore_ != value)
                {
                    peptideScore_ = value;
                    raisePropertyChanged("IsPeptideScoreChecked");
                }
            }
        }
                        
        /// <summary>
        /// Only builds the XAML-defined content; every flag starts false and stays so until
        /// Preferences is assigned.
        /// </summary>
        public QuantitationTablePrefsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised through raisePropertyChanged by each flag setter, including once for each flag
        /// whose value msInitialise changes while loading.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies all fifteen flags into the QuantTablePrefs of preferences when one is passed,
        /// otherwise into Preferences; when both are null it does nothing. Passing another
        /// DistillerData2 writes the current choices there and leaves Preferences untouched.
        /// Example: Preferences loads with RANK hidden, so IsRankChecked is false; the user sets it
        /// true, and ApplyChanges() then calls SetColumnVisibility(RANK, true) on Preferences.
        /// </summary>
        internal void ApplyChanges(DistillerData2 preferences = null)
        {
            var targetPreferences = (preferences != null ? preferences : Preferences);
            if (targetPreferences != null)
            {
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.PROTEIN_NUM, IsProteinNoChecked);
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.COMPONENT, IsComponentChecked);
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.DESCRIPTION, IsDescriptionChecked);
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.MASS, IsMassChecked);
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.SCORE, IsScoreChecked);
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.CORRELATION, IsCorrelationChecked);
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.FRACTION, IsFractionChecked);
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.INTENSITY, IsIntensityChecked);
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.MODIFICATIONS, IsModificationsChecked);
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.STDERR, IsStdErrChecked);
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.DELTA, IsDeltaChecked);
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.MR_CALCULATED, IsMrCalcChecked);
                // The Observed flag is stored as MR_EXPERIMENTAL, the same column msInitialise
                // reads it from.
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.MR_EXPERIMENTAL, IsObservedChecked);
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.RANK, IsRankChecked);
                targetPreferences.QuantTablePrefs.SetColumnVisibility(QuantitationTableOptions.QuantTableColumns_e.PEPTIDE_SCORE, IsPeptideScoreChecked);
            }
        }

        /// <summary>
        /// Pulls each column's visibility from Preferences.QuantTablePrefs into the matching flag.
        /// It assigns through the properties rather than the fields, which is what raises
        /// PropertyChanged for each value that changes. A null Preferences leaves every flag
        /// unchanged.
        /// </summary>
        private void msInitialise()
        {
            if (Preferences != null)
            {
                IsProteinNoChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.PROTEIN_NUM);
                IsComponentChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.COMPONENT);
                IsDescriptionChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.DESCRIPTION);
                IsMassChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.MASS);
                IsScoreChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.SCORE);
                IsCorrelationChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.CORRELATION);
                IsFractionChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.FRACTION);
                IsIntensityChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.INTENSITY);
                IsModificationsChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.MODIFICATIONS);
                IsStdErrChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.STDERR);
                IsDeltaChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.DELTA);
                IsMrCalcChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.MR_CALCULATED);
                IsObservedChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.MR_EXPERIMENTAL);
                IsRankChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.RANK);
                IsPeptideScoreChecked = Preferences.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.PEPTIDE_SCORE);
            }
        }

        /// <summary>
        /// PropertyChanged is null while nothing has subscribed. The check avoids a
        /// NullReferenceException when flags change before any listener attaches, for example
        /// during an early load.
        /// </summary>
        private void raisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Ticks every CheckBox that GetAllVisualChildren returns for this panel. The != true test
        /// also catches a box in the indeterminate (null) state. The flags change only through
        /// whatever those boxes are bound to, and nothing reaches the preferences until
        /// ApplyChanges runs.
        /// </summary>
        private void selectAllButton__Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox c in this.GetAllVisualChildren<CheckBox>())
            {
                if (c.IsChecked != true)
                    c.IsChecked = true;
            }
        }
    }
}
