/*
 * A WPF dialog gathers display format options from a blue panel and, for searches with a
 * quantitation method, from a yellow quantitation panel and a replicate sample-map panel.
 * SetDisplayOptions fills the blue panel. SetQuantitationOptions decides which of the other two
 * panels are shown through visibility properties that raise PropertyChanged for bindings. In
 * replicate mode, event handlers keep the sample map and the yellow panel in step. On OK, each
 * visible panel validates itself, and the caller then reads BlueChanges, BlueOptions and
 * IsQuantMethodChanged.
 */
using System;
using System.ComponentModel;
using System.Linq;
using quasanix.purifier_api;
using System.Windows;
using System.Windows.Controls;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;
using quasanix.msquantlib;
using ColumnHeading = quasanix.purifier.gui.resources.Purifier;

namespace quasanix.purifier.gui.Dialogs
{
    public partial class FormatOptionsDlg : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These labels are read from the resource class on every get and raise no change
        /// notification.
        /// </summary>
        public string OkTxt { get { return ColumnHeading.TXT_OK; } }
        public string FormatOptionsText { get { return ColumnHeading.TXT_FORMAT_OPTION; } }
        public string CancelTxt { get { return ColumnHeading.TXT_CANCEL; } }
        public string HelpTxt { get { return ColumnHeading.TXT_HELP; } }
        public string OptionsBlueHeader { get { return ColumnHeading.TXT_BLUE_FORMAT_HEADER; } }
        public string OptionsYellowHeader { get { return ColumnHeading.TXT_YELLOW_FORMAT_HEADER; } }
        public string ReplicateHeader { get { return ColumnHeading.IDH_REPLICATE; } }

        /// <summary>
        /// Has the user changed any of their settings
        /// </summary>
        public FormatOptionsBluePanel.FormatOptionsChanges_e BlueChanges { get { return blueOptions_.AnyChanges(); } }

        /// <summary>
        /// The updated display options
        /// </summary>
        public MascotSearchDisplaySettings BlueOptions { get { return blueOptions_.GetUpdatedSettings(); } }

        /// <summary>
        /// The default enum value is Visible, so the constructor's Collapsed assignment does take
        /// effect and raises PropertyChanged.
        /// </summary>
        private Visibility yellowBoxVisibility_;
        public Visibility YellowOptionsVisibility
        {
            get
            {
                return yellowBoxVisibility_;
            }
            set
            {
                // Comparing first means the notification fires only on a real change, so bindings
                // are not refreshed needlessly.
                if (yellowBoxVisibility_ != value)
                {
                    yellowBoxVisibility_ = value;
                    raisePropertyChanged("YellowOptionsVisibility");
                }
            }
        }

        private Visibility replicateVisibility_;
        public Visibility ReplicateOptionsVisibility
        {
            get
            {
                return replicateVisibility_;
            }
            set
            {
                if (replicateVisibility_ != value)
                {
                    replicateVisibility_ = value;
                    raisePropertyChanged("ReplicateOptionsVisibility");
                }
            }
        }

        /// <summary>
        /// Changes made in the yellow panel count only while it is shown. A hidden panel's state is
        /// ignored even if it was edited earlier.
        /// </summary>
        public bool IsQuantMethodChanged { get { return YellowOptionsVisibility == Visibility.Visible && yellowOptions_.IsQuantMethodChanged; } }

        /// <summary>
        /// Standard constructor
        /// </summary>
        public FormatOptionsDlg()
        {
            InitializeComponent();

            // OK starts enabled only under the IsSearchToolbox setting. SetDisplayOptions may
            // disable it later, but nothing here re-enables it.
            ok_.IsEnabled = PurifierGUISettings.IsSearchToolbox;

            HelpProvider.SetHelpString(this, "Documents/Format_Options.htm");
            ReplicateOptionsVisibility = Visibility.Collapsed;
            YellowOptionsVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// OK button has been clicked, so close the dialog
        /// </summary>
        private void ok__Click(object sender, RoutedEventArgs e)
        {
            // Using &= rather than && makes every visible panel run its check and show its own
            // message. If the blue panel fails, the yellow panel is still checked, and isvalid
            // stays false.
            bool isvalid = blueOptions_.CheckValidDisplayAnyErrorMessage();
            if (ReplicateOptionsVisibility == Visibility.Visible)
            {
                isvalid &= lfqSampleMap_.CheckValidDisplayAnyErrorMessage();
            }
            if (YellowOptionsVisibility == Visibility.Visible)
            {
                isvalid &= yellowOptions_.CheckValidDisplayAnyErrorMessage();
            }

            // On failure DialogResult stays unset, so the window remains open for the user to
            // correct the input.
            if (isvalid)
            {
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Sets the various parameters in the blue panel. If the search has MS1 quantitation results, the OK button is disabled
        /// </summary>
        internal void SetDisplayOptions(MascotSearchDisplaySettings mascotSearchDisplaySettings, Search srch = null)
        {
            blueOptions_.SetDisplayOptions(mascotSearchDisplaySettings, srch);

            // OK is disabled when the quantitation toolbox is absent and the search holds live MS1
            // quantitation results not flagged for deletion. When srch is null, the check stops
            // early.
            if (!PurifierApiEnvironment.IsQuantitationToolbox && srch != null && srch.QuantitationResults != null && !srch.QuantitationResults.IsDelete && srch.QuantitationResults.IsMS1Quantitation)
            {
                ok_.IsEnabled = false;
            }
        }

        /// <summary>
        /// Sets the quantitation options from the passed search object; if it has no quantitation method there are no quantitation options
        /// </summary>
        internal void SetQuantitationOptions(Search srch)
        {
            if (srch.QuantitationMethod != null)
            {
                // A replicate method in a Q3 project hides both panels and returns before the
                // yellow panel is given the search.
                if (srch.QuantitationMethod.IsReplicate() && srch.ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PROJ_TYPE_Q3)
                {
                    YellowOptionsVisibility = Visibility.Collapsed;
                    ReplicateOptionsVisibility = Visibility.Collapsed;
                    return;
                }
                yellowOptions_.Search = srch;
                YellowOptionsVisibility = Visibility.Visible;
                // The sample-map panel appears only for replicate methods. Other methods show just
                // the yellow panel.
                ReplicateOptionsVisibility = srch.QuantitationMethod.IsReplicate() ? Visibility.Visible : Visibility.Collapsed;
                if (ReplicateOptionsVisibility == Visibility.Visible)
                {
                    lfqSampleMap_.Document = PurifierGUISettings.PurifierApplication.GetProjectDocument(srch.ProjectManager);
                    // These subscriptions give two-way syncing. Component and ratio edits in the
                    // sample map are pushed into the yellow panel, ratio edits in the yellow panel
                    // go back to the sample map, and tab switches are forwarded to the sample map.
                    lfqSampleMap_.ComponentsChanged += lfqSampleMap_ComponentsChanged;
                    lfqSampleMap_.RatiosChanged += lfqSampleMap_RatiosChanged;
                    tabControl_.SelectionChanged += lfqSampleMap_.tabControl_SelectionChanged;
                    yellowOptions_.RatiosChanged += yellowOptions_RatiosChanged;
                }
            }
            else
            {
                YellowOptionsVisibility = Visibility.Collapsed;
                ReplicateOptionsVisibility = Visibility.Collapsed;
            }
        }

        void lfqSampleMap_RatiosChanged(object sender, EventArgs e)
        {
            // The sample map's updated method carries the new ratios to the yellow panel.
            yellowOptions_.UpdateQuantitationRatios(lfqSampleMap_.UpdatedQuantMethod);
        }

        void lfqSampleMap_ComponentsChanged(object sender, EventArgs e)
        {
            yellowOptions_.UpdateQuantitationComponents(lfqSampleMap_.UpdatedQuantMethod);
        }

        void yellowOptions_RatiosChanged(object sender, EventArgs e)
        {
            // The yellow panel builds its current method, and only its ratios are applied back to
            // the sample map.
            lfqSampleMap_.UpdateQuantitationRatios(yellowOptions_.GetUpdatedQuantitationMethod());
        }

        private void raisePropertyChanged(string property)
        {
            // The delegate is null when nothing is subscribed, so invoking it without this check
            // would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
