/*
 * Drives the two grids beneath a quantitation table, one of quant matches and one of peptides, for
 * either a PeptidesTable or a ProteinsTable whose grids every accessor reaches through. Setting
 * Search rebuilds both grids' columns from the search's quantitation method and subscribes to its
 * results and project document. Setting Protein empties Data, switches Search first if the protein
 * belongs to another search, refills Data from the protein's matches and queues a column best-fit
 * while refreshColumnWidths_ is set. Display-text handlers format numbers and ratios, and mouse-up
 * and selection handlers carry clicked rows into SelectedQuantMatch or SelectedMascotPeptide.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Results;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Linq;
using DevExpress.Data;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Tables
{  
    /// <summary>
    /// Holds no grids of its own: QuantMatchesGrid, MascotPeptidesGrid and MainGrid all reach into
    /// the owning table. Only the constructor that is used sets one of peptidesTable_ or
    /// proteinsTable_, and neither field is assigned anywhere else.
    /// </summary>
    public class QuantitationTablesPeptidesHelper
    {
        /// <summary>
        /// Backing field for Search. It is replaced only after the new search's columns are built,
        /// and the setter compares it with Equals to decide whether a rebuild is needed at all.
        /// </summary>
        Search search_;

        /// <summary>
        /// Row source for the matches of the current protein. The Data getter creates it on first
        /// use, and the peptides-table branch of the unbound column handler indexes into it by list
        /// source row index, so its order must match the grid's list source.
        /// </summary>
        ObservableCollection<IQuantitationPeptideMatch> data_;

        /// <summary>
        /// Only one of these two owners is expected to be non-null. The accessors test
        /// peptidesTable_ first, and the choice decides which grid MainGrid returns and which
        /// branch the unbound column handler takes.
        /// </summary>
        private PeptidesTable peptidesTable_ = null;
        private ProteinsTable proteinsTable_ = null;

        private QuantitationProtein protein_;
        /// <summary>
        /// Last non-null rows reported by SelectedItemChanged on each grid. A deselection does not
        /// clear them, so a later click in the row area can put the same row back into
        /// SelectedQuantMatch or SelectedMascotPeptide.
        /// </summary>
        private IQuantitationPeptideMatch lastSelectedMatch_;
        private IPurifierPeptide lastSelectedPeptide_;
        /// <summary>
        /// Backing fields for SelectedQuantMatch and SelectedMascotPeptide; mascotPeptide_ is
        /// compared by reference so that setting the same peptide again skips the lookup and the
        /// document update.
        /// </summary>
        private IQuantitationPeptideMatch quantMatch_;
        private IPurifierPeptide mascotPeptide_;
        /// <summary>
        /// Starts true so the first Protein set fits the column widths. A Search change, an
        /// IsIndented change and an empty Data all raise it again; the Protein setter lowers it as
        /// soon as it has queued the best-fit.
        /// </summary>
        bool refreshColumnWidths_ = true;

        object lock_ = new object();

        /// <summary>
        /// Wires the peptides-table case. peptidesTable_ must be assigned before any grid accessor
        /// is read, because until then QuantMatchesGrid, MainGrid and MascotPeptidesGrid return
        /// null and the event subscriptions below would throw.
        /// </summary>
        public QuantitationTablesPeptidesHelper(PeptidesTable table)
        {
            this.peptidesTable_ = table;

            // Binding the grid's DataContext to this helper lets relative bindings declared on the
            // grid resolve against this helper's public properties.
            BindingOperations.SetBinding(this.QuantMatchesGrid, DevExpress.Xpf.Grid.GridControl.DataContextProperty, new Binding() { Source = this });

            // For a peptides table MainGrid is the matches grid itself, so clicks on match rows
            // reach mainGrid_PreviewMouseLeftButtonUp.
            this.MainGrid.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.mainGrid_PreviewMouseLeftButtonUp);
            
            // Each grid gets its own display formatting; only the matches handler looks up ratio
            // objects on the row and rounds the Intensity column.
            this.MascotPeptidesGrid.CustomColumnDisplayText += new CustomColumnDisplayTextEventHandler(mascotPeptidesGrid_CustomColumnDisplayText);
            this.QuantMatchesGrid.CustomColumnDisplayText += new CustomColumnDisplayTextEventHandler(quantMatchesGrid_CustomColumnDisplayText);

            // These keep lastSelectedMatch_ and lastSelectedPeptide_ current so that the mouse-up
            // handler has a row to reapply after a click.
            this.QuantMatchesGrid.SelectedItemChanged += new SelectedItemChangedEventHandler(quantMatchesGrid_SelectedItemChanged);
            this.MascotPeptidesGrid.SelectedItemChanged += new SelectedItemChangedEventHandler(mascotPeptidesGrid_SelectedItemChanged);

            // Rows whose IsSourceLoaded is false are drawn in light slate grey; the RowData.Row
            // path reaches the bound item from the cell's data context.
            DataTrigger dt = new DataTrigger();
            dt.Binding = new Binding("RowData.Row.IsSourceLoaded");
            dt.Value = false;
            dt.Setters.Add(new Setter() { Property = LightweightCellEditorBase.ForegroundProperty, Value = Brushes.LightSlateGray });

            // The style is taken from the grid's resources and changed in place, so every cell
            // already using customCellStyleBase, and every style later derived from it in the
            // Search setter, picks up both triggers. A missing resource leaves cs null and
            // Triggers.Add throws.
            Style cs = this.QuantMatchesGrid.Resources["customCellStyleBase"] as Style;
            cs.Triggers.Add(dt);

            // Add extra trigger to the cell style to set the text of used matches to bold
            DataTrigger dtb = new DataTrigger();
            dtb.Binding = new Binding("RowData.Row.IsUsedInAverageCalculation");
            dtb.Value = true;
            dtb.Setters.Add(new Setter() { Property = TextBlock.FontWeightProperty, Value = FontWeights.Bold });
            cs.Triggers.Add(dtb);
        }

        
        /// <summary>
        /// Wires the proteins-table case. Unlike the peptides constructor it also serves unbound
        /// include columns, and MainGrid here is the protein grid, so clicks on protein rows go to
        /// the mouse-up handler.
        /// </summary>
        public QuantitationTablesPeptidesHelper(ProteinsTable table)
        {
            this.proteinsTable_ = table;

            BindingOperations.SetBinding(this.QuantMatchesGrid, DevExpress.Xpf.Grid.GridControl.DataContextProperty, new Binding() { Source = this });

            this.QuantMatchesGrid.CustomUnboundColumnData += this.quantMatchesGrid_CustomUnboundColumnData;
            this.MainGrid.PreviewMouseLeftButtonUp += this.mainGrid_PreviewMouseLeftButtonUp;
            this.MascotPeptidesGrid.CustomColumnDisplayText += this.mascotPeptidesGrid_CustomColumnDisplayText;
            this.QuantMatchesGrid.CustomColumnDisplayText += this.quantMatchesGrid_CustomColumnDisplayText;
            this.QuantMatchesGrid.SelectedItemChanged += this.quantMatchesGrid_SelectedItemChanged;
            this.MascotPeptidesGrid.SelectedItemChanged += this.mascotPeptidesGrid_SelectedItemChanged;

            // The same grey and bold triggers as in the peptides constructor, added to the same
            // named style of this owner's matches grid.
            DataTrigger dt = new DataTrigger();
            dt.Binding = new Binding("RowData.Row.IsSourceLoaded");
            dt.Value = false;
            dt.Setters.Add(new Setter() { Property = LightweightCellEditor.ForegroundProperty, Value = Brushes.LightSlateGray });

            Style cs = this.QuantMatchesGrid.Resources["customCellStyleBase"] as Style;
            cs.Triggers.Add(dt);

            // Add extra trigger to the cell style to set the text of used matches to bold
            DataTrigger dtb = new DataTrigger();
            dtb.Binding = new Binding("RowData.Row.IsUsedInAverageCalculation");
            dtb.Value = true;
            dtb.Setters.Add(new Setter() { Property = TextBlock.FontWeightProperty, Value = FontWeights.Bold });
            cs.Triggers.Add(dtb);
        }

        /// <summary>
        /// An IsIndented change only marks the widths for refitting; the best-fit itself runs in
        /// the finally block of the next Protein set.
        /// </summary>
        internal void ProteinsTable_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Need to set this when we change between protein and matches view.
            if (e.PropertyName == "IsIndented")
            {
                this.refreshColumnWidths_ = true;
            }
        }

        /// <summary>
        /// Grid whose left-button-up events are handled: the matches grid for a peptides table, the
        /// protein grid for a proteins table, and null with no owner. Its view must be a TableView
        /// for the hit test in the mouse-up handler.
        /// </summary>
        GridControl MainGrid
        {
            get
            {
                if (this.peptidesTable_ != null)
                {
                    return (this.QuantMatchesGrid);
                }
                else if (this.proteinsTable_ != null)
                {
                    return (this.proteinsTable_.ProteinTableGrid);
                }

                return (null);
            }
        }

        /// <summary>
        /// Item[] is the property name WPF uses for indexer changes. Together with Item and
        /// AverageAmount it only flags the owner's tooltip for an update and touches no grid or
        /// selection state.
        /// </summary>
        void protein_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Item[]" || e.PropertyName == "Item" || e.PropertyName == "AverageAmount")
            {
                if (this.peptidesTable_ != null)
                {
                    this.peptidesTable_.UpdateToolTip = true;
                }
                if (this.proteinsTable_ != null)
                {
                    this.proteinsTable_.UpdateToolTip = true;
                }
            }
        }

        /// <summary>
        /// Hides the peptides table when the results are unloaded or deleted, but only while the
        /// protein table is not indented. On delete the handler also removes itself; a new delegate
        /// for the same instance and method compares equal, so -= finds the one added in the Search
        /// setter.
        /// </summary>
        void quantitationResults_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) 
        {
            if (e.PropertyName == "Loaded")
            {
                if (!(sender as QuantitationData).Loaded)
                {
                    if (!PurifierGUISettings.PurifierApplication.ProteinQuantitationTable.IsIndented)
                    {
                        PurifierGUISettings.PurifierApplication.SetPeptidesQuantitationTableVisibility(false);
                    }
                }            
            }
            else if (e.PropertyName == "IsDelete")
            {
                QuantitationData d = sender as QuantitationData;
                if (d.IsDelete)
                {
                    d.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(quantitationResults_PropertyChanged);
                    if (!PurifierGUISettings.PurifierApplication.ProteinQuantitationTable.IsIndented)
                    {
                        PurifierGUISettings.PurifierApplication.SetPeptidesQuantitationTableVisibility(false);
                    }
                }
            }
        }

        /// <summary>
        /// Only a Columns change from a QuantitationTableOptions sender is handled; every other
        /// sender and property is ignored. Columns are found by their header text, and the
        /// visibility changes are marshalled onto the UI thread.
        /// </summary>
        private void quantitationTablesPeptidesHelper_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is QuantitationTableOptions)
            {
                if (e.PropertyName == "Columns")
                {
                    QuantitationTableOptions op = sender as QuantitationTableOptions;
                    PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() =>
                    {
                        // One header can cover several columns: every per-ratio standard error
                        // column shares the STDERR header, and the average intensity column shares
                        // the INTENSITY header with the plain one, so each such option toggles all
                        // of them together.
                        foreach (GridColumn gc in this.QuantMatchesGrid.Columns)
                        {
                            String header = gc.Header.ToString();
                            bool visibile = gc.Visible;
                            
                            // Only change if we need to (set again causes additional refreshes)
                            if ((header == quasanix.purifier.gui.resources.Purifier.IDS_MATCHTABLE_CORRELATION) && (visibile != (sender as QuantitationTableOptions).IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Correlation)))
                            {
                                gc.Visible = (sender as QuantitationTableOptions).IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Correlation);
                            }
                            else if ((header == quasanix.purifier.gui.resources.Purifier.IDS_MATCHTABLE_FRACTION) && (visibile != op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.FWHM)))
                            {
                                // The fraction column follows the FWHM option, the same option
                                // consulted when the Search setter creates it.
                                gc.Visible = op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.FWHM);
                            }
                            else if ((header == quasanix.purifier.gui.resources.Purifier.IDS_MATCHTABLE_INTENSITY) && (visibile != op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Intensity)))
                            {
                                gc.Visible = op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Intensity);
                            }
                            else if ((header == quasanix.purifier.gui.resources.Purifier.IDS_MATCHTABLE_MODIFICATION) && (visibile != op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Modifications)))
                            {
                                gc.Visible = op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Modifications);
                            }
                            else if ((header == quasanix.purifier.gui.resources.Purifier.IDS_MATCHTABLE_STDERR) && (visibile != op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.StdDev)))
                            {
                                gc.Visible = op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.StdDev);
                            }
                        }
                        // The peptides grid gets the same treatment for its optional columns; the
                        // Query column has no option and is not matched here.
                        foreach (GridColumn gc in this.MascotPeptidesGrid.Columns)
                        {
                            String header = gc.Header.ToString();
                            bool visibile = gc.Visible;
                            
                            if ((header == quasanix.purifier.gui.resources.Purifier.IDH_COMPONENT) && (visibile != (sender as QuantitationTableOptions).IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Component)))
                            {
                                gc.Visible = (sender as QuantitationTableOptions).IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Component);
                            }
                            else if ((header == quasanix.purifier.gui.resources.Purifier.IDS_PEPTABLE_DELTA) && (visibile != op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.DeltaScore)))
                            {
                                gc.Visible = op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.DeltaScore);
                            }
                            else if ((header == quasanix.purifier.gui.resources.Purifier.IDS_PEPTABLE_MRCALC) && (visibile != op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.MrCalc)))
                            {
                                gc.Visible = op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.MrCalc);
                            }
                            else if ((header == quasanix.purifier.gui.resources.Purifier.IDS_PEPTABLE_OBSERVED) && (visibile != op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.MOverZ)))
                            {
                                gc.Visible = op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.MOverZ);
                            }
                            else if ((header == quasanix.purifier.gui.resources.Purifier.IDS_PEPTABLE_RANK) && (visibile != op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Rank)))
                            {
                                gc.Visible = op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Rank);
                            }
                            else if ((header == quasanix.purifier.gui.resources.Purifier.IDS_PEPTABLE_SCORE) && (visibile != op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.IonScore)))
                            {
                                gc.Visible = op.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.IonScore);
                            }
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Formats the matches grid. Doubles in the Intensity column are rounded to whole numbers;
        /// other doubles use the configured decimal places unless the column is a ratio whose value
        /// is NaN or not positive, which shows ###. Null values show ###, except an infinite ratio
        /// on an MS1QuantMatch row, which gets its own fixed text.
        /// </summary>
        void quantMatchesGrid_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Value != null)
            {
                if (e.Value is System.Double)
                {
                    // Math.Round rounds halves to even, so 1234.5 shows as 1234 while 1235.5 shows
                    // as 1236.
                    if (e.Column.FieldName == "Intensity")
                    {
                        e.DisplayText = String.Format("{0}", (int)Math.Round((double)e.Value));
                    }
                    else
                    {
                        bool specialCase = false;

                        // A column counts as a ratio when its FieldName is a ratio name; the
                        // Search setter gives each ratio column its ratio's name as FieldName,
                        // which is what links the two.
                        if ((Search != null) && (Search.QuantitationResults != null) && (Search.QuantitationResults.IsRatioName(e.Column.FieldName)) && (e.Row != null) && (e.Row is MS1QuantMatch))
                        {
                            // The displayed column is a ratio. Need to check to see if its zero though and usable
                            MS1QuantMatch m = e.Row as MS1QuantMatch;

                            // We need to wrap this in a null check as the currentRow object my be changed by this event, resulting in a null reference after this.
                            ms_peptide_quant_ratio r = null;
                            try
                            {
                                r = m.GetRatio(e.Column.FieldName);
                            }
                            catch (NullReferenceException)
                            {
                            }

                            if (r != null)
                            {
                                // Must be usable and not NaN, if its valid then its displayed as normal.
                                if ((Double.IsNaN(r.getValue()) || r.getValue() <= 0.0))
                                {
                                    // Zero, negative and NaN ratios all end here; for example a
                                    // ratio of 0.0 shows ### even though the cell value itself is
                                    // a valid double.
                                    specialCase = true;
                                    e.DisplayText = "###";
                                }
                            }
                            else
                            {
                                // This ratio does not exist for this object so show ###
                                specialCase = true;
                                e.DisplayText = "###";
                            }
                        }

                        if (!specialCase)
                        {
                            // The format string is built on each call from the current setting;
                            // with 3 decimal places, 0.12345 becomes 0.123.
                            e.DisplayText = ((double)e.Value).ToString("F" + PurifierGUISettings.QuantitationTablesDecimalPlaces);
                        }
                    }
                }

                else if (e.Value is System.Nullable<System.Double>)
                {
                    System.Nullable<double> v = e.Value as System.Nullable<double>;
                    if ((v != null) && (v.HasValue) && (!double.IsNaN((double)v)))
                    {
                        e.DisplayText = v.Value.ToString("F" + PurifierGUISettings.QuantitationTablesDecimalPlaces);
                    }
                    else
                    {
                        e.DisplayText = "###";
                    }
                } 
            }
            else
            {
                // We have a null value, and its a ratio, that means its time out :-( - hence the ###
                // Only known case for this is time out.
                if ((Search != null) && (Search.QuantitationResults != null) && (Search.QuantitationResults.IsRatioName(e.Column.FieldName)))
                {
                    // Without an MS1QuantMatch row there is no ratio object to inspect, so a null
                    // value in a ratio column falls through to ###.
                    if ((e.Row != null) && (e.Row is MS1QuantMatch))
                    {
                        MS1QuantMatch m = e.Row as MS1QuantMatch;

                        // We need to wrap this in a null check as the currentRow object my be changed by this event, resulting in a null reference after this.
                        ms_peptide_quant_ratio r = null;
                        try
                        {
                            r = m.GetRatio(e.Column.FieldName);
                        }
                        catch (NullReferenceException)
                        {
                        }

                        // Infinite ratio gets its own text, everything else is ###
                        if ((r != null) && ((r.isInfinite()) || (double.IsInfinity(r.getValue()))))
                        {
                            // An infinite ratio is recognised either by isInfinite or by an
                            // infinite value, and both give this fixed text in place of ###.
                            e.DisplayText = ".000e+099";
                        }
                        else
                        {
                            e.DisplayText = "###";
                        }
                    }
                    else
                    {
                        e.DisplayText = "###";
                    }
                }
                else
                {
                    // Time out by default for ratios !
                    e.DisplayText = "###";
                }
            }
        }

        /// <summary>
        /// Formats the peptides grid: doubles use the same decimal setting as the matches grid,
        /// while null and any other value type keep the grid's default text.
        /// </summary>
        void mascotPeptidesGrid_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Value != null)
            {
                if (e.Value is System.Double)
                {
                    e.DisplayText = ((double)e.Value).ToString("F" + PurifierGUISettings.QuantitationTablesDecimalPlaces);
                }
                else if (e.Value is System.Nullable<System.Double>)
                {
                    System.Nullable<double> v = e.Value as System.Nullable<double>;
                    if ((v != null) && v.HasValue)
                    {
                        e.DisplayText = v.Value.ToString("F" + PurifierGUISettings.QuantitationTablesDecimalPlaces);
                    }
                    else
                    {
                        e.DisplayText = "###";
                    }
                } 
            }
        }

        /// <summary>
        /// Capture clicks on the row area outside of the column cells (takes place after FocusedItemChanged).
        /// </summary>
        private void mainGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This prevents the table from bouncing back to the selected row
            // after it's been scrolled. By using this method we can know if the current event comes directly
            // from the mouse, or if it is from a navigation or row selection via the API, while leaving
            // the event flow intact otherwise.

            suppressRowSelection = false;

            // The hit test runs on MainGrid's view, so for a proteins table the click is resolved
            // against the protein grid and its columns; with no hit info there is nothing to act
            // on.
            TableViewHitInfo viewInfo = (this.MainGrid.View as TableView).CalcHitInfo(e.OriginalSource as DependencyObject);
            if (viewInfo == null)
            {
                return;
            }

            if (viewInfo.HitTest == TableViewHitTest.ColumnFilterButton)
            {
                // If we've clicked on the filter button then just return
                return;
            }

            // The FieldName prefix include_ is the one given to the check box columns in the
            // Search setter, so ticking a box never changes the selection.
            if ((viewInfo.Column != null) && ((viewInfo.Column.FieldName).StartsWith("include_")))
            {
                // If we have checked the include check boxes, we return;
                return;
            }

            // The column Tag, set to QuantMatch or MascotPeptides when the columns are built,
            // tells which of the two grids the click belongs to; untagged columns and other tags
            // do nothing.
            if ((viewInfo.Column != null) && (viewInfo.Column.Tag != null))
            {
                if (viewInfo.Column.Tag.ToString() == "QuantMatch")
                {
                    // Coming from quant matches table, force a refresh of the quant matches table
                    IQuantitationPeptideMatch m = this.lastSelectedMatch_;
                    // The peptide selection is cleared first, then the last selected match is
                    // written back; SelectedQuantMatch is a plain field, so this only changes what
                    // the helper reports.
                    if (m != null)
                    {
                        IQuantitationPeptideMatch n = m;
                        if (this.SelectedMascotPeptide != null)
                        {
                            this.SelectedMascotPeptide = null;
                        }

                        this.SelectedQuantMatch = n;
                    }
                }
                else if (viewInfo.Column.Tag.ToString() == "MascotPeptides")
                {
                    // Coming from mascot peptide table , force refresh of that and its spectrum
                    IPurifierPeptide p = this.lastSelectedPeptide_;
                    // The quant match is cleared before the last selected peptide is reselected,
                    // so after this branch only the peptide selection remains set.
                    if (p != null)
                    {
                        IPurifierPeptide m = p;
                        if (this.SelectedQuantMatch != null)
                        {
                            if (this.SelectedQuantMatch is MS2QuantMatchPeptide)
                            {
                                // We want to avoid a two way refresh here between the two columns of the table
                                // this is caused by the AmbigHelper and the SelectedPeptide Changed.
                                // This setting checks if the peptides are the same and nulls before the set if they are.
                                if (this.SelectedMascotPeptide != null)
                                {
                                    // Both values must be PurifierPeptideMascot here. When they
                                    // wrap the same underlying peptide, SelectedMascotPeptide is
                                    // nulled first: its setter skips an equal reference, so the
                                    // null step makes the following assignment run the full lookup
                                    // again.
                                    if ((this.SelectedMascotPeptide as PurifierPeptideMascot).MascotPeptide == (m as PurifierPeptideMascot).MascotPeptide)
                                    {
                                        this.SelectedMascotPeptide = null;
                                    }
                                }
                            }

                            this.SelectedQuantMatch = null;
                        }

                        // This runs the lookup in the SelectedMascotPeptide setter, which may
                        // switch the selected source and sets the project document's
                        // SelectedPeptide.
                        this.SelectedMascotPeptide = m;
                    }
                }
            }
        }

        /// <summary>
        /// Capture the click on an individual cell.
        /// </summary>
        void quantMatchesGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Selects the clicked row: a match becomes SelectedQuantMatch, while a peptide row is
            // handed to the peak list tree instead. Clicks on the filter button, on include
            // columns and on columns tagged MascotPeptides leave the selection alone.
            TableViewHitInfo viewInfo = (this.MainGrid.View as TableView).CalcHitInfo(e.OriginalSource as DependencyObject);
            if (viewInfo.HitTest == TableViewHitTest.ColumnFilterButton)
            {
                // If we've clicked on the filter button then just return
                return;
            }

            bool isSelectable = true;

            if (viewInfo.Column != null)
            {
                if (((viewInfo.Column.FieldName).StartsWith("include_")) || ((viewInfo.Column.Tag != null) && (viewInfo.Column.Tag.ToString() == "MascotPeptides")))
                {
                    // If we are clicking in the include check box columns then we dont want to highlight for selection.
                    // Also if we are in the peptides list we don't want to do this either as it will go
                    // recursive on us - which will be fun...
                    isSelectable = false;
                }
            }

            if (isSelectable)
            {
                // GetRow maps the hit row handle to its item; a null item leaves every selection
                // unchanged.
                Object o = this.MainGrid.GetRow(viewInfo.RowHandle);
                if (o != null)
                {
                    if (o is IQuantitationPeptideMatch)
                    {
                        this.SelectedQuantMatch = o as IQuantitationPeptideMatch;
                    }

                    else if (o is IPurifierPeptide)
                    {
                        PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree.SelectPeptide(o as IPurifierPeptide);
                    }
                }
            }
        }

        /// <summary>
        /// Only non-null matches are recorded, so deselecting a row keeps the previous value in
        /// lastSelectedMatch_ for the mouse-up handler.
        /// </summary>
        void quantMatchesGrid_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            object newValue = e.NewItem;
            if (newValue != null)
            {
                if (newValue is IQuantitationPeptideMatch)
                {
                    this.lastSelectedMatch_ = newValue as IQuantitationPeptideMatch;
                }
            }
        }

        /// <summary>
        /// Same rule for the peptides grid: a null or non-peptide item leaves lastSelectedPeptide_
        /// as it was.
        /// </summary>
        void mascotPeptidesGrid_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            object newValue = e.NewItem;
            if (newValue != null)
            {
                if (newValue is IPurifierPeptide)
                {
                    this.lastSelectedPeptide_ = newValue as IPurifierPeptide;
                }
            }
        }

        /// <summary>
        /// Called if the unbound data columns are added (i.e. check boxes in quantitation table)
        /// </summary>
        private void quantMatchesGrid_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            // Supplies values for unbound include columns whose Tag is an Int32 array; its first
            // two entries are the arguments of the MS1QuantMatch two-index indexer. Only reads are
            // served: when the grid pushes a value back, IsGetData is false and nothing is stored.
            if ((e.Column.FieldName).StartsWith("include_"))
            {
                if ((e.Column.Tag != null) && (e.Column.Tag is Int32[]))
                {
                    if(this.proteinsTable_ != null)
                    {
                        Int32[] array = (e.Column.Tag as Int32[]);
                        if (e.IsGetData)
                        {
                            // In the proteins table the row comes from the grid's ItemsSource,
                            // which must be a List<MS1QuantMatch> for this lookup to find it.
                            e.Value = ((e.Source.ItemsSource as List<MS1QuantMatch>)[e.ListSourceRowIndex])[array[0], array[1]];
                        }
                    }
                    else if(this.peptidesTable_ != null)
                    {
                        Int32[] array = (e.Column.Tag as Int32[]);
                        if (e.IsGetData)
                        {
                            // In the peptides table the row comes from Data at the list source
                            // index, so Data must line up row for row with the grid's source.
                            e.Value = ((this.Data[e.ListSourceRowIndex] as MS1QuantMatch)[array[0], array[1]]);
                        }
                    }
                }
            }
        }

        private bool suppressRowSelection
        {
            get;
            set;
        }

        /// <summary>
        /// Resolved on every access from the owner's quantMatchesGrid_ field; it is null only when
        /// neither owner is set.
        /// </summary>
        internal DevExpress.Xpf.Grid.GridControl QuantMatchesGrid
        {
            get
            {
                if (this.peptidesTable_ != null)
                {
                    return (this.peptidesTable_.quantMatchesGrid_);
                }
                else if (this.proteinsTable_ != null)
                {
                    return (this.proteinsTable_.quantMatchesGrid_);
                }

                return (null);
            }
        }

        /// <summary>
        /// Resolved the same way from the owner's mascotPeptidesGrid_ field, with peptidesTable_
        /// checked first.
        /// </summary>
        private DevExpress.Xpf.Grid.GridControl MascotPeptidesGrid
        {
            get
            {
                if (this.peptidesTable_ != null)
                {
                    return (this.peptidesTable_.mascotPeptidesGrid_);
                }
                else if (this.proteinsTable_ != null)
                {
                    return (this.proteinsTable_.mascotPeptidesGrid_);
                }

                return (null);
            }
        }

        /// <summary>
        /// The getter never returns null: after a null is assigned, the next read creates a fresh
        /// empty collection.
        /// </summary>
        public ObservableCollection<IQuantitationPeptideMatch> Data
        {
            get
            {
                if (this.data_ == null)
                {
                    this.data_ = new ObservableCollection<IQuantitationPeptideMatch>();
                }

                return (data_);
            }
            set
            {
                this.data_ = value;
            }
        }

        /// <summary>
        /// Setting the same search, by Equals, or null over null does nothing. Null tears down: it
        /// clears the headers, grid selections, the project document's selections, Data and all
        /// columns, and unhooks the results handler. A different search unhooks the old handlers,
        /// rebuilds both grids' columns from the new quantitation method, and only then stores the
        /// search and subscribes to its results and project document.
        /// </summary>
        public Search Search
        {
            get
            {
                return (this.search_);
            }
            set
            {
                try
                {
                    if (value == null && this.search_ == null)
                    {
                        return;
                    }

                    if (value == null)
                    {
                        PurifierGUISettings.PurifierApplication.QuantitationProteinsHeader = string.Format(resources.Purifier.IDS_QUANT_TABLE, string.Empty);

                        if (this.proteinsTable_ != null)
                        {
                            this.proteinsTable_.ProteinTableGrid.UnselectAll();
                        }

                        if (this.peptidesTable_ != null)
                        {
                            this.peptidesTable_.quantMatchesGrid_.UnselectAll();
                            this.peptidesTable_.mascotPeptidesGrid_.UnselectAll();
                        }

                        if (this.search_ != null)
                        {
                            if (this.search_.QuantitationResults != null)
                            {
                                this.search_.QuantitationResults.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(quantitationResults_PropertyChanged); 
                            }

                            // When the old search's project document exists, its current match,
                            // protein and peptide are all cleared so that the document drops its
                            // selections from that search.
                            if (PurifierGUISettings.PurifierApplication.GetProjectDocument(this.search_.ProjectManager) != null)
                            {
                                PurifierGUISettings.PurifierApplication.GetProjectDocument(this.search_.ProjectManager).CurrentQuantMatch = null;
                                PurifierGUISettings.PurifierApplication.GetProjectDocument(this.search_.ProjectManager).SelectedProtein = null;
                                PurifierGUISettings.PurifierApplication.GetProjectDocument(this.search_.ProjectManager).SelectedPeptide = null;
                            }
                        }                        

                        // Clearing search_ before the setters below means SelectedMascotPeptide's
                        // null branch finds no Search and leaves the document alone, and Protein =
                        // null has no search to compare against.
                        this.search_ = null;
                        this.Data.Clear();

                        if (this.QuantMatchesGrid != null)
                        {
                            this.QuantMatchesGrid.Columns.Clear();
                        }

                        if (this.MascotPeptidesGrid != null)
                        {
                            this.MascotPeptidesGrid.Columns.Clear();
                        }
                        this.quantMatch_ = null;
                        this.SelectedMascotPeptide = null;
                        this.SelectedQuantMatch = null;
                        this.lastSelectedMatch_ = null;
                        this.lastSelectedPeptide_ = null;
                        this.Protein = null;
                        // The next Protein set refits the widths, since the columns have been
                        // removed.
                        this.refreshColumnWidths_ = true;
                    }
                    else if ((this.search_ != null && !this.search_.Equals(value)) || (this.search_ == null && value != null))
                    {
                        // Both handlers added at the end of the previous switch are removed here,
                        // keeping one subscription per search.
                        if (this.search_ != null)
                        {
                            if (this.search_.QuantitationResults != null)
                            {
                                this.search_.QuantitationResults.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(quantitationResults_PropertyChanged);
                            }

                            GUIProjectDocument p = PurifierGUISettings.PurifierApplication.GetProjectDocument(this.search_.ProjectManager);
                            if (p != null)
                            {
                                p.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.quantitationTablesPeptidesHelper_PropertyChanged);
                            }
                        }

                        if (this.proteinsTable_ != null)
                        {
                            this.proteinsTable_.ProteinTableGrid.UnselectAll();
                        }

                        if (this.peptidesTable_ != null)
                        {
                            this.peptidesTable_.quantMatchesGrid_.UnselectAll();
                        }

                        // The old rows and columns go before the new match is shown.
                        this.Data.Clear();
                        this.QuantMatchesGrid.Columns.Clear();

                        // These resets run while search_ still holds the old search, so the
                        // SelectedMascotPeptide null branch clears the old document's
                        // SelectedPeptide and Protein = null unhooks the old protein.
                        this.quantMatch_ = null;
                        this.SelectedMascotPeptide = null;
                        this.SelectedQuantMatch = null;
                        this.lastSelectedMatch_ = null;
                        this.lastSelectedPeptide_ = null;
                        this.Protein = null;

                        // The base cell style shared by most columns; the alternating styles below
                        // are derived from it, so they keep the grey and bold triggers added in
                        // the constructor.
                        Style cs = this.QuantMatchesGrid.Resources["customCellStyleBase"] as Style;
            
                        // Protein = null just above already queued a best-fit, because Data was
                        // empty, and lowered this flag, so it is raised again for the first
                        // protein of the new search.
                        refreshColumnWidths_ = true;

                        // An average protocol adds a shared include column and an AverageIntensity
                        // column, and suppresses the per-match Intensity column further down.
                        bool isAverage = (value.QuantitationMethod.getProtocol().getAverage() != null);

                        
                        {
                            // With no normalisation the suffix is empty, so a title of Run1 gives
                            // [Run1] in the header; with one, the normalised label and the method
                            // name follow the title, each after a colon.
                            String normaliseTitle = (MsParserExtensionMethods.HaveNormalisationMethod(value.QuantitationResults.GetQuantitationMethod())) ? (":" + resources.Purifier.TXT_NORMALISED + ":" + value.QuantitationResults.GetQuantitationMethod().getNormalisation().getMethod()) : string.Empty;
                            String someText = string.Format(" [{0}{1}]", value.Title, normaliseTitle);
                            PurifierGUISettings.PurifierApplication.QuantitationProteinsHeader = string.Format(resources.Purifier.IDS_QUANT_TABLE, someText);
                            this.QuantMatchesGrid.Columns.Clear();
                            if (value != null)
                            {
                                // Charge and Sequence lead the matches table for every method;
                                // their QuantMatch tag routes clicks to the match branch of the
                                // mouse-up handler.
                                this.QuantMatchesGrid.Columns.Add(new GridColumn()
                                {
                                    Header = resources.Purifier.IDS_MATCHTABLE_Z,
                                    Binding = new Binding("Charge"),
                                    ReadOnly = true,
                                    CellStyle = cs,
                                    Tag = "QuantMatch",
                                });

                                this.QuantMatchesGrid.Columns.Add(new GridColumn()
                                {
                                    Header = resources.Purifier.IDS_MATCHTABLE_SEQUENCE,
                                    Binding = new Binding("Sequence"),
                                    ReadOnly = true,
                                    CellStyle = cs,
                                    Tag = "QuantMatch",
                                });

                                ms_quant_method qm = value.QuantitationResults.GetQuantitationMethod();
                                // One group of columns is added per report ratio: include, ratio
                                // and, for MS1 methods, standard error. Two ratios with an MS1
                                // method therefore add six columns after Charge and Sequence.
                                int nQuantChannels = qm.getNumberOfReportRatios();

                                // Create an alternating cell style. White \ Grey

                                Style csEven = new Style(cs.TargetType, cs);
                                // Both styles are based on cs; unfocused cells get a light grey
                                // background in even channels and a dark grey one in odd channels,
                                // so each ratio group is banded.
                                Style csOdd = new Style(cs.TargetType, cs);

                                Trigger secondSelectionTrigger = new Trigger();
                                secondSelectionTrigger.Property = LightweightCellEditor.IsFocusedCellProperty;
                                secondSelectionTrigger.Value = false;

                                secondSelectionTrigger.Setters.Add(new Setter() { Property = LightweightCellEditor.BackgroundProperty, Value = Brushes.LightGray });

                                csEven.Triggers.Add(secondSelectionTrigger);

                                Trigger tmp = new Trigger();
                                tmp.Property = LightweightCellEditor.IsFocusedCellProperty;
                                tmp.Value = false;

                                tmp.Setters.Add(new Setter() { Property = LightweightCellEditor.BackgroundProperty, Value = Brushes.DarkGray });

                                csOdd.Triggers.Add(tmp);

                                for (int ichannel = 0; ichannel < nQuantChannels; ++ichannel)
                                {
                                    string ratio = qm.getReportRatioByNumber(ichannel).getName();

                                    // FieldName include_N marks the column for the mouse-up
                                    // handlers and the unbound data handler, and the two-way
                                    // binding on slot [N,2] writes a changed box back to the match
                                    // as soon as it changes.
                                    GridColumn includeColumn = new GridColumn()
                                    {
                                        FieldName = "include_" + ichannel,
                                        Header = resources.Purifier.IDS_MATCHTABLE_X,
                                        Binding = new Binding("[" + ichannel + ",2]") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                                        ReadOnly = false,
                                        Tag = "QuantMatch",
                                        UnboundType = DevExpress.Data.UnboundColumnType.Boolean,
                                    };

                                    // The test picks csEven for channels 0, 2 and 4 and csOdd for
                                    // 1, 3 and 5, the same result as ichannel % 2 == 0 for these
                                    // non-negative channels.
                                    includeColumn.CellStyle = ((ichannel == 0) || (ichannel > 1 && ichannel % 2 == 0)) ? csEven : csOdd;

                                    this.QuantMatchesGrid.Columns.Add(includeColumn);

                                    // FieldName is the ratio name, which is how the display-text
                                    // handler recognises the column as a ratio; the value comes
                                    // from slot [N,0] of the match.
                                    GridColumn ratioColumn = new GridColumn()
                                    {
                                        FieldName = ratio,
                                        Header = ratio,
                                        Binding = new Binding("[" + ichannel + ",0]"),
                                        ReadOnly = true,
                                        Tag = "QuantMatch"
                                    };

                                    ratioColumn.CellStyle = ((ichannel == 0) || (ichannel > 1 && ichannel % 2 == 0)) ? csEven : csOdd;
                                   
                                    this.QuantMatchesGrid.Columns.Add(ratioColumn);

                                    if (value.QuantitationMethod.IsMS1QuantMethod())
                                    {
                                        // Standard errors come from slot [N,1]. These columns
                                        // share the STDERR header, so the StdDev option shows or
                                        // hides them together.
                                        GridColumn ratioStdErrColumn = new GridColumn()
                                        {
                                            FieldName = ratio + "_stderr",
                                            Header = resources.Purifier.IDS_MATCHTABLE_STDERR,
                                            Binding = new Binding("[" + ichannel + ",1]"),
                                            ReadOnly = true,
                                            Tag = "QuantMatch",
                                            Visible = value.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.StdDev),
                                        };

                                        ratioStdErrColumn.CellStyle = ((ichannel == 0) || (ichannel > 1 && ichannel % 2 == 0)) ? csEven : csOdd;

                                        this.QuantMatchesGrid.Columns.Add(ratioStdErrColumn);
                                    }
                                }

                                if (isAverage)
                                {
                                    // The average include box binds to slot [0,2], the same slot
                                    // as channel 0's include column, and has the same FieldName
                                    // include_0.
                                    GridColumn includeAvgColumn = new GridColumn()
                                    {
                                        FieldName = "include_" + 0,
                                        Header = resources.Purifier.IDS_MATCHTABLE_X,
                                        Binding = new Binding("[" + 0 + ",2]") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                                        ReadOnly = false,
                                        Tag = "QuantMatch",
                                        UnboundType = DevExpress.Data.UnboundColumnType.Boolean,
                                    };

                                    includeAvgColumn.CellStyle = csEven;
                                    this.QuantMatchesGrid.Columns.Add(includeAvgColumn);

                                    // Its FieldName is AverageIntensity rather than Intensity, so
                                    // the display-text handler formats it with decimal places
                                    // instead of rounding it.
                                    this.QuantMatchesGrid.Columns.Add(new GridColumn()
                                    {
                                        Header = resources.Purifier.IDS_MATCHTABLE_INTENSITY,
                                        FieldName = "AverageIntensity",
                                        Binding = new Binding("AverageIntensity"),
                                        ReadOnly = true,
                                        CellStyle = cs,
                                        Tag = "QuantMatch",
                                    });
                                }
                                
                                // Only add these columns when the table is LandQ or Turbo (not HighRes)
                                if ((value.QuantitationMethod.IsMS1QuantMethod()))
                                {
                                    // MS1 methods add Fraction, shown by the FWHM option,
                                    // Correlation and, without averaging, the per-match Intensity;
                                    // their first visibility comes from the project's
                                    // QuantTablePrefs.
                                    this.QuantMatchesGrid.Columns.Add(new GridColumn()
                                    {
                                        Header = resources.Purifier.IDS_MATCHTABLE_FRACTION,
                                        FieldName = "Fraction",
                                        Binding = new Binding("Fraction"),
                                        ReadOnly = true,
                                        CellStyle = cs,
                                        Tag = "QuantMatch",
                                        Visible = value.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.FWHM),
                                    });

                                    this.QuantMatchesGrid.Columns.Add(new GridColumn()
                                    {
                                        Header = resources.Purifier.IDS_MATCHTABLE_CORRELATION,
                                        FieldName = "Correlation",
                                        Binding = new Binding("Correlation"),
                                        ReadOnly = true,
                                        CellStyle = cs,
                                        Tag = "QuantMatch",
                                        Visible = value.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Correlation),
                                    });

                                    // This option is only available for non average methods,for average we have our own overall intensity.
                                    if (!isAverage)
                                    {
                                        this.QuantMatchesGrid.Columns.Add(new GridColumn()
                                        {
                                            Header = resources.Purifier.IDS_MATCHTABLE_INTENSITY,
                                            FieldName = "Intensity",
                                            Binding = new Binding("Intensity"),
                                            ReadOnly = true,
                                            CellStyle = cs,
                                            Tag = "QuantMatch",
                                            Visible = value.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Intensity),
                                        });
                                    }
                                }

                                // Modifications is the last matches column for every method, with
                                // visibility from QuantTablePrefs.
                                this.QuantMatchesGrid.Columns.Add(new GridColumn()
                                {
                                    Header = resources.Purifier.IDS_MATCHTABLE_MODIFICATION,
                                    Binding = new Binding("Modifications"),
                                    ReadOnly = true,
                                    CellStyle = cs,
                                    Tag = "QuantMatch",
                                    Visible = value.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Modifications),
                                });                                
                            }
                        }

                        if (Protein != null)
                        {
                            this.Protein = null;
                        }
                        if (SelectedQuantMatch != null)
                        {
                            this.SelectedQuantMatch = null;
                        }
                        if (this.SelectedMascotPeptide != null)
                        {
                            this.SelectedMascotPeptide = null;
                        }

                        // MAscot Peptide Columns
                        this.MascotPeptidesGrid.Columns.Clear();
                        // The peptides grid is rebuilt in full: Query has no Visible setting,
                        // while Rank, MrCalc, observed m/z, Delta and IonScore start from the
                        // QuantTablePrefs options. The MascotPeptides tag routes clicks to the
                        // peptide branch of the mouse-up handler.
                        this.MascotPeptidesGrid.Columns.Add(new GridColumn()
                        {
                            Header = resources.Purifier.IDS_PEPTABLE_QUERY,
                            Binding = new Binding("Query"),
                            ReadOnly = true,
                            CellStyle = cs,
                            Tag = "MascotPeptides",
                        });

                        this.MascotPeptidesGrid.Columns.Add(new GridColumn()
                        {
                            Header = resources.Purifier.IDS_PEPTABLE_RANK,
                            Binding = new Binding("Rank"),
                            ReadOnly = true,
                            CellStyle = cs,
                            Tag = "MascotPeptides",
                            Visible = value.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Rank),
                        });

                        this.MascotPeptidesGrid.Columns.Add(new GridColumn()
                        {
                            Header = resources.Purifier.IDS_PEPTABLE_MRCALC,
                            Binding = new Binding("MrCalc"),
                            ReadOnly = true,
                            CellStyle = cs,
                            Tag = "MascotPeptides",
                            Visible = value.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.MrCalc),

                        });

                        this.MascotPeptidesGrid.Columns.Add(new GridColumn()
                        {
                            Header = resources.Purifier.IDS_PEPTABLE_OBSERVED,
                            Binding = new Binding("MoverZ"),
                            ReadOnly = true,
                            CellStyle = cs,
                            Tag = "MascotPeptides",
                            Visible = value.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.MOverZ),
                        });

                        this.MascotPeptidesGrid.Columns.Add(new GridColumn()
                        {
                            Header = resources.Purifier.IDS_PEPTABLE_DELTA,
                            Binding = new Binding("Delta"),
                            ReadOnly = true,
                            CellStyle = cs,
                            Tag = "MascotPeptides",
                            Visible = value.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.DeltaScore),
                        });

                        this.MascotPeptidesGrid.Columns.Add(new GridColumn()
                        {
                            Header = resources.Purifier.IDS_PEPTABLE_SCORE,
                            Binding = new Binding("IonScore"),
                            ReadOnly = true,
                            CellStyle = cs,
                            Tag = "MascotPeptides",
                            Visible = value.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.IonScore),
                        });

                        // Component is added only for MS1 methods whose results are not averaged;
                        // this test reads QuantitationResults.IsAverage rather than the protocol
                        // flag used for the matches grid.
                        if ((value != null) && (value.QuantitationMethod.IsMS1QuantMethod()) && (!value.QuantitationResults.IsAverage))
                        {
                            this.MascotPeptidesGrid.Columns.Add(new GridColumn()
                            {
                                Header = resources.Purifier.IDS_PEPTABLE_COMPONENT,
                                Binding = new Binding("ComponentStr"),
                                ReadOnly = true,
                                CellStyle = cs,
                                Tag = "MascotPeptides",
                                Visible = value.ProjectManager.DistillerData.QuantTablePrefs.IsColumnVisible(QuantitationTableOptions.QuantTableColumns_e.Component),
                            });
                        }

                        // Sorting is switched on for every column of both grids once they are
                        // built, include columns too.
                        foreach (var item in this.QuantMatchesGrid.Columns)
                        {
                            item.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
                        }

                        foreach (var item in this.MascotPeptidesGrid.Columns)
                        {
                            item.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
                        }

                        // search_ is stored only now, so during the rebuild Search still returned
                        // the old search or null. The two handlers added here are the ones removed
                        // on the next switch.
                        this.search_ = value;
                        if (this.search_ != null)
                        {
                            this.search_.QuantitationResults.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(quantitationResults_PropertyChanged);
                            PurifierGUISettings.PurifierApplication.GetProjectDocument(Search.ProjectManager).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(quantitationTablesPeptidesHelper_PropertyChanged);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure is reported and logged, not rethrown; because search_ is
                    // assigned last, a failure while building the new columns leaves it at the old
                    // search with the columns as far as they got.
                    PurifierApiInternalException ex = e.ToPurifierException();
                    PurifierGUISettings.PurifierApplication.ReportException(ex, ms_loggingmonitor.Source_e.log_source_api);
                    MsParserExtensionMethods.LogException(PurifierGUISettings.PurifierApplication.LoggingMonitor, e, ms_loggingmonitor.Source_e.log_source_api, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
            }
        }

        /// <summary>
        /// Shows the peptides table when a protein arrives and the protein table is not indented,
        /// empties Data, switches Search if the protein belongs to another search, moves the
        /// PropertyChanged subscription to the new protein and copies its matches into Data. A null
        /// clears the protein and its title. Either way the finally block queues a best-fit while
        /// refreshColumnWidths_ is set.
        /// </summary>
        public QuantitationProtein Protein
        {
            get
            {

                return (this.protein_);
            }
            set
            {
                try
                {
                    if (!(PurifierGUISettings.PurifierApplication.ProteinQuantitationTable.IsIndented) && (value != null))
                    {
                        PurifierGUISettings.PurifierApplication.SetPeptidesQuantitationTableVisibility(true);
                    }

                    // Need to do this in the case, when we have null passed to us - an all comps protein and we have no data
                    // we have to refresh the columns, missing this is obvious
                    if (this.Data == null || this.Data.Count == 0)
                    {
                        this.refreshColumnWidths_ = true;
                    }

                    this.Data.Clear();
                    // Switching Search here rebuilds the columns and re-enters this setter with
                    // null, which empties Data and queues its own best-fit; the flag is then
                    // raised again so the new protein's rows are fitted too.
                    if ((value != null) && (value.SearchResult != this.Search))
                    {
                        this.Search = value.SearchResult;
                        this.refreshColumnWidths_ = true;
                    }

                    if (value != null)
                    {
                        // Only one protein is observed at a time: the old one is unhooked before
                        // the new one is hooked.
                        if (this.protein_ != null)
                        {
                            this.protein_.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.protein_PropertyChanged);
                        }
                        
                        // Prevent multiple event registrations in .NET
                        value.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.protein_PropertyChanged);
                        value.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.protein_PropertyChanged);
                                                
                        // Cleanup this here....
                        PurifierGUISettings.PurifierApplication.QuantitationPeptidesHeader = string.Format(resources.Purifier.IDS_MATCHESTABLE_TITLE, " [" + value.Accession + "]");
                        this.protein_ = value;
                        using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                        {
                            using (new WaitCursor())
                            {
                                // Matches are added one at a time to the existing collection, so
                                // the same Data instance stays in place while its rows change;
                                // both wait helpers stay up for the whole fill.
                                foreach (IQuantitationPeptideMatch match in value.QuantitationPeptides)
                                {
                                    this.Data.Add(match);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Ok new, so reset the titles :-(
                        if (this.protein_ != null)
                        {
                            this.protein_.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.protein_PropertyChanged);
                        }
                        this.protein_ = null;
                        PurifierGUISettings.PurifierApplication.QuantitationPeptidesHeader = string.Format(resources.Purifier.IDS_MATCHESTABLE_TITLE, ""); 
                    }
                }
                catch (Exception e)
                {
                    PurifierApiInternalException ex = e.ToPurifierException();
                    PurifierGUISettings.PurifierApplication.ReportException(ex, ms_loggingmonitor.Source_e.log_source_api);
                    MsParserExtensionMethods.LogException(PurifierGUISettings.PurifierApplication.LoggingMonitor, e, ms_loggingmonitor.Source_e.log_source_api, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
                finally
                {
                    // The best-fit is queued on the UI thread and the flag is lowered right after
                    // queuing, not after the fit runs. The fit is wrapped by two refresh requests,
                    // and any exception inside it is swallowed and never reaches the caller.
                    if (this.refreshColumnWidths_)
                    {
                        Action a = new Action(() =>
                        {
                            try
                            {
                                this.QuantMatchesGrid.RequestRefresh();
                                using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                                {
                                    (this.QuantMatchesGrid.View as TableView).BestFitColumns();
                                }
                                this.QuantMatchesGrid.RequestRefresh();
                            }
                            catch (IndexOutOfRangeException)
                            { }
                            catch (Exception)
                            {}
                        });

                        PurifierGUISettings.PurifierApplication.InvokeOnUIThread(a);

                        this.refreshColumnWidths_ = false;
                    }
                }
            }
        }

        /// <summary>
        /// Setting a different reference stores it, finds the matching peptide by Query and Rank in
        /// the search's PeptidesManager, selects the first source of its peak list's project when
        /// that source is loaded and not already selected, and gives the found peptide to the
        /// project document. Null clears the document's peptide.
        /// </summary>
        public IPurifierPeptide SelectedMascotPeptide
        {
            get
            {
                return (this.mascotPeptide_);

            }
            set
            {
                try
                {
                    using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                    {
                        if (this.mascotPeptide_ != value)
                        {
                            // The field is updated before the lookup, so a failed lookup still
                            // keeps the new value while the document's selection stays as it was.
                            this.mascotPeptide_ = value;
                            if (this.mascotPeptide_ != null)
                            {
                                IPurifierPeptide foundPeptide = null;
                                if (this.Search.PeptidesManager.GetPurifierPeptide(this.mascotPeptide_.Query, this.mascotPeptide_.Rank, out foundPeptide))
                                {
                                    if (foundPeptide.PeakListId.HasValue)
                                    {
                                        PeakList l = this.Search.GetPeakListForQuery(foundPeptide.Query);
                                        if (l != null)
                                        {
                                            IEnumerable<ISource> sources = l.PeakLists.Project.Sources;
                                            if (sources != null)
                                            {
                                                // Only the first source of the project is
                                                // considered; an empty sequence makes First throw,
                                                // which lands in the catch below.
                                                ISource selectedSource = sources.First();
                                                if (selectedSource.IsLoaded)
                                                {
                                                    if (PurifierGUISettings.PurifierApplication.ExplorerTreesManager.SelectedSource != selectedSource)
                                                    {
                                                        PurifierGUISettings.PurifierApplication.ExplorerTreesManager.SelectedSource = selectedSource;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Check the current peptide selection & only change this is we have a new one
                                    // Needed to support ambiguios peptides
                                    GUIProjectDocument d = PurifierGUISettings.PurifierApplication.GetProjectDocument(this.Search.ProjectManager);
                                    if (d != null)
                                    {
                                        // The document receives the peptide returned by the
                                        // lookup, which may be a different object from the value
                                        // passed in.
                                        d.SelectedPeptide = (foundPeptide);
                                    }
                                }
                            }
                            else
                            {
                                if (this.Search != null)
                                {
                                    GUIProjectDocument doc = PurifierGUISettings.PurifierApplication.GetProjectDocument(Search.ProjectManager);
                                    if (doc != null)
                                    {
                                        doc.SelectedPeptide = null;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    PurifierGUISettings.PurifierApplication.ReportException(e.ToPurifierException(), ms_loggingmonitor.Source_e.log_source_api);
                    MsParserExtensionMethods.LogException(PurifierGUISettings.PurifierApplication.LoggingMonitor, e, ms_loggingmonitor.Source_e.log_source_api, PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
            }
        }

        /// <summary>
        /// A plain field with no side effects: setting it neither selects a grid row nor raises any
        /// event, unlike SelectedMascotPeptide.
        /// </summary>
        public IQuantitationPeptideMatch SelectedQuantMatch
        {
            get
            {
                return (this.quantMatch_);
            }
            set
            {
                this.quantMatch_ = value;
            }
        }

    }
}
