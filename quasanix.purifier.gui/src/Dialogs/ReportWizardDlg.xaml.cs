/*
 * Builds a report wizard from a ReportScript and handles navigation through it. The pages are a
 * welcome page, one page per report input page, optional ratio-grouping pages and a completion
 * page. When ratios are grouped by report input, group-count and group-names input pages are added
 * to the script, and a radio-button grid page lets the user assign ratios to groups. The Next and
 * Back handlers validate the current panel, step over input pages flagged IsSkip, and refresh the
 * parameters of the page being entered. Just before the completion page, Next writes
 * RatioSampleInfo into the report. Finish and Cancel only set DialogResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Results;
using static quasanix.purifier_api.Results.ReportingMethods;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;

    using DevExpress.Xpf.Controls;

    /// <summary>
    /// Interaction logic for ReportWizardDlg.xaml
    /// </summary>
    public partial class ReportWizardDlg : Window
    {
        /// <summary>
        /// Project managers passed to the constructor. The ratio chooser takes ratio names from
        /// their loaded searches, and the ByData branch takes ratio definitions from them. The code
        /// allows this to be null.
        /// </summary>
        private IProjectManager[] projectManagers_;
        /// <summary>
        /// Grid with ratio names as rows and group names as columns. It is created only when
        /// GroupRatios is ByReportInput and stays null otherwise, which the completion-page branch
        /// of wizard_Next tests for.
        /// </summary>
        private RadioButtonGrid ratioGroups_;

        /// <summary>Display a report wizard</summary>
        /// <param name="script">The report XML document</param>
        /// <param name="projectManagers">The project managers</param>
        public ReportWizardDlg(ReportScript script, params IProjectManager[] projectManagers)
        {
            // Must run before msInitialise, which adds pages to wizard_, a control that
            // InitializeComponent creates.
            InitializeComponent();

            Report          = script;
            projectManagers_ = projectManagers;

            // Relies on Report and projectManagers_ already being set, since page building reads
            // both.
            msInitialise();
        }

        /// <summary>Gets the report XML document</summary>
        public ReportScript Report { get; private set; }

        /// <summary>Build the pages of the wizard
        /// </summary>
        void msInitialise()
        {
            // A script that is not a wizard gets no pages at all, not even the welcome and
            // completion pages.
            if (!Report.IsWizard)
                return;
            // Configuration values are substituted from the active project document's loaded
            // search, not from the project managers passed in.
            if(Report.HasConfiguration)
                Report.Configuration.SubstituteConfigurationValues(new Search[] { PurifierGUISettings.PurifierApplication.ActiveProjectDocument.LoadedSearch });
            Title = string.Format(Purifier.IDH_RUN_REPORT, Report.Title);

            // Welcome Page
            var welcomePage = new WelcomeWizardPage() {Title = Purifier.TXT_WELCOME,Content = new TextBlock() {Text = Report.Wizard.WizardWelcomeText, TextWrapping = System.Windows.TextWrapping.WrapWithOverflow, Margin = new Thickness(5.0, 5.0, 5.0, 5.0)}};
            // The welcome page sits at index 0, the index where wizard_Back stops walking
            // backwards past skipped pages.
            wizard_.Items.Add(welcomePage);


            // Held so the loop below can recognise the two generated pages by reference and attach
            // their validators. They stay null when grouping is not ByReportInput, so neither
            // comparison in the loop can match then.
            ReportInputsPage ratioGroupCountPage = null;
            ReportInputParameter numberOfGroups = null;
            ReportInputsPage ratioGroupNamePage = null;
            if (Report.Wizard.GroupRatios == ReportingMethods.RatioAnalysisGrouping_e.ByReportInput)
            {
                ratioGroupCountPage = new ReportInputsPage(Report) {
                    HelpText = Purifier.IDS_SPECIFY_GROUP_NUMBERS, 
                    Title = string.Format(Purifier.IDH_RATIO_GROUPING, 1) 
                };
                // Required integer parameter holding the number of groups, defaulting to "2". The
                // repeat below refers to it by its name RatioGroupCount.
                numberOfGroups = new ReportInputParameter()
                                 {
                                     Name = "RatioGroupCount",
                                     Type = ReportInputParameter.ParameterTypes_e.Int,
                                     Label = Purifier.IDH_NUMBER_OF_GROUPS,
                                     Value = "2",
                                     IsRequired = true, };
                ratioGroupCountPage.AddParameter(numberOfGroups);
                // Added to the script's wizard pages so the foreach below turns it into a wizard
                // page like any page defined by the script.
                Report.Wizard.AddReportInputsPage(ratioGroupCountPage);


                ratioGroupNamePage = new ReportInputsPage(Report) {
                    Title = string.Format(Purifier.IDH_RATIO_GROUPING, 2),
                    HelpText = Purifier.IDH_SPECIFY_GROUP_NAMES
                };
                // The repeat count string refers to the RatioGroupCount parameter, tying the
                // number of GroupName entries to the count entered on the previous page.
                ReportRepeat repeat = new ReportRepeat(Report)
                {
                    Name = "GroupNames",
                    RepeatCountValueString = "${RatioGroupCount}"
                };
                // Each repeated entry is an optional string named GroupName. Both the name
                // validator and wizard_Next find the entries by that name, so renaming it breaks
                // both.
                repeat.RepeatXMLParameters.Add(new ReportInputParameter()
                                               {
                                        Name = "GroupName",
                                        Type = ReportInputParameter.ParameterTypes_e.String,
                                        Label = Purifier.IDH_GROUP_IDX_TITLE,
                                        IsRequired = false,
                                    });
                ratioGroupNamePage.AddRepeat(repeat);


                Report.Wizard.AddReportInputsPage(ratioGroupNamePage);
            }
            // now create for all other general pages
            foreach (ReportInputsPage reportInputsPage in Report.Wizard)
            {
                reportInputsPage.SetPageAutoGenerateOptions(new Search[] { PurifierGUISettings.PurifierApplication.ActiveProjectDocument.LoadedSearch });
                WizardPage reportWizard = reportInputsPage.ToWizardPage();
                wizard_.Items.Add(reportWizard);
                // Reference comparison against the generated pages; pages defined by the script
                // get no extra validator.
                if (reportInputsPage == ratioGroupCountPage)
                {
                    (reportWizard.Content as ReportInputsPagePanel).Validation += p => {
                        // The count is converted with a fallback of 0, so any value that is zero
                        // or negative is rejected with a message naming the field.
                        if (numberOfGroups.Value.ToInt(0) <= 0) {
                            GUIUtils.DisplayMessage(string.Format(Purifier.IDS_ENTER_POSITIVE_INT, numberOfGroups.Label), true);
                            return false;
                        }
                        return true;
                    };
                }
                else if (reportInputsPage == ratioGroupNamePage)
                {
                    (reportWizard.Content as ReportInputsPagePanel).Validation += p => {
                        // Collects every GroupName parameter anywhere in the wizard, in
                        // depth-first order, which is the order used to number the default names.
                        IEnumerable<ReportInputParameter> groupNames = Report.Wizard.AsDepthFirst().Where(pram => pram.Name == "GroupName");
                        if (groupNames != null)
                        {
                            // Blank entries take the default label for their 1-based position.
                            // Duplicates collapse in the set, so a smaller set means a repeated
                            // name. For example, "A", "", "A" gives {"A", default label 2}: a
                            // count of 2 against 3 entries, so the page is rejected.
                            HashSet<string> groups = new HashSet<string>();
                            int i = 0;
                            foreach (ReportInputParameter repeatEntry in groupNames)
                            {
                                i++;
                                if(repeatEntry.Value.IsNullOrWhiteSpace())
                                    groups.Add(string.Format(Purifier.IDH_GROUP, i));
                                else
                                    groups.Add(repeatEntry.Value);
                            }
                            // The query is enumerated a second time here to get the number of
                            // entries for the comparison.
                            if (groups.Count != groupNames.Count())
                            {
                                GUIUtils.DisplayWarningMessage(
                                    Purifier.IDS_ENTER_UNIQUE_GROUP_TITLE, true);
                                return false;
                            }
                        }
                        return true;
                    };
                }
            }

            // The ratio chooser page is appended after all input pages and directly before the
            // completion page. wizard_Next relies on it sitting at Items.Count - 2.
            if (Report.Wizard.GroupRatios == ReportingMethods.RatioAnalysisGrouping_e.ByReportInput)
            {
                // add in the ratio chooser page
                List<Search> searches = new List<Search>();
                // Only project managers with a loaded search contribute.
                if (projectManagers_ != null)
                {
                    foreach (var projectManager in projectManagers_)
                    {
                        if (projectManager.LoadedSearch != null)
                           searches.Add(projectManager.LoadedSearch);
                    }
                }
                var ratioNames = new List<string>();
                var groupNames = new List<string>();
                // Searches without quantitation results add no ratio names, so the grid can end up
                // with no rows.
                foreach (var anSearch in searches) {
                    // not all data has quantitation results
                    if (anSearch.QuantitationResults != null) {
                        anSearch.QuantitationResults.GetRatioNames();
                        ratioNames.AddRange(anSearch.QuantitationResults.GetRatioNames());
                    }
                }
                
                // Columns start empty. wizard_Next fills ColumnNames from the GroupName entries
                // each time the chooser page is entered.
                ratioGroups_ = new RadioButtonGrid(ratioNames.ToArray(), groupNames.ToArray());
                ratioGroups_.HorizontalContentAlignment = HorizontalAlignment.Center;
                ratioGroups_.VerticalContentAlignment = VerticalAlignment.Center;
                ratioGroups_.HorizontalAlignment = HorizontalAlignment.Stretch;
                ratioGroups_.VerticalAlignment = VerticalAlignment.Center;
                ratioGroups_.Grouping = RadioButtonGrid.GroupingType_e.Row;
                ratioGroups_.BorderThickness = new Thickness( 10);
                var scrollViewer = new ScrollViewer();
                scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                var stackPanel = new StackPanel();
                stackPanel.Orientation = Orientation.Vertical;


                stackPanel.Children.Add(new Label()
                                        {
                                            Content = Purifier.IDS_ASSIGN_RATIOS_TO_GROUPS, 
                                            Margin = new Thickness(5)
                                        });
                stackPanel.Children.Add(ratioGroups_);
                scrollViewer.Content = stackPanel;
                // Third ratio-grouping step, following the count page (1) and the names page (2).
                wizard_.Items.Add(new WizardPage() { Title = string.Format(Purifier.IDH_RATIO_GROUPING, 3), Content = scrollViewer });
            }

            // Always the last page. wizard_Next recognises it by type to compute the ratio sample
            // information.
            WizardPage completionPage = new CompletionWizardPage() { Title = Purifier.TXT_COMPLETED, Content = new TextBlock {Text = Report.Wizard.WizardFinishedText, TextWrapping = System.Windows.TextWrapping.WrapWithOverflow, Margin = new Thickness(5.0, 5.0, 5.0, 5.0)}};
            wizard_.Items.Add(completionPage);
        }

        /// <summary>
        /// Finishing closes the dialog with a true result; the report's inputs and RatioSampleInfo
        /// were set earlier on the way through.
        /// </summary>
        void wizard_Finish(object sender, CancelEventArgs e) {
            DialogResult = true;
        }

        /// <summary>
        /// Cancelling closes the dialog with a false result.
        /// </summary>
        void wizard_Cancel(object sender, CancelEventArgs e) {
            DialogResult = false;
        }

        /// <summary>
        /// Runs before the wizard moves forward. Setting e.Cancel keeps the user on the current
        /// page.
        /// </summary>
        void wizard_Next(object sender, CancelEventArgs e) {

            // run checks before proceeding
            if (wizard_.SelectedItemContent != null && wizard_.SelectedItemContent is ReportInputsPagePanel) {
                // An invalid input panel cancels the move, and the rest of the handler is skipped
                // because it runs only when not cancelled.
                if (!(wizard_.SelectedItemContent as ReportInputsPagePanel).IsValid)
                    e.Cancel = true;
            }
            
            if (!e.Cancel)
            {
                // Index of the page after the current one, later moved forward past skipped pages.
                var newPage = wizard_.SelectedIndex + 1;
                if (newPage < wizard_.Items.Count)
                {
                    // move past pages marked as skip
                    bool finishedPage = false;
                    // Walks forward over input panels whose page has IsSkip set, stopping at the
                    // first non-skipped page, any page that is not an input panel, or the end.
                    // Example: from page 1 with pages 2 and 3 skipped, newPage ends at 4.
                    while (!finishedPage)
                    {
                        object o = (wizard_.Items[newPage] as WizardPage).Content;
                        if (o is ReportInputsPagePanel)
                        {
                            if ((o as ReportInputsPagePanel).Page.IsSkip)
                            {
                                newPage++;
                                if (newPage >= wizard_.Items.Count)
                                    finishedPage = true;
                            }
                            else
                                finishedPage = true;
                        }
                        else
                            finishedPage = true;
                    }

                    // Places the selection just before the target, so the wizard's own forward
                    // step, which is not cancelled, lands on it. In the example above,
                    // SelectedIndex becomes 3.
                    if (newPage > wizard_.SelectedIndex + 1)
                        wizard_.SelectedIndex = newPage - 1;
                }

                // Prepares the target page according to its kind before it is shown.
                if (newPage < wizard_.Items.Count)
                {
                    if ((wizard_.Items[newPage] as WizardPage).Content is ReportInputsPagePanel)
                    {
                        ReportInputsPagePanel reportInputsPagePanel =
                            (wizard_.Items[newPage] as WizardPage).Content as ReportInputsPagePanel;
                        bool refreshed = false;
                        // Each parameter refreshes itself against the page's script. The panel is
                        // redrawn once if any parameter reports a change.
                        foreach (IWizardPageChoice reportInputParameter in reportInputsPagePanel.Page.PageParameters)
                        {
                            if (reportInputParameter.RefreshParameters(reportInputsPagePanel.Page.Script))
                                refreshed = true;
                        }

                        if (refreshed)
                            reportInputsPagePanel.RefreshPanel();
                    }
                    else if (newPage == wizard_.Items.Count - 2 && Report.IsWizard && Report.Wizard.GroupRatios == ReportingMethods.RatioAnalysisGrouping_e.ByReportInput)
                    {
                        // set the ratio chooser page
                        var groups = new List<string>();

                        // determine the number of group names or use default names
                        IEnumerable<ReportInputParameter> searchGroupNames = Report.Wizard.AsDepthFirst().Where(p => p.Name == "GroupName");
                        // Builds the column names in the same depth-first order as the validator,
                        // with blank entries named from the literal pattern "Group {0}".
                        if (searchGroupNames != null)
                        {
                            int i = 0;
                            foreach (ReportInputParameter repeatEntry in searchGroupNames)
                            {
                                i++;
                                if (repeatEntry.Value.IsNullOrWhiteSpace())
                                    groups.Add(string.Format("Group {0}", i));
                                else
                                    groups.Add(repeatEntry.Value);
                            }
                        }

                        // Reassigned on every entry to the chooser page, so edits made to group
                        // names after going back are picked up.
                        ratioGroups_.ColumnNames = groups.ToArray();
                    }
                    // set the ratio sample information from the report wizard to join experimental groups to data
                    else if (wizard_.Items[newPage] is CompletionWizardPage && ratioGroups_ != null)
                    {
                        // Reads the grid back using 1-based row and column indices, while RowNames
                        // and ColumnNames are indexed from 0.
                        List<RatioSampleInfo> info = new List<RatioSampleInfo>();
                        Dictionary<string, int> groupReplicates = new Dictionary<string, int>();
                        for (int row = 1; row <= ratioGroups_.Rows; row++)
                        {
                            for (int col = 1; col <= ratioGroups_.Columns; col++)
                            {
                                if (ratioGroups_.IsSelected(row, col) == true)
                                {
                                    // Counts replicates per group in row order. If group "A" is
                                    // selected in rows 1 and 3, those ratios get replicate labels
                                    // "1" and "2".
                                    int groupTotal = 1;
                                    if (groupReplicates.ContainsKey(ratioGroups_.ColumnNames[col - 1]))
                                        groupTotal = groupReplicates[ratioGroups_.ColumnNames[col - 1]] + 1;
                                    groupReplicates[ratioGroups_.ColumnNames[col - 1]] = groupTotal;

                                    string colName = groupTotal.ToString();
                                    // A group whose name equals its replicate number gets " R"
                                    // appended. For example, group "1" with its first ratio gets
                                    // "1 R".
                                    if (colName == ratioGroups_.ColumnNames[col - 1])
                                        colName += " R";
                                    info.Add(new RatioSampleInfo(ratioGroups_.RowNames[row - 1], ratioGroups_.ColumnNames[col - 1], colName, ratioGroups_.RowNames[row - 1]));
                                }
                            }
                        }

                        // Every group must hold at least MinRatiosPerGroup entries, counted by
                        // matching SampleName to the column name. The first group short of that
                        // shows a warning and cancels the move, and RatioSampleInfo is left
                        // unchanged.
                        for (int col = 1; col <= ratioGroups_.Columns; col++)
                        {
                            if (info.Where(sample => sample.SampleName == ratioGroups_.ColumnNames[col - 1]).Count() < Report.Wizard.MinRatiosPerGroup)
                            {
                                // Format arguments are the minimum, a plural "s" when the minimum
                                // is above 1, and the group name.
                                GUIUtils.DisplayWarningMessage(string.Format(Purifier.IDS_ASSIGN_RATIO_TO_GROUP, Report.Wizard.MinRatiosPerGroup, Report.Wizard.MinRatiosPerGroup > 1 ? "s" : string.Empty, ratioGroups_.ColumnNames[col - 1]), true);
                                e.Cancel = true;
                                return;
                            }
                        }
                        // Reached only when every group meets the minimum.
                        Report.RatioSampleInfo = info.ToArray();
                    } else 
                        if (wizard_.Items[newPage] is CompletionWizardPage && Report.IsWizard && Report.Wizard.GroupRatios == ReportingMethods.RatioAnalysisGrouping_e.ByData)
                        {
                            // set the ratio sample information from the raw data itself
                            List<RatioSampleInfo> info = new List<RatioSampleInfo>();
                            // In ByData mode each ratio definition of each loaded search with
                            // quantitation results gives one entry, with no user assignment
                            // involved.
                            if (projectManagers_ != null)
                            {
                                foreach (var anSearch in projectManagers_)
                                {
                                    if (anSearch.LoadedSearch != null)
                                    {
                                        if (anSearch.LoadedSearch.QuantitationResults != null)
                                        {
                                            foreach (ms_quant_ratio ratio in anSearch.LoadedSearch
                                                         .QuantitationResults.GetRatioDefinitions())
                                            {
                                                StringBuilder numerator = new StringBuilder();
                                                StringBuilder denominator = new StringBuilder();
                                                for (int num = 0; num < ratio.getNumberOfNumerators(); num++)
                                                {
                                                    if (numerator.Length > 0)
                                                        numerator.Append("+");
                                                    numerator.Append(ratio.getNumeratorByNumber(num).getName());
                                                }

                                                for (int num = 0; num < ratio.getNumberOfDenominators(); num++)
                                                {
                                                    if (denominator.Length > 0)
                                                        denominator.Append("+");
                                                    denominator.Append(ratio.getDenominatorByNumber(num).getName());
                                                }

                                                // The project manager's title and the search title
                                                // are each wrapped in single quotes.
                                                info.Add(new RatioSampleInfo(ratio.getName(), $"'{anSearch.Title}'",
                                                    $"'{anSearch.LoadedSearch.Title}'", ratio.getName()));
                                            }
                                        }
                                    }
                                }
                            }
                            // Replaces RatioSampleInfo even when no definitions were found, in
                            // which case it becomes an empty array.
                            Report.RatioSampleInfo = info.ToArray();
                        }
                    
                }

            }
        }

        /// <summary>
        /// Runs before the wizard moves back and steps over skipped input pages in the same way
        /// Next does, but in reverse.
        /// </summary>
        void wizard_Back(object sender, CancelEventArgs e)
        {
            // Index of the page before the current one.
            var newPage = wizard_.SelectedIndex - 1;
            PurifierApiEnvironment.LoggingMonitor.LogMessage("nextPage=" + newPage, ms_loggingmonitor.Source_e.application, ms_loggingmonitor.Level_e.medium);
            // Walks backwards past input panels marked IsSkip, stopping at a non-skipped page, a
            // page that is not an input panel, or index 0, the welcome page.
            if (newPage > 0)
            {
                // move past pages marked as skip
                bool finishedPage = false;
                while (!finishedPage)
                {
                    object o = (wizard_.Items[newPage] as WizardPage).Content;
                    if (o is ReportInputsPagePanel)
                    {
                        if ((o as ReportInputsPagePanel).Page.IsSkip)
                        {
                            newPage--;
                            if (newPage == 0)
                                finishedPage = true;
                        }
                        else
                            finishedPage = true;
                    }
                    else
                        finishedPage = true;
                }
                PurifierApiEnvironment.LoggingMonitor.LogMessage("nextPage=" + newPage + ", wizard_SelectedIndex-1=" + (wizard_.SelectedIndex - 1), ms_loggingmonitor.Source_e.application, ms_loggingmonitor.Level_e.medium);
                // The loop only ever lowers newPage, so this condition holds whenever it is
                // reached. The handler then selects the target itself and cancels the wizard's own
                // back step.
                if (newPage <= wizard_.SelectedIndex - 1)
                {
                    wizard_.SelectedItem = wizard_.Items[newPage];
                    e.Cancel = true;
                }
            }
            else
            {
                // When the target index is not above 0, the handler likewise selects it directly
                // and cancels the default step.
                wizard_.SelectedItem = wizard_.Items[newPage];
                e.Cancel = true;
            }
        }
    }
}
