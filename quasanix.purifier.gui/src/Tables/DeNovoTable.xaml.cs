/*
 * Shows a de novo sequencing solution as a grid of fragment ions and keeps the grid linked to a
 * mass error graph. Setting DenovoSolution adopts the solution's project document, then
 * calculateGrid finds the highest fragment charge, has msInitialise build a sequence column plus
 * one hidden column per ion series and charge, fills one FragmentRow per solution peak, shows the
 * columns that receive values and sends matched mass deltas to the graph. Font size and decimal
 * places follow the document's preferences through PropertyChanged, and every column style binds
 * to TextSize. Picking a point in the graph highlights its cell through columns_, which lists each
 * ion series' columns in charge order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using quasanix.denovo;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Events;
using quasanix.purifier.gui.Graphs;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api;
using quasanix.purifier_api.Fragment;
using quasanix.purifier_api.denovo;

namespace quasanix.purifier.gui.Tables
{
    // Inside the namespace, so that it is found before the namespace quasanix.denovo.
    using denovo = quasanix.denovo.denovo;

    /// <summary>
    /// Interaction logic for DeNovoTable.xaml
    /// </summary>
    public partial class DeNovoTable : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private GUIProjectDocument document_;
        private int numDeciTable_;
        private int fontSize_;

        /// <summary>
        /// The solution being shown; it is assigned only through DenovoSolution, which rebuilds the
        /// grid.
        /// </summary>
        private IDeNovoSolutionProvider denovo_;
        private PurifierIonSeriesCollection allIons_;
        /// <summary>
        /// Keyed by ion ID, each list holds that series' columns in charge order, so charge n is at
        /// index n - 1; both calculateGrid and the highlight handler index it that way.
        /// </summary>
        private MultiMap<int, DataGridColumn> columns_;
        private List<long> ionOrder_;
        /// <summary>
        /// Fixes the left-to-right column order, built once on first use; the same order also
        /// controls which row each ion's value lands in during calculateGrid.
        /// </summary>
        private List<long> ionOrder
        {
            get
            {
                if (ionOrder_ == null)
                {
                    ionOrder_ = new List<long>();
                    ionOrder_.Add(denovo.ID_A_ION);
                    ionOrder_.Add(denovo.ID_ANH3_ION);
                    ionOrder_.Add(denovo.ID_AH2O_ION);
                    ionOrder_.Add(denovo.ID_B_ION);
                    ionOrder_.Add(denovo.ID_BNH3_ION);
                    ionOrder_.Add(denovo.ID_BH2O_ION);
                    // The -1 entry marks where the sequence column sits; the a and b series come
                    // before it and the y, c, x and z series after it.
                    ionOrder_.Add(-1);
                    ionOrder_.Add(denovo.ID_Y_ION);
                    ionOrder_.Add(denovo.ID_YNH3_ION);
                    ionOrder_.Add(denovo.ID_YH2O_ION);
                    ionOrder_.Add(denovo.ID_C_ION);
                    ionOrder_.Add(denovo.ID_X_ION);
                    ionOrder_.Add(denovo.ID_Z_ION);
                    ionOrder_.Add(denovo.ID_Z1_ION);
                    ionOrder_.Add(denovo.ID_Z2_ION);
                }
                return ionOrder_;
            }
        }
        /// <summary>
        /// Assigning a different non-null provider rebuilds columns and rows; null only empties the
        /// rows, so the old columns stay. Assigning the same provider again does nothing.
        /// </summary>
        public IDeNovoSolutionProvider DenovoSolution
        {
            get
            {
                return denovo_;
            }
            set
            {
                if (denovo_ != value)
                {
                    denovo_ = value;
                    if (denovo_ != null)
                    {
                        // The document is set first so that NumDeciTable and TextSize already hold
                        // its preferences when calculateGrid copies NumDeciTable into each new
                        // row.
                        ProjectDocument = denovo_.Document;
                        calculateGrid();
                    }
                    else
                    {
                        TableData.Clear();
                    }
                }
            }
        }
        private MassErrorGraph fragmentErrorGraph_;
        /// <summary>
        /// Moves the selection subscription from the old graph to the new one, so only the current
        /// graph can highlight cells.
        /// </summary>
        public MassErrorGraph MassErrorGraph
        {
            get
            {
                return fragmentErrorGraph_;
            }
            set
            {
                if (fragmentErrorGraph_ != value)
                {
                    if (fragmentErrorGraph_ != null)
                    {
                        fragmentErrorGraph_.RaiseFragmentSelectedEvent -= new EventHandler<FragmentErrorHighlightedEventArgs>(massErrorGraph_RaiseFragmentSelectedEvent);
                    }
                    fragmentErrorGraph_ = value;
                    if (fragmentErrorGraph_ != null)
                    {
                        this.MassErrorGraph.RaiseFragmentSelectedEvent += new EventHandler<FragmentErrorHighlightedEventArgs>(massErrorGraph_RaiseFragmentSelectedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the PropertyChanged subscription to the new document and copies its decimal places
        /// and font size preferences, so later preference changes reach the grid.
        /// </summary>
        public GUIProjectDocument ProjectDocument
        {
            get
            {
                return document_;
            }
            set
            {
                if (document_ != value)
                {
                    if (document_ != null)
                    {
                        document_.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(document__PropertyChanged);
                    }
                    document_ = value;
                    if (document_ != null)
                    {
                        document_.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(document__PropertyChanged);
                        this.NumDeciTable = this.ProjectDocument.ProjectManager.DistillerData.GeneralPrefs.NumDeciTable;
                        this.TextSize = this.ProjectDocument.ProjectManager.DistillerData.GeneralPrefs.FontSize;
                    }
                }
            }
        }

        public int NumDeciTable
        {
            get
            {
                return numDeciTable_;
            }
            set
            {
                if (numDeciTable_ != value)
                {
                    numDeciTable_ = value;
                    this.RaisePropertyChanged("NumDeciTable");
                }
            }
        }

        /// <summary>
        /// Every cell and header style binds its font size to this property, so raising the change
        /// resizes all grid text.
        /// </summary>
        public int TextSize
        {
            get
            {
                return fontSize_;
            }
            set
            {
                if (fontSize_ != value)
                {
                    fontSize_ = value;
                    this.RaisePropertyChanged("TextSize");
                }
            }
        }

        public ObservableCollection<FragmentRow> TableData { get; private set; }

        /// <summary>
        /// TableData is created before InitializeComponent so it is already non-null when the XAML
        /// markup is loaded.
        /// </summary>
        public DeNovoTable()
        {
            TableData = new ObservableCollection<FragmentRow>();
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the grid from DenovoSolution, which must be non-null. The rows are filled in a
        /// local list and only added to TableData once complete.
        /// </summary>
        private void calculateGrid()
        {
            // The helper is disposed when the block ends, including when an exception leaves it.
            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            {
                TableData.Clear();
                // Points from a previous solution are removed, since their TableRow references
                // would point at rows that are no longer shown.
                if (MassErrorGraph != null)
                    MassErrorGraph.ClearData();
                ms_denovo_converter converter = new ms_denovo_converter(DenovoSolution.Document.ProjectManager.MascotConfigFiles, DenovoSolution.DeNovoParameters);
                RoverLibLib.IRoverDenovoDeltas deltas = RoverLibHelper.CalculateDelta(converter, DenovoSolution.DeNovoSolution, DenovoSolution.SolutionPeakList);
                // For peak charges 1, -2 and 3 this ends at 3, so three columns per ion series are
                // made. With no peaks it stays 0 and only the sequence column is created.
                int charge = 0;			//Discover the maximum charge for columns
                foreach (ms_denovo_solpeak solpeak in DenovoSolution.DeNovoSolution.SolutionPeaks)
                {
                    foreach (ms_denovo_peak item in solpeak.Peaks)
                    {
                        // CustID is the peak's index in SolutionPeakList.Peaks.
                        int itemCharge = Math.Abs(DenovoSolution.SolutionPeakList.Peaks[(int)item.CustID].Charge);
                        if (itemCharge > charge)
                        {
                            charge = itemCharge;
                        }
                    }
                }
                msInitialise(charge);						//Create columns
                mdroapi.mdroIonPolarity_e polarity = DenovoSolution.SolutionPeakList.FragmentPolarity; //store the polarity
                List<FragmentRow> rows = new List<FragmentRow>();
                foreach (ms_denovo_solpeak item in DenovoSolution.DeNovoSolution.SolutionPeaks)
                {
                    RoverLibLib.RoverSequence seq = RoverLibHelper.ConvertCombination(converter, item).CompactSequence;
                    // A single-residue step is shown as is, and anything longer as "-"; the full
                    // sequence is stored under [-3,-1], which the sequence column shows as its
                    // tooltip.
                    FragmentRow row = new FragmentRow(1, 1, seq.Count == 1 ? seq.Sequence : "-", false);
                    row[-3, -1] = seq.Sequence;
                    row.NumDeciTable = this.NumDeciTable;
                    rows.Add(row);
                }
                // Values are staggered by one row. Ions listed before the -1 marker go into the
                // peak's own row, and those after it go into the next row. With three solution
                // peaks, peak 0's a and b values go in row 0 and its y, c, x and z values in row
                // 1. The last peak has no next row, so its ions after the marker are not written.
                int tableRow = 0;
                foreach (ms_denovo_solpeak item in DenovoSolution.DeNovoSolution.SolutionPeaks)
                {
                    FragmentRow row = rows[tableRow];
                    tableRow++;
                    foreach (long ion in ionOrder)
                    {
                        if (ion == -1)   // The sequence column
                        {
                            // tableRow was already advanced above, so it now indexes the row after
                            // this peak's own row.
                            if (tableRow >= rows.Count)   //If there aren't any more rows then stop
                            {
                                break;
                            }
                            else
                            {
                                row = rows[tableRow];
                            }
                        }
                        else
                        {
                            for (int ch = 1; ch <= charge; ch++)	//Loop around the number of chargess
                            {
                                // Negative polarity peaks carry negative charges, so with negative
                                // polarity, ch = 2 is matched against charge -2.
                                int col = polarity == mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg ? -ch : ch;		//Correct for the alternative polarity
                                foreach (ms_denovo_peak peak in item.Peaks)
                                {
                                    long currentIon = peak.IonID;		//Keep the mask
                                    if (currentIon == ion)			//is it the ion column
                                    {
                                        long peakID = peak.CustID;		//Look up the actual peak
                                        mdroapi.IPeak p = DenovoSolution.SolutionPeakList.Peaks[(int)peakID];
                                        int pCharge = p.Charge;
                                        if (pCharge == col)			//is it the correct charge column
                                        {
                                            // The column index uses the unsigned charge, matching
                                            // the order in which msInitialise added the columns. A
                                            // column stays hidden unless some peak fills it.
                                            if (columns_[(int)currentIon][System.Math.Abs(pCharge) - 1].Visibility != Visibility.Visible)
                                            {
                                                columns_[(int)currentIon][System.Math.Abs(pCharge) - 1].Visibility = Visibility.Visible;
                                            }
                                            //Insert the value
                                            row[(int)ion, System.Math.Abs(pCharge)] = p.MZRatio + "";
                                            // The cell key also uses the unsigned charge, matching
                                            // the "[ion,i]" bindings made in msInitialise. The m/z
                                            // is stored as text, and the row formats it with
                                            // NumDeciTable.
                                            if (MassErrorGraph != null && deltas != null)
                                            {
                                                // d holds the delta count so it is read once. Every
                                                // delta is checked, so each matching entry adds one
                                                // graph point.
                                                for (int d = deltas.Count, j = 0; j < d; j++)
                                                {
                                                    // A delta belongs to this cell only when its ion
                                                    // mask equals this series' mask and its peak index
                                                    // equals this peak's CustID.
                                                    if (DenovoHelper.GetDeNovoMaskFromID((int)ion) == deltas.get_IonID(j) && deltas[j] == peakID)
                                                    {
                                                        double delta = deltas.get_Delta(j);
                                                        // TableRow is the row the value was written into,
                                                        // including the staggered one; the highlight handler
                                                        // later finds that row in TableData.
                                                        this.MassErrorGraph.AddData(new FragmentMassError() { Mass = p.MZRatio, DeltaDa = delta, MascotIonSeries = (int)ion, Charge = col, TableRow = row, ToolTip = getColHeader(ion, col) });
                                                    }
                                                }
                                            }




                                        }
                                    }
                                }
                            }

                        }
                    }


                }
                foreach (FragmentRow row in rows)
                {
                    TableData.Add(row);
                }
            }
        }

        /// <summary>
        /// Replaces all grid columns and records the ion columns in columns_. Every ion series gets
        /// maxCharge columns, all hidden, so calculateGrid only needs to show the ones it fills.
        /// </summary>
        private void msInitialise(int maxCharge)
        {
            dgFragments_.Columns.Clear();
            allIons_ = GUIExtensionMethods.FindPurifierApplication(this).ActiveProjectManager.MascotConfigFiles.AllIonsSeries;
            columns_ = new MultiMap<int, DataGridColumn>();
            foreach (long ion in ionOrder)
            {
                if (ion == -1)		//Special case for the sequence column
                {
                    // The sequence column is grey, centred and read-only. Its tooltip shows the
                    // full sequence stored under [-3,-1], and its text colour comes from
                    // ResidueModifiedConverter, which is given the cell itself.
                    DataGridTextColumn gridColumn = new DataGridTextColumn()
                    {
                        Header = new TextBlock(),
                        Binding = new Binding("[-3,0]"),	//Magic way to extra the sequence
                        IsReadOnly = true,
                        CellStyle = new Style(typeof(DataGridCell)),
                        HeaderStyle = new Style(typeof(DataGridColumnHeader))
                    };
                    (gridColumn.Header as TextBlock).VerticalAlignment = VerticalAlignment.Center;
                    (gridColumn.Header as TextBlock).Inlines.Add(new Run(resources.Purifier.IDS_SEQ));
                    (gridColumn.Header as TextBlock).Inlines.Add(new Run("") { BaselineAlignment = BaselineAlignment.Superscript });
                    gridColumn.CellStyle.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Colors.LightGray)));
                    gridColumn.CellStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
                    gridColumn.CellStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, new Binding() { Source = this, Path = new PropertyPath("TextSize") }));
                    gridColumn.CellStyle.Setters.Add(new Setter(DataGridCell.ToolTipProperty, new Binding("[-3,-1]")));
                    // RelativeSource.Self passes the DataGridCell, not the row, to the converter.
                    gridColumn.CellStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, new Binding() { RelativeSource = RelativeSource.Self, Converter = new ResidueModifiedConverter() }));
                    setColumnHeaderStyle(gridColumn);
                    dgFragments_.Columns.Add(gridColumn);
                }
                else			//Go around the charge states
                {
                    // The header shows the signed charge, while the binding path uses the unsigned
                    // i. With negative polarity and i = 2, the header is "y--" and the binding is
                    // "[ion,2]".
                    for (int i = 1; i <= maxCharge; i++)
                    {
                        //Correct for the polarity change
                        int col = DenovoSolution.SolutionPeakList.FragmentPolarity == mdroapi.mdroIonPolarity_e.mdroIonPolarityNeg ? -i : i;
                        DataGridTextColumn column = new DataGridTextColumn()
                        {
                            Header = getColHeader((int)ion, col),
                            Binding = new Binding("[" + ion.ToString() + "," + i + "]"),
                            IsReadOnly = true,
                            CellStyle = new Style(typeof(DataGridCell)),
                            HeaderStyle = new Style(typeof(DataGridColumnHeader))
                        };
                        column.CellStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, new Binding() { Source = this, Path = new PropertyPath("TextSize") }));
                        // calculateGrid shows the column only if some peak supplies a value for
                        // it.
                        column.Visibility = Visibility.Hidden;		//Initially hidden
                        setColumnHeaderStyle(column);
                        // Columns are added in ascending charge, which puts charge i at index i -
                        // 1 in this ion's list.
                        columns_.Add((int)ion, column);
                        dgFragments_.Columns.Add(column);
                    }
                }

            }
        }

        /// <summary>
        /// Header font size binds to TextSize as the cells do, so headers and cells resize
        /// together.
        /// </summary>
        private void setColumnHeaderStyle(DataGridTextColumn column)
        {
            column.HeaderStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, new Binding() { Source = this, Path = new PropertyPath("TextSize") }));
            column.HeaderStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
            column.HeaderStyle.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Center));

        }

        /// <summary>
        /// Builds the series label and adds a charge suffix. Charges 1 and -1 get no suffix, 2
        /// gives "++", -2 gives "--", and larger values are written out, so ID_Y_ION with charge -3
        /// gives "y(3-)". An ion ID not listed here gives just the suffix.
        /// </summary>
        private string getColHeader(long ion, int charge)
        {
            string output = string.Empty;
            if (ion == denovo.ID_A_ION)
            {
                output = "a";
            }
            else if (ion == denovo.ID_AH2O_ION)
            {
                output = "a 0";
            }
            else if (ion == denovo.ID_ANH3_ION)
            {
                output = "a *";
            }
            else if (ion == denovo.ID_B_ION)
            {
                output = "b";
            }
            else if (ion == denovo.ID_BH2O_ION)
            {
                output = "b 0";
            }
            else if (ion == denovo.ID_BNH3_ION)
            {
                output = "b *";
            }
            else if (ion == denovo.ID_C_ION)
            {
                output = "c";
            }
            else if (ion == denovo.ID_X_ION)
            {
                output = "x";
            }
            else if (ion == denovo.ID_Y_ION)
            {
                output = "y";
            }
            else if (ion == denovo.ID_YH2O_ION)
            {
                output = "y 0";
            }
            else if (ion == denovo.ID_YNH3_ION)
            {
                output = "y *";
            }
            else if (ion == denovo.ID_Z_ION)
            {
                output = "z";
            }
            else if (ion == denovo.ID_Z1_ION)
            {
                output = "z 1";
            }
            else if (ion == denovo.ID_Z2_ION)
            {
                output = "z 2";
            }
            if (charge > 2)
            {
                output += string.Format("({0}+)", charge);
            }
            else if (charge > 1)
            {
                output += "++";
            }
            else if (charge < -2)
            {
                output += string.Format("({0}-)", -charge);
            }
            else if (charge < -1)
            {
                output += "--";
            }
            return output;
        }

        /// <summary>
        /// Reacts to preference changes on the project document. A font size change only updates
        /// TextSize, which the bindings pick up.
        /// </summary>
        private void document__PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FontSize")
            {
                this.TextSize = (sender as GUIProjectDocument).ProjectManager.DistillerData.GeneralPrefs.FontSize;
            }
            else if (e.PropertyName == "NumDeciTable")
            {
                this.NumDeciTable = (sender as GUIProjectDocument).ProjectManager.DistillerData.GeneralPrefs.NumDeciTable;
                // Each row keeps its own copy of the decimal places, so every shown row is updated
                // before the grid re-reads its cells.
                foreach (FragmentRow row in this.TableData)
                {
                    row.NumDeciTable = this.NumDeciTable;
                }
                // The rows are changed in place rather than replaced, so the grid is told to
                // re-read every item.
                dgFragments_.Items.Refresh();
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Made to be attached to a DenovoGrid's PropertyChanged, so that the grid's DenovoSource
        /// change shows the new solution here, rebuilding or clearing the table through the
        /// DenovoSolution setter.
        /// </summary>
        internal void DenovoSource_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DenovoSource")
            {
                this.DenovoSolution = (sender as DenovoGrid).DenovoSource;
            }
        }

        /// <summary>
        /// The one cell currently painted black by the graph selection, or null.
        /// </summary>
        private DataGridCell highlightedCell_;

        /// <summary>
        /// Keeps at most one cell highlighted. Any earlier highlight is removed first, then the
        /// cell for the selected fragment is painted.
        /// </summary>
        private void massErrorGraph_RaiseFragmentSelectedEvent(object sender, FragmentErrorHighlightedEventArgs e)
        {
            if (e.ClearingSelection)
            {
                if (highlightedCell_ != null)
                {
                    // ClearValue removes only the locally set brushes, so the cell returns to its
                    // style's colours, such as the grey of the sequence column.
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
                // Points from a rebuilt table refer to rows that are no longer in TableData; such
                // points highlight nothing.
                if (this.TableData.Contains(e.FragmentMassError.TableRow))
                {
                    int row = this.TableData.IndexOf(e.FragmentMassError.TableRow);
                    // A charge of -2 or 2 gives index 1, the same charge-order index used when the
                    // columns were built.
                    int column = Math.Abs(e.FragmentMassError.Charge);
                    column--;
                    // Any exception while finding the column or cell is swallowed, so the only
                    // effect is that no cell is highlighted.
                    try
                    {
                        DataGridColumn col = this.columns_[e.FragmentMassError.MascotIonSeries][column];
                        if (col != null)
                        {
                            // The column's current position in the grid's Columns is used, since
                            // it can differ from its index in columns_.
                            DataGridCell c = dgFragments_.GetCell(dgFragments_.GetRow(row), dgFragments_.Columns.IndexOf(col));
                            if (c != null)
                            {
                                c.Background = Brushes.Black;
                                c.Foreground = Brushes.White;
                                highlightedCell_ = c;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }


    }
}
