/*
 * Shows a peak list from a tree node in a WPF DataGrid and keeps it in step with the underlying
 * peak collection and the project's display preferences. Assigning PeakListTreeNode, directly or
 * through PurifierPeakList, moves the project-document subscription to the new node's document. It
 * then fills PeakList through setPeakList, restores saved SPP selection flags and passes the
 * general preferences to the number converter. setPeakList must run before AddNewPeak or the
 * GUIPeak overload of addPeak, because both write into the peakCollection_ it stores. Each GUIPeak
 * added is watched so that a change to its ignore flag is raised as PeakIgnoredChanged, and
 * DeleteSelectedPeak sets that flag instead of removing rows.
 */
using mdroapi;
using quasanix.msparser;
using quasanix.purifier.gui.Events;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Interaction logic for PeakListTable.xaml
    /// </summary>
    public partial class PeakListTable : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Rows behind the grid; each wraps one peak of the underlying collection and has
        /// peak_PropertyChanged attached exactly once.
        /// </summary>
        private ObservableCollection<GUIPeak> aPeakList_;
        private string peakListTitle_;
        private PeakListTreePeakListNode node_;
        /// <summary>
        /// Collection stored by setPeakList; AddNewPeak and addPeak(GUIPeak) append to it, so it
        /// stays null until a list has been set.
        /// </summary>
        private mdroapi.PeakCollection peakCollection_;
        public event PeakIgnoredHandler PeakIgnoredChanged;
        public string PeakListTitle
        {
            get { return peakListTitle_; }
            set 
            { 
               // The null check comes first so Equals is never called on null, and the first
               // assignment always raises; assigning null while the title is already null still
               // raises.
               if(peakListTitle_==null || !peakListTitle_.Equals(value))
               {
                   peakListTitle_ = value; 
                   raisePropertyChanged("PeakListTitle"); 
               }
            }
        }
        public string DecimalFormattingString
        {
            get
            {
                // Uses the project's table format while a node is shown, otherwise the
                // application-wide default.
                if (node_ != null)
                {
                    return node_.ProjectManager.DistillerData.GeneralPrefs.GetTableFloatingPointFormat();
                }
                else return PurifierGlobals.GlobalNumberAppearance;
            }
        }
        internal IPurifierGUIApplication ParentWindow
        {
            get
            {
                return PurifierGUISettings.PurifierApplication;
            }
        }
        internal GUIProjectDocument CurrentProjectDocument
        {
            get
            {
                // Looked up from the node's project manager on every read, so the result follows
                // node_ and is null until a node is set.
                if (node_ != null && ParentWindow != null)
                {
                    return ParentWindow.GetProjectDocument(node_.ProjectManager);
                }
                return null;
            }
        }
        private double fontSize_ = 12;
        public double DisplayFontSize
        {
            get { return fontSize_; }
            set 
            { 
                if(fontSize_!=value)
                {
                    fontSize_ = value;
                    raisePropertyChanged("DisplayFontSize");
                }
            }
        }
        internal DataGrid DataGrid
        {
            get { return spectrumTable_; }
        }
        internal PeakListTreePeakListNode PeakListTreeNode
        {
            get { return node_; }
            set 
            { 
                // Only a null-to-null assignment skips the work, and assigning the same node again
                // reloads nothing; in both cases PeakListTreeNode is still raised below.
                if (node_ != null || value != null)
                {
                    if (node_ == null || value == null || !node_.Equals(value))
                    {
                        if (value == null)
                        {
                            // Detaching must happen while node_ still points at the old node,
                            // because CurrentProjectDocument is derived from node_.
                            if (CurrentProjectDocument != null)
                            {
                                CurrentProjectDocument.PropertyChanged -= currentProjectDocument_PropertyChanged;
                            }
                            node_ = null;
                            PeakList.Clear();
                        }
                        else
                        {
                            using (new WaitCursor())
                            {
                                if (CurrentProjectDocument != null)
                                {
                                    // Detach from the old node's document before node_ changes,
                                    // for the same reason.
                                    CurrentProjectDocument.PropertyChanged -= currentProjectDocument_PropertyChanged;
                                }
                                node_ = value;
                                if (CurrentProjectDocument != null)
                                {
                                    // Removing first keeps a single subscription when the new node
                                    // belongs to the same document as the old one.
                                    CurrentProjectDocument.PropertyChanged -= currentProjectDocument_PropertyChanged;
                                    CurrentProjectDocument.PropertyChanged += currentProjectDocument_PropertyChanged;
                                    this.DisplayFontSize = CurrentProjectDocument.ProjectManager.DistillerData.GeneralPrefs.WpfFontSize();
                                }
                                PeakListTitle = node_[0].ToString();
                                setPeakList(node_.PeakList.Peaks);
                                // Saved SPP selection flags come from a dynamic field of the peak
                                // list that is read from index 1, so row i takes sppSelected[i +
                                // 1]; for example, the first row takes element 1.
                                if (node_.PeakList.IsDynamicFieldPresent(GUIPeak.PeakListSPPSelectedString))
                                {
                                    List<bool> sppSelected = node_.PeakList.GetDynamicFieldValue<List<bool>>(GUIPeak.PeakListSPPSelectedString);
                                    for (int i = 0; i < PeakList.Count; i++)
                                    {
                                        PeakList[i].SPPSelected = sppSelected[i + 1];
                                    }
                                }
                                // The converter resource formats floating-point cells from these
                                // preferences; currentProjectDocument_PropertyChanged refreshes
                                // the items when the decimal setting changes.
                                object r = spectrumTable_.TryFindResource("floatNumberConverter");
                                if (r != null)
                                {
                                    ((TableNumberValueConverter)r).Preferences = this.PeakListTreeNode.ProjectManager.DistillerData.GeneralPrefs;
                                }
                                else
                                {
                                    ParentWindow.LogMessage("Failed to find converter resource", ms_loggingmonitor.Level_e.Level_error);
                                }
                            }
                        }
                    }
                }
                // Raised on every assignment, including unchanged and null-to-null ones.
                raisePropertyChanged("PeakListTreeNode"); 
            }
        }
        internal quasanix.purifier_api.PeakList PurifierPeakList
        {
            get
            {
                if (node_ != null)
                {
                    return node_.PeakList;
                }
                return null;
            }
            set
            {
                // A new tree node is built around the list when nothing is shown or the list
                // differs from the current one, and that runs the full load in the
                // PeakListTreeNode setter.
                if (PurifierPeakList == null || (PurifierPeakList != null && PurifierPeakList != value))
                {
                    this.PeakListTreeNode = new PeakListTreePeakListNode(value);
                }
            }
        }
        public ObservableCollection<GUIPeak> PeakList
        {
            get { return aPeakList_; }
            set { aPeakList_ = value; raisePropertyChanged("PeakList"); }
        }
        public ObservableCollection<string> Charges { get; set; }
        public quasanix.purifier_api.Peak SelectedPeak
        {
            get
            {
                // Row selection is checked first, then the item behind the first selected cell;
                // the result is null when neither holds a Peak.
                if (DataGrid.SelectedItem != null && DataGrid.SelectedItem is quasanix.purifier_api.Peak)
                {
                    return DataGrid.SelectedItem as quasanix.purifier_api.Peak;
                }
                else if (DataGrid.SelectedCells != null && DataGrid.SelectedCells.Count > 0)
                {
                    if (DataGrid.SelectedCells[0].Item is quasanix.purifier_api.Peak)
                    {
                        return DataGrid.SelectedCells[0].Item as quasanix.purifier_api.Peak;
                    }
                }
                return null;
            }

            set
            {
                DataGrid.ScrollIntoView(value);
                // In cell selection mode the peak becomes the current cell, in the current column
                // or in the first column when none is current, and it replaces any earlier cell
                // selection.
                if (DataGrid.SelectionUnit == DataGridSelectionUnit.Cell)
                {
                    DataGrid.CurrentCell = new DataGridCellInfo(value, DataGrid.CurrentColumn != null ? DataGrid.CurrentColumn : DataGrid.Columns[0]);
                    DataGrid.SelectedCells.Clear();
                    DataGrid.SelectedCells.Add(this.DataGrid.CurrentCell);
                }
                else
                {
                    DataGrid.SelectedItem = value;
                }
            }
        }

        public PeakListTable()
        {
            InitializeComponent();
            HelpProvider.SetHelpString(this, "Documents/Overview/Peak_List_Window.htm");
            this.PeakList = new ObservableCollection<GUIPeak>();
            // DataContext is set to this collection instance rather than bound to the PeakList
            // property, so a later assignment to PeakList does not reach the grid; setPeakList
            // clears and refills it instead.
            this.spectrumTable_.DataContext = PeakList;
            setupCharges();
            chargeColumn_.ItemsSource = Charges;
            // Charge cells are edited through a combo of the strings from setupCharges;
            // ChargeStateValueConverter maps between them and the peak's charge, and the value is
            // written back when the cell loses focus.
            chargeColumn_.SelectedItemBinding = new Binding("charge") { Mode = BindingMode.TwoWay, Converter = new ChargeStateValueConverter(), UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
            spectrumTable_.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(
    (sender, args) =>
    {
        // Stops an edit from starting on a peak whose IsEditable is false, except in the ignore
        // column, so the ignore flag of any peak stays editable.
        if (args.Command == DataGrid.BeginEditCommand)
        {
            DataGrid dataGrid = (DataGrid)sender;
            var focusedElement = (FrameworkElement)FocusManager.GetFocusedElement(FocusManager.GetFocusScope(dataGrid));
            if (dataGrid.CurrentColumn != ignoreColumn_)
            {
                // The row's peak is taken from the DataContext of the element that has focus.
                if (!((quasanix.purifier_api.Peak)focusedElement.DataContext).IsEditable)
                {
                    args.Handled = true;
                }
                else
                {
                    args.Handled = false;
                }
            }
            else
            {
                args.Handled = false;
            }
        }
    }
    ));
            // With this control as the source, a change to DisplayFontSize resizes the grid text.
            spectrumTable_.SetBinding(DataGrid.FontSizeProperty, new Binding("DisplayFontSize") { Source = this });
        }
        public bool CopySelectedPeak()
        {
            // The copy goes through addPeak(GUIPeak), so its peak is appended to peakCollection_
            // as well as to the grid; the method returns false whether or not a copy was made.
            if (SelectedPeak != null)
            {
                addPeak(new GUIPeak(this.SelectedPeak));
            }
            return false;
        }
        public void AddNewPeak()
        {
            // The blank peak is added to the underlying collection here because the IPeak overload
            // of addPeak adds only the grid row.
            mdroapi.IPeak p = new mdroapi.Peak();
            peakCollection_.Add(p);
            addPeak(p);
        }
        public quasanix.purifier_api.Peak GetPeak(mdroapi.IPeak peak)
        {
            if (peak == null)
            {
                return null;
            }
            // The first match is by identity of the wrapped peak; failing that, a wrapper is built
            // and the first row equal on m_over_z, mr, rank, rho, s_over_n, selector and width is
            // returned, or null.
            GUIPeak rPeak = PeakList.Where(p => p.MDROPeak == peak).FirstOrDefault();
            if (rPeak == null)
            {
                quasanix.purifier_api.Peak wrapped = new quasanix.purifier_api.Peak(peak);
                rPeak = PeakList.Where(p => p.m_over_z == wrapped.m_over_z).Where(p => p.mr == wrapped.mr).Where(p => p.rank == wrapped.rank).Where(p => p.rho == wrapped.rho).Where(p => p.s_over_n == wrapped.s_over_n)
                    .Where(p => p.selector == wrapped.selector).Where(p => p.width == wrapped.width).FirstOrDefault();
            }
            return rPeak;
        }

        private void setupCharges(bool positive = true,int maxCharge=6)
        {
            if (this.Charges == null)
            {
                Charges = new ObservableCollection<string>();
            }
            else
            {
                Charges.Clear();
            }
            // For example, positive false and maxCharge 3 give 1-, 2- and 3-.
            for (int i = 1; i <= maxCharge; i++)
            {
                Charges.Add(string.Format("{0}{1}", i, positive == true ? "+" : "-"));
            }
        }

        private void setPeakList(mdroapi.PeakCollection peaks)
        {
            // Kept for AddNewPeak and addPeak(GUIPeak); the grid rows are rebuilt from scratch
            // below.
            peakCollection_ = peaks;
            PeakList.Clear();
            bool isPositive = true;
            int? chargeState = null;
            try
            {   //setup charges based on charge states in the list
                // The collection is indexed from 1, and polarity is taken from the first peak
                // alone.
                if (peaks.Count > 0 && peaks[1].Charge < 0)
                {
                    isPositive = false;
                }
                // Finds the largest absolute charge; for example, charges 2, -8 and 3 give 8 and a
                // combo offering 1 to 8, while a maximum of 4 is raised to 6.
                for (int i = 1, e = peaks.Count; i <= e; i++)
                {
                    int c = Math.Abs(peaks[i].Charge);
                    if (!chargeState.HasValue || chargeState.Value < c)
                    {
                        chargeState = c;
                    }
                }
                if (!chargeState.HasValue || chargeState.Value < 6)
                {
                    chargeState = 6;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                //if com exceptions i.e RPC errors then likely peaklist is from a peak jockey and not mascot 
                //they can feed in peaks with invalid 'charge' (-1) results in com exception using default maxcharge
            }
            // Reached when the list is empty or the scan threw a COMException, possibly after
            // some low charges were read, so at least six charges are still offered.
            if (!chargeState.HasValue || chargeState.Value < 6)
            {
                chargeState = 6;
            }
            setupCharges(isPositive, chargeState.Value);
            // These peaks are already in peakCollection_, so the IPeak overload is used, which
            // adds rows only.
            foreach (mdroapi.IPeak p in peaks)
            {
                addPeak(p);
            }
        }

        private void addPeak(mdroapi.IPeak peak)
        {
            // Each row after the first is built with the previous row passed in.
            PeakList.Add(PeakList.Count > 0 ? new GUIPeak(peak, PeakList.Last()) : new GUIPeak(peak));
            // Removing before adding keeps exactly one handler per row.
            this.PeakList[PeakList.Count - 1].PropertyChanged -= peak_PropertyChanged;
            this.PeakList[PeakList.Count - 1].PropertyChanged += peak_PropertyChanged;
        }
        private void addPeak(GUIPeak peak)
        {
            // Used for peaks not yet in the collection, so the peak is appended to both the
            // underlying collection and the grid.
            peakCollection_.Add(peak.MDROPeak);
            this.PeakList.Add(peak);
            this.PeakList[PeakList.Count - 1].PropertyChanged -= peak_PropertyChanged;
            this.PeakList[PeakList.Count - 1].PropertyChanged += peak_PropertyChanged;
        }
        private void peak_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is compared ignoring case, and the sender is passed on as a Peak,
            // or as null if it is some other type.
            if (e.PropertyName.EqualsIgnoreCase("ignore")&&PeakIgnoredChanged!=null)
            {
                PeakIgnoredChanged(this, new PeakIgnoredEvent(sender as quasanix.purifier_api.Peak));
            }
        }
        #region UI_Methods

        /// <summary>
        /// Searches depth-first, testing each child before its own descendants, and returns null
        /// when no element of type T is found.
        /// </summary>
        private T getFirstChildByType<T>(DependencyObject prop) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(prop); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(prop, i);

                if (child != null)
                {
                    T castedProp = child as T;
                    if (castedProp != null)
                        return castedProp;

                    castedProp = getFirstChildByType<T>(child);

                    if (castedProp != null)
                        return castedProp;
                }
            }
            return null;
        }
        #endregion
        internal bool DeleteSelectedPeak()
        {
            // Deleting only sets the ignore flag, so the row stays in the grid; the result is true
            // only when the flag changed from false.
            if(this.SelectedPeak!=null&&!SelectedPeak.ignore)
            {
                SelectedPeak.ignore = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lets other code make listeners re-read PeakListTreeNode without assigning it.
        /// </summary>
        internal void FirePeakListTreeNodeChanged()
        {
            raisePropertyChanged("PeakListTreeNode");
        }
        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void raisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }

        #endregion

        #region data_grid_events

        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers show positions counted from 1, so index 0 shows 1; the header is set on
            // each load because rows can be reused.
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
		}

        private void dataGridCell_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            // A single click on a cell that is not being edited focuses and selects it.
            if (!cell.IsEditing)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                if (!cell.IsSelected)
                {
                    cell.IsSelected = true;
                }
            }
        }
        

        #endregion

        private void currentProjectDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from any document other than the current one fall through to the next check;
            // a NumDeciTable change needs only a refresh so that cells are formatted again.
            if (sender == CurrentProjectDocument)
            {
                if (e.PropertyName.Equals("FontSize"))
                {
                    this.DisplayFontSize = CurrentProjectDocument.ProjectManager.DistillerData.GeneralPrefs.WpfFontSize();
                }
                else if (e.PropertyName.Equals("NumDeciTable"))
                {
                    spectrumTable_.Items.Refresh();
                }
            }
            else if (sender is PeakListFormatPreferences)
            {
                spectrumTable_.Items.Refresh();
            }
        }
    }
}
