/*
 * Shows the fragment ions of one MS/MS fragmentation as a grid, with each ion series as a column,
 * and colours each cell by whether its mass matches an observed peak. Setting Fragmentation starts
 * populateGridData. On first use it calls msInitialise, which builds the column layout once and
 * records which columns belong to each series in columns_. It then fills one FragmentRow per
 * residue, or one row per internal fragment, and checks every mass against a MassList through
 * setRedText. Matches are also sent to an optional MassErrorGraph, and a fragment picked in that
 * graph is highlighted back in the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using quasanix.msparser;
using quasanix.purifier.gui.Events;
using quasanix.purifier.gui.Graphs;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.Fragment;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.resources;
using System.Windows.Documents;
using System.Diagnostics.CodeAnalysis;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Tables
{
    /// <summary>
    /// Interaction logic for MSMSFragmentationTable.xaml
    /// </summary>
    public partial class MSMSFragmentationTable : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Built lazily from the current peaks by the first fill method that needs it, and reset to
        /// null on every populate so a new fragmentation never reuses the old peak list.
        /// </summary>
        private MassList massList_;
        private MSMSFragmentation fragmentation_;
        #region Fields

        /// <summary>
        /// Chooses between the internal-ion layout and the residue layout; msInitialise reads it
        /// only when it builds the columns.
        /// </summary>
        private bool internal_ = false;
        /// <summary>
        /// True once the columns exist for the current layout; cleared only when the grid is
        /// emptied for a null fragmentation or sequence, which makes the next populate rebuild the
        /// columns.
        /// </summary>
        private bool initialised_ = false;
        /// <summary>
        /// Every configured ion series, taken from the active project's Mascot configuration when
        /// the columns are built; entries may be null and are skipped.
        /// </summary>
        private PurifierIonSeriesCollection allIons_ = null;
        /// <summary>
        /// Maps a series number to its grid columns in creation order: index 0 holds the charge-1
        /// column, and index 1 holds the doubly charged or f-ion column if one was made.
        /// </summary>
        private MultiMap<int, DataGridColumn> columns_ = null;
        /// <summary>
        /// One instance is shared as the Foreground converter of every series cell; it needs its
        /// mass list, columns, fragmentation and internal map set before cells are coloured.
        /// </summary>
        private FragmentMatchConverter redTextConverter_ = null;
        /// <summary>
        /// Series number to whether that series is in the internal group; Add throws if two series
        /// share a number.
        /// </summary>
        private Dictionary<int, bool> ionInternal_ = null;
        private GUIProjectDocument document_ = null;
        int numDeciTable_ = 0;
        int fontSize_ = 0;
        private MassErrorGraph fragmentErrorGraph_ = null;
        /// <summary>
        /// The one cell currently drawn black-on-white from a graph selection, kept so the
        /// highlight can be undone before the next one.
        /// </summary>
        private DataGridCell highlightedCell_ = null;

        #endregion

        #region Properties

        /// <summary>
        /// The setter compares references, so assigning the same object again does not repopulate;
        /// a different object, null included, rebuilds the rows at once.
        /// </summary>
        private MSMSFragmentation Fragmentation
        {
            get { return fragmentation_; }
            set
            {
                if (fragmentation_ != value)
                {
                    fragmentation_ = value;
                    populateGridData();
                }
            }
        }

        /// <summary>
        /// Swaps the PropertyChanged subscription from the old document to the new one so only one
        /// document drives font size and decimals, then copies both preferences straight away.
        /// </summary>
        public GUIProjectDocument ProjectDocument
        {
            get { return document_; }
            set
            {
                if (document_ != value)
                {
                    if (document_ != null)
                    {
                        document_.PropertyChanged -= document__PropertyChanged;
                    }

                    document_ = value;

                    if (document_ != null)
                    {
                        document_.PropertyChanged += document__PropertyChanged;

                        // Read through ProjectDocument, which by now returns the new document_.
                        NumDeciTable = ProjectDocument.ProjectManager.DistillerData.GeneralPrefs.NumDeciTable;
                        TextSize = ProjectDocument.ProjectManager.DistillerData.GeneralPrefs.FontSize;
                    }
                }
            }
        }

        /// <summary>
        /// Decimal count that each new FragmentRow gets; a change raises PropertyChanged, but rows
        /// already in the table are updated only in document__PropertyChanged.
        /// </summary>
        public int NumDeciTable
        {
            get { return numDeciTable_; }
            set
            {
                if (numDeciTable_ != value)
                {
                    numDeciTable_ = value;
                    RaisePropertyChanged("NumDeciTable");
                }
            }
        }

        /// <summary>
        /// Font size that every header, cell and row header style binds to with this control as
        /// Source, so a change here resizes the whole grid through the raised PropertyChanged.
        /// </summary>
        public int TextSize
        {
            get { return fontSize_; }
            set
            {
                if (fontSize_ != value)
                {
                    fontSize_ = value;
                    RaisePropertyChanged("TextSize");
                }
            }
        }

        /// <summary>
        /// Setting true only installs the row header template; it does not clear initialised_, so
        /// it must be set before the first populate for msInitialise to build the internal layout.
        /// </summary>
        public bool Internal
        {
            get { return internal_; }
            internal set
            {
                internal_ = value;
                if (Internal)
                {
                    // Residue number column header template
                    FrameworkElementFactory ff = new FrameworkElementFactory(typeof(TextBlock));

                    // The header text binds to the Header of the enclosing DataGridRow, which
                    // dataGrid_LoadingRow fills with the row number.
                    ff.SetValue(TextBlock.TextProperty, new Binding("Header")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1)
                    });

                    ff.SetValue(TextBlock.FontSizeProperty, new Binding("TextSize")
                    {
                        Source = this
                    });

                    dgFragments_.RowHeaderTemplate = new DataTemplate()
                    {
                        VisualTree = ff
                    };
                }
            }
        }

        /// <summary>
        /// Item source rows: residue rows in the regular layout, or one row per distinct start/end
        /// pair in the internal layout.
        /// </summary>
        public ObservableCollection<FragmentRow> TableData { get; private set; }

        /// <summary>
        /// Moves the FragmentSelected subscription to the new graph, so only the graph that is
        /// assigned can highlight cells here.
        /// </summary>
        public MassErrorGraph MassErrorGraph
        {
            get {
                return fragmentErrorGraph_; 
            }

            set
            {
                if (fragmentErrorGraph_ != value)
                {
                    if (fragmentErrorGraph_ != null)
                    {
                        fragmentErrorGraph_.RaiseFragmentSelectedEvent -= massErrorGraph_RaiseFragmentSelectedEvent;
                    }

                    fragmentErrorGraph_ = value;

                    if (fragmentErrorGraph_ != null)
                    {
                        MassErrorGraph.RaiseFragmentSelectedEvent += massErrorGraph_RaiseFragmentSelectedEvent;
                    }
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// TextSize is set before InitializeComponent so the first bindings already read 12;
        /// PropertyChanged has no listeners yet at that point.
        /// </summary>
        public MSMSFragmentationTable()
        {
            TableData = new ObservableCollection<FragmentRow>();
            TextSize = 12;
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Reacts only to a Fragmentation change raised by a FragmentIonsPanel and copies its
        /// value, which repopulates through the Fragmentation setter.
        /// </summary>
        internal void FragmentationSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Fragmentation" && sender is FragmentIonsPanel)
            {
                Fragmentation = (sender as FragmentIonsPanel).Fragmentation;
            }
        }

        /// <summary>
        /// Rebuilds all rows for the current fragmentation. It makes all columns visible, hides the
        /// series that the fragmentation does not show, adds residue rows, then fills each shown
        /// series per charge. The order matters: rows must exist before the fill methods index
        /// them, and columns_ must exist before they are hidden.
        /// </summary>
        private void populateGridData()
        {
            // Both helpers are disposed at the end of the using blocks, including on the early
            // return below.
            using (new WFHLongWaitHelper(this.FindPurifierApplication().ScanViewManager, this.FindPurifierApplication().ExplorerTreesManager))
            {
                using (new WaitCursor())
                {
                    // Without a sequence there is nothing to show, so rows and columns are dropped
                    // and initialised_ is cleared for a full rebuild later.
                    if (Fragmentation == null || Fragmentation.Sequence == null)
                    {
                        TableData.Clear();
                        dgFragments_.Columns.Clear();
                        initialised_ = false;
                        return;
                    }
                    // msInitialise reads Fragmentation.DoublyCharged and polarity, so the layout
                    // follows the first fragmentation after a reset.
                    if (!initialised_)
                    {
                        msInitialise();
                    }

                    TableData.Clear();
                    // Forces the next fill call to build a fresh MassList from this
                    // fragmentation's peaks and tolerance.
                    massList_ = null;

                    // Undoes any hiding left by the previous fragmentation before visibility is
                    // decided again.
                    foreach (int ionNumber in columns_.Keys)
                    {
                        foreach (DataGridColumn column in columns_[ionNumber])
                        {
                            column.Visibility = Visibility.Visible;
                        }
                    }

                    PurifierIonSeriesCollection ioncollection = Fragmentation.TableIons;
                    // A column stays visible only if its series is in the fragmentation's
                    // TableIons set; series with no columns are skipped.
                    foreach (PurifierIonSeries series in allIons_)
                    {
                        if (series != null && columns_.ContainsKey((int)series.MascotIonSeries))
                        {
                            foreach (DataGridColumn column in columns_[(int)series.MascotIonSeries])
                            {
                                column.Visibility = ioncollection.InSet(series) ? Visibility.Visible : Visibility.Hidden;
                            }
                        }
                    }

                    if (!Internal)
                    {
                        // Row i gets N-terminal number i and C-terminal number Length-(i-1); for a
                        // 5-residue sequence row 1 is (1, 5) and row 5 is (5, 1).
                        for (int i = 1; i <= Fragmentation.SequenceStr.Length; i++)
                        {
                            bool isModified = false;

                            isModified = Fragmentation.Peptide.IsResidueIT_Modified(i);

                            TableData.Add(new FragmentRow(i, Fragmentation.SequenceStr.Length - (i - 1),
                                string.Format("{0}", Fragmentation.SequenceStr[i - 1]), isModified)
                            {
                                NumDeciTable = this.FindPurifierApplication().ActiveProjectManager.DistillerData.GeneralPrefs.NumDeciTable
                            });
                        }
                    }

                    // Negative fragment polarity makes both calculated charges negative; table
                    // slots and column indexes later use the absolute value.
                    int charge = 1;
                    int doubleCharge = 2;
                    if (Fragmentation.FragmentPolarity == mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg)
                    {
                        charge = -1;
                        doubleCharge = -2;
                    }

                    foreach (PurifierIonSeries series in ioncollection)
                    {
                        ms_fragmentvector fragments = null;
                        if (series.InGroup(PurifierIonSeries.GROUPS_e.GROUP_N_TERM) ||
                            series.InGroup(PurifierIonSeries.GROUPS_e.GROUP_C_TERM) ||
                            series.MascotIonSeries == ms_fragmentationrules.FRAG_SERIES_TYPE.PRECURSOR)
                        {
                            if (!Internal)
                            {
                                // The error is reported but the returned fragments are still used
                                // to fill the column.
                                fragments = Fragmentation.CalculateOneSeries(series.GetMascotIonNumber(), charge);
                                if (!Fragmentation.IsValid)
                                {
                                    GUIUtils.ReportError(Fragmentation.LastErrorMessage, true);
                                }
                                fillRegularTableColumn(series, fragments, charge);

                                fragments.Dispose();
                                fragments = null;
                                // The doubly charged pass runs only when both the series and the
                                // fragmentation allow it; the columns were built under the same
                                // test when the layout was first made.
                                if (series.DoublyCharged && Fragmentation.DoublyCharged)
                                {
                                    fragments = Fragmentation.CalculateOneSeries(series.GetMascotIonNumber(), doubleCharge);
                                    fillRegularTableColumn(series, fragments, doubleCharge);

                                    fragments.Dispose();
                                    fragments = null;
                                }
                                else if (columns_.ContainsKey(series.GetMascotIonNumber()) && columns_[series.GetMascotIonNumber()].Count > 1
                                    && series.MascotIonSeries != ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_SERIES_e_prot
                                    && series.MascotIonSeries != ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_SERIES_eno_prot)
                                {
                                    // When this fragmentation shows no doubly charged values, the
                                    // second column built for the series is hidden instead of left
                                    // empty. An e series keeps it: it holds the f ions.
                                    columns_[series.GetMascotIonNumber()][1].Visibility = Visibility.Hidden;
                                }
                            }
                        }
                        // Internal series are filled only in the internal layout; the regular
                        // layout ignores them.
                        if (series.InGroup(PurifierIonSeries.GROUPS_e.GROUP_INTERNAL) && Internal)
                        {
                            fillInternalTableColumn(series, charge);
                        }

                        if (fragments != null)
                        {
                            fragments.Dispose();
                            fragments = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one internal series to the table. Each fragment goes into the row with the same
        /// start and end residue labels, which is created on first sight, so several internal
        /// series share rows. The mass is stored in slot [series, |charge|] and coloured by
        /// setRedText.
        /// </summary>
        private void fillInternalTableColumn(PurifierIonSeries series, int charge)
        {
            if (!series.InGroup(PurifierIonSeries.GROUPS_e.GROUP_INTERNAL))
            {
                return;
            }

            if (series.MascotIonSeries == ms_fragmentationrules.FRAG_SERIES_TYPE.PRECURSOR)
            {
                // It doesn't seem logical to include the precursor mass here, so don't.
                return;
            }

            // Same lazy setup as in fillRegularTableColumn; whichever method runs first after a
            // populate builds the list and wires the converter.
            if (massList_ == null)
            {
                massList_ = new MassList(Fragmentation.Peaks, Fragmentation.FragmentTolerance, MassList.MASSTYPE.MONOISOTOPIC);
                redTextConverter_.MassList = massList_;
                redTextConverter_.Columns = columns_;
                redTextConverter_.Fragmentation = Fragmentation;
                redTextConverter_.IonInternal = ionInternal_;
            }

            ms_fragmentvector fragments = Fragmentation.CalculateOneSeries(series.GetMascotIonNumber(), charge);

            for (int i = 0; i < fragments.getNumberOfFragments(); i++)
            {
                ms_fragment fragment = fragments.getFragmentByNumber((uint)i);
                FragmentRow fragColumn = null;

                {
                    string startLabel = string.Format("{0}", fragment.getStart()), endLabel = string.Format("{0}", fragment.getEnd());
                    // Slots [-1,0] and [-2,0] hold the start and end labels in string form, so
                    // lookup compares formatted integers; start 3 and end 7 match the row made for
                    // "3" and "7".
                    fragColumn = TableData.Where(r => r[-1, 0] == startLabel)
                        .Where(r => r[-2, 0] == endLabel).FirstOrDefault();
                }

                if (fragColumn == null)
                {
                    fragColumn = new FragmentRow(fragment.getStart(), fragment.getEnd(), fragment.getLabel(), false)
                    {
                        NumDeciTable = this.FindPurifierApplication().ActiveProjectManager.DistillerData.GeneralPrefs.NumDeciTable
                    };
                    TableData.Add(fragColumn);
                }
                // Charge -2 and 2 both write slot 2, so polarity does not change which column
                // shows the mass.
                fragColumn[series.GetMascotIonNumber(), Math.Abs(charge)] = string.Format("{0}", fragment.getMass());
                setRedText(fragColumn, series, charge, fragment.getMass(), fragment.getLabel());
            }
            fragments.Dispose();
        }

        /// <summary>
        /// Writes one calculated series into the residue rows at the given charge. Fragment column
        /// numbers count from the N terminus, so C-terminal series are mapped backwards through
        /// TableData.Count. Masses that fall outside the rows are skipped.
        /// </summary>
        private void fillRegularTableColumn(PurifierIonSeries series, ms_fragmentvector fragments, int charge)
        {
            // With no fragments the column for this charge is hidden; any lookup failure, such as
            // a series without columns, is swallowed and the method still returns.
            if (fragments.getNumberOfFragments() == 0)
            {
                try
                {
                    // Charge 1 hides index 0 and charge 2 hides index 1; an e series also hides
                    // its f column.
                    columns_[series.GetMascotIonNumber()][Math.Abs(charge) - 1].Visibility = Visibility.Hidden;
                    // From the back have a special way of seeing f & e ions. We want to view them
                    // aligned vertically which makes more sense. Also hide the 'extra' f column which is a bit confusing.
                    if (series.MascotIonSeries == ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_SERIES_eno_prot ||
                        series.MascotIonSeries == ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_SERIES_e_prot)
                    {
                        columns_[series.GetMascotIonNumber()][1].Visibility = Visibility.Hidden;
                    }
                }
                catch
                {
                }
                return;
            }

            // Builds the mass list once per populate and points the shared converter at it and at
            // the current columns and fragmentation.
            if (massList_ == null)
            {
                massList_ = new MassList(Fragmentation.Peaks, Fragmentation.FragmentTolerance, MassList.MASSTYPE.MONOISOTOPIC);
                redTextConverter_.MassList = massList_;
                redTextConverter_.Columns = columns_;
                redTextConverter_.Fragmentation = Fragmentation;
                redTextConverter_.IonInternal = ionInternal_;
            }

            // e & f ion special case
            if (series.MascotIonSeries == ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_SERIES_e_prot ||
                series.MascotIonSeries == ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_SERIES_eno_prot)
            {
                for (int i = 0; i < fragments.getNumberOfFragments(); i++)
                {
                    ms_fragment fragment = fragments.getFragmentByNumber((uint)i);
                    // A column of -1 marks an f ion that has no residue position of its own; every
                    // other fragment is placed like a normal ion.
                    int columnIndex = fragment.getColumn();
                    if (columnIndex != -1)
                    {

                        // For a C-terminal series with 10 rows, column 3 becomes 10-3+1 = 8, so
                        // the mass goes into row index 7.
                        columnIndex = (series.InGroup(PurifierIonSeries.GROUPS_e.GROUP_C_TERM)) ? TableData.Count - columnIndex + 1 : columnIndex;
                        if ((columnIndex - 1) >= 0 && (columnIndex - 1) < TableData.Count)
                        {
                            TableData[(columnIndex - 1)][series.GetMascotIonNumber(), Math.Abs(charge)] = string.Format("{0}", fragment.getMass());
                            setRedText(TableData[(columnIndex - 1)], series, charge, fragment.getMass(), fragment.getLabel());
                        }
                    }
                    else
                    {
                        // An f ion goes into the f slot of the row used by the fragment just
                        // before it; an f ion first in the vector is not placed.
                        int prev = 1;
                        if (i > 0)
                        {
                            prev = fragments.getFragmentByNumber((uint)(i - 1)).getColumn();
                            prev = (series.InGroup(PurifierIonSeries.GROUPS_e.GROUP_C_TERM)) ? TableData.Count - prev + 1 : prev;
                            // A previous column below 1 after mapping is clamped to the first row;
                            // a C-terminal mapping that overshoots fails the bounds test below.
                            if (prev < 1)
                            {
                                prev = 1;
                            }
                            // The f ion is stored in slot 2 and checked with charge 2, whatever
                            // the fragment charge.
                            if ((prev - 1) >= 0 && (prev - 1) < TableData.Count)
                            {
                                TableData[prev - 1][series.GetMascotIonNumber(), 2] = string.Format("{0}", fragment.getMass());
                                setRedText(TableData[(prev - 1)], series, 2, fragment.getMass(), fragment.getLabel());
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < fragments.getNumberOfFragments(); i++)
                {
                    ms_fragment fragment = fragments.getFragmentByNumber((uint)i);
                    // Same mapping as the e case: N-terminal column 1 is row index 0, and
                    // C-terminal numbering runs from the last row upwards.
                    int columnIndex = (series.InGroup(PurifierIonSeries.GROUPS_e.GROUP_C_TERM)) ? TableData.Count - fragment.getColumn() + 1 : fragment.getColumn();
                    if ((columnIndex - 1) >= 0 && (columnIndex - 1) < TableData.Count)
                    {
                        TableData[(columnIndex - 1)][series.GetMascotIonNumber(), Math.Abs(charge)] = fragment.getMass().ToString();
                        setRedText(TableData[(columnIndex - 1)], series, charge, fragment.getMass(), fragment.getLabel());
                    }
                }
            }
        }

        /// <summary>
        /// Checks one mass against the peak list and sets the cell's red flag in the row. A match
        /// is also sent to the mass error graph with the row it belongs to, so a selection in the
        /// graph can find the cell again.
        /// </summary>
        private void setRedText(FragmentRow row, PurifierIonSeries series, int charge, double mass, string tooltip)
        {
            if (series.MascotIonSeries == ms_fragmentationrules.FRAG_SERIES_TYPE.PRECURSOR)
            {
                // Precursor masses are checked without a charge, using the CheckMass overload that
                // takes none, and flagged under charge 0.
                charge = 0;
            }
            double? deltaDa = null;
            int? maxCharge = null;
            // CheckMass also returns the mass error in deltaDa; it is read only when the mass
            // matched.
            bool matched = charge == 0 ? redTextConverter_.MassList.CheckMass(mass, out maxCharge, out deltaDa) :
                redTextConverter_.MassList.CheckMass(mass, charge, out maxCharge, out deltaDa);
            row.SetCellRed(series.GetMascotIonNumber(), charge, matched);
            // Only matched masses are plotted, and only when a graph is attached.
            if (matched && MassErrorGraph != null)
            {
                MassErrorGraph.AddData(new FragmentMassError()
                {
                    Mass = mass,
                    DeltaDa = deltaDa.Value,
                    Charge = charge,
                    MascotIonSeries = series.GetMascotIonNumber(),
                    ToolTip = tooltip,
                    TableRow = row
                });
            }
        }

        /// <summary>
        /// Builds the grid columns for the current layout, once until initialised_ is cleared.
        /// Fragmentation must already be set, since addSeriesColumns reads its DoublyCharged and
        /// polarity; populateGridData checks this before calling.
        /// </summary>
        private void msInitialise()
        {
            if (initialised_)
            {
                return;
            }

            dgFragments_.Columns.Clear();
            // The series list fixes the full set of columns; later fragmentations only hide or
            // show them.
            allIons_ = this.FindPurifierApplication().ActiveProjectManager.MascotConfigFiles.AllIonsSeries;
            columns_ = new MultiMap<int, DataGridColumn>();
            ionInternal_ = new Dictionary<int, bool>();
            foreach (PurifierIonSeries series in allIons_)
            {
                if (series != null)
                {
                    // Keyed by GetMascotIonNumber; a duplicate number makes Add throw.
                    ionInternal_.Add(series.GetMascotIonNumber(), series.InGroup(PurifierIonSeries.GROUPS_e.GROUP_INTERNAL));
                }
            }
            // Created before any series column, because every series cell binds its Foreground
            // through this instance.
            redTextConverter_ = new FragmentMatchConverter();
            // internal ions table
            if (Internal)
            {
                // Internal layout: one sequence-label column from slot [-3,0], followed by the
                // internal series columns.
                DataGridTextColumn residueName = new DataGridTextColumn()
                {
                    Header = new TextBlock(),
                    Binding = new Binding("[-3,0]"),
                    IsReadOnly = true,
                    CellStyle = new Style(typeof(DataGridCell)),
                    HeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
                };
                (residueName.Header as TextBlock).VerticalAlignment = VerticalAlignment.Center;
                (residueName.Header as TextBlock).Inlines.Add((new Run(Purifier.IDS_SEQ)));
                (residueName.Header as TextBlock).Inlines.Add(new Run(""){ BaselineAlignment = BaselineAlignment.Superscript});
                // Numbered rows are supplied by the row header template set in the Internal
                // setter, so no number column is added.
                residueName.CellStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty,
                    new Binding("TextSize")
                    {
                        Source = this
                    }));
                setColumnHeaderStyle(residueName);
                dgFragments_.Columns.Add(residueName);

                addSeriesColumns(PurifierIonSeries.GROUPS_e.GROUP_INTERNAL);
            }
            else
            {
                // N - Terminal ions
                DataGridTextColumn residueNumber = new DataGridTextColumn()
                {
                    Header = new TextBlock(),
                    Binding = new Binding("[-1,0]"),
                    IsReadOnly = true,
                    CellStyle = new Style(typeof(DataGridCell)),
                    HeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
                };
                (residueNumber.Header as TextBlock).VerticalAlignment = VerticalAlignment.Center;
                (residueNumber.Header as TextBlock).Inlines.Add((new Run("#")));
                (residueNumber.Header as TextBlock).Inlines.Add(new Run(""){ BaselineAlignment = BaselineAlignment.Superscript});
                residueNumber.CellStyle.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Colors.LightGray)));
                residueNumber.CellStyle.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(Colors.LightGray)));
                residueNumber.CellStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
                residueNumber.CellStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty,
                    new Binding("TextSize")
                    {
                        Source = this
                    }));
                setColumnHeaderStyle(residueNumber);
                // Regular layout, left to right: N-terminal number, N-terminal series plus
                // precursor, residue label, C-terminal series, C-terminal number.
                dgFragments_.Columns.Add(residueNumber);
                addSeriesColumns(PurifierIonSeries.GROUPS_e.GROUP_N_TERM);

                // Residue value column
                DataGridTextColumn residueName = new DataGridTextColumn()
                {
                    Header = new TextBlock(),
                    Binding = new Binding("[-3,0]"),
                    IsReadOnly = true,
                    CellStyle = new Style(typeof(DataGridCell)),
                    HeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
                };
                (residueName.Header as TextBlock).VerticalAlignment = VerticalAlignment.Center;
                (residueName.Header as TextBlock).Inlines.Add((new Run(Purifier.IDS_SEQ)));
                (residueName.Header as TextBlock).Inlines.Add(new Run(""){ BaselineAlignment = BaselineAlignment.Superscript});
                residueName.CellStyle.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Colors.LightGray)));
                residueName.CellStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
                residueName.CellStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty,
                    new Binding("TextSize")
                    {
                        Source = this
                    }));
                // The residue label colour comes from the cell itself through
                // ResidueModifiedConverter, which marks modified residues using the flag
                // FragmentRow got at creation.
                residueName.CellStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty,
                    new Binding()
                    {
                        RelativeSource = RelativeSource.Self,
                        Converter = new ResidueModifiedConverter()
                    }));
                setColumnHeaderStyle(residueName);
                dgFragments_.Columns.Add(residueName);
                // C-terminal series sit right of the residue label so they read from the mirrored
                // numbering in the last column.
                addSeriesColumns(PurifierIonSeries.GROUPS_e.GROUP_C_TERM);

                // C - Terminal ions
                DataGridTextColumn residueNumberR = new DataGridTextColumn()
                {
                    Header = new TextBlock(),
                    Binding = new Binding("[-2,0]"),
                    IsReadOnly = true,
                    CellStyle = new Style(typeof(DataGridCell)),
                    HeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
                };
                (residueNumberR.Header as TextBlock).Inlines.Add((new Run("#")));
                (residueNumberR.Header as TextBlock).Inlines.Add(new Run("") { BaselineAlignment = BaselineAlignment.Superscript });
                residueNumberR.CellStyle.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Colors.LightGray)));
                residueNumberR.CellStyle.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(Colors.LightGray)));
                residueNumberR.CellStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
                residueNumberR.CellStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty,
                    new Binding("TextSize")
                    {
                        Source = this
                    }));
                setColumnHeaderStyle(residueNumberR);
                // Right-hand number column shows slot [-2,0], the C-terminal position.
                dgFragments_.Columns.Add(residueNumberR);
            }

            // Set only after every column is added, so a throw during building leaves the next
            // populate to try again.
            initialised_ = true;
        }

        /// <summary>
        /// Adds the columns for every series in the group, in allIons_ order. The N-terminal group
        /// also takes the precursor, and the internal group never takes it. Every column is also
        /// recorded under its series number in columns_, so later code can hide it or find it by
        /// index.
        /// </summary>
        private void addSeriesColumns(PurifierIonSeries.GROUPS_e group)
        {
            foreach (PurifierIonSeries series in allIons_)
            {
                if (series != null)
                {
                    if (series.InGroup(group) ||
                        ((group == PurifierIonSeries.GROUPS_e.GROUP_N_TERM && series.MascotIonSeries == ms_fragmentationrules.FRAG_SERIES_TYPE.PRECURSOR)))
                    {
                        // Drops the precursor from the internal layout even though the test above
                        // would let it through.
                        if (group != PurifierIonSeries.GROUPS_e.GROUP_INTERNAL || series.MascotIonSeries != ms_fragmentationrules.FRAG_SERIES_TYPE.PRECURSOR)
                        {
                            // Binding path "[n,1]" reads the FragmentRow indexer with series n and
                            // charge slot 1; the second column uses slot 2.
                            DataGridTextColumn column = new DataGridTextColumn()
                            {
                                Header = getColumnTitle(series),
                                Binding = new Binding("[" + (int)series.MascotIonSeries + ",1]"),
                                IsReadOnly = true,
                                CellStyle = new Style(typeof(DataGridCell)),
                                HeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
                            };

                            // RelativeSource Self hands the cell itself to the converter, which
                            // works out from it whether to draw the text red.
                            column.CellStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty,
                                new Binding()
                                {
                                    RelativeSource = RelativeSource.Self,
                                    Converter = redTextConverter_
                                }));
                            column.CellStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty,
                                new Binding("TextSize")
                                {
                                    Source = this
                                }));
                            setColumnHeaderStyle(column);


                            // Added before any second column, so index 0 in columns_ is always the
                            // charge-1 column.
                            columns_.Add((int)series.MascotIonSeries, column);
                            dgFragments_.Columns.Add(column);

                            // Decided with the fragmentation present at build time; a later
                            // fragmentation without doubly charged ions hides this column instead
                            // of removing it.
                            if (series.DoublyCharged && Fragmentation.DoublyCharged)
                            {
                                column = new DataGridTextColumn()
                                {
                                    Header = getColumnTitle(series, true),
                                    Binding = new Binding("[" + (int)series.MascotIonSeries + ",2]"),
                                    IsReadOnly = true,
                                    CellStyle = new Style(typeof(DataGridCell)),
                                    HeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
                                };

                                column.CellStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty,
                                new Binding()
                                {
                                    RelativeSource = RelativeSource.Self,
                                    Converter = redTextConverter_
                                }));
                                column.CellStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty,
                                new Binding("TextSize")
                                {
                                    Source = this
                                }));
                                setColumnHeaderStyle(column);

                                columns_.Add((int)series.MascotIonSeries, column);
                                dgFragments_.Columns.Add(column);
                            }
                            else if (series.MascotIonSeries == ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_SERIES_e_prot ||
                                     series.MascotIonSeries == ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_SERIES_eno_prot)
                            {
                                // 2nd column for f ions
                                column = new DataGridTextColumn()
                                {
                                    Header = getColumnTitle(series, true),
                                    Binding = new Binding("[" + (int)series.MascotIonSeries + ",2]"),
                                    IsReadOnly = true,
                                    CellStyle = new Style(typeof(DataGridCell)),
                                    HeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
                                };

                                column.CellStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty,
                                new Binding()
                                {
                                    RelativeSource = RelativeSource.Self,
                                    Converter = redTextConverter_
                                }));
                                column.CellStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty,
                                new Binding("TextSize")
                                {
                                    Source = this
                                }));
                                setColumnHeaderStyle(column);

                                // The f-ion column takes index 1 like a doubly charged column,
                                // which the fill and hide code rely on for e series.
                                columns_.Add((int)series.MascotIonSeries, column);
                                dgFragments_.Columns.Add(column);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Header text follows TextSize through a binding and is bold and centred for every column.
        /// </summary>
        private void setColumnHeaderStyle(DataGridTextColumn column)
        {
            column.HeaderStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty,
                new Binding("TextSize")
                {
                    Source = this
                }));
            column.HeaderStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
            column.HeaderStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
        }

        /// <summary>
        /// Header text depends on fragment polarity at build time, as well as on whether the column
        /// is the doubly charged one.
        /// </summary>
        private TextBlock getColumnTitle(PurifierIonSeries series, bool doublyCharged = false)
        {
            return series.GetColumnTitle(Fragmentation.FragmentPolarity, doublyCharged);
        }

        /// <summary>
        /// Keeps font size and decimal count in line with the project preferences whenever the
        /// document reports one of them changed.
        /// </summary>
        private void document__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FontSize")
            {
                // Only TextSize changes; every style already binds to it.
                TextSize = (sender as GUIProjectDocument).ProjectManager.DistillerData.GeneralPrefs.FontSize;
            }
            else if (e.PropertyName == "NumDeciTable")
            {
                // Rows copied NumDeciTable when created, so each one is updated by hand here.
                NumDeciTable = (sender as GUIProjectDocument).ProjectManager.DistillerData.GeneralPrefs.NumDeciTable;

                // Update existing data
                foreach (FragmentRow fr in TableData)
                {
                    fr.NumDeciTable = NumDeciTable;
                }
                // Refreshing the items makes the grid read the rows again so the new decimal count
                // appears.
                dgFragments_.Items.Refresh();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName gives the calling member's name when no name is passed; the setters
        /// here pass explicit names.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        private void RaisePropertyChanged([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Mirrors a selection in the mass error graph onto the grid. Any earlier highlight is
        /// removed first, then the selected fragment's cell is found through its row and the series
        /// columns in columns_ and painted black with white text.
        /// </summary>
        private void massErrorGraph_RaiseFragmentSelectedEvent(object sender, FragmentErrorHighlightedEventArgs e)
        {
            // ClearValue drops the local colours so the cell falls back to its style and the
            // converter colour.
            if (e.ClearingSelection)
            {
                if (highlightedCell_ != null)
                {
                    highlightedCell_.ClearValue(Control.BackgroundProperty);
                    highlightedCell_.ClearValue(Control.ForegroundProperty);
                    highlightedCell_ = null;
                }
            }
            else
            {
                if (highlightedCell_ != null)
                {
                    highlightedCell_.ClearValue(Control.BackgroundProperty);
                    highlightedCell_.ClearValue(Control.ForegroundProperty);
                    highlightedCell_ = null;
                }

                // The graph may hold points from rows that a later populate removed; those are
                // ignored.
                if (TableData.Contains(e.FragmentMassError.TableRow))
                {
                    // Find row
                    int rowIndex = TableData.IndexOf(e.FragmentMassError.TableRow);
                    // Charge 1 picks column index 0 and charge 2 index 1; series number 4 always
                    // uses index 0.
                    int colIndex = Math.Abs(e.FragmentMassError.Charge);
                    if (e.FragmentMassError.MascotIonSeries == 4)
                    {
                        colIndex = 0;
                    }
                    else
                    {
                        --colIndex;
                    }
                    try
                    {
                        // A missing series key or column index throws here and is swallowed by the
                        // catch below, leaving nothing highlighted.
                        DataGridColumn column = columns_[e.FragmentMassError.MascotIonSeries][colIndex];
                        if (column != null)
                        {
                            // GetRow and GetCell may return null for rows the grid has not
                            // generated, in which case nothing is painted.
                            DataGridCell cell = dgFragments_.GetCell(dgFragments_.GetRow(rowIndex), dgFragments_.Columns.IndexOf(column));
                            if (cell != null)
                            {
                                // Set as local values, so the ClearValue calls above can undo
                                // them.
                                cell.Background = Brushes.Black;
                                cell.Foreground = Brushes.White;
                                highlightedCell_ = cell;
                            }
                        }
                    }
                    catch
                    {
                        // Failed to show highlight on table. 
                    }
                }
            }
        }

        /// <summary>
        /// Only the internal layout uses row headers; each row is numbered from 1, so the third row
        /// shows "3".
        /// </summary>
        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Initialise the row header on loading row
            if (Internal)
            {
                e.Row.Header = (e.Row.GetIndex() + 1).ToString();
            }
        }
    }
}
