/*
 * Displays fragment-ion and internal-ion tables for one peptide match, with a mass error graph
 * they share. Setting PeptideSource turns it into a peptide and, by its kind, builds an MS/MS
 * fragmentation either from a Mascot search result or from a calculator tree node. The result is
 * then stored in Fragmentation. Every property change is raised through PropertyChanged, which the
 * constructor wires to both tables, so assigning Fragmentation is what reaches them. The panel
 * disposes the previous fragmentation whenever a new one replaces it.
 */
using System;
using System.ComponentModel;
using quasanix.purifier.gui.Lib;
using System.Windows;
using System.Windows.Controls;
using gui = quasanix.purifier.gui;
using System.Threading.Tasks;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier.gui.Trees;
using pep = quasanix.purifier_api.Peptide;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs {
    /// <summary>
    /// Interaction logic for FragmentIonsPanel.xaml
    /// </summary>
    public partial class FragmentIonsPanel : UserControl, INotifyPropertyChanged {
        /// <summary>
        /// Current fragmentation; the Fragmentation setter disposes it once a different object
        /// replaces it.
        /// </summary>
        private quasanix.purifier_api.Fragment.MSMSFragmentation fragmentation_;

        /// <summary>
        /// Constructor
        /// </summary>
        public FragmentIonsPanel() {
            // Set before InitializeComponent so the internal tab starts hidden; no event reaches
            // anyone yet because nothing has subscribed to PropertyChanged.
            InternalTabVisibility = Visibility.Hidden;
            InitializeComponent();

            // Both tabs use the same table type, told apart only by this flag.
            fragmentIonsTable_.Internal = false;
            internalIonsTable_.Internal = true;

            // Both tables feed one mass error graph, which is cleared before each new
            // fragmentation is assigned.
            fragmentIonsTable_.MassErrorGraph = massErrorGraph_;
            internalIonsTable_.MassErrorGraph = massErrorGraph_;

            // Every property change on this panel, not only Fragmentation, is forwarded to both
            // tables' handlers.
            PropertyChanged += new PropertyChangedEventHandler(fragmentIonsTable_.FragmentationSource_PropertyChanged);
            PropertyChanged += new PropertyChangedEventHandler(internalIonsTable_.FragmentationSource_PropertyChanged);
        }

        /// <summary>
        /// Get or set the spectrum fragmentation for the table
        /// </summary>
        public quasanix.purifier_api.Fragment.MSMSFragmentation Fragmentation {
            get { return fragmentation_; }
            set {
                // Assigning the same object returns early; otherwise the steps below would dispose
                // the fragmentation still in use.
                if (fragmentation_ == value) 
                    return;

                // The old value is kept aside and disposed only after listeners have been told
                // about the new one, so the notification never carries a disposed object as the
                // current value.
                var toDispose = fragmentation_;
                fragmentation_ = value;
                
                raisePropertyChanged("Fragmentation");

                if (toDispose != null)
                    toDispose.Dispose();
            }
        }
        
        /// <summary>
        /// The PeptideSource used to get the fragment ions
        /// </summary>
        private pep.IPeptideSource peptideSource_;
        
        /// <summary>
        /// Get or set the peptide source used for this control
        /// </summary>
        public pep.IPeptideSource PeptideSource {
            get {
                return peptideSource_;
            }
            set
            {
                // A different source rebuilds the display; setting the same non-null source again
                // only re-raises PeptideSource, and setting null again does nothing.
                if (peptideSource_ != value)
                {
                    peptideSource_ = value;

                    // Trigger a fragmentation change when the peptide source is set
                    if (PeptideSource != null)
                    {
                        // Get the peptide and display its match according to its kind
                        quasanix.purifier_api.Peptide.IPurifierPeptide pep = PeptideSource.ToPeptide();
                        // Only Mascot and internal peptides are handled; any other kind leaves the
                        // current fragmentation and tab visibility as they were.
                        if (pep is quasanix.purifier_api.Peptide.PurifierPeptideMascot)
                            displayMascotPeptideMatch(pep as quasanix.purifier_api.Peptide.PurifierPeptideMascot,
                                                      PeptideSource.GetPeptidePeakList());
                        else if (pep is quasanix.purifier_api.Peptide.PurifierPeptideInternal)
                            displayUserPeptideMatch(pep as quasanix.purifier_api.Peptide.PurifierPeptideInternal,
                                                      PeptideSource.GetPeptidePeakList());
                    }
                    else
                        InternalTabVisibility = Visibility.Hidden;

                    // When IsMDRONTA is true the display methods return at their await, so these
                    // notifications can arrive before Fragmentation has changed.
                    // DocumentPanelTitle is raised as well because it is computed from
                    // PeptideSource.
                    raisePropertyChanged("PeptideSource");
                    raisePropertyChanged("DocumentPanelTitle");
                }
                else if(value != null)
                {
                    raisePropertyChanged("PeptideSource");
                }
            }
        }
        
        /// <summary>
        /// Triggered when the property value has been changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property changed event
        /// </summary>
        /// <param name="property"></param>
        private void raisePropertyChanged(string property) {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Builds and displays the fragmentation of a Mascot peptide match
        /// </summary>
        /// <param name="peptide">The peptide</param>
        /// <param name="peaklist">The experimental peak list</param>
        private async void displayMascotPeptideMatch(pep.PurifierPeptideMascot peptide,
            quasanix.purifier_api.PeakList peaklist)
        {
            // Both helpers are disposed when the method ends, which on the IsMDRONTA path is after
            // the awaited task has finished.
            using (new gui.Utilities.WFHLongWaitHelper(
                            gui.Utilities.GUIExtensionMethods.FindPurifierApplication(this).ScanViewManager,
                            gui.Utilities.GUIExtensionMethods.FindPurifierApplication(this).ExplorerTreesManager))
            {
                using (var exc = new WaitCursor())
                {
                    var searchOptions = new quasanix.purifier_api.distillerdata.SearchOptions(peptide.SearchResult);

                    // The project document comes from the peak list's project manager and is
                    // shared by the graph and both tables.
                    massErrorGraph_.ProjectDocument =
                        gui.Utilities.GUIExtensionMethods.FindPurifierApplication(this)
                            .GetProjectDocument(peaklist.GetProjectManager());
                    fragmentIonsTable_.ProjectDocument = massErrorGraph_.ProjectDocument;
                    internalIonsTable_.ProjectDocument = massErrorGraph_.ProjectDocument;

                    quasanix.purifier_api.Fragment.MSMSFragmentation fragmentation = null;

                    // Builds the fragmentation and sets InternalTabVisibility; the result is only
                    // published through Fragmentation after the work finishes.
                    Action action = () =>
                    {
                        fragmentation = new gui.Lib.GUIMSMSFragmentation(peptide.SearchResult);

                        bool foundMatchingInternalIonSeries = false;
                        // Shows the internal tab only if some series is in the internal group and
                        // is not FRAG_SERIES_INTERNAL_IMMON; if every internal series is of that
                        // type, the tab stays hidden.
                        foreach (var series in fragmentation.TableIons)
                            if (series.InGroup(quasanix.purifier_api.Fragment.PurifierIonSeries.GROUPS_e.GROUP_INTERNAL)
                                && series.MascotIonSeries != quasanix.msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_SERIES_INTERNAL_IMMON)
                                {
                                foundMatchingInternalIonSeries = true;
                                break;
                            }

                        this.InternalTabVisibility = foundMatchingInternalIonSeries ? Visibility.Visible : Visibility.Hidden;
                        fragmentation.ApplyPreferences();
                        fragmentation.Peptide = peptide;
                        fragmentation.Peaks = peaklist.MdroPeakList as mdroapi.IPeakList2;
                    };

                    // With IsMDRONTA true the work runs through Task.Factory.StartNew and the
                    // application is disabled until it ends, then re-enabled in finally even if
                    // the task throws. Otherwise the work runs inline on the calling thread.
                    if (PurifierApiEnvironment.IsMDRONTA == true)
                    {
                        gui.settings.PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
                        try { await Task.Factory.StartNew(action); }
                        finally { gui.settings.PurifierGUISettings.PurifierApplication.SetIsEnabled(true); }
                    }
                    else { action(); }

                    // Clears the graph, then assigns Fragmentation; its change notification
                    // reaches both tables, and the previous fragmentation is disposed.
                    massErrorGraph_.ClearData();
                    Fragmentation = fragmentation;
                }
            }
        }

        /// <summary>
        /// Builds and displays the fragmentation of a user-defined peptide
        /// </summary>
        /// <param name="peptide">The peptide</param>
        /// <param name="peaklist">The experimental peak list</param>
        private async void displayUserPeptideMatch(pep.PurifierPeptideInternal peptide,
            quasanix.purifier_api.PeakList peaklist)
        {
            using (new gui.Utilities.WFHLongWaitHelper(
                gui.Utilities.GUIExtensionMethods.FindPurifierApplication(this).ScanViewManager,
                gui.Utilities.GUIExtensionMethods.FindPurifierApplication(this).ExplorerTreesManager))
            {
                using (var exc = new WaitCursor())
                {
                    // Unlike the Mascot path, failures here are caught and passed to
                    // ReportException, whether they come from the awaited task or from the steps
                    // around it.
                    try
                    {
                        if (PeptideSource is quasanix.purifier.gui.Trees.PurifierCalculatorTreeFragmentationNode)
                        {
                            var searchOptions =
                                (PeptideSource as quasanix.purifier.gui.Trees.PurifierCalculatorTreeFragmentationNode).
                                Fragmentation.SearchOptions;
                        }

                        // The project manager is taken from the peptide source, not the peak list,
                        // which on this path may be null.
                        massErrorGraph_.ProjectDocument =
                            gui.Utilities.GUIExtensionMethods.FindPurifierApplication(this)
                                .GetProjectDocument(PeptideSource.GetPeptideProjectManager());
                        fragmentIonsTable_.ProjectDocument = massErrorGraph_.ProjectDocument;
                        internalIonsTable_.ProjectDocument = massErrorGraph_.ProjectDocument;

                        quasanix.purifier_api.Fragment.MSMSFragmentation fragmentation = null;

                        Action action = () =>
                        {
                            // Only a calculator tree node supplies a fragmentation here; for any
                            // other source the value is null.
                            fragmentation = PeptideSource is gui.Trees.PurifierCalculatorTreeFragmentationNode
                                                ? (PeptideSource as gui.Trees.PurifierCalculatorTreeFragmentationNode).GUIMSMSFragmentation
                                                : null;

                            bool foundMatchingInternalIonSeries = false;
                            foreach (var series in fragmentation.TableIons) {
                                if (series.InGroup(quasanix.purifier_api.Fragment.PurifierIonSeries.GROUPS_e.GROUP_INTERNAL)
                                && series.MascotIonSeries != quasanix.msparser.ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_SERIES_INTERNAL_IMMON) {
                                    foundMatchingInternalIonSeries = true;
                                    break;
                                }
                            }

                            this.InternalTabVisibility = foundMatchingInternalIonSeries ? Visibility.Visible : Visibility.Hidden;
                            fragmentation.ApplyPreferences();
                            fragmentation.Peptide = peptide;
                            // A null peak list gives no peaks; the `as` cast also yields null when
                            // the list is not an IPeakList2.
                            fragmentation.Peaks = peaklist != null ? peaklist.MdroPeakList as mdroapi.IPeakList2 : null;
                        };

                        // Unlike the Mascot path, the application is not disabled while the task
                        // runs.
                        if (PurifierApiEnvironment.IsMDRONTA == true) {
                            await Task.Factory.StartNew(action);
                        }
                        else { action(); }

                        massErrorGraph_.ClearData();
                        Fragmentation = fragmentation;
                    }
                    catch (Exception e)
                    {
                        gui.settings.PurifierGUISettings.PurifierApplication.ReportException(e, quasanix.msparser.ms_loggingmonitor.Source_e.eApplication);
                    }
                }
            }
            
        }

        #region Display formatted headers
        // title
        public string DocumentPanelTitle {
            get {
                // If the resource text were "Peptide" and the sequence "LVNELTEFAK", a Mascot
                // match gives "Peptide (LVNELTEFAK)". A calculator node gives its fragmentation's
                // Name instead. A null source or any other peptide kind gives an empty string.
                if (PeptideSource != null) {
                    if (PeptideSource.ToPeptide() is pep.PurifierPeptideMascot)
                        return string.Format("{0} ({1})", gui.resources.Purifier.IDS_PEPTIDE_TABLE,
                            PeptideSource.ToPeptide().Sequence);
                    if (PeptideSource.ToPeptide() is pep.PurifierPeptideInternal) {
                        if (PeptideSource is quasanix.purifier.gui.Trees.PurifierCalculatorTreeFragmentationNode)
                            return (PeptideSource as quasanix.purifier.gui.Trees.PurifierCalculatorTreeFragmentationNode).Fragmentation.Name;
                        return string.Format("{0} ({1})", gui.resources.Purifier.IDS_PEPTIDE_TABLE,
                            PeptideSource.ToPeptide().Sequence);
                    }
                }
                return string.Empty;
            }
        }

        public string FragmentIonsHeader {
            get { return gui.resources.Purifier.IDS_FRAGMENT_IONS; }
        }

        public string InternalHeader {
            get { return gui.resources.Purifier.IDS_INTERNAL; }
        }

        private Visibility internalTabVisibility_;

        public Visibility InternalTabVisibility
        {
            get { return internalTabVisibility_; }
            set
            {
                // Raising only on a real change means repeated hides or shows do not re-notify the
                // tables and bindings.
                if(internalTabVisibility_ != value)
                {
                    internalTabVisibility_ = value;
                    raisePropertyChanged("InternalTabVisibility");
                }
            }
        }
        #endregion
    }
}
