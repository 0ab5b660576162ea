/*
 * Lets the user pick ion series from a tree grouped by ion series group, or load the series that
 * an instrument's fragmentation rules define. The constructor builds a flat list of tree items:
 * one top-level item per group, then one item per series for each group it belongs to. Parent ids
 * link each series item to its group item. Series found in the passed selection start out
 * selected. The caller reads SelectedIonsSeries after OK.
 */
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Fragment;
using quasanix.purifier.gui.resources;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for IonSeriesDlg.xaml
    /// </summary>
    public partial class IonSeriesDlg : Window
    {
        /// <summary>
        /// Kept so the instrument handler can look up ions through the default Mascot server's
        /// config files.
        /// </summary>
        private DistillerData2 preferences_;
        public string DlgTitle { get { return resources.Purifier.IDS_ION_SERIES; } }
        public string Instrument { get { return resources.Purifier.TXT_INSTRUMENT; } }
        public string Ok { get { return resources.Purifier.TXT_OK; } }
        public string Cancel { get { return resources.Purifier.TXT_CANCEL; } }
        public List<string> Instruments { get; private set; }
        public List<IonSeriesTreeItem> TreeSeries { get; private set; }
        /// <summary>
        /// Built on each read; group items are skipped even when selected, and a series listed
        /// under two groups is passed to AppendIon once for each of its selected entries.
        /// </summary>
        public PurifierIonSeriesCollection SelectedIonsSeries
        {
            get
            {
                PurifierIonSeriesCollection selectedSeries = new PurifierIonSeriesCollection();

                foreach (var series in TreeSeries)
                {
                    if(series.Selected == true)
                    {
                        if (series is IonSeriesTreeSeries)
                        {
                            selectedSeries.AppendIon((series as IonSeriesTreeSeries).Series);
                        }
                    }
                }
                return selectedSeries;
            }
        }

        public IonSeriesDlg(
            PurifierIonSeriesCollection selectedSeries,
            PurifierIonSeriesCollection allSeries,
            DistillerData2 preferences)
        {
            preferences_ = preferences;
            TreeSeries = new List<IonSeriesTreeItem>();
            int numberOfGroups = PurifierIonSeries.GetNumberOfGroups();
            for (int group = 0; group < numberOfGroups; ++group)
            {
                string name = string.Empty;
                PurifierIonSeries.GROUPS_e groupType = default(PurifierIonSeries.GROUPS_e);
                // Groups for which GetGroupInfo returns false get no tree item.
                if(PurifierIonSeries.GetGroupInfo(group, ref name, ref groupType) == true)
                {
                    IonSeriesTreeItem item = new IonSeriesTreeItem();
                    // Group items use the group type as their id; a ParentGroupId of -1 marks them
                    // as top level.
                    item.GroupId = (int)groupType;
                    item.ParentGroupId =  -1;
                    item.Title = name;
                    TreeSeries.Add(item);
                }
            }
            // Series ids count down from -2, so they never equal -1, the top-level marker; a
            // series in two groups gets two items, for example -2 and -3.
            int uniqueId = -2;
            foreach (var series in allSeries)
            {
                if (series != null)
                {
                    for (int group = 0; group < numberOfGroups; ++group)
                    {
                        string name = string.Empty;
                        PurifierIonSeries.GROUPS_e groupType = default(PurifierIonSeries.GROUPS_e);
                        if (PurifierIonSeries.GetGroupInfo(group, ref name, ref groupType) == true && series.InGroup(groupType) == true)
                        {
                            IonSeriesTreeSeries seriesItem = new IonSeriesTreeSeries();
                            seriesItem.ParentGroupId = (int)groupType;
                            seriesItem.GroupId = uniqueId;
                            seriesItem.Title = series.Title;
                            seriesItem.Series = series;
                            // With a null selection every series item starts unselected.
                            if(selectedSeries != null)
                            {
                                seriesItem.Selected = selectedSeries.InSet(series);
                            }
                            TreeSeries.Add(seriesItem);
                            uniqueId -= 1;
                        }
                    }
                }
            }
            // Requires preferences with a default Mascot server; the instrument names come from
            // its fragmentation rules file and are sorted before display.
            Instruments = MsParserExtensionMethods.GetInstrumentNames(preferences.DefaultMascotServer.ConfigFiles.FragRulesFile);
            Instruments.Sort();

            // Runs after both lists are filled; Instruments and TreeSeries raise no change
            // notification, so anything bound during initialisation sees them complete.
            InitializeComponent();
        }
        /// <summary>
        /// Replaces the whole selection: every item, groups included, is cleared, then the
        /// instrument's ions are marked.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedInstrument = (sender as ComboBox).SelectedItem.ToString();
            var newIons = preferences_.DefaultMascotServer.ConfigFiles.GetIonsForInstrument(selectedInstrument);

            foreach (var item in TreeSeries)
            {
               item.Selected = false;
            }
            foreach(var ion in newIons)
            {
                // Matches with == on the series and takes only the first hit, so a series listed
                // under several groups is marked in just one of them.
                var control = TreeSeries.Where(n => n is IonSeriesTreeSeries).Where(n => (n as IonSeriesTreeSeries).Series == ion).FirstOrDefault();
                if(control != null)
                {
                    control.Selected = true;
                }
            }
        }

        private void ok__Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog as accepted; the caller then reads SelectedIonsSeries.
            DialogResult = true;
        }
    }

    /// <summary>
    /// Row of the ion series tree; used as is for group rows and as the base of series rows, with
    /// Selected raising PropertyChanged only when its value changes.
    /// </summary>
    public class IonSeriesTreeItem : INotifyPropertyChanged
    {
        public int ParentGroupId { get; set; }
        public int GroupId { get; set; }
        public string Title { get; set; }
        bool selected_ = false;
        public bool Selected
        {
            get
            {
                return selected_;
            }
            set
            {
                if (selected_ != value)
                {
                    selected_ = value;
                    raisePropertyChanged("Selected");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        void raisePropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }
    }
    /// <summary>
    /// Series row carrying the PurifierIonSeries it stands for, which SelectedIonsSeries and the
    /// instrument handler use.
    /// </summary>
    public class IonSeriesTreeSeries : IonSeriesTreeItem
    {
        public PurifierIonSeries Series { get; set; }
    }
}
