/*
 * Backs a panel that picks which hits of a search to quantitate: all hits, a typed range, or all
 * proteins from one chosen database. Assigning Search sets the starting mode from the search's
 * last quantified range, fills the database list and raises change events for every header and
 * enable flag worked out from the search. The three mode flags are kept apart by their setters,
 * and GetSelectedRange turns the chosen mode into a PurifierNumberRanges for the caller.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using quasanix.purifier.gui.resources;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for QuantHitRangePanel.xaml
    /// </summary>
    public partial class QuantHitRangePanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Mode flags: setting any one of them to true clears the other two.
        /// </summary>
        private bool quantAll_ = false;
        private bool quantRange_ = false;
        private bool quantDatabase_ = false;
        /// <summary>
        /// Text in range syntax, read back by PurifierNumberRanges.SetRange.
        /// </summary>
        private string range_ = null;

        public QuantHitRangePanel()
        {
            InitializeComponent();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public quasanix.purifier_api.Search Search
        {
            get { return (quasanix.purifier_api.Search)GetValue(SearchProperty); }
            set
            {
                // Only acts on a real change; later reads of Search go through the dependency
                // property just set.
                if (Search != value)
                {
                    SetValue(SearchProperty, value);
                    // An earlier quantitation over a partial range reopens in range mode with that
                    // range's text; no results, no range or an all-hits range start in all-hits
                    // mode with empty text.
                    if ((Search.QuantitationResults != null) && (Search.QuantitationResults.QuantifiedRange != null) && !Search.QuantitationResults.QuantifiedRange.IsAll)
                    {
                        this.IsQuantRange = true;
                        this.Range = Search.QuantitationResults.QuantifiedRange.ToRangeString();
                    }
                    else
                    {
                        this.IsQuantAllHits = true;
                        this.Range = String.Empty;
                    }
                    // Cleared before refilling so a new search never keeps the previous search's
                    // databases.
                    Databases.Clear();
                    foreach (string db in Search.DatabaseNames)
                    {
                        Databases.Add(db);
                    }
                    // The headers and enable flags are worked out from Search and have no setters,
                    // so they must be raised here for bindings to re-read them.
                    raisePropertyChanged("GroupBoxHeader");
                    raisePropertyChanged("AllHitsHeader");
                    raisePropertyChanged("IsQuantAllHits");
                    raisePropertyChanged("IsQuantRange");
                    raisePropertyChanged("RangeHelpText");
                    raisePropertyChanged("Search");
                    raisePropertyChanged("DatabaseHitsHeader");
                    raisePropertyChanged("IsQuantitateDatabaseEnabled");
                    raisePropertyChanged("IsDatabaseComboEnabled");
                }
            }
        }

        public static readonly DependencyProperty SearchProperty = DependencyProperty.Register("Search", typeof(quasanix.purifier_api.Search), typeof(QuantHitRangePanel));

        public string QuantitateHeader { get { return Purifier.IDH_QUANTITATE; } }

        /// <summary>
        /// Family reports use family wording, other searches use hit wording, and with no search
        /// the header is empty.
        /// </summary>
        public string GroupBoxHeader
        {
            get
            {
                if (this.Search == null)
                    return String.Empty;
                else if (this.Search.IsFamilyReport == true)
                    return Purifier.IDH_FAMILY_RANGE;
                else return Purifier.IDH_HIT_RANGE;
            }
        }
        public string AllHitsHeader
        {
            get
            {
                if (this.Search == null)
                    return String.Empty;
                else if (this.Search.IsFamilyReport == true)
                    return Purifier.IDH_ALL_FAMILIES;
                else
                    return Purifier.IDH_ALL_HITS;
            }
        }

        /// <summary>
        /// Unlike the other headers this one never returns empty: with no search it falls back to
        /// the protein wording.
        /// </summary>
        public string DatabaseHitsHeader
        {
            get
            {
                if ((this.Search != null) && (this.Search.IsFamilyReport == true))
                    return Purifier.IDH_ALL_FAMILIES_FROM;
                else
                    return Purifier.IDH_ALL_PROTEINS_FROM;
            }
        }
        public string RangeHeader { get { return Purifier.IDH_RANGE; } }
        public string RangeHelpText
        {
            get
            {

                if (this.Search == null)
                    return String.Empty;
                else if (this.Search.IsFamilyReport == true)
                    return Purifier.IDS_QUANT_FAMILY_RANGE_HELP;
                else return Purifier.IDS_QUANT_HITS_RANGE_HELP;
            }
        }

        public string Range
        {
            get { return range_; }
            set
            {
                if (range_ != value)
                {
                    range_ = value;
                    raisePropertyChanged("Range");
                }
            }
        }

        public bool IsQuantAllHits
        {
            get { return quantAll_; }
            set
            {
                // All three flags and the combo enable state are raised because one assignment
                // changes them together.
                if (quantAll_ != value)
                {
                    this.quantAll_ = value;
                    this.quantRange_ = !value;
                    this.quantDatabase_ = !value;
                    raisePropertyChanged("IsQuantAllHits");
                    raisePropertyChanged("IsQuantRange");
                    raisePropertyChanged("IsQuantitateDatabaseHits");
                    raisePropertyChanged("IsDatabaseComboEnabled");
                }
            }
        }

        public bool IsQuantRange
        {
            get { return quantRange_; }
            set
            {
                if (quantRange_ != value)
                {
                    this.quantRange_ = value;
                    this.quantAll_ = !value;
                    this.quantDatabase_ = !value;
                    raisePropertyChanged("IsQuantAllHits");
                    raisePropertyChanged("IsQuantRange");
                    raisePropertyChanged("IsQuantitateDatabaseHits");
                    raisePropertyChanged("IsDatabaseComboEnabled");
                }
            }
        }

        public bool IsQuantitateDatabaseHits
        {
            get { return quantDatabase_; }
            set
            {
                if (quantDatabase_ != value)
                {
                    this.quantDatabase_ = value;
                    this.quantRange_ = !value;
                    this.quantAll_ = !value;
                    raisePropertyChanged("IsQuantAllHits");
                    raisePropertyChanged("IsQuantRange");
                    raisePropertyChanged("IsQuantitateDatabaseHits");
                    raisePropertyChanged("IsDatabaseComboEnabled");
                }
            }
        }

        public bool IsQuantitateDatabaseEnabled
        {
            // The database option is offered only when the search has more than one database; with
            // one or none it is disabled.
            get { return Search != null && Search.DatabaseNames.Count > 1; }
        }

        public bool IsDatabaseComboEnabled
        {
            // The combo is usable only when the option is offered and also selected.
            get { return this.IsQuantitateDatabaseEnabled && IsQuantitateDatabaseHits; }
        }

        public ObservableCollection<string> Databases { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Ranges starts as 1 to the number of hits, so all-hits mode returns it as it stands; with
        /// 50 hits that is 1–50. Range mode replaces it with the parsed Range text, and database
        /// mode with the chosen database's protein ranges.
        /// </summary>
        public bool GetSelectedRange(out quasanix.purifier_api.Utils.PurifierNumberRanges ranges)
        {
            ranges = new quasanix.purifier_api.Utils.PurifierNumberRanges(1, Search.Summary.getNumberOfHits());
            bool success = true;
            if (IsQuantRange)
            {
                // Returns false when the text does not parse, and the caller then rejects the
                // selection.
                success = ranges.SetRange(Range);
            }
            else if (IsQuantitateDatabaseHits == true)
            {
                // Uses the combo's selected index to find the database name in Databases.
                success = Search.GetProteinRangesForDatabase(Databases[cbDatabases_.SelectedIndex], out ranges);
            }
            return success;
        }

        /// <summary>
        /// Switches to all hits and disables the range button and text box, so only all hits or the
        /// database option can be chosen.
        /// </summary>
        public void DisableRangeOptions()
        {
            rbRange_.IsEnabled = false;
            rbAllHits_.IsChecked = true;
            tbRange_.IsEnabled = false;
        }

        #region UI Control Event Handlers

        private void raisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private void rangeText_ChangedHandler(object sender, TextChangedEventArgs e)
        {
            // Typing in the range box selects range mode, so the user does not have to click its
            // radio button first.
            this.IsQuantRange = true;
        }

        #endregion
    }
}
