/*
 * Shows the peptide matches for MS1 quantitation in a grid, while a
 * QuantitationTablesPeptidesHelper holds the data, search, protein and selected match.
 * Purifier_PropertyChangedHandler receives the application's SelectedSearch changes and a proteins
 * table's SelectedProtein changes, and turns them into Search and Protein assignments. Assigning
 * Search always runs on the UI thread and clears the rows and the protein when the search changes.
 * Any failure there is reported and logged instead of thrown. The first time the control becomes
 * visible, its columns are fitted to their contents once.
 */
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Tables;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Results;
using PurifierApiExtensionMethods;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace quasanix.purifier.gui
{
    /// <summary>
    /// Interaction logic for PeptidesTable.xaml
    /// </summary>
    public partial class PeptidesTable : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Created in the constructor with this control passed in; every property below delegates
        /// to it.
        /// </summary>
        private QuantitationTablesPeptidesHelper quantitationPeptidesHelper_;
        public ObservableCollection<IQuantitationPeptideMatch> Data
        {
            get { return quantitationPeptidesHelper_.Data; }
            set { quantitationPeptidesHelper_.Data = value; }
        }

        public Search Search
        {
            get
            {
                return quantitationPeptidesHelper_.Search;
            }
            set
            {
                // The work is wrapped so that it runs on the UI thread whether or not the setter
                // is called from it, and exceptions are reported to the application and logged
                // instead of propagating.
                Action mi = () =>
                {
                    try
                    {
                        // A different search clears the rows and the protein before the helper
                        // receives it.
                        if (value != this.Search)
                        {
                            Data.Clear();
                            this.Protein = null;
                        }
                        // Assigning null while no search is held stops here, after the clearing
                        // above.
                        if (value == null && quantitationPeptidesHelper_.Search == null)
                        {
                            return;
                        }
                        if (GUIUtils.IsUIThread)
                        {
                            quantitationPeptidesHelper_.Search = value;
                        }
                        else
                        {
                            PurifierGUISettings.PurifierApplication.InvokeOnUIThread(new Action(() => { quantitationPeptidesHelper_.Search = value; }));
                        }
                    }
                    catch (Exception e)
                    {
                        PurifierGUISettings.PurifierApplication.ReportException(e, quasanix.msparser.ms_loggingmonitor.Source_e.Source_gui);
                        quasanix.msparser.ms_loggingmonitor.getDefaultMonitor().LogException(e, quasanix.msparser.ms_loggingmonitor.Source_e.Source_gui, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    }
                };
                if (GUIUtils.IsUIThread)
                {
                    mi.Invoke();
                }
                else
                {
                    PurifierGUISettings.PurifierApplication.InvokeOnUIThread(mi);
                }
            }
        }

        /// <summary>
        /// The getter always returns true; any assignment only raises UpdateToolTip so that bound
        /// elements read it again.
        /// </summary>
        public bool UpdateToolTip
        {
            get { return true; }
            set
            {
                RaisePropertyChanged("UpdateToolTip");
            }
        }

        public QuantitationProtein Protein { set { quantitationPeptidesHelper_.Protein = value; } }

        public PeptidesTable()
        {
            InitializeComponent();
            quantitationPeptidesHelper_ = new QuantitationTablesPeptidesHelper(this);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(peptidesTable_IsVisibleChanged);           
        }
        /// <summary>
        /// Fitting runs once because the handler removes itself after the control first becomes
        /// visible; a new delegate instance can remove it because delegates compare equal by target
        /// and method.
        /// </summary>
        void peptidesTable_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Action mi = () =>
                {
                    try
                    {
                        // The grid is refreshed, fitted and refreshed again, and every exception
                        // from this sequence is ignored.
                        quantMatchesGrid_.RequestRefresh();
                        (quantMatchesGrid_.View as DevExpress.Xpf.Grid.TableView).BestFitColumns();
                        quantMatchesGrid_.RequestRefresh();
                    }
                    catch (IndexOutOfRangeException)
                    {
                        //Ignored exception resulting from bestColumnFit after peptides removed from table
                    }
                    catch (Exception)
                    {
                        //ignored all best fit exceptions from grid control
                    }
                };
                PurifierGUISettings.PurifierApplication.InvokeOnUIThread(mi);
                this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(peptidesTable_IsVisibleChanged);
            }
        }
        public void Purifier_PropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "SelectedSearch":
                    if (sender is IPurifierGUIApplication)
                    {
                        // Only a search with MS1 quantitation is shown; any other search, or none,
                        // clears Search.
                        if ((sender as IPurifierGUIApplication).SelectedSearch != null && (sender as IPurifierGUIApplication).SelectedSearch.Ms1Quantitation != null)
                        {
                            this.Search = (sender as IPurifierGUIApplication).SelectedSearch;
                        }
                        else
                        {
                            this.Search = null;
                        }
                    }
                    break;
                case "SelectedProtein":
                    // Protein selections from an indented proteins table are not passed on.
                    if (sender is ProteinsTable && !(sender as ProteinsTable).IsIndented)
                    {
                        this.Protein = (sender as ProteinsTable).SelectedProtein;
                    }
                    break;
            }
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string p)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
        #endregion
 
        public IQuantitationPeptideMatch SelectedQuantMatch
        {
            get
            {
                return quantitationPeptidesHelper_.SelectedQuantMatch;
            }
            set
            {
                // Raises only when the match actually changes.
                if (quantitationPeptidesHelper_.SelectedQuantMatch != value)
                {
                    quantitationPeptidesHelper_.SelectedQuantMatch = value;
                    RaisePropertyChanged("SelectedQuantMatch");
                }
            }
        }
        
    }
}
