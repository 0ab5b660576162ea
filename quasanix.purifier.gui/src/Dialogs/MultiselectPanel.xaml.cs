/*
 * Provides a two-list picker: items start in SourceCollection, or in TargetCollection when a
 * report parameter option is already selected. Each item is wrapped in SelectOption, whose display
 * text is read by reflection from a named property. Select and deselect move the highlighted items
 * between the two collections and re-sort the receiving one by display text. SelectedItems yields
 * the unwrapped options of TargetCollection, and PropertyChanged reports changes to the button
 * enable states and to the selection.
 */
namespace quasanix.purifier.gui.Dialogs
{

    using quasanix.purifier_api.distillerdata;
    using quasanix.purifier_api.Results;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public partial class MultiselectPanel : UserControl, INotifyPropertyChanged
    {
        #region Data
        /// <summary>
        /// A lazy iterator: the count check and the walk over TargetCollection run when it is
        /// enumerated, not when the property is read, and an empty target yields nothing.
        /// </summary>
        public IEnumerable<object> SelectedItems
        {
            get
            {
                if (SelectedItemsCount > 0)
                {
                    foreach (var item in TargetCollection)
                    {
                        yield return item.Option;
                    }
                }
            }
        }

        public int SelectedItemsCount
        {
            get { return TargetCollection.Count; }
        }

        /// <summary>
        /// Recomputed on every read from the list box highlight; listboxSelectionChanged raises
        /// this and IsRemoveEnabled so bound buttons re-read them.
        /// </summary>
        public bool IsSelectEnabled
        {
            get { return sourceListBox_.SelectedItem != null; }
        }

        public bool IsRemoveEnabled
        {
            get { return targetListBox_.SelectedItem != null; }
        }

        public ObservableCollection<SelectOption<object>> SourceCollection { get; private set; } = new ObservableCollection<SelectOption<object>>();
        public ObservableCollection<SelectOption<object>> TargetCollection { get; private set; } = new ObservableCollection<SelectOption<object>>();

        #endregion Data

        public MultiselectPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Options already marked selected start on the target side; every option is displayed
        /// through its "DisplayString" property.
        /// </summary>
        public MultiselectPanel(ReportInputParameter parameter)
        {
            InitializeComponent();
            foreach (ReportParameterOption option in parameter)
            {
                if (option.IsSelected)
                {
                    TargetCollection.Add(new SelectOption<object>(option, "DisplayString"));
                }
                else
                {
                    SourceCollection.Add(new SelectOption<object>(option, "DisplayString"));
                }
            }
        }

        /// <summary>
        /// Every item starts unselected, displayed through the named property.
        /// </summary>
        public MultiselectPanel(IEnumerable<object> source, string displayProperty)
        {
            InitializeComponent();
            foreach (var option in source)
            {
                SourceCollection.Add(new SelectOption<object>(option, displayProperty));
            }

        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void listboxSelectionChanged(object sender, RoutedEventArgs e)
        {
            raisePropertyChanged("IsSelectEnabled");
            raisePropertyChanged("IsRemoveEnabled");
        }
        private void raisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion INotifyPropertyChanged

        private void select_Clicked(object sender, RoutedEventArgs e)
        {
            moveSelected(sourceListBox_, targetListBox_);
        }

        private void deselect_Clicked(object sender, RoutedEventArgs e)
        {
            moveSelected(targetListBox_, sourceListBox_);
        }

        private void moveSelected(DevExpress.Xpf.Editors.ListBoxEdit src, DevExpress.Xpf.Editors.ListBoxEdit trg)
        {
            // The highlighted items are copied first because removing them from the collection
            // changes the list box selection during the loop.
            List<object> items = new List<object>(src.SelectedItems);
            ObservableCollection<SelectOption<object>> srcCollection = (src == sourceListBox_) ? SourceCollection : TargetCollection;
            ObservableCollection<SelectOption<object>> trgCollection = (src == sourceListBox_) ? TargetCollection : SourceCollection;
            foreach (var item in items)
            {
                SelectOption<object> option = item as SelectOption<object>;
                srcCollection.Remove(option);
                trgCollection.Add(option);
            }
            items.Clear();
            // After a move only the receiving collection is rebuilt in DisplayString order; the
            // giving collection keeps its order minus the moved items.
            items.AddRange(trgCollection.OrderBy(p => p.DisplayString));
            trgCollection.Clear();
            foreach (var item in items)
            {
                trgCollection.Add(item as SelectOption<object>);
            }
            // Both highlights are cleared, and the enable states and SelectedItems are then raised
            // so bindings reflect the move.
            src.UnSelectAll();
            trg.UnSelectAll();
            listboxSelectionChanged(src,null);
            raisePropertyChanged("SelectedItems");
        }
    }

    public class SelectOption<T>
    {
        /// <summary>
        /// Read by reflection on each access; a missing property (GetProperty returns null) or a
        /// null value throws, and the catch turns that into "Error: " followed by the message
        /// instead of failing the binding.
        /// </summary>
        public string DisplayString
        {
            get
            {
                try
                {
                    var type = Option.GetType();
                    return type.GetProperty(propertyName_).GetValue(Option).ToString();
                }
                catch (Exception e)
                {
                    return ("Error: " + e.Message);
                }
            }
        }
        private string propertyName_;

        public T Option { get; set; }
        public SelectOption(T option, string displayProperty)
        {
            Option = option;
            propertyName_ = displayProperty;
        }
    }

    public class CustomUserControl<T> : UserControl
    {
        public CustomUserControl()
        {

        }
    }
}
