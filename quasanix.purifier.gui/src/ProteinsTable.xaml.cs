/*
 * Shows a search's protein-level quantitation results as a DevExpress grid whose columns are
 * rebuilt from scratch each time a different search is assigned to CurrentSearch, and passes the
 * selected protein on to a peptide helper and to the project document. Assigning CurrentSearch
 * detaches the old search's handlers, saves the current column widths by header, clears the grid,
 * and then adds fixed protein columns followed by either average columns or a group of five
 * columns per report ratio. Change events from the search, its quantitation results, the project
 * document and the column options either force that rebuild (by assigning null and then the search
 * again) or adjust selection and column visibility. The CurrentSearch setter and most handlers run
 * their work on the UI thread, either directly or through InvokeOnUIThread. Selection reaches
 * SelectedProtein either from a grid click or through SelectProtein and SelectProteinPeptideMatch,
 * which find rows by accession, query and rank.
 */
namespace quasanix.purifier.gui
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Media;
    using quasanix.purifier.gui.resources;
    using settings;
    using quasanix.purifier_api;
    using quasanix.purifier_api.internalclasses;
    using quasanix.msparser;
    using Utilities;
    using quasanix.purifier.gui.Lib;
    using quasanix.purifier.gui.Tables;
    using DevExpress.Utils;
    using DevExpress.Xpf.Grid;
    using DevExpress.XtraPrinting;
    using quasanix.purifier_api.Results;
    using DevExpress.Xpf.Core.ConditionalFormatting;
    using quasanix.denovo;
    using PurifierApiExtensionMethods;
    using quasanix.purifier_api.Protein;
    using quasanix.purifier_api.Peptide;
    using quasanix.purifier_api.distillerdata;
    using quasanix.purifier_api.errors;

    /// <summary>
    /// Interaction logic for ProteinsTable.xaml
    /// </summary>
    public partial class ProteinsTable : UserControl, INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Search whose results are currently laid out in the grid; the CurrentSearch setter reads
        /// and replaces it, and the project-document handler also assigns it directly.
        /// </summary>
        private Search currentSearch_;
        /// <summary>
        /// Created in the constructor; receives the current Search and selected Protein and also
        /// listens to this control's PropertyChanged.
        /// </summary>
        private QuantitationTablesPeptidesHelper quantitationPeptidesHelper_;
        /// <summary>
        /// Row most recently reported by SelectedItemChanged; it only becomes SelectedProtein when
        /// the next left mouse-up lands outside the reference column.
        /// </summary>
        private QuantitationProtein lastSelectedProtein_;

        /// <summary>
        /// Column widths keyed by header text, created on the first search change and refilled from
        /// the grid before every rebuild so user-resized widths survive it.
        /// </summary>
        private Dictionary<string, double> currentColumnWidths_;
        /// <summary>
        /// Backing field of SelectedProtein.
        /// </summary>
        private QuantitationProtein protein_;
        #endregion

        #region IndentedAccessors

        /// <summary>
        /// True only when there is an active project document and its quantitation table format is
        /// Indented; false when no document is active.
        /// </summary>
        public bool IsIndented
        {
            get
            {
                return ((PurifierGUISettings.PurifierApplication.ActiveProjectDocument != null) && (PurifierGUISettings.PurifierApplication.ActiveProjectDocument.QuantitationTableFormat == GUIProjectDocument.QuantitationTableType_e.Indented));
            }
        }

        /// <summary>
        /// Width of the expand button column bound in XAML: 15 in indented format, otherwise 0 so
        /// the button takes no room.
        /// </summary>
        public double ExpandButtonWidth
        {
            get
            {
                if (IsIndented)
                    return 15;
                else
                    return 0;
            }
        }

        #endregion //IndentedAccessors

        #region Properties

        /// <summary>
        /// Gets setter/getter for the Search
        /// </summary>
        public Search CurrentSearch
        {
            get
            {
                return currentSearch_;
            }

            set
            {
                // The whole assignment runs as one action so it can run directly on the UI thread
                // or be marshalled to it at the end of the setter.
                Action setSearchAction = () =>
                {
                    try
                    {
                        // Assigning null when nothing is shown is a no-op.
                        if (value == null && currentSearch_ == null)
                            return;

                        // An equal search skips everything, so callers that need a forced rebuild
                        // assign null first or clear the field.
                        bool isSameSearch = currentSearch_ != null && currentSearch_.Equals(value) || currentSearch_ == null && value == null;

                        if (!isSameSearch)
                        {
                            if (currentSearch_ != null)
                            {
                                // The old project document is unsubscribed only if the old search
                                // is loaded and has a project manager.
                                if (currentSearch_.Loaded && currentSearch_.ProjectManager != null)
                                {
                                    GUIProjectDocument oldDocument = PurifierGUISettings.PurifierApplication.GetProjectDocument(currentSearch_.ProjectManager);
                                    if (oldDocument != null)
                                        oldDocument.PropertyChanged -= projectDocument_PropertyChanged;
                                }
                                if (currentSearch_.QuantitationResults != null)
                                    currentSearch_.QuantitationResults.PropertyChanged -= quantitationResults_PropertyChanged;
                                currentSearch_.PropertyChanged -= currentSearch__PropertyChanged;
                            }

                            if (value != null)
                            {
                                GUIProjectDocument newDocument = PurifierGUISettings.PurifierApplication.GetProjectDocument(value.ProjectManager);
                                // Handlers are detached from the new document and results before
                                // being attached further down, so a search assigned repeatedly
                                // ends up with one subscription each.
                                if (newDocument != null)
                                    newDocument.PropertyChanged -= projectDocument_PropertyChanged;
                                if (value.QuantitationResults != null)
                                    value.QuantitationResults.PropertyChanged -= quantitationResults_PropertyChanged;
                            }

                            // Created lazily on the first change of search and then kept for the
                            // control's lifetime.
                            if (currentColumnWidths_ == null)
                            {
                                currentColumnWidths_ = new Dictionary<string, double>();
                            }

                            //before resetting column widths save them for persistence
                            if (gridControl_.Columns.Count > 0)
                            {
                                // Widths are stored by header, so columns sharing a header (such
                                // as every ratio's SD(GEO) column) share one entry and the last
                                // one wins.
                                foreach (GridColumn column in gridControl_.Columns)
                                {
                                    currentColumnWidths_[column.Header.ToString()] = column.Width.Value;
                                }
                            }

                            //save the search
                            currentSearch_ = value;

                            //clean up grid columns
                            if (currentSearch_ == null || !currentSearch_.Loaded || currentSearch_.QuantitationMethod == null || currentSearch_.QuantitationResults == null)
                            {
                                (gridControl_.DataContext as ProteinTableData).PROTEINS.Clear();
                                // Teardown path for a null or not-ready search: the field still
                                // holds the new value, but no handlers are attached to it and the
                                // helper is given null instead of it.
                                tableView_.ClearFormatConditionsFromAllColumns();
                                gridControl_.Columns.Clear();
                                quantitationPeptidesHelper_.Search = null;
                                SelectedProtein = null;
                                return;
                            }

                            // From here on the search is loaded and has a quant method and
                            // results, so the grid is rebuilt from nothing.
                            GUIProjectDocument projectDocument = PurifierGUISettings.PurifierApplication.GetProjectDocument(currentSearch_.ProjectManager);
                            if (projectDocument != null)
                                projectDocument.PropertyChanged += projectDocument_PropertyChanged;

                            tableView_.ClearFormatConditionsFromAllColumns();
                            gridControl_.Columns.Clear();
                            // Shared cell style from the grid's resources used by most columns and
                            // as the base of the per-ratio styles.
                            Style greyBackgroundStyle = gridControl_.Resources["customCellStyleBase"] as Style;

                            // Typeface and size used by getColumnWidth to measure a typical entry
                            // when no saved width exists.
                            Typeface typeface = new Typeface(gridControl_.FontFamily, gridControl_.FontStyle, gridControl_.FontWeight, gridControl_.FontStretch);
                            double fontSize = gridControl_.FontSize;

                            // Width budget for the Description column: at least 1200, otherwise
                            // the control's actual width, reduced by each visible column added
                            // before it. For example ActualWidth 900 gives 1200.
                            double remainingTableWidth = this.ActualWidth > 1200 ? this.ActualWidth : 1200;

                            //			  PROTEIN: Object; mass; score; accession;
                            GridColumn FamiilyNumberColumn = new GridColumn() { Header = "", Binding = new Binding("HitRankString"), FieldName = "FamilyNumber", ReadOnly = true, ShowInColumnChooser = false };
                            // The family column stays first and uses custom sorting, handled in
                            // OnCustomColumnSort.
                            FamiilyNumberColumn.AllowMoving = DefaultBoolean.False;
                            FamiilyNumberColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                            FamiilyNumberColumn.CellStyle = gridControl_.Resources["greyBackground"] as Style;
                            // Header is an empty string, so its saved width is stored under the
                            // empty key.
                            FamiilyNumberColumn.Width = getColumnWidth("", "1000.10", typeface, fontSize, currentColumnWidths_);
                            gridControl_.Columns.Add(FamiilyNumberColumn);
                            remainingTableWidth -= gridControl_.Columns.Last().Width.Value;

                            // Averaged results get an editable reference column; a click in it is
                            // handled in the mouse-up handler, which marks that row's protein as
                            // the reference.
                            if (currentSearch_.QuantitationResults.IsAverage)
                            {
                                // Two-way binding with PropertyChanged trigger pushes the checkbox
                                // state into the protein immediately.
                                GridColumn isAverageReferenceColumn = new GridColumn() { FieldName = "IsAverageReference", Header = Purifier.IDH_REF, Binding = new Binding("IsAverageReference") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged } };
                                isAverageReferenceColumn.Width = getColumnWidth(Purifier.IDH_REF, "XXXXX", typeface, fontSize, currentColumnWidths_);
                                isAverageReferenceColumn.ReadOnly = false;
                                isAverageReferenceColumn.CellStyle = greyBackgroundStyle;
                                gridControl_.Columns.Add(isAverageReferenceColumn);
                                remainingTableWidth -= gridControl_.Columns.Last().Width.Value;
                            }

                            GridColumn accessionColumn = new GridColumn() { Header = Purifier.IDS_PROTTABLE_ACCESSION, Binding = new Binding("Accession"), ReadOnly = true };
                            accessionColumn.CellStyle = greyBackgroundStyle;
                            accessionColumn.Width = getColumnWidth(Purifier.IDS_PROTTABLE_ACCESSION, "XXXXXXXXXXXXXXXXXX", typeface, fontSize, currentColumnWidths_);
                            gridControl_.Columns.Add(accessionColumn);
                            remainingTableWidth -= gridControl_.Columns.Last().Width.Value;

                            GridColumn databaseColumn = new GridColumn() { Header = Purifier.TXT_DATABASE, Binding = new Binding("Database"), ReadOnly = true };
                            databaseColumn.CellStyle = greyBackgroundStyle;
                            databaseColumn.Width = getColumnWidth(Purifier.TXT_DATABASE, "XXXXXXXXXXXXXXXXXX", typeface, fontSize, currentColumnWidths_);
                            gridControl_.Columns.Add(databaseColumn);

                            // The database column is only shown, and only charged against the
                            // width budget, when the search has more than one database.
                            if (currentSearch_.DatabaseNames.Count > 1)
                            {
                                remainingTableWidth -= gridControl_.Columns.Last().Width.Value;
                                gridControl_.Columns.Last().Visible = true;
                            }
                            else
                            {
                                gridControl_.Columns.Last().Visible = false;
                            }

                            GridColumn score = new GridColumn() { Header = Purifier.IDS_PROTTABLE_SCORE, Binding = new Binding("Score"), ReadOnly = true };
                            score.CellStyle = greyBackgroundStyle;
                            score.Width = getColumnWidth(Purifier.IDS_PROTTABLE_SCORE, "  SCORE  ", typeface, fontSize, currentColumnWidths_);
                            // Score, mass and description visibility come from the project's
                            // quantitation table preferences and are later kept in step by the
                            // Columns handler.
                            score.Visible = currentSearch_ != null ? currentSearch_.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.SCORE) : true;
                            gridControl_.Columns.Add(score);
                            remainingTableWidth -= gridControl_.Columns.Last().Width.Value;

                            GridColumn mass = new GridColumn() { Header = Purifier.IDS_PROTTABLE_MASS, Binding = new Binding("Mass"), ReadOnly = true };
                            mass.CellStyle = greyBackgroundStyle;
                            mass.Width = getColumnWidth(Purifier.IDS_PROTTABLE_MASS, "    MASS     ", typeface, fontSize, currentColumnWidths_);
                            mass.Visible = currentSearch_ != null ? currentSearch_.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.MASS) : true;
                            gridControl_.Columns.Add(mass);
                            remainingTableWidth -= gridControl_.Columns.Last().Width.Value;

                            // The search's own PropertyChanged is detached and then attached here
                            // on every rebuild, so it stays single, as does the results handler
                            // detached above.
                            if (currentSearch_ != null && currentSearch_.Loaded && !currentSearch_.IsDelete)
                            {
                                currentSearch_.PropertyChanged -= currentSearch__PropertyChanged;
                                currentSearch_.PropertyChanged += currentSearch__PropertyChanged;
                                if (currentSearch_.QuantitationResults != null)
                                    currentSearch_.QuantitationResults.PropertyChanged += quantitationResults_PropertyChanged;
                                // The quant method supplies the number and names of the report
                                // ratios used to build the ratio columns.
                                ms_quant_method method = currentSearch_.QuantitationResults.GetQuantitationMethod();
                                int reportRatiosCount = method.getNumberOfReportRatios();
								// Shared formats used by the conditions that bold or italicise
								// ratio cells.
								Format boldCellFormat = new Format() { FontWeight = FontWeights.Bold };
								Format italicCellFormat = new Format() { FontStyle = FontStyles.Italic };

                                //repor ratios Intensity and Count and standard deviation. if we have replicates
                                if (currentSearch_.QuantitationResults.IsAverage)
                                {
                                    GridColumn averageIntensityColumn = new GridColumn() { Header = Purifier.IDH_AVG_INTENSITY, ReadOnly = true, Binding = new Binding("AverageIntensity") };
                                    // Typical entry is the upper-cased header text itself.
                                    averageIntensityColumn.Width = getColumnWidth(Purifier.IDH_AVG_INTENSITY, Purifier.IDH_AVG_INTENSITY.ToUpper(), typeface, fontSize, currentColumnWidths_);
                                    GridColumn tmp = averageIntensityColumn;
                                    remainingTableWidth -= tmp.Width.Value;
                                    gridControl_.Columns.Add(tmp);

                                    GridColumn averageAmountColumn = new GridColumn() { Header = Purifier.IDH_AMOUNT, ReadOnly = true, Binding = new Binding("AverageAmount") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged } };
                                    averageAmountColumn.Width = getColumnWidth(Purifier.IDH_AMOUNT, "  AMOUNT  ", typeface, fontSize, currentColumnWidths_);
                                    tmp = averageAmountColumn;
                                    gridControl_.Columns.Add(tmp);
                                    remainingTableWidth -= tmp.Width.Value;
                                }
                                else
                                {
                                    // Each report ratio adds five columns: value, SD(GEO) and #,
                                    // plus two hidden flag columns. The second index of the row
                                    // indexer selects which: 0 value, 1 SD, 2 count, 3 and 4 the
                                    // flags.
                                    for (int i = 0; i < reportRatiosCount; ++i)
                                    {
                                        string ratioName = method.getReportRatioByNumber(i).getName();

                                        // Hidden flag columns exist so the format condition
                                        // expressions can reference them by FieldName; they are
                                        // kept out of the column chooser.
                                        GridColumn boldCell = new GridColumn() { FieldName = ratioName + "_bold", Header = ratioName + " (Sig.)", Binding = new Binding("[" + i + ",3]"), Tag = ratioName};
                                        boldCell.Visible = false;
                                        boldCell.ReadOnly = true;
                                        boldCell.ShowInColumnChooser = false;
                                        GridColumn normalCell = new GridColumn() { FieldName = ratioName + "_normal", Header = ratioName + " (Normal)", Binding = new Binding("[" + i + ",4]") };
                                        normalCell.Visible = false;
                                        normalCell.ReadOnly = true;
                                        normalCell.ShowInColumnChooser = false;
                                        GridColumn column = new GridColumn() { FieldName = ratioName, Header = ratioName, Binding = new Binding("[" + i + ",0]"), ReadOnly = true };
                                        column.Width = getColumnWidth(ratioName, "  1000.0000  ", typeface, fontSize, currentColumnWidths_);
                                        GridColumn tmp = column;

                                        // The ratio value is bold when both its _bold and _normal
                                        // flags are true.
                                        tableView_.AddFormatCondition(new FormatCondition()
                                        {
                                            Expression = "[" + ratioName + "_bold] == true && [" + ratioName + "_normal] == true",
                                            FieldName = ratioName,
                                            Format = boldCellFormat
                                        });

                                        remainingTableWidth -= tmp.Width.Value;

                                        // Each ratio gets its own style derived from the grey
                                        // base, adding a background trigger for unfocused cells.
                                        Style cellStyle = new Style(greyBackgroundStyle.TargetType, greyBackgroundStyle);
                                        Trigger trigger = new Trigger() { Property = CellEditorBase.IsFocusedCellProperty, Value = false };
                                        // Alternates shading between ratio groups: i=0 light, i=1
                                        // dark, i=2 light, i=3 dark, so even indices are light and
                                        // odd ones dark.
                                        trigger.Setters.Add(new Setter() { Property = LightweightCellEditor.BackgroundProperty, Value = (i == 0 || i > 1 && i % 2 == 0) ? Brushes.LightGray : Brushes.DarkGray });
                                        cellStyle.Triggers.Add(trigger);
                                        column.CellStyle = cellStyle;

                                        gridControl_.Columns.Add(tmp);
                                        // The hidden columns are added after the visible value
                                        // column so the conditions above have fields to evaluate.
                                        gridControl_.Columns.Add(boldCell);
                                        gridControl_.Columns.Add(normalCell);

                                        GridColumn SDGEOColumn = new GridColumn() { FieldName = ratioName + "_sd", Header = Purifier.IDS_PROTTABLE_SDGEO, Binding = new Binding("[" + i + ",1]"), ReadOnly = true };
                                        SDGEOColumn.Width = getColumnWidth(Purifier.IDS_PROTTABLE_SDGEO, "  SD(GEO)  ", typeface, fontSize, currentColumnWidths_);
                                        GridColumn tmp1 = SDGEOColumn;
                                        gridControl_.Columns.Add(tmp1);

                                        //I need to add the style here, as well as any format condition
                                        tmp1.CellStyle = cellStyle;

										// The SD value follows the same bold rule as its ratio.
										tableView_.AddFormatCondition(new FormatCondition()
										{
											Expression = "[" + ratioName + "_bold] == true && [" + ratioName + "_normal] == true",
											FieldName = ratioName + "_sd",
											Format = boldCellFormat
										});
										// The SD value is italic whenever the ratio's _normal flag
										// is false.
										tableView_.FormatConditions.Add(new FormatCondition()
										{
											Expression = "[" + ratioName + "_normal] == false",
											FieldName = ratioName + "_sd",
											Format = italicCellFormat
										});

                                        remainingTableWidth -= tmp1.Width.Value;

                                        GridColumn numSpecColumn = new GridColumn() { FieldName = ratioName + "_n", Header = Purifier.IDS_PROTTABLE_NUM, Binding = new Binding("[" + i + ",2]"), ReadOnly = true };
                                        numSpecColumn.Width = getColumnWidth(Purifier.IDS_PROTTABLE_NUM, "  1000  ", typeface, fontSize, currentColumnWidths_);
                                        GridColumn tmp2 = numSpecColumn;
                                        gridControl_.Columns.Add(tmp2);

                                        //I need to add the style here, as well as any format condition
                                        tmp2.CellStyle = cellStyle;
										// The count column follows the same bold rule as its
										// ratio.
										tableView_.AddFormatCondition(new FormatCondition()
										{
											Expression = "[" + ratioName + "_bold] == true && [" + ratioName + "_normal] == true",
											FieldName = ratioName + "_n",
											Format = boldCellFormat
										});

										// The # column is only charged against the width budget
										// when it is visible in the preferences.
										if (currentSearch_.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.NUM))
                                        {
                                            remainingTableWidth -= tmp2.Width.Value;
                                        }
                                        else
                                        {
                                            tmp2.Visible = false;
                                        }
                                    }
                                }

                                // A saved Description width replaces the remaining budget
                                // entirely, so after the first rebuild the column keeps its user
                                // width. For example a saved 350 gives 350, whatever the other
                                // columns took.
                                if (currentColumnWidths_.ContainsKey(Purifier.IDS_PROTTABLE_DESCRIPTION))
                                    remainingTableWidth = currentColumnWidths_[Purifier.IDS_PROTTABLE_DESCRIPTION];

                                GridColumn descriptionColumn = new GridColumn() { Header = Purifier.IDS_PROTTABLE_DESCRIPTION, Binding = new Binding("Description"), ReadOnly = true };
                                descriptionColumn.CellStyle = greyBackgroundStyle;
                                // If the other columns used up the budget, Description falls back
                                // to 200.
                                descriptionColumn.Width = remainingTableWidth > 0 ? remainingTableWidth : 200;
                                descriptionColumn.Visible = currentSearch_ != null ? currentSearch_.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.DESCRIPTION) : true;
                                gridControl_.Columns.Add(descriptionColumn);

                                // Clearing SEARCH first when it already holds this search makes
                                // the next assignment go from null to the search, even on a forced
                                // rebuild.
                                if ((gridControl_.DataContext as ProteinTableData).SEARCH == currentSearch_)
                                {
                                    (gridControl_.DataContext as ProteinTableData).SEARCH = null;
                                }
                                (gridControl_.DataContext as ProteinTableData).SEARCH = currentSearch_;

                                // Sorting is enabled on every column only once the results are
                                // loaded; otherwise the table is hidden.
                                if (currentSearch_.QuantitationResults != null && currentSearch_.QuantitationResults.Loaded)
                                {
                                    PurifierGUISettings.PurifierApplication.SetProteinsQuantitationTableVisibility(true);

                                    foreach (GridColumn col in gridControl_.Columns)
                                    {
                                        col.AllowSorting = DefaultBoolean.True;
                                    }
                                }
                                else
                                {
                                    PurifierGUISettings.PurifierApplication.SetProteinsQuantitationTableVisibility(false);
                                }
                            }
                            else
                            {
                                (gridControl_.DataContext as ProteinTableData).SEARCH = null;
                                PurifierGUISettings.PurifierApplication.SetProteinsQuantitationTableVisibility(false);
                            }

							// Same null-then-value pattern for the helper, so it always sees a
							// change of search.
							quantitationPeptidesHelper_.Search = null;
                            quantitationPeptidesHelper_.Search = value;
                            // Both indented accessors depend on the project document, so bindings
                            // are told to re-read them after each rebuild.
                            raisePropertyChanged("IsIndented");
                            raisePropertyChanged("ExpandButtonWidth");
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are reported and logged rather than rethrown; a failure part-way
                        // leaves whatever columns had been added by then.
                        PurifierGUISettings.PurifierApplication.ReportException(e, ms_loggingmonitor.Source_e.QuantTable);
                        MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), e, ms_loggingmonitor.Source_e.QuantTable, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    }
                };
                // The grid may only be changed on the UI thread, so calls from other threads are
                // marshalled there.
                if (GUIUtils.IsUIThread)
                    setSearchAction();
                else
                    PurifierGUISettings.PurifierApplication.InvokeOnUIThread(setSearchAction);
            }
        }

        /// <summary>
        /// Gets setter/getter for the selected protein.
        /// </summary>
        public QuantitationProtein SelectedProtein
        {
            get
            {
                return protein_;
            }

            set
            {
                try
                {
                    // Assigning null when nothing is selected does nothing.
                    if (value == null && protein_ == null)
                        return;

                    bool isSameProtein = protein_ != null && protein_.Equals(value) || protein_ == null && value == null;

                    if (!isSameProtein)
                    {
                        // The helper receives the new protein before the field changes and before
                        // the change notification is raised.
                        quantitationPeptidesHelper_.Protein = value;
                        protein_ = value;

                        if (protein_ != null)
                        {
                            // A non-null selection is also pushed into the project document of the
                            // protein's project manager, when that document exists.
                            GUIProjectDocument projectDocument = PurifierGUISettings.PurifierApplication.GetProjectDocument(protein_.ProjectManager);
                            if (projectDocument != null)
                            {
                                projectDocument.SelectedProtein = protein_;
                            }
                        }

                        // Raised only on a real change; the helper also hears this through its
                        // PropertyChanged subscription.
                        raisePropertyChanged("SelectedProtein");
                    }
                    else if (value == null)
                        protein_ = null;
                }
                catch (Exception e)
                {
                    // Failures are converted, reported and logged; the exception is not rethrown.
                    PurifierGUISettings.PurifierApplication.ReportException(e.ToPurifierException(), ms_loggingmonitor.Source_e.QuantTable);
                    MsParserExtensionMethods.LogException(PurifierGUISettings.PurifierApplication.LoggingMonitor, e, ms_loggingmonitor.Source_e.QuantTable, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
            }
        }

        /// <summary>
        /// Exposes the protein grid itself to other code.
        /// </summary>
        public GridControl ProteinTableGrid
        {
            get
            {
                return gridControl_;
            }
        }

        /// <summary>
        /// Getter always returns true and the setter ignores its value; assigning it only raises a
        /// change so tooltip bindings re-read.
        /// </summary>
        public bool UpdateToolTip
        {
            get
            {
                return true;
            }

            set
            {
                raisePropertyChanged("UpdateToolTip");
            }
        }

        #endregion //Properties

		#region Constructor
		public ProteinsTable()
		{
			// InitializeComponent must run first because the named grids used below are created by
			// it.
			InitializeComponent();

			// Essential to stop UI hanging when manager is loaded
			BindingOperations.SetBinding(gridControl_, GridControl.DataContextProperty, new Binding { Source = new ProteinTableData(), IsAsync = true });

			// ItemsSource binds to the PROTEINS list of the ProteinTableData held in the
			// DataContext, also asynchronously.
			BindingOperations.SetBinding(gridControl_, GridControl.ItemsSourceProperty, new Binding("PROTEINS") { IsAsync = true });
			gridControl_.PreviewMouseLeftButtonUp += gridControl__PreviewMouseLeftButtonUp;
			// Selection changes are only recorded here; the mouse-up handler turns them into
			// SelectedProtein.
			gridControl_.SelectedItemChanged += gridControl__SelectedItemChanged;

			gridControl_.CustomColumnDisplayText += gridControl__CustomColumnDisplayText;

			// The helper takes this control and then listens to its PropertyChanged for
			// SelectedProtein and indent changes.
			quantitationPeptidesHelper_ = new QuantitationTablesPeptidesHelper(this);
			PropertyChanged += quantitationPeptidesHelper_.ProteinsTable_PropertyChanged;

			// The matches grid binds against this control's properties.
			quantMatchesGrid_.DataContext = this;
        }

        #endregion //Constructor

        #region Events

        /// <summary>
        /// Selects the table row for a protein and returns true only when a row was found and
        /// selected. It returns false for null, when no row matches, or when the same object with
        /// the same accession is already selected.
        /// </summary>
        internal bool SelectProtein(IPurifierProtein protein)
        {
            if (protein != null)
            {
                // The table is made visible for any non-null protein, even when no row is later
                // found.
                PurifierGUISettings.PurifierApplication.SetProteinsQuantitationTableVisibility(true);

                if ((object)SelectedProtein != protein || SelectedProtein == null || SelectedProtein.Accession != protein.Accession)
                {
                    // A row matches by reference or, failing that, by accession; the first match
                    // in list order wins.
                    QuantitationProtein selectThisOne = (gridControl_.DataContext as ProteinTableData).PROTEINS.FirstOrDefault(p => p == protein || p.Accession == protein.Accession);

                    if (selectThisOne != null)
                    {
                        SelectedProtein = selectThisOne;

                        gridControl_.SelectedItem = selectThisOne;
                        // The focused row is moved to the first selected handle so the view shows
                        // the selection.
                        int[] rowhandles = gridControl_.GetSelectedRowHandles();
                        if (rowhandles != null && rowhandles.Length > 0)
                        {
                            ((gridControl_.View as TableView)).FocusedRowHandle = rowhandles[0];
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Selects a protein and then the quantitation match containing the peptide, and within it
        /// the peptide row, matched by query and rank. It does nothing unless the current search
        /// and its results are loaded.
        /// </summary>
        internal void SelectProteinPeptideMatch(IPurifierProtein protein, IPurifierPeptide peptide)
        {
            if (CurrentSearch == null || !CurrentSearch.Loaded || CurrentSearch.QuantitationResults == null || !CurrentSearch.QuantitationResults.Loaded)
                return;

            // Continues when the protein was newly selected or is already the selected object.
            if (SelectProtein(protein) || SelectedProtein == protein)
            {
                GridControl matchTable = null;
                if (IsIndented)
                {
                    GridControl protTable = null;

                    // Rows are scanned from handle 0 until GetRow returns null. The scan does not
                    // stop on a match, so a later row with the same accession and database
                    // replaces protTable.
                    for (int i = 0; true; ++i)
                    {
                        object prot = (gridControl_.GetRow(i));
                        if (prot == null)
                            break;

                        if (prot is IPurifierProtein)
                        {
                            IPurifierProtein tempProt = prot as IPurifierProtein;
                            if (tempProt.Accession == protein.Accession && tempProt.GetDatabase() == protein.GetDatabase())
                            {
                                // The master row must be expanded before GetDetail can return its
                                // child grid.
                                if (!gridControl_.IsMasterRowExpanded(i))
                                    gridControl_.ExpandMasterRow(i);

                                protTable = gridControl_.GetDetail(i) as GridControl;
                            }
                        }

                    }
                    if (protTable != null)
                    {
                        for (int i = 0; true; ++i)
                        {
                            object match = (protTable.GetRow(i));
                            if (match == null)
                                break;

                            if (match is IQuantitationPeptideMatch)
                            {
                                IQuantitationPeptideMatch tempMatch = match as IQuantitationPeptideMatch;

                                // A match qualifies when any of its peptides has the same query
                                // and rank.
                                if (tempMatch.Peptides.Where(p => p.Query == peptide.Query).Where(p => p.Rank == peptide.Rank).FirstOrDefault() != null)
                                {
                                    // If that row is already selected and is an
                                    // MS2QuantMatchPeptide, the search stops with matchTable null,
                                    // so the peptide step below is skipped.
                                    if (protTable.GetSelectedRowHandles() != null && protTable.GetSelectedRowHandles().Contains(i) && tempMatch is MS2QuantMatchPeptide)
                                        break;

                                    if (!protTable.IsMasterRowExpanded(i))
                                    {
                                        protTable.ExpandMasterRow(i);
                                    }

                                    DataControlBase data = protTable.GetDetail(i);

                                    // Only a child grid can be searched for the peptide; any other
                                    // detail ends the search.
                                    if (!(data is GridControl))
                                        break;

                                    matchTable = data as GridControl;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // In the non-indented format the matches live in the application's separate
                    // peptide quantitation table.
                    GridControl tableToDisplay = PurifierGUISettings.PurifierApplication.PeptideQuantitationTable.quantMatchesGrid_;
                    for (int i = 0; true; ++i)
                    {
                        object match = (tableToDisplay.GetRow(i));
                        if (match == null)
                            break;

                        if (match is IQuantitationPeptideMatch)
                        {
                            IQuantitationPeptideMatch tempMatch = match as IQuantitationPeptideMatch;
                            if (tempMatch.Peptides.Where(p => p.Query == peptide.Query).Where(p => p.Rank == peptide.Rank).FirstOrDefault() != null)
                            {
                                if (tableToDisplay.GetSelectedRowHandles() != null && tableToDisplay.GetSelectedRowHandles().Contains(i) && tempMatch is MS2QuantMatchPeptide)
                                    break;

                                if (!tableToDisplay.IsMasterRowExpanded(i))
                                {
                                    tableToDisplay.ExpandMasterRow(i);
                                }

                                DataControlBase data = tableToDisplay.GetDetail(i);

                                if (!(data is GridControl))
                                    break;

                                matchTable = data as GridControl;
                                break;
                            }
                        }
                    }
                }

                if (matchTable != null)
                {
                    // Scans the chosen match grid for the peptide row with the same query and
                    // rank, then selects and focuses it.
                    for (int j = 0; true; ++j)
                    {
                        object nextPeptide = (matchTable.GetRow(j));
                        if (nextPeptide == null)
                            break;

                        if (nextPeptide is IPurifierPeptide)
                        {
                            IPurifierPeptide nextIPeptide = nextPeptide as IPurifierPeptide;
                            if (nextIPeptide.Query == peptide.Query && nextIPeptide.Rank == peptide.Rank)
                            {
                                matchTable.SelectedItem = nextIPeptide;
                                ((matchTable.View as TableView)).FocusedRowHandle = j;
                                return;
                            }
                        }
                    }
                }
            }
        }
        #endregion //Event

        #region Private
        /// <summary>
        /// A click in the reference column marks that row's protein as the average reference; any
        /// other click commits the last row reported by SelectedItemChanged as SelectedProtein.
        /// </summary>
        private void gridControl__PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TableViewHitInfo hit = (gridControl_.View as TableView).CalcHitInfo(e.OriginalSource as DependencyObject);
            if (hit != null && hit.Column != null && hit.Column.FieldName == "IsAverageReference")
            {
                object protein = gridControl_.GetRow(hit.RowHandle);
                if (protein is QuantitationProtein)
                {
                    (protein as QuantitationProtein).IsAverageReference = true;
                }
            }
            else if (lastSelectedProtein_ != null)
            {
                SelectedProtein = lastSelectedProtein_;
            }
        }

        /// <summary>
        /// Reacts to three properties of the current results: Loaded, IsDelete and
        /// AverageReferenceProtein.
        /// </summary>
        private void quantitationResults_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Loaded")
            {
                // Loaded becoming true only reveals the table, since the columns are built when
                // the search is assigned.
                if ((sender as QuantitationData).Loaded)
                {
                    PurifierGUISettings.PurifierApplication.SetProteinsQuantitationTableVisibility(true);
                    return;
                }
                else
                {
                    // Unloading clears selection, search and helper data, on the UI thread
                    // directly or through InvokeOnUIThread. Clearing the search runs the teardown
                    // branch of the CurrentSearch setter.
                    if (GUIUtils.IsUIThread)
                    {
                        SelectedProtein = null;
                        CurrentSearch = null;
                        try
                        {
                            // Errors from clearing the helper data are ignored on this path only.
                            quantitationPeptidesHelper_.Data.Clear();
                        }
                        catch { }
                    }
                    else
                    {
                        Action action = () =>
                        {
                            SelectedProtein = null;
                            CurrentSearch = null;
                            quantitationPeptidesHelper_.Data.Clear();
                        };
                        PurifierGUISettings.PurifierApplication.InvokeOnUIThread(action);
                    }

                    PurifierGUISettings.PurifierApplication.SetProteinsQuantitationTableVisibility(false);
                    return;
                }
            }
            else if (e.PropertyName == "IsDelete")
            {
                QuantitationData data = sender as QuantitationData;
                if (data.IsDelete)
                {
                    // A deleted result set no longer needs this handler, so it is detached and the
                    // table hidden.
                    data.PropertyChanged -= quantitationResults_PropertyChanged;
                    PurifierGUISettings.PurifierApplication.SetProteinsQuantitationTableVisibility(false);
                    return;
                }
            }
            else if(e.PropertyName == "AverageReferenceProtein")
            {
                // A new reference protein changes every averaged amount, so tooltips are refreshed
                // and each protein recomputes its amount.
                UpdateToolTip = true;
                foreach (QuantitationProtein protein in (gridControl_.DataContext as ProteinTableData).PROTEINS)
                {
                    protein.RefreshAverageQuantAmount();
                }
            }
        }

        /// <summary>
        /// Formats double cells with the configured number of decimal places. For example 2 places
        /// turns 1.23456 into "1.23" via format "F2".
        /// </summary>
        private void gridControl__CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Value is double)
            {
                e.DisplayText = ((double)e.Value).ToString("F" + PurifierGUISettings.QuantitationTablesDecimalPlaces);
            }
            else if (e.Value is double?)
            {
                double? v = e.Value as double?;
                if (v.HasValue)
                    e.DisplayText = v.Value.ToString("F" + PurifierGUISettings.QuantitationTablesDecimalPlaces);
                else
                    e.DisplayText = string.Empty;
            }
        }

        /// <summary>
        /// Only records the row; SelectedProtein is set on the following mouse-up.
        /// </summary>
        private void gridControl__SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.NewItem != null && e.NewItem is QuantitationProtein)
            {
                lastSelectedProtein_ = e.NewItem as QuantitationProtein;
            }
        }

        /// <summary>
        /// Public handler for the application's PropertyChanged; only SelectedSearch is acted on,
        /// and other names are ignored.
        /// </summary>
        public void Purifier_PropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "SelectedSearch":
                    Action selectSearch = () =>
                    {
                        if (sender is IPurifierGUIApplication)
                        {
                            // The selected search is shown only if its quantitation results are
                            // loaded; otherwise the table is cleared through a null search.
                            if ((sender as IPurifierGUIApplication).SelectedSearch != null && (sender as IPurifierGUIApplication).SelectedSearch.QuantitationResults != null && (sender as IPurifierGUIApplication).SelectedSearch.QuantitationResults.Loaded)
                                CurrentSearch = (sender as IPurifierGUIApplication).SelectedSearch;
                            else
                                CurrentSearch = null;
                        }
                    };
                    if (!GUIUtils.IsUIThread)
                        PurifierGUISettings.PurifierApplication.InvokeOnUIThread(selectSearch);
                    else
                        selectSearch();
                    break;

                default:
                    break;
            }
        }
        #endregion //Private

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised for SelectedProtein, IsIndented, ExpandButtonWidth and UpdateToolTip; the peptide
        /// helper subscribes in the constructor.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void raisePropertyChanged(string p)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }

        #endregion
        #region Handlers

        /// <summary>
        /// When the search's results object changes (name matched case-insensitively), the table is
        /// rebuilt. Assigning null first runs the teardown, and assigning the saved search then
        /// passes the equality check and rebuilds.
        /// </summary>
        private void currentSearch__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.EqualsIgnoreCase("QuantitationResults"))
            {
                Search srch = CurrentSearch;
                bool isUIThread = GUIUtils.IsUIThread;
                if (isUIThread)
                {
                    CurrentSearch = null;
                    CurrentSearch = srch;
                }
                else
                {
                    Action action = () =>
                    {
                        CurrentSearch = null;
                        CurrentSearch = srch;
                    };
                    PurifierGUISettings.PurifierApplication.InvokeOnUIThread(action);
                }
            }
            return;
        }

        /// <summary>
        /// Handles project-document changes (table format, closing) and column-option changes for
        /// the table.
        /// </summary>
        private void projectDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is GUIProjectDocument)
            {
                if (e.PropertyName == "QuantitationTableFormat")
                {
                    // Switching away from indented format rebuilds the table; switching to it only
                    // updates the indent bindings.
                    if (IsIndented == false)
                    {
                        if (currentSearch_ != null)
                        {
                            Search searchCopy = currentSearch_;
                            // Clearing the field bypasses the setter's teardown, so the old
                            // handlers are not detached here, while the setter still attaches new
                            // ones after detaching.
                            currentSearch_ = null; //reset so that we don't check for equality and return
                            CurrentSearch = searchCopy;
                            SelectedProtein = null;
                            raisePropertyChanged("IsIndented");
                            raisePropertyChanged("ExpandButtonWidth");
                        }
                    }
                    else
                    {
                        raisePropertyChanged("IsIndented");
                        raisePropertyChanged("ExpandButtonWidth");
                    }
                }
                else if (e.PropertyName == "IsClosed")
                {
                    if ((sender as GUIProjectDocument).IsClosed)
                    {
                        SelectedProtein = null;
                        // The field is cleared and the search handler detached. The grid and its
                        // rows are left as they are, and the project document unsubscribes itself.
                        if (currentSearch_ != null)
                            currentSearch_.PropertyChanged -= currentSearch__PropertyChanged;
                        currentSearch_ = null;
                        (sender as GUIProjectDocument).PropertyChanged -= projectDocument_PropertyChanged;
                    }
                }
            }
            else if (sender is QuantitationTableOptions)
            {
                // Column visibility is matched by header text, so every ratio's # column shares
                // the NUM setting and all are toggled together.
                if (e.PropertyName == "Columns")
                {
                    // The update is always marshalled through InvokeOnUIThread, whatever thread
                    // raised the event.
                    PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() =>
                    {
                        foreach (GridColumn column in gridControl_.Columns)
                        {
                            if (column.Header.ToString() == Purifier.IDS_PROTTABLE_NUM && column.Visible != (sender as QuantitationTableOptions).IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.NUM))
                            {
                                MsParserExtensionMethods.LogMessage(ms_loggingmonitor.getDefaultMonitor(), "Changing # column visibility", ms_loggingmonitor.Source_e.QuantTable, ms_loggingmonitor.Level_e.Detail);
                                column.Visible = (sender as QuantitationTableOptions).IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.NUM);
                            }
                            else if (column.Header.ToString() == Purifier.IDS_PROTTABLE_DESCRIPTION && column.Visible != (sender as QuantitationTableOptions).IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.DESCRIPTION))
                            {
                                column.Visible = (sender as QuantitationTableOptions).IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.DESCRIPTION);
                            }
                            else if (column.Header.ToString() == Purifier.IDS_PROTTABLE_MASS && column.Visible != (sender as QuantitationTableOptions).IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.MASS))
                            {
                                column.Visible = (sender as QuantitationTableOptions).IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.MASS);
                            }
                            else if (column.Header.ToString() == Purifier.IDS_PROTTABLE_SCORE && column.Visible != (sender as QuantitationTableOptions).IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.SCORE))
                            {
                                column.Visible = (sender as QuantitationTableOptions).IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.SCORE);
                            }
                        }
                    });
                }
            }
        }
        #endregion //Handlers

        #region UI Helpers
        /// <summary>
        /// Returns the saved width for a header when one exists, otherwise the width of
        /// typicalEntry measured with the given typeface and size through the Width extension.
        /// </summary>
        private double getColumnWidth(string columnHeader, string typicalEntry, Typeface typeface, double fontSize, Dictionary<string, double> existingColumnWidths)
        {
            return existingColumnWidths != null && existingColumnWidths.ContainsKey(columnHeader) ? existingColumnWidths[columnHeader] : typicalEntry.Width(typeface, fontSize);
        }

        void OnCustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            if (e.Column.FieldName == "FamilyNumber")
            {
                double value1 = ((string)e.Value1).ToDouble(0);
                double value2 = ((string)e.Value2).ToDouble(0);
                // The comparison is only marked handled for the family column; other columns keep
                // the grid's own sorting.
                e.Result = value1.CompareTo(value2);
                e.Handled = true;
            }
        }
        #endregion
    }
}
