/*
 * Holds one table row as raw strings keyed by column name and returns them through a string
 * indexer, reformatting numeric values to the table decimal count from the project's general
 * preferences. Setting IsFixedFormat takes a snapshot of the currently formatted strings, so later
 * reads return that frozen text. When NumDeciTable changes in the preferences, the row reads the
 * new count, re-takes any frozen snapshot and raises a change for every column.
 */
using System.Collections.Generic;
using System.ComponentModel;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api.distillerdata;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Tables
{
    public class PurifierDataTableRow : INotifyPropertyChanged
    {
        /// <summary>
        /// Raw text exactly as assigned through the indexer; numeric_ always gets an entry for the
        /// same key in the same setter.
        /// </summary>
        private Dictionary<string, string> values_;
        private Dictionary<string, string> fixedValues_;
        private Dictionary<string, bool> numeric_;
        private int numDeciTable_;
        private bool isFixedFormat_;

        public PurifierDataTableRow(GUIProjectDocument document)
        {
            values_ = new Dictionary<string, string>();
            fixedValues_ = new Dictionary<string, string>();
            numeric_ = new Dictionary<string, bool>();
            // Starting decimal count; the handler subscribed below keeps it in step with later
            // preference changes.
            numDeciTable_ = document.ProjectManager.DistillerData.GeneralPrefs.NumDeciTable;
            document.ProjectManager.DistillerData.GeneralPrefs.PropertyChanged += generalPrefs_PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool FormatNumbers { get; set; } = true;

        public bool IsFixedFormat
        {
            get { return isFixedFormat_; }
            set
            {
                if (isFixedFormat_ != value)
                {
                    if (value)
                    {
                        // Freeze the currently formatted values
                        fixedValues_.Clear();
                        foreach (string column in values_.Keys)
                        {
                            // The flag is still false at this point, so the indexer returns live
                            // formatted text: raw "2.5" with two decimals is stored as "2.50".
                            fixedValues_[column] = this[column];
                        }
                    }
                    // Turning the flag off leaves fixedValues_ filled but unread, because the
                    // getter checks IsFixedFormat first; the next freeze clears it.
                    isFixedFormat_ = value;
                }
            }
        }

        public string this[string columnName]
        {
            get
            {
                // A column first assigned after freezing has no snapshot entry and falls through
                // to live formatting.
                if (IsFixedFormat && fixedValues_.ContainsKey(columnName))
                {
                    return fixedValues_[columnName];
                }
                if (values_.ContainsKey(columnName))
                {
                    // Formatting can be turned off per row through FormatNumbers, in which case
                    // numeric text is returned as stored.
                    if (numeric_[columnName] && FormatNumbers)
                    {
                        // With numDeciTable_ = 3 the format string is "{0:F3}", so raw "12.5"
                        // becomes "12.500"; string.Format uses the current culture's decimal
                        // separator.
                        return string.Format("{0:F" + numDeciTable_ + "}", values_[columnName].ToDouble(0d));
                    }
                    return values_[columnName];
                }
                // An unknown column gives an empty string rather than an exception.
                return string.Empty;
            }
            set
            {
                values_[columnName] = value;
                // The IDH_INDEX column is never flagged numeric, so its value is never padded with
                // decimals even when it parses as a number.
                numeric_[columnName] = value.IsNumeric() && columnName != Purifier.IDH_INDEX;
                if (PropertyChanged != null)
                {
                    // The change name is the bracketed column name, e.g. "[Mass]" for column
                    // "Mass".
                    PropertyChanged(this, new PropertyChangedEventArgs(string.Format("[{0}]", columnName)));
                }
            }
        }

        private void generalPrefs_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NumDeciTable")
            {
                numDeciTable_ = (sender as GeneralPreferences).NumDeciTable;
                if (PropertyChanged != null)
                {
                    // The snapshot refresh and the notifications only run when the row has
                    // subscribers.
                    if (IsFixedFormat)
                    {
                        // Refresh the frozen values with the new number of decimals
                        IsFixedFormat = false;
                        // Switching off and then on again clears fixedValues_ and rebuilds it with
                        // the new decimal count.
                        IsFixedFormat = true;
                    }
                    foreach (string column in values_.Keys)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(string.Format("[{0}]", column)));
                    }
                }
            }
        }
    }
}
