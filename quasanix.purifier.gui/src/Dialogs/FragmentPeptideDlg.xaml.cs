/*
 * Collects a peptide sequence, its N- and C-terminal modifications and a name for an MS/MS
 * fragmentation, as steps of a wizard. The caller sets the Mascot server, the project document and
 * the fragmentation in any order. Each setter calls msInitialise, which does its work only once
 * all three are present. It then passes them to the sequence editor and the preferences panel and
 * fills both terminal modification lists and their selections. The Next and Finish handlers write
 * the chosen values back into the dialog's own FragmentT. They cancel the step on a blank sequence
 * or on any exception, and only Finish sets DialogResult.
 */
using quasanix.msparser;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.settings;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for FragmentPeptideDlg.xaml
    /// </summary>
    public partial class FragmentPeptideDlg : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the editable FragmentationName, which starts from Fragmentation.Name;
        /// FragmentationTitle is a fixed resource string and does not use this field.
        /// </summary>
        string fragmentationTitle_ = null;

        /// <summary>
        /// Created lazily by PeptideNTermMods and then only cleared and refilled, so a binding to
        /// the collection stays attached across re-initialisation.
        /// </summary>
        ObservableCollection<Tuple<string, PurifierModification>> peptideNTermMods_ = null;
        Tuple<string, PurifierModification> peptideNTermMod_ = null;

        /// <summary>
        /// Holds the FragmentT built from the value given to the setter, so the getter returns that
        /// new object rather than the instance the caller passed.
        /// </summary>
        FragmentT fragmentation_ = null;

        ObservableCollection<Tuple<string, PurifierModification>> peptideCTermMods_ = null;
        Tuple<string, PurifierModification> peptideCTermMod_ = null;

        MascotServer server_ = null;

        GUIProjectDocument document_ = null;

        /// <summary>
        /// Only builds the UI; the lists stay empty until MascotServer, Document and Fragmentation
        /// have all been set.
        /// </summary>
        public FragmentPeptideDlg()
        {
            InitializeComponent();
        }

        public string FragmentationTitle { get { return resources.Purifier.IDS_MSMS_FRAGMENTATION; } }

        public string SequenceHeader { get { return resources.Purifier.IDS_SEQUENCE; } }

        public string ProteinChemistryHeader { get { return resources.Purifier.IDS_PROTEIN_CHEMISTRY; } }

        public string PeptideNTermHeader { get { return resources.Purifier.IDS_PEPTIDE_N_TERM; } }

        public string PeptideCTermHeader { get { return resources.Purifier.IDS_PEPTIDE_C_TERM; } }

        public string NameHeader { get { return resources.Purifier.IDH_NAME; } }

        public string FragmentationName
        {
            get
            {
                return fragmentationTitle_;
            }
            set
            {
                // Raises PropertyChanged only when the name actually differs.
                if (fragmentationTitle_ != value)
                {
                    fragmentationTitle_ = value;
                    raisePropertyChanged("FragmentationName");
                }
            }
        }
        public string FragmentationNameToolTip { get { return resources.Purifier.TXT_PEP_FRAG_TT; } }

        public ObservableCollection<Tuple<string, PurifierModification>> PeptideNTermMods
        {
            get
            {
                if (peptideNTermMods_ == null)
                {
                    peptideNTermMods_ = new ObservableCollection<Tuple<string, PurifierModification>>();
                }
                return peptideNTermMods_;
            }
        }

        public Tuple<string, PurifierModification> SelectedPeptideNTermMod
        {
            get
            {
                return peptideNTermMod_;
            }
            set
            {
                if (peptideNTermMod_ != value)
                {
                    peptideNTermMod_ = value;
                    raisePropertyChanged("SelectedPeptideNTermMod");
                }
            }
        }

        public ObservableCollection<Tuple<string, PurifierModification>> PeptideCTermMods
        {
            get
            {
                if (peptideCTermMods_ == null)
                {
                    peptideCTermMods_ = new ObservableCollection<Tuple<string, PurifierModification>>();
                }
                return peptideCTermMods_;
            }
        }

        public Tuple<string, PurifierModification> SelectedPeptideCTermMod
        {
            get
            {
                return peptideCTermMod_;
            }
            set
            {
                if (peptideCTermMod_ != value)
                {
                    peptideCTermMod_ = value;
                    raisePropertyChanged("SelectedPeptideCTermMod");
                }
            }
        }
        /// <summary>
        /// Setting a different server re-runs msInitialise before bindings are told of the change.
        /// </summary>
        public MascotServer MascotServer
        {
            get
            {
                return server_;
            }
            set
            {
                if (server_ != value)
                {
                    server_ = value;
                    msInitialise();
                    raisePropertyChanged("MascotServer");
                }
            }
        }

        internal GUIProjectDocument Document
        {
            get
            {
                return document_;
            }
            set
            {
                if (document_ != value)
                {
                    document_ = value;
                    msInitialise();
                }
            }
        }
        internal FragmentT Fragmentation
        {
            get
            {
                return fragmentation_;
            }
            set
            {
                if (fragmentation_ != value)
                {
                    // The Next and Finish handlers edit this new object, so the caller has to read
                    // the Fragmentation property back to get the result.
                    fragmentation_ = new FragmentT(value);
                    msInitialise();
                }
            }
        }
        /// <summary>
        /// Called by all three setters; it acts only when no preferences are passed and the
        /// fragmentation, server and document are all non-null, so nothing happens until the last
        /// of them is set, and any later change rebuilds everything.
        /// </summary>
        void msInitialise(DistillerData2 preferences = null)
        {
            if (preferences == null && Fragmentation != null && MascotServer != null && Document != null)
            {
                // The editor gets all three inputs before its Modifications are read below, so the
                // terminal lists come from the current server and document.
                sequenceEditor_.MascotServer = MascotServer;
                sequenceEditor_.Fragmentation = Fragmentation;
                sequenceEditor_.Document = Document;

                prefsPanel_.MSInitialise(Fragmentation, Document);

                var mods = sequenceEditor_.Modifications;
                Tuple<string, PurifierModification> defaultNTermMod;
                // Returns the N-terminal candidates and gives the list's own default through the
                // out parameter.
                var newNTermMods = mods.GetPeptideNTermMods(out defaultNTermMod);
                // Clears and copies into the existing collection instead of replacing it, keeping
                // the bound instance.
                PeptideNTermMods.Clear();
                newNTermMods.CopyTo(PeptideNTermMods);
                // A modification already named on the peptide takes precedence over the list
                // default.
                SelectedPeptideNTermMod = getDefault(PeptideNTermMods, defaultNTermMod, Fragmentation.Peptide.NTermModification);

                Tuple<string, PurifierModification> defaultCTermMod;
                var newCTermMods = mods.GetPeptideCTermMods(out defaultCTermMod);
                PeptideCTermMods.Clear();
                newCTermMods.CopyTo(PeptideCTermMods);
                SelectedPeptideCTermMod = getDefault(PeptideCTermMods, defaultCTermMod, Fragmentation.Peptide.CTermModification);

                FragmentationName = Fragmentation.Name;
            }
        }
        /// <summary>
        /// Returns defaultDefault when no modification is named. Otherwise it returns the first
        /// entry whose Title, ListTitle or DisplayTitle equals the name, or defaultDefault when
        /// nothing matches.
        /// </summary>
        Tuple<string, PurifierModification> getDefault(IEnumerable<Tuple<string, PurifierModification>> source, Tuple<string, PurifierModification> defaultDefault, string defaultModName)
        {
            // Example: with defaultModName "X" and one entry whose ListTitle is "X", that entry is
            // returned; with a blank name the search is skipped.
            if (defaultModName.IsNullOrWhiteSpace() == true)
            {
                return defaultDefault;
            }
            else
            {
                // Entries whose Item2 is null never match by name, so they can only come back as
                // defaultDefault.
                return source.Where(m => m.Item2 != null &&
                        (m.Item2.Title == defaultModName || m.Item2.ListTitle == defaultModName || m.Item2.DisplayTitle == defaultModName)).FirstOrDefault() ?? defaultDefault;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Sends nothing when no handler is subscribed.
        /// </summary>
        void raisePropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }
        /// <summary>
        /// Setting e.Cancel keeps the wizard on the current page.
        /// </summary>
        private void fragmentationWizard__Next(object sender, CancelEventArgs e)
        {
            try
            {
                // The editor writes its state into Fragmentation before the sequence is checked
                // below.
                sequenceEditor_.UpdateFragmentation();
                if(Fragmentation != null && Fragmentation.Peptide != null)
                {
                    // Stores Title even when getDefault matched on ListTitle or DisplayTitle; a
                    // selection with a null Item2 stores an empty string, which clears that
                    // terminal modification.
                    Fragmentation.Peptide.NTermModification = SelectedPeptideNTermMod.Item2 != null ? SelectedPeptideNTermMod.Item2.Title : string.Empty;
                    Fragmentation.Peptide.CTermModification = SelectedPeptideCTermMod.Item2 != null ? SelectedPeptideCTermMod.Item2.Title : string.Empty;
                }
                Fragmentation.Name = FragmentationName;

                // A blank sequence blocks moving on and shows a warning instead.
                if (Fragmentation.Peptide.Sequence.IsNullOrWhiteSpace() == true)
                {
                    PurifierGUISettings.PurifierApplication.DisplayWarningMessage(ErrorMessagesGUI.ERR_ENTER_VALID_PEPTIDE_SEQUENCE);
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure while applying the values is reported under the dialog logging
                // source and blocks the step.
                PurifierGUISettings.PurifierApplication.ReportException(ex,
                    ms_loggingmonitor.Source_e.PURIFIER_CORE__DLG);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Does the same write-back as Next, also applies the preferences panel and sets
        /// DialogResult, which closes a window opened with ShowDialog.
        /// </summary>
        private void fragmentationWizard__Finish(object sender, CancelEventArgs e)
        {
            try
            {
                sequenceEditor_.UpdateFragmentation();
                Fragmentation.Peptide.NTermModification = SelectedPeptideNTermMod.Item2 != null ? SelectedPeptideNTermMod.Item2.Title : string.Empty;
                Fragmentation.Peptide.CTermModification = SelectedPeptideCTermMod.Item2 != null ? SelectedPeptideCTermMod.Item2.Title : string.Empty;
                Fragmentation.Name = FragmentationName;
                // The preferences panel is applied to the fragmentation only on Finish, not on
                // Next.
                prefsPanel_.UpdateFragmentT();
                if (Fragmentation.Peptide.Sequence.IsNullOrWhiteSpace() == true)
                {
                    PurifierGUISettings.PurifierApplication.DisplayWarningMessage(ErrorMessagesGUI.ERR_ENTER_VALID_PEPTIDE_SEQUENCE);
                    e.Cancel = true;
                }
                else
                    this.DialogResult = true;
            }
            catch (Exception ex)
            {
                PurifierGUISettings.PurifierApplication.ReportException(ex,
                    ms_loggingmonitor.Source_e.PURIFIER_CORE__DLG);
                e.Cancel = true;
            }
        }
    }
}
