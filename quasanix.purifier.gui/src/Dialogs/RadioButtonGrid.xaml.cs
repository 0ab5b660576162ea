/*
 * Lays out a grid of radio buttons, one row per row name and one column per column name, with
 * header labels in the top row and left column. Whenever RowNames, ColumnNames or Grouping truly
 * changes, msInitialise discards the grid's contents and rebuilds it. The rebuild creates one
 * RowColumnSelected per cell and binds it two-way to that cell's button. Grouping chooses which
 * buttons exclude each other through shared group names. IsSelected reads a cell's state back from
 * the status list using 1-based indices.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for RadioButtonGrid.xaml
    /// </summary>
    public partial class RadioButtonGrid : UserControl
    {
        public enum GroupingType_e { Row, Column, Table }

        public static readonly DependencyProperty ColumnNamesProperty =
                DependencyProperty.Register("ColumnNames", typeof(string[]), typeof(RadioButtonGrid));
        
        public static readonly DependencyProperty GroupingProperty =
                DependencyProperty.Register("Grouping", typeof(GroupingType_e), typeof(RadioButtonGrid));

        public static readonly DependencyProperty RowsProperty =
                DependencyProperty.Register("Rows", typeof(int), typeof(RadioButtonGrid));

        public static readonly DependencyProperty ColumnsProperty =
                DependencyProperty.Register("Columns", typeof(int), typeof(RadioButtonGrid));
                                        
        /// <summary>
        /// Defaults to Row, one choice per row; setting a different value rebuilds the grid, which
        /// also clears every selection.
        /// </summary>
        private GroupingType_e grouping_ = GroupingType_e.Row;
        public GroupingType_e Grouping
        {
            get { return grouping_; }
            set
            {
                if (grouping_ != value)
                {
                    grouping_ = value;
                    msInitialise();
                }
            }
        }

        /// <summary>
        /// Derived from the name arrays rather than stored, so it is 0 for a null array;
        /// msInitialise uses Rows and Columns as its loop bounds.
        /// </summary>
        public int Rows
        {
            get { return rowNames_ == null ? 0 : rowNames_.Length; }
        }

        public int Columns
        {
            get { return columnNames_ == null ? 0 : columnNames_.Length; }
        }

        private string[] columnNames_;
        /// <summary>
        /// Rebuilds only when the contents differ. A new array holding the same strings in the same
        /// order counts as no change, and so does swapping null for an empty array; in both cases
        /// the old array is kept. Example: replacing {"A","B"} with {"A","C"} finds the difference
        /// at index 1 and rebuilds. The caller's array itself is stored, not copied.
        /// </summary>
        public string[] ColumnNames
        {
            get { return columnNames_; }
            set
            {
                bool changed = false;

                if (value == columnNames_)
                {
                    return;
                }

                int prevLength = (columnNames_ == null ? 0 : columnNames_.Length);
                int newLength = (value == null ? 0 : value.Length);

                if (prevLength != newLength)
                {
                    changed = true;
                }
                else
                {
                    for (int i = 0; i < newLength && !changed; ++i)
                    {
                        changed = columnNames_[i] != value[i];
                    }
                }

                if (changed)
                {
                    columnNames_ = value;
                    msInitialise();
                }
            }
        }

        private string[] rowNames_;
        /// <summary>
        /// Same change test as ColumnNames, with Rows giving the old length.
        /// </summary>
        public string[] RowNames
        {
            get { return rowNames_; }
            set
            {
                if (value == rowNames_)
                {
                    return;
                }

                bool changed = false;

                int prevLength = Rows;
                int newLength = (value == null ? 0 : value.Length);

                if (prevLength != newLength)
                {
                    changed = true;
                }
                else
                {
                    for (int i = 0; i < newLength && !changed; ++i)
                    {
                        changed = rowNames_[i] != value[i];
                    }
                }

                if (changed)
                {
                    rowNames_ = value;
                    msInitialise();
                }
            }
        }

        /// <summary>
        /// One status per cell, refilled by msInitialise; each entry is the binding source of its
        /// cell's button.
        /// </summary>
        List<RowColumnSelected> radioButtonStatuses_ = new List<RowColumnSelected>();

        // Prefix that keeps this control's radio button groups apart from those of other grids.
        private readonly string groupPrefix_ = System.Guid.NewGuid().ToString("N");
                                
        /// <summary>
        /// rowNames_ is set directly first, so the rebuild fired by the ColumnNames setter already
        /// sees the rows. If columnNames is null or empty, the setter sees no change from the
        /// initial null, and the grid stays empty until a later change.
        /// </summary>
        public RadioButtonGrid(string[] rowNames, string[] columnNames)
        {
            InitializeComponent();
            rowNames_ = rowNames;
            ColumnNames = columnNames;
        }

        /// <summary>
        /// Takes 1-based indices, matching grid positions after the header row and column. Returns
        /// null when either index is out of range or no status exists for the cell. Example: with 2
        /// rows and 3 columns, IsSelected(2,3) reads the last cell and IsSelected(0,1) returns
        /// null.
        /// </summary>
        public bool? IsSelected(int row, int column)
        {
            if (row >= 1 && row <= Rows &&
                column >= 1 && column <= Columns)
            {
                RowColumnSelected rs = radioButtonStatuses_.Where(s => s.Row == row && s.Column == column).FirstOrDefault();
                if (rs != null)
                {
                    return rs.Selected;
                }
            }

            return null;
        }

        /// <summary>
        /// Clears children, definitions and statuses, so all earlier selections are lost. It then
        /// adds Rows+1 rows and Columns+1 columns, keeping row 0 and column 0 for headers. With 2
        /// row names and 3 column names that gives a 3-by-4 grid holding 6 buttons.
        /// </summary>
        private void msInitialise()
        {
            // Clear the grid and row and column definitions
            grid_.Children.Clear();
            grid_.RowDefinitions.Clear();
            grid_.ColumnDefinitions.Clear();
            radioButtonStatuses_.Clear();

            // Add row and column definitions
            for (var i = 0; i <= Rows; ++i)
                grid_.RowDefinitions.Add(new RowDefinition());

            for (var i = 0; i <= Columns; ++i)
                grid_.ColumnDefinitions.Add(new ColumnDefinition());

            // Add row headers
            for (var i = 0; i <= Rows; ++i)
            {
                // Row 0 gets no row label, which leaves the top-left cell empty.
                if (i != 0)
                {
                    Label label = new Label() { Content = (i - 1 < rowNames_.Length ? rowNames_[i - 1] : ""), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2) };
                    Grid.SetColumn(label, 0);
                    Grid.SetRow(label, i);
                    grid_.Children.Add(label);
                }
            }

            for (var i = 1; i <= Columns; ++i)
            {
                // Column headers are rotated -90 degrees so they read vertically.
                Label label = new Label() { Content = (i - 1 < columnNames_.Length ? columnNames_[i - 1] : ""), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, LayoutTransform = new RotateTransform(-90), Margin = new Thickness(2) };
                Grid.SetColumn(label, i);
                Grid.SetRow(label, 0);
                grid_.Children.Add(label);
            }

            // Add radio buttons
            for (var i = 1; i <= Rows; ++i)
            {
                for (var j = 1; j <= Columns; ++j)
                {
                    RowColumnSelected rs = new RowColumnSelected() { Row = i, Column = j, Selected = false};
                    radioButtonStatuses_.Add(rs);

                    // Only buttons sharing a group name exclude each other. After this control's
                    // prefix, with Column grouping, cell (2,3) joins "Group3"; with Row grouping, it
                    // joins "Group2"; with Table grouping, every cell shares "Group".
                    string groupName = groupPrefix_ + (Grouping == GroupingType_e.Column ? "Group" + j.ToString() :
                                        (Grouping == GroupingType_e.Row ? "Group" + i.ToString() : "Group"));

                    RadioButton radioButton = new RadioButton() { GroupName = groupName, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2) };

                    // The PropertyChanged trigger writes each change of the button's IsChecked
                    // into rs.Selected at once, so IsSelected reflects it immediately.
                    radioButton.SetBinding(RadioButton.IsCheckedProperty, new Binding() { Source = rs, Path = new PropertyPath("Selected"), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

                    Grid.SetColumn(radioButton, j);
                    Grid.SetRow(radioButton, i);
                    grid_.Children.Add(radioButton);
                }
            }
        }
    }

    /// <summary>
    /// Selection state of one grid cell. Row and Column are the 1-based keys IsSelected searches
    /// by. Raising PropertyChanged on Selected lets the bound button follow values set in code.
    /// </summary>
    public class RowColumnSelected : INotifyPropertyChanged
    {
        public int Row { get; set; }
        public int Column { get; set; }

        private bool selected_ = false;
        public bool Selected 
        {
            get
            {
                return selected_;
            }
            set
            {
                // An unchanged value raises no event, so a binding writing back the same value
                // causes no echo.
                if (selected_ != value)
                {
                    selected_ = value;

                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;    
    }
}
