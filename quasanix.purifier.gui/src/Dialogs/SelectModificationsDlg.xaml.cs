/*
 * Lets the user split modifications from the configuration's mod file into fixed and variable
 * sets, shown in three list boxes: available, fixed and variable. The constructor keeps the
 * incoming title lists, loads every modification, then maps the titles to modification objects and
 * builds the available list from what is left over. Each move handler edits two collections and
 * replaces the target collection with a copy sorted by title. Collection setters and
 * CollectionChanged handlers then raise change notices for the six Is...Enabled button properties,
 * whose getters apply the fixed and variable rules. The dialog also listens to its own
 * PropertyChanged, so toggling show-hidden rebuilds only the available list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using quasanix.msparser;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.config;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier.gui.resources;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectModificationsDlg.xaml
    /// </summary>
    public partial class SelectModificationsDlg : Window, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Every modification read from the mod file; the three bound collections hold references
        /// to these same objects, so Contains and Remove match by reference.
        /// </summary>
        private List<PurifierModification> allModifications_;
        private ObservableCollection<PurifierModification> availableModifications_;
        private ObservableCollection<PurifierModification> currentFixedMods_;
        private ObservableCollection<PurifierModification> currentVarMods_;
        private bool showHidden_;
        /// <summary>
        /// Titles passed in by the caller; they are only read when the collections are populated
        /// and are never written back.
        /// </summary>
        private List<string> selectedFixedMods_;
        private List<string> selectedVarMods_;
        private bool icat_;
        private bool icatEnabled_;
        /// <summary>
        /// Upper limit on the number of variable modifications; IsSelectVariableEnabled and
        /// IsMoveFixedToVarEnabled refuse once CurrentVariableMods.Count reaches it.
        /// </summary>
        private int maxVarMods_;
        /// <summary>
        /// When set, every action that adds, removes or moves a variable modification is disabled;
        /// removing a fixed one stays allowed.
        /// </summary>
        private bool fixedOnly_;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Constructs modification selection dialog.
        /// </summary>
        /// <param name="fixedMods">currently selected fixed modifications</param>
        /// <param name="varMods">currently selected variable modifications</param>
        public SelectModificationsDlg(MascotConfigFiles mascotConfig, List<string> fixedMods, List<string> varMods, MascotServer server, bool icat = false, bool fixedOnly = false)
        {
            var modfile = mascotConfig.ModFile;

            fixedOnly_ = fixedOnly;
            selectedFixedMods_ = fixedMods;
            selectedVarMods_ = varMods;

            // Created before InitializeComponent and before any population, so that the getters
            // using them never meet a null collection; the two Current setters also attach their
            // CollectionChanged handlers here.
            AvailableModifications = new ObservableCollection<PurifierModification>();
            CurrentFixedMods = new ObservableCollection<PurifierModification>();
            CurrentVariableMods = new ObservableCollection<PurifierModification>();
            InitializeComponent();
            // Must come before msInitialise, which looks up the caller's titles in this list.
            allModifications_ = PurifierModification.InitialiseFrom(modfile, true);
            msInitialise();

            // From server 2.1.117 on, ICAT is forced off and its control disabled, whatever the
            // icat argument says; older servers take the argument and leave it editable.
            if (server.IsNewerThanOrSame(2, 1, 117))
            {
                IsIcat = false;
                IsIcatEnabled = false;
            }
            else
            {
                IsIcat = icat;
                IsIcatEnabled = true;
            }

            // Read from the options of the configuration's dat file.
            maxVarMods_ = mascotConfig.DatFile.getMascotOptions().getMaxVarMods();
        }

        #endregion // Constructors

        #region Properties

        public string ShowHiddenHeader { get { return resources.Purifier.TXT_SHOW_HIDDEN; } }
        public string ModificationsHeader { get { return resources.Purifier.TXT_MODIFICATIONS; } }
        public string FixedHeader { get { return resources.Purifier.TXT_FIXED; } }
        public string VariableHeader { get { return resources.Purifier.TXT_VARIABLE; } }
        public string ICATHeader { get { return resources.Purifier.TXT_ICAT; } }

        public string OKHeader { get { return resources.Purifier.TXT_OK; } }
        public string CancelHeader { get { return resources.Purifier.TXT_CANCEL; } }

        public ObservableCollection<PurifierModification> AvailableModifications
        {
            get { return availableModifications_; }
            set
            {
                if (availableModifications_ != value)
                {
                    availableModifications_ = value;
                    raisePropertyChanged();
                    raiseButtonEnabledEvents();
                }
            }
        }

        /// <summary>
        /// Replacing the collection moves the CollectionChanged subscription from the old instance
        /// to the new one, so that later Add and Remove calls still refresh the button states and
        /// the show-hidden state.
        /// </summary>
        public ObservableCollection<PurifierModification> CurrentFixedMods
        {
            get { return currentFixedMods_; }
            set
            {
                if (currentFixedMods_ != value)
                {
                    if (currentFixedMods_ != null)
                    {
                        currentFixedMods_.CollectionChanged -= currentFixedMods__CollectionChanged;
                    }

                    currentFixedMods_ = value;
                    currentFixedMods_.CollectionChanged += currentFixedMods__CollectionChanged;

                    raisePropertyChanged();
                    raisePropertyChanged("IsShowHiddenEnabled");
                    raiseButtonEnabledEvents();
                }
            }
        }

        public ObservableCollection<PurifierModification> CurrentVariableMods
        {
            get { return currentVarMods_; }
            set
            {
                if (currentVarMods_ != value)
                {
                    if (currentVarMods_ != null)
                    {
                        currentVarMods_.CollectionChanged -= currentVarMods__CollectionChanged;
                    }

                    currentVarMods_ = value;
                    currentVarMods_.CollectionChanged += currentVarMods__CollectionChanged;

                    raisePropertyChanged();
                    raisePropertyChanged("IsShowHiddenEnabled");
                    raiseButtonEnabledEvents();
                }
            }
        }

        public bool IsShowHidden
        {
            get { return showHidden_; }
            set
            {
                if (showHidden_ != value)
                {
                    showHidden_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public bool IsShowHiddenEnabled
        {
            get
            {
                // False as soon as any current fixed or variable modification is hidden.
                bool result = CurrentVariableMods.Where(m => m.IsHidden).Count() == 0 && CurrentFixedMods.Where(m => m.IsHidden).Count() == 0;

                // A getter with a side effect: when a hidden modification is in use, show-hidden
                // is forced on and the checkbox is disabled, so the user cannot hide an entry that
                // is selected. Turning it on also rebuilds the available list through
                // selectModificationsDlg_PropertyChanged.
                if (!result)
                {
                    IsShowHidden = true;
                }

                return result;
            }
        }

        public bool IsIcat
        {
            get { return icat_; }
            set
            {
                if (icat_ != value)
                {
                    icat_ = value;
                    raisePropertyChanged();
                }
            }
        }

        public bool IsIcatEnabled
        {
            get { return icatEnabled_; }
            set
            {
                if (icatEnabled_ != value)
                {
                    icatEnabled_ = value;
                    raisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Uses the same rules as moving a variable modification to fixed, applied to the item
        /// selected in the available list.
        /// </summary>
        public bool IsSelectFixedEnabled
        {
            get
            {
                if (modificationsListBox_.SelectedItem == null)
                {
                    return false;
                }

                return canBeFixed(modificationsListBox_.SelectedItem as PurifierModification);
            }
        }

        /// <summary>
        /// Deliberately not blocked by fixedOnly_, so fixed entries can still be removed in
        /// fixed-only mode.
        /// </summary>
        public bool IsRemoveFixedEnabled
        {
            get
            {
                if (fixedModsListBox_.SelectedItem == null)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsSelectVariableEnabled
        {
            get
            {
                if (modificationsListBox_.SelectedItem == null)
                {
                    return false;
                }

                // Example: with a limit of 9 and 9 variable modifications already chosen, this
                // returns false.
                if (CurrentVariableMods.Count >= maxVarMods_)
                {
                    return false;
                }

                if (fixedOnly_)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsRemoveVariableEnabled
        {
            get
            {
                if (varModsListBox_.SelectedItem == null)
                {
                    return false;
                }

                if (fixedOnly_)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsMoveVarToFixedEnabled
        {
            get
            {
                if (varModsListBox_.SelectedItem == null)
                {
                    return false;
                }

                if (fixedOnly_)
                {
                    return false;
                }

                return canBeFixed(varModsListBox_.SelectedItem as PurifierModification);
            }
        }

        public bool IsMoveFixedToVarEnabled
        {
            get
            {
                if (fixedModsListBox_.SelectedItem == null)
                {
                    return false;
                }

                if (CurrentVariableMods.Count >= maxVarMods_)
                {
                    return false;
                }

                if (fixedOnly_)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Decides whether a modification may join the fixed set. It must report CanBeFixed, share
        /// no residue with any current fixed modification and, if it sits at the N or C terminus,
        /// find that terminus free among the fixed modifications and among the other variable ones.
        /// </summary>
        private bool canBeFixed(PurifierModification modification)
        {
            if (!modification.CanBeFixed())
            {
                return false;
            }

            // Only fixed modifications are compared for shared residues; overlap with variable
            // modifications does not block the move.
            foreach (var fixedMod in CurrentFixedMods)
            {
                if (modification.HaveSharedResidues(fixedMod))
                {
                    return false;
                }
            }

            // Terminal modifications are limited to one per terminus.
            if (modification.Position == MOD_TYPES.MOD_TYPES_N_TERM || modification.Position == MOD_TYPES.MOD_TYPES_C_TERM)
            {
                foreach (var fixedMod in CurrentFixedMods)
                {
                    if (modification.Position == fixedMod.Position)
                    {
                        return false;
                    }
                }

                foreach (var varMod in CurrentVariableMods)
                {
                    // The modification itself is skipped, so a lone N-term variable modification
                    // can still move to fixed. Example: if a second variable N-term modification
                    // exists, the move is refused.
                    if (varMod != modification && varMod.Position == modification.Position)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the help page, fills the lists and sets the initial button states. The dialog
        /// subscribes to its own PropertyChanged only afterwards, so the notices raised while
        /// filling the lists reach no handler of its own.
        /// </summary>
        private void msInitialise()
        {
            HelpProvider.SetHelpString(this, "Documents/Reference/Pref_Mascot.htm");

            populateListBoxCollections();

            raiseButtonEnabledEvents();
            PropertyChanged += selectModificationsDlg_PropertyChanged;
        }

        /// <summary>
        /// With availableModificationsOnly false, the fixed and variable lists are rebuilt from the
        /// caller's titles. With true, they are kept as they are and only the available list is
        /// rebuilt.
        /// </summary>
        private void populateListBoxCollections(bool availableModificationsOnly = false)
        {
            using (new WaitCursor())
            {
                if (!availableModificationsOnly)
                {
                    CurrentFixedMods.Clear();
                    CurrentVariableMods.Clear();

                    // The variable titles are read inside this same check, so varMods must be
                    // non-null whenever fixedMods is non-null; when fixedMods is null, neither
                    // list is loaded.
                    if (selectedFixedMods_ != null)
                    {
                        foreach (var mod in selectedFixedMods_)
                        {
                            // Matching is an exact, case-sensitive title comparison that takes the
                            // first match; titles not found in the mod file are silently dropped.
                            var foundMod = allModifications_.Where(m => m.Title.Equals(mod)).FirstOrDefault();

                            if (foundMod != null)
                            {
                                CurrentFixedMods.Add(foundMod);
                            }
                        }

                        foreach (var mod in selectedVarMods_)
                        {
                            var foundMod = allModifications_.Where(m => m.Title.Equals(mod)).FirstOrDefault();

                            if (foundMod != null)
                            {
                                CurrentVariableMods.Add(foundMod);
                            }
                        }
                    }
                }

                // Cleared first, although it is then replaced by a new instance built in
                // allModifications_ order, not sorted by title.
                AvailableModifications.Clear();

                // With show-hidden on, hidden entries are shown too; entries already fixed or
                // variable are always left out.
                var availList = allModifications_.Where(m => IsShowHidden || !m.IsHidden).Where(m => !CurrentFixedMods.Contains(m)).Where(m => !CurrentVariableMods.Contains(m));

                // Assigning a new collection goes through the setter, which notifies the binding
                // and refreshes the button states.
                AvailableModifications = new ObservableCollection<PurifierModification>(availList);
            }
        }

        private void selectModificationsDlg_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler only reacts to this dialog's own notices, and only to IsShowHidden, so
            // the current selections survive a show-hidden toggle.
            if (sender == this)
            {
                if (e.PropertyName == "IsShowHidden")
                {
                    populateListBoxCollections(true);
                }
            }
        }

        #endregion // Methods

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName lets property setters call this without arguments and pass their own
        /// name.
        /// </summary>
        private void raisePropertyChanged([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion //PropertyChanged

        #region Event Handlers

        private void ok_Clicked(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal WPF window closes it; the caller then reads the
            // Current collections.
            DialogResult = true;
        }

        private void selectFixed_Clicked(object sender, RoutedEventArgs e)
        {
            // Takes the selection as it is; the button's enabled property is false while nothing
            // is selected.
            var mod = modificationsListBox_.SelectedItem as PurifierModification;

            AvailableModifications.Remove(mod);
            CurrentFixedMods.Add(mod);

            // ObservableCollection has no sort, so a sorted copy replaces it through the setter.
            // The Add above has already raised CollectionChanged on the old instance, so the
            // change notices fire twice.
            CurrentFixedMods = new ObservableCollection<PurifierModification>(CurrentFixedMods.OrderBy(i => i.Title));
        }

        private void deselectFixed_Clicked(object sender, RoutedEventArgs e)
        {
            var mod = fixedModsListBox_.SelectedItem as PurifierModification;

            CurrentFixedMods.Remove(mod);
            AvailableModifications.Add(mod);

            AvailableModifications = new ObservableCollection<PurifierModification>(AvailableModifications.OrderBy(i => i.Title));
        }

        private void selectVariable_Clicked(object sender, RoutedEventArgs e)
        {
            var mod = modificationsListBox_.SelectedItem as PurifierModification;

            AvailableModifications.Remove(mod);
            CurrentVariableMods.Add(mod);
            CurrentVariableMods = new ObservableCollection<PurifierModification>(CurrentVariableMods.OrderBy(i => i.Title));
        }

        private void deselectVariable_Clicked(object sender, RoutedEventArgs e)
        {
            var mod = varModsListBox_.SelectedItem as PurifierModification;

            CurrentVariableMods.Remove(mod);
            AvailableModifications.Add(mod);

            AvailableModifications = new ObservableCollection<PurifierModification>(AvailableModifications.OrderBy(i => i.Title));
        }

        private void varToFixed_Clicked(object sender, RoutedEventArgs e)
        {
            var mod = varModsListBox_.SelectedItem as PurifierModification;

            CurrentVariableMods.Remove(mod);
            CurrentFixedMods.Add(mod);

            CurrentFixedMods = new ObservableCollection<PurifierModification>(CurrentFixedMods.OrderBy(i => i.Title));
        }

        private void fixedToVar_Clicked(object sender, RoutedEventArgs e)
        {
            var mod = fixedModsListBox_.SelectedItem as PurifierModification;

            CurrentFixedMods.Remove(mod);
            CurrentVariableMods.Add(mod);

            CurrentVariableMods = new ObservableCollection<PurifierModification>(CurrentVariableMods.OrderBy(i => i.Title));
        }


        /// <summary>
        /// A change to either current list can change whether show-hidden may be toggled and which
        /// buttons apply.
        /// </summary>
        private void currentVarMods__CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            raisePropertyChanged("IsShowHiddenEnabled");
            raiseButtonEnabledEvents();
        }

        private void currentFixedMods__CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            raisePropertyChanged("IsShowHiddenEnabled");
            raiseButtonEnabledEvents();
        }

        private void modificationsListBox__SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            raiseButtonEnabledEvents();
        }

        private void fixedModsListBox__SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            raiseButtonEnabledEvents();
        }

        private void varModsListBox__SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            raiseButtonEnabledEvents();
        }

        /// <summary>
        /// Only raises the notices, so that bound controls read the six getters again and see the
        /// current selection and collection contents.
        /// </summary>
        private void raiseButtonEnabledEvents()
        {
            raisePropertyChanged("IsSelectFixedEnabled");
            raisePropertyChanged("IsRemoveFixedEnabled");
            raisePropertyChanged("IsSelectVariableEnabled");
            raisePropertyChanged("IsRemoveVariableEnabled");
            raisePropertyChanged("IsMoveVarToFixedEnabled");
            raisePropertyChanged("IsMoveFixedToVarEnabled");
        }

        #endregion //Event Handlers
    }
}
