/*
 * Builds a read-only dialog that lists the element, residue, modification, enzyme and
 * fragmentation-rule settings held in the project document's config files, each in its own table.
 * The constructor first calls msInitialise, which fills five PurifierDataTableDataSource objects
 * row by row from those files. It then loads the XAML and binds each table control to its source,
 * adding row-loading handlers, a filter for hidden modifications and selection triggers on the
 * cells. Alternate shading of the enzyme table is carried in a collapsed "show_bg_colour" column
 * that ValueToBrushConverter reads for each cell. IsShowHiddenModifications and the modification
 * filter share one flag, and changing the flag refreshes the view so the filter runs again.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using quasanix.purifier.gui.Lib;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    public partial class AnalysisInfoDlg : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Series indices walked by the fragmentation table. Rows start at SERIES_FIRST. Indices
        /// below SERIES_FIRST_ION get charge-state labels from resources instead of enum names, and
        /// the two Y indices get their own resource strings.
        /// </summary>
        private const int SERIES_FIRST = 1;
        private const int SERIES_FIRST_ION = 4;
        private const int SERIES_Y_MUST_BE_SIGNIFICANT = 19;
        private const int SERIES_Y_MUST_BE_HIGHEST = 20;

        /// <summary>
        /// Set once in the constructor. It supplies every config file, the number-formatting
        /// preferences and the server host used in the title.
        /// </summary>
        GUIProjectDocument document_;
        /// <summary>
        /// Starts false, so modifications marked hidden are filtered out until the user turns them
        /// on.
        /// </summary>
        bool showHiddenModifications_ = false;

        public AnalysisInfoDlg(GUIProjectDocument document)
        {
            // document_ must be set before msInitialise reads the config files through it.
            // msInitialise must also run before the DataSource assignments below, because they
            // read the properties it fills.
            document_ = document;
            msInitialise();
            InitializeComponent();

            // Each table's LoadingRow handler is attached before its data source is assigned.
            elementsTable_.Table.LoadingRow += elementsTable_.DataGrid_LoadingRow;
            elementsTable_.DataSource = ElementsData;
            residuesTable_.Table.LoadingRow += residuesTable_.DataGrid_LoadingRow;
            residuesTable_.DataSource = ResiduesData;
            modificationsTable_.Table.LoadingRow += modificationsTable_.DataGrid_LoadingRow;
            modificationsTable_.DataSource = ModificationsData;
            // Rows with a non-blank Hidden cell are left out unless IsShowHiddenModifications is
            // true; see filterHiddenModifications.
            modificationsTable_.Source.Filter = filterHiddenModifications;
            enzymesTable_.Table.LoadingRow += enzymesTable_.DataGrid_LoadingRow;
            enzymesTable_.DataSource = EnzymesData;
            // The binding passes the cell itself to the converter through RelativeSource.Self, so
            // one binding serves both the background and the border setters.
            var valueConverter = new ValueToBrushConverter();
            valueConverter.ParentGrid = enzymesTable_.Table;
            var bindingToBrush = new Binding() { RelativeSource = RelativeSource.Self, Converter = valueConverter };
            var showNormalBackground = new Setter(DataGridCell.BackgroundProperty, bindingToBrush);
            var showNormalBorder = new Setter(DataGridCell.BorderBrushProperty, bindingToBrush);
            // Selected cells turn DodgerBlue. Unselected cells go back through the converter,
            // which returns light grey for shaded enzyme groups and otherwise the cell's current
            // background.
            var enzymeSelectedTrigger = new Trigger() { Property = DataGridCell.IsSelectedProperty, Value = true };
            enzymeSelectedTrigger.Setters.Add(new Setter(DataGridCell.BackgroundProperty, Brushes.DodgerBlue));
            var enzymeNotSelectedTrigger = new Trigger() { Property = DataGridCell.IsSelectedProperty, Value = false };
            enzymeNotSelectedTrigger.Setters.Add(showNormalBackground); // Necessary for cell geometry change when focus changes; keeps correct background colour and geometry
            enzymeNotSelectedTrigger.Setters.Add(showNormalBorder); // Necessary for cell geometry change when focus changes; keeps correct border and geometry
            // Each enzyme column is cast to DataGridTextColumn and given the same two trigger
            // objects. The "show_bg_colour" column holds only the shading flag, so it is collapsed
            // out of view.
            foreach (var col in enzymesTable_.Table.Columns)
            {
                (col as DataGridTextColumn).CellStyle.Triggers.Add(enzymeSelectedTrigger);
                (col as DataGridTextColumn).CellStyle.Triggers.Add(enzymeNotSelectedTrigger);
                if (col.Header.ToString() == "show_bg_colour")
                {
                    col.Visibility = Visibility.Collapsed;
                }
            }

            // This table uses the dialog's own row handler rather than the control's. That handler
            // labels the first three rows with charge-state text when row headers are shown.
            fragmentationTable_.DataSource = InstrumentsData;
            fragmentationTable_.Table.LoadingRow += instrumentsTable_LoadingRow;

            // Column 0 holds the rule names and is styled like a row header: light grey when
            // unselected and DodgerBlue when selected.
            var rowHeaderTriggerNotSelected = new Trigger() { Property = DataGridCell.IsSelectedProperty, Value = false };
            rowHeaderTriggerNotSelected.Setters.Add(new Setter(DataGridCell.BackgroundProperty, Brushes.LightGray));
            rowHeaderTriggerNotSelected.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, Brushes.LightGray)); // Necessary for cell geometry change when focus changes; keeps row header area same colour and size
            var rowHeaderTriggerSelected = new Trigger() { Property = DataGridCell.IsSelectedProperty, Value = true };
            rowHeaderTriggerSelected.Setters.Add(new Setter(DataGridCell.BackgroundProperty, Brushes.DodgerBlue));

            fragmentationTable_.Table.Columns[0].CellStyle.Triggers.Add(rowHeaderTriggerNotSelected);
            fragmentationTable_.Table.Columns[0].CellStyle.Triggers.Add(rowHeaderTriggerSelected);

            // Every column except the rule-name column centres its text, so each "X" sits in the
            // middle of its instrument column.
            var stylex = new Style(typeof(TextBlock));
            stylex.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Center));
            for (int i = 0; i < fragmentationTable_.Table.Columns.Count; i++)
            {
                if (i != 0)
                {
                    (fragmentationTable_.Table.Columns[i] as DataGridTextColumn).ElementStyle = stylex;
                }
            }

            quantMethodsTree_.Document = this.Document;
        }

#region Private Methods

        /// <summary>
        /// Each table is created with its column headers, then filled with StartNewRow followed by
        /// AddRowValue calls keyed by header. A cell that gets no AddRowValue call in a row is not
        /// set here, so optional values such as composition or index simply stay unset.
        /// </summary>
        private void msInitialise()
        {
            ElementsData = new Tables.PurifierDataTableDataSource(document_, new string[] { resources.Purifier.IDH_ELEMENT, resources.Purifier.IDH_MONOISOTOPIC, resources.Purifier.IDH_AVERAGE });
            // hasUmod picks the source for elements and residues. With a unimod file both lists
            // come from it; otherwise they come from the masses file. It also decides whether
            // modification compositions are looked up at all.
            bool hasUmod = document_.ProjectManager.MascotConfigFiles.UmodFile != null;
            quasanix.purifier_api.Sequence.PurifierElements elements = new quasanix.purifier_api.Sequence.PurifierElements();
            if (hasUmod)
            {
                elements.InitFrom(document_.ProjectManager.MascotConfigFiles.UmodFile);
            }
            else
            {
                elements.InitFrom(document_.ProjectManager.MascotConfigFiles.Masses);
            }
            foreach (quasanix.purifier_api.Sequence.PurifierElement element in elements)
            {
                ElementsData.StartNewRow();
                // The title is added in brackets only when it is not blank. For example, full name
                // "Carbon" with title "C" shows as "Carbon (C)".
                if (element.Title.IsNullOrWhiteSpace())
                {
                    ElementsData.AddRowValue(resources.Purifier.IDH_ELEMENT, element.FullName);
                }
                else
                {
                    ElementsData.AddRowValue(resources.Purifier.IDH_ELEMENT, string.Format("{0} ({1})", element.FullName, element.Title));
                }

                ElementsData.AddRowValue(resources.Purifier.IDH_MONOISOTOPIC, element.MonoIsotopicMass.ToString());
                ElementsData.AddRowValue(resources.Purifier.IDH_AVERAGE, element.AverageMass.ToString());
            }

            quasanix.purifier_api.Sequence.PurifierResidues residues = new quasanix.purifier_api.Sequence.PurifierResidues();
            if (hasUmod)
            {
                residues.InitFrom(document_.ProjectManager.MascotConfigFiles.UmodFile);
            }
            else
            {
                residues.InitFrom(document_.ProjectManager.MascotConfigFiles.Masses);
            }
            // The first pass only checks whether any residue has a composition. If none does, the
            // Composition column is never created. The second pass adds a composition only to the
            // residues that have one.
            bool hasComposition = false;
            foreach (quasanix.purifier_api.Sequence.PurifierResidue res in residues)
            {
                if (res.HasComposition)
                {
                    hasComposition = true;
                    break;
                }
            }

            if (hasComposition)
            {
                ResiduesData = new Tables.PurifierDataTableDataSource(document_, new string[] { resources.Purifier.IDH_RESIDUE, resources.Purifier.IDH_FULL_NAME, resources.Purifier.IDH_MONOISOTOPIC, resources.Purifier.IDH_AVERAGE, resources.Purifier.IDH_COMPOSITION });
            }
            else
            {
                ResiduesData = new Tables.PurifierDataTableDataSource(document_, new string[] { resources.Purifier.IDH_RESIDUE, resources.Purifier.IDH_FULL_NAME, resources.Purifier.IDH_MONOISOTOPIC, resources.Purifier.IDH_AVERAGE });
            }
            foreach (quasanix.purifier_api.Sequence.PurifierResidue res in residues)
            {
                ResiduesData.StartNewRow();
                ResiduesData.AddRowValue(resources.Purifier.IDH_RESIDUE, res.Residue);
                ResiduesData.AddRowValue(resources.Purifier.IDH_FULL_NAME, res.Title);
                ResiduesData.AddRowValue(resources.Purifier.IDH_MONOISOTOPIC, res.MassMono.ToString());
                ResiduesData.AddRowValue(resources.Purifier.IDH_AVERAGE, res.MassAvg.ToString());
                if (res.HasComposition)
                {
                    ResiduesData.AddRowValue(resources.Purifier.IDH_COMPOSITION, res.Composition);
                }
            }

            ModificationsData = new Tables.PurifierDataTableDataSource(document_, new string[] { resources.Purifier.IDH_FULL_NAME, resources.Purifier.IDH_COMPOSITION, resources.Purifier.IDH_MONOISOTOPIC, resources.Purifier.IDH_AVERAGE, resources.Purifier.IDH_TYPE_POSITION, resources.Purifier.IDH_HIDDEN, resources.Purifier.IDH_RESIDUES, resources.Purifier.IDH_NEUTRAL_LOSSES });
            var modFile = document_.ProjectManager.MascotConfigFiles.ModFile;
            // Modifications are read by number from 0 to getNumberOfModifications() - 1.
            // Composition comes only from a unimod entry that matches the cleaned title and has a
            // delta; otherwise that cell stays unset.
            for (int i = 0; i < modFile.getNumberOfModifications(); i++)
            {
                var mod = modFile.getModificationByNumber(i);
                ModificationsData.StartNewRow();
                ModificationsData.AddRowValue(resources.Purifier.IDH_FULL_NAME, mod.GetCleanTitle());
                if (hasUmod)
                {
                    var umodMod = document_.ProjectManager.MascotConfigFiles.UmodFile.getModificationByName(mod.GetCleanTitle());
                    if (umodMod != null && umodMod.haveDelta())
                    {
                        var delta = umodMod.getDelta();
                        ModificationsData.AddRowValue(resources.Purifier.IDH_COMPOSITION, delta.getCompositionString());
                    }
                }
                ModificationsData.AddRowValue(resources.Purifier.IDH_MONOISOTOPIC, mod.getDelta(quasanix.msparser.MASS_TYPE.MASS_TYPE_MONO).ToString());
                ModificationsData.AddRowValue(resources.Purifier.IDH_AVERAGE, mod.getDelta(quasanix.msparser.MASS_TYPE.MASS_TYPE_AVE).ToString());
                // The raw type number is cast to MOD_TYPES so that its display text can be shown.
                ModificationsData.AddRowValue(resources.Purifier.IDH_TYPE_POSITION, ((quasanix.msparser.MOD_TYPES)mod.getModificationType()).ToDisplayString());
                // Holds the yes text or an empty string. filterHiddenModifications treats any
                // non-blank value as hidden.
                ModificationsData.AddRowValue(resources.Purifier.IDH_HIDDEN, mod.isHidden() ? resources.Purifier.TXT_YES : string.Empty);
                // Modified residues are joined with no separator. For example, residues S, T and Y
                // give "STY".
                if (mod.getNumberOfModifiedResidues() > 0)
                {
                    StringBuilder resSB = new StringBuilder();
                    for (int j = 0; j < mod.getNumberOfModifiedResidues(); j++)
                    {
                        resSB.Append(mod.getModifiedResidue(j));
                    }
                    ModificationsData.AddRowValue(resources.Purifier.IDH_RESIDUES, resSB.ToString());
                }
                // Neutral losses use monoisotopic masses and are joined with commas. A zero is
                // written with plain ToString, and any other value goes through the table number
                // format. For example, losses 0 and x give "0," followed by x formatted.
                var nvec = mod.getNeutralLoss(quasanix.msparser.MASS_TYPE.MASS_TYPE_MONO);
                StringBuilder nlSB = new StringBuilder();
                foreach (double n in nvec)
                {
                    if (nlSB.Length > 0)
                    {
                        nlSB.Append(",");
                    }
                    nlSB.Append(n == 0 ? n.ToString() : document_.ProjectManager.DistillerData.GeneralPrefs.FormatTableNumber(n));
                }

                ModificationsData.AddRowValue(resources.Purifier.IDH_NEUTRAL_LOSSES, nlSB.ToString());
            }

            // The leading "show_bg_colour" column carries the shading flag that
            // ValueToBrushConverter reads. The constructor collapses it.
            EnzymesData = new Tables.PurifierDataTableDataSource(document_, new string[] { "show_bg_colour",
                resources.Purifier.TXT_NAME, resources.Purifier.IDH_INDEX, resources.Purifier.IDS_NTERM, resources.Purifier.IDS_CTERM, resources.Purifier.IDH_RESTRICT, resources.Purifier.IDH_CLEAVAGE, resources.Purifier.IDH_INDEPENDENT, resources.Purifier.IDH_SEMISPECIFIC });

            // Flipped after each enzyme rather than each cutter, so all cutter rows of one enzyme
            // share one shade. Enzyme 0 is plain, enzyme 1 is shaded, enzyme 2 is plain, and so
            // on. An enzyme with no cutters adds no rows but still flips the flag.
            bool bg_colour = false;
            var enzFile = document_.ProjectManager.MascotConfigFiles.EnzymeFile;

            for (int e = 0; e < enzFile.getNumberOfEnzymes(); e++)
            {
                msparser.ms_enzyme enzyme = enzFile.getEnzymeByNumber(e);

                // One row is added per cutter. Name, independent and semi-specific appear only on
                // the first row. Index is filled only when there is more than one cutter and is
                // numbered from 1, so two cutters give rows "1" and "2".
                for (int cutter = 0; cutter < enzyme.getNumberOfCutters(); cutter++)
                {
                    EnzymesData.StartNewRow();

                    if (cutter == 0)
                    {
                        EnzymesData.AddRowValue(resources.Purifier.TXT_NAME, enzyme.getTitle());
                    }
                    if (enzyme.getNumberOfCutters() > 1)
                    {
                        EnzymesData.AddRowValue(resources.Purifier.IDH_INDEX, (cutter + 1).ToString());
                    }
                    // The N-term and C-term columns each test the cutter type separately against
                    // their own constant.
                    EnzymesData.AddRowValue(resources.Purifier.IDS_NTERM, enzyme.getCutterType(cutter) == msparser.ms_enzyme.cuttertype.NTERM_CUTTER ? resources.Purifier.TXT_YES : resources.Purifier.TXT_NO);
                    EnzymesData.AddRowValue(resources.Purifier.IDS_CTERM, enzyme.getCutterType(cutter) == msparser.ms_enzyme.cuttertype.CTERM_CUTTER ? resources.Purifier.TXT_YES : resources.Purifier.TXT_NO);
                    EnzymesData.AddRowValue(resources.Purifier.IDH_RESTRICT, enzyme.getRestrict(cutter));
                    EnzymesData.AddRowValue(resources.Purifier.IDH_CLEAVAGE, enzyme.getCleave(cutter));
                    if (cutter == 0)
                    {
                        EnzymesData.AddRowValue(resources.Purifier.IDH_INDEPENDENT, enzyme.isIndependent() ? resources.Purifier.TXT_YES : resources.Purifier.TXT_NO);
                        EnzymesData.AddRowValue(resources.Purifier.IDH_SEMISPECIFIC, enzyme.isSemiSpecific() ? resources.Purifier.TXT_YES : resources.Purifier.TXT_NO);
                    }

                    if (bg_colour)
                    {
                        EnzymesData.AddRowValue("show_bg_colour", "T");
                    }
                }
                bg_colour = !bg_colour;
            }

            var fragRules = document_.ProjectManager.MascotConfigFiles.FragRulesFile;

            // Column 0 is the rule name, followed by one column per instrument in instrument
            // order. For example, 3 instruments give 4 columns.
            var dataColumns = new string[fragRules.getNumberOfInstruments() + 1];
            dataColumns[0] = resources.Purifier.IDH_RULE;
            for (int i = 0; i < fragRules.getNumberOfInstruments(); i++)
            {
                dataColumns[i + 1] = fragRules.getInstrumentName(i);
            }

            InstrumentsData = new Tables.PurifierDataTableDataSource(document_, dataColumns);
            // Adds one row per series from SERIES_FIRST to getLastSeries() inclusive. Series 1 to
            // 3 get charge labels, 19 and 20 get their Y-rule strings, and every other series uses
            // its enum display text.
            for (int i = SERIES_FIRST; i <= msparser.ms_fragmentationrules.getLastSeries(); i++)
            {
                InstrumentsData.StartNewRow();
                var series = string.Empty;
                if (i < SERIES_FIRST_ION)
                {
                    switch (i)
                    {
                        case 1:
                            series = resources.Purifier.IDS_SINGLY_CHARGED;
                            break;
                        case 2:
                            series = resources.Purifier.IDS_DOUBLY_CHARGED;
                            break;
                        case 3:
                            series = resources.Purifier.IDS_TRIPLY_CHARGED;
                            break;
                    }
                }
                else
                {
                    if (i == SERIES_Y_MUST_BE_SIGNIFICANT)
                    {
                        series = resources.Purifier.IDS_Y_MUST_BE_SIGNIFICANT;
                    }
                    else if (i == SERIES_Y_MUST_BE_HIGHEST)
                    {
                        series = resources.Purifier.IDS_Y_MUST_BE_HIGHEST;
                    }
                    else
                    {
                        series = ((msparser.ms_fragmentationrules.FRAG_SERIES_TYPE)i).ToDisplayString();
                    }
                }

                InstrumentsData.AddRowValue(resources.Purifier.IDH_RULE, series);
                // The cell key is the instrument title. It must match the name used for that
                // column header in dataColumns, or the "X" will not land in that column.
                for (int f = 0; f < fragRules.getNumberOfInstruments(); f++)
                {
                    msparser.ms_fragmentationrules instrument = fragRules.getInstrumentByNumber(f);
                    if (instrument.isSeriesUsed(i))
                    {
                        InstrumentsData.AddRowValue(instrument.getTitle(), "X");
                    }
                }
            }

            // Tells any bound listeners that the data-source properties have been set.
            raisePropertyChanged("ElementsData");
            raisePropertyChanged("ResiduesData");
            raisePropertyChanged("ModificationData");
            raisePropertyChanged("EnzymesData");
            raisePropertyChanged("InstrumentsData");
        }

        #endregion

#region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        private void raisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

#region Event Handlers

        /// <summary>
        /// Setting DialogResult closes a window that was opened with ShowDialog.
        /// </summary>
        private void okButton__Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Returns false for null. When hidden modifications are shown it accepts every row.
        /// Otherwise it rejects any row whose Hidden cell is non-blank. The cast expects each item
        /// to be a PurifierDataTableRow.
        /// </summary>
        private bool filterHiddenModifications(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (IsShowHiddenModifications)
            {
                return true;
            }

            if (!(obj as Tables.PurifierDataTableRow)[resources.Purifier.IDH_HIDDEN].IsNullOrWhiteSpace())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs only while row headers are shown. GetIndex is zero-based, so adding one maps row 0
        /// to series 1, which matches the rows starting at SERIES_FIRST. Rows from index 4 onward
        /// get no header here.
        /// </summary>
        private void instrumentsTable_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (!fragmentationTable_.IsShowRowHeader)
                return;

            int index = e.Row.GetIndex() + 1;
            if (index < SERIES_FIRST_ION)
            {
                switch (index)
                {
                    case 1:
                        e.Row.Header = resources.Purifier.IDS_SINGLY_CHARGED;
                        break;
                    case 2:
                        e.Row.Header = resources.Purifier.IDS_DOUBLY_CHARGED;
                        break;
                    case 3:
                        e.Row.Header = resources.Purifier.IDS_TRIPLY_CHARGED;
                        break;
                }
            }
        }

#endregion

#region Properties

        /// <summary>
        /// Localised header strings read by the XAML bindings.
        /// </summary>
        public string OkHeader
        {
            get
            {
                return resources.Purifier.TXT_OK;
            }
        }

        public string HelpHeader
        {
            get
            {
                return resources.Purifier.TXT_HELP;
            }
        }

        public string ElementsHeader
        {
            get
            {
                return resources.Purifier.IDH_ELEMENTS;
            }
        }

        public string ResiduesHeader
        {
            get
            {
                return resources.Purifier.IDH_RESIDUES;
            }
        }

        public string ModificationsHeader
        {
            get
            {
                return resources.Purifier.IDH_MODIFICATIONS;
            }
        }

        public string EnzymesHeader
        {
            get
            {
                return resources.Purifier.IDH_ENZYMES;
            }
        }

        public string FragmentationRulesHeader
        {
            get
            {
                return resources.Purifier.IDH_FRAGMENTATION_RULES;
            }
        }

        public string QuantitationMethodsHeader
        {
            get
            {
                return resources.Purifier.IDH_QUANT_METHODS;
            }
        }

        /// <summary>
        /// An unchanged value does nothing. Otherwise the setter raises the change and refreshes
        /// the modifications view, so the filter runs again over every row.
        /// </summary>
        public bool IsShowHiddenModifications
        {
            get
            {
                return showHiddenModifications_;
            }
            set
            {
                if (showHiddenModifications_ != value)
                {
                    showHiddenModifications_ = value;
                    raisePropertyChanged("IsShowHiddenModifications");
                    modificationsTable_.Source.Refresh();
                }
            }
        }

        /// <summary>
        /// Puts the server host into the localised title pattern, or returns an empty string when
        /// there is no document.
        /// </summary>
        public string DlgTitle
        {
            get
            {
                if (Document != null)
                {
                    return string.Format(resources.Purifier.IDH_ANALYSIS_INFO, Document.ProjectManager.MascotServer.Host);
                }

                return string.Empty;
            }
        }

        public GUIProjectDocument Document
        {
            get
            {
                return document_;
            }
        }

        /// <summary>
        /// These five sources are assigned only in msInitialise.
        /// </summary>
        public Tables.PurifierDataTableDataSource ElementsData
        {
            get;
            private set;
        }

        public Tables.PurifierDataTableDataSource ResiduesData
        {
            get;
            private set;
        }

        public Tables.PurifierDataTableDataSource ModificationsData
        {
            get;
            private set;
        }

        public Tables.PurifierDataTableDataSource EnzymesData
        {
            get;
            private set;
        }

        public Tables.PurifierDataTableDataSource InstrumentsData
        {
            get;
            private set;
        }

        #endregion
    }

    /// <summary>
    /// Picks a cell brush. It returns Blue for a selected cell, light grey when the row's
    /// "show_bg_colour" cell is non-blank, and the cell's current background otherwise. ConvertBack
    /// throws, so the binding works in one direction only.
    /// </summary>
    public class ValueToBrushConverter : IValueConverter
    {
        public DataGrid ParentGrid { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DataGridCell cell = (DataGridCell)value;

            if (cell.IsSelected)
            {
                return Brushes.Blue;
            }

            if (!(cell.DataContext as Tables.PurifierDataTableRow)["show_bg_colour"].IsNullOrWhiteSpace())
            {
                return Brushes.LightGray;
            }
            return cell.Background;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
