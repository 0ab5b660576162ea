/*
 * Shows a quantitation method's components beside the source files they belong to, and lets the
 * user reorder component names, choose where the components come from and edit report ratios.
 * Setting ProjectDocument picks a starting method and fills two parallel list boxes through
 * msInitialise, which also stores that method in selectedQuantMethod_. Later changes of component
 * source rebuild the lists through the panel's own PropertyChanged handler. The files and
 * components lists scroll together. UpdatedQuantMethod reads the lists back into a new method, so
 * ProjectDocument must be set before it, UpdateQuantitationRatios or the ratios button are used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.Lib;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for ReplicateOptionsPanel.xaml
    /// </summary>
    public partial class ReplicateOptionsPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Project whose sources fill the files list; stays null until ProjectDocument is set, and
        /// the handlers read it without a null check.
        /// </summary>
        private GUIProjectDocument document_ = null;
        private int selectedIndex_;
        /// <summary>
        /// Starts as QuantitationMethod, but the ProjectDocument setter moves it to Custom.
        /// </summary>
        private ComponentRatioSource_e componentSource_ = ComponentRatioSource_e.QuantitationMethod;
        /// <summary>
        /// Method the lists were last built from; it supplies ratios and other settings to
        /// UpdatedQuantMethod and is null until msInitialise runs.
        /// </summary>
        private ms_quant_method selectedQuantMethod_ = null;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ComponentsChanged fires on a reorder and on any property change the panel raises about
        /// itself; RatiosChanged fires after the ratio dialog is accepted or when the Custom source
        /// is applied.
        /// </summary>
        public event EventHandler ComponentsChanged;
        public event EventHandler RatiosChanged;

        public GUIProjectDocument ProjectDocument
        {
            set
            {
                // Assigning the same document again does nothing, so the lists are not rebuilt.
                if (document_ != value)
                {
                    document_ = value;

                    if (document_ != null)
                    {
                        // Method stored with the quantitation results takes precedence; the
                        // search's own method is used only when there are no results.
                        var qm = new ms_quant_method(value.ProjectManager.LoadedSearch.QuantitationResults != null
                            ? value.ProjectManager.LoadedSearch.QuantitationResults.GetQuantitationMethod()
                            : value.ProjectManager.LoadedSearch.QuantitationMethod);

                        var autoQm = new ms_quant_method();
                        autoQm.copyFrom(qm);
                        autoQm.SetAutomaticReplicateComponents(value.ProjectManager);
                        autoQm.SetupDefaultRatios();

                        using (var qmMethod = new ms_quant_method())
                        {
                            // The handler is detached so that setting IsTakeComponentsFromCustom
                            // below does not rebuild the lists with C1..Cn names; it is reattached
                            // afterwards, and removing before adding keeps one subscription.
                            PropertyChanged -= this.replicateOptionsPanel_PropertyChanged;

                            // If the result file yields no method, the radio button's enabled
                            // state is left as it was.
                            if (value.ProjectManager.LoadedSearch.Mascotresfile.getQuantitationMethod(qmMethod) == true)
                            {
                                // Taking components from the method is offered only when the
                                // method has one component per source.
                                if (qmMethod.getNumberOfComponents() == value.ProjectManager.GetAllSources().Count)
                                {
                                    rbTakeFromMethod_.IsEnabled = true;
                                }
                                else
                                {
                                    rbTakeFromMethod_.IsEnabled = false;
                                }
                            }

                            ms_quant_method qmUsed = null;
                                                                                
                            // The result file's method is used only if it matches the source
                            // count, there are no quantitation results, and the other method does
                            // not match. Example: 3 sources, file method with 3 components, no
                            // results, other method with 2 gives the file method.
                            if (qmMethod.getNumberOfComponents() == value.ProjectManager.GetAllSources().Count
                                && value.ProjectManager.LoadedSearch.QuantitationResults == null
                                && qm.getNumberOfComponents() != value.ProjectManager.GetAllSources().Count)
                            {
                                // A new instance is built so that the stored method is not the
                                // object disposed at the end of this using block.
                                qmUsed = new ms_quant_method(qmMethod);
                            }
                            else
                            {
                                qmUsed = qm;
                            }

                            msInitialise(qmUsed);
                            this.RaisePropertyChanged("MoveUpEnabled");
                            this.RaisePropertyChanged("MoveDownEnabled");
                            // Only raises change notifications if the source was not already
                            // Custom.
                            this.IsTakeComponentsFromCustom = true;
                        }

                        PropertyChanged += new PropertyChangedEventHandler(replicateOptionsPanel_PropertyChanged);
                    }
                }
            }
        }

        public int SelectedIndex
        {
            get { return selectedIndex_; }
            set
            {
                // Setting the same index raises nothing; a change also refreshes both move-button
                // states.
                if (selectedIndex_ != value)
                {
                    selectedIndex_ = value;
                    this.RaisePropertyChanged("SelectedIndex");
                    this.RaisePropertyChanged("MoveUpEnabled");
                    this.RaisePropertyChanged("MoveDownEnabled");
                }
            }
        }

        public bool MoveUpEnabled
        {
            get { return SelectedIndex > 0; }
        }

        public bool MoveDownEnabled
        {
            // With 4 rows, index 3 gives false; with an empty list, 0 < -1 also gives false.
            get { return SelectedIndex < lbComponents_.Items.Count - 1; }
        }

        internal ComponentRatioSource_e ComponentSource
        {
            get { return componentSource_; }
            set
            {
                // All three radio properties are raised because each is derived from this one
                // value.
                if (componentSource_ != value)
                {
                    componentSource_ = value;
                    this.RaisePropertyChanged("ComponentSource");
                    this.RaisePropertyChanged("IsTakeComponentsFromMethod");
                    this.RaisePropertyChanged("IsTakeComponentsFromAuto");
                    this.RaisePropertyChanged("IsTakeComponentsFromCustom");
                }
            }
        }

        public bool IsTakeComponentsFromMethod
        {
            get { return componentSource_ == ComponentRatioSource_e.QuantitationMethod; }
            // A false value is ignored, so a radio button being unchecked never changes the
            // source; only the one being checked does.
            set { if (value == true) { ComponentSource = ComponentRatioSource_e.QuantitationMethod; } }
        }
        public bool IsTakeComponentsFromAuto
        {
            get { return this.ComponentSource == ComponentRatioSource_e.Automatic; }
            set { if (value == true) { ComponentSource = ComponentRatioSource_e.Automatic; } }
        }
        public bool IsTakeComponentsFromCustom
        {
            get { return this.ComponentSource == ComponentRatioSource_e.Custom; }
            set { if (value == true) { ComponentSource = ComponentRatioSource_e.Custom; } }
        }

        /// <summary>
        /// Resource strings exposed as properties, plus a combined components/ratios label.
        /// </summary>
        public string MoveUp { get { return Purifier.IDH_MOVE_UP; } }
        public string MoveDown { get { return Purifier.IDH_MOVE_DOWN; } }
        public string Ratios { get { return Purifier.IDH_RATIOS; } }
        public string Files { get { return Purifier.TXT_FILES; } }
        public string Components { get { return Purifier.TXT_COMPONENTS; } }
        public string ComponentsRatios { get { return string.Format("{0}/{1}", Components, Ratios); } }
        public string TakeFromMethod { get { return Purifier.IDH_TAKE_FROM_METHOD; } }
        public string Automatic { get { return Purifier.TXT_AUTOMATIC; } }
        public string Custom { get { return Purifier.TXT_CUSTOM; } }

        /// <summary>
        /// Builds a copy of the current method whose components follow the list order. Each row keeps
        /// the 1-based file index of the file shown beside it. Ratios and other settings come from
        /// selectedQuantMethod_, which must already be set by msInitialise.
        /// </summary>
        internal ms_quant_method UpdatedQuantMethod
        {
            get
            {
                // Built from selectedQuantMethod_, so a null here means msInitialise has not run.
                var newQm = new ms_quant_method(selectedQuantMethod_);

                newQm.clearComponents();

                // Row i-1 in the files list pairs with row i-1 in the components list;
                // msInitialise adds rows in pairs and moves only reorder the components list, so
                // both counts match.
                for (var i = 1; i <= lbComponents_.Items.Count; i++)
                {
                    var component = new ms_quant_component();

                    // The Tag holds the 1-based source index set by msInitialise, so the file
                    // index follows the file row, while the name follows the component row beside
                    // it.
                    component.setFileIndex((int)(lbFiles_.Items[i - 1] as ListBoxItem).Tag);
                    component.setName((lbComponents_.Items[i - 1] as ListBoxItem).Content.ToString());
                    newQm.appendComponent(component);
                }

                return newQm;
            }
        }

        private Visibility? componentHorizontalScrollbarVisibility
        {
            get
            {
                // Returns null while the components list has no ScrollViewer in its visual tree,
                // for example before it is loaded.
                var sv = lbComponents_.FindVisualChild<ScrollViewer>();
                if (sv != null)
                {
                    return sv.ComputedHorizontalScrollBarVisibility;
                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    // Writes only when the computed state differs, and only when a value is given.
                    if (this.componentHorizontalScrollbarVisibility != value.Value)
                    {
                        var sv = lbComponents_.FindVisualChild<ScrollViewer>();
                        if (sv != null)
                        {
                            switch (value.Value)
                            {
                                case Visibility.Visible:
                                    sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                                    break;
                                case Visibility.Hidden:
                                    sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;                                    
                                    break;
                                // Collapsed falls here and becomes Auto.
                                default:
                                    sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                                    break;
                            }
                        }
                    }
                }
            }
        }

        public ReplicateOptionsPanel()
        {
            InitializeComponent();
            this.Loaded += ReplicateOptionsPanel_Loaded;
        }

        /// <summary>
        /// Replaces every report ratio in selectedQuantMethod_ with copies of the given method's
        /// ratios; components are untouched. selectedQuantMethod_ must already be set.
        /// </summary>
        internal void UpdateQuantitationRatios(ms_quant_method method)
        {
            selectedQuantMethod_.clearReportRatios();
            for (int i = 0; i < method.getNumberOfReportRatios(); ++i)
            {
                selectedQuantMethod_.appendReportRatio(new ms_quant_ratio(method.getReportRatioByNumber(i)));
            }
        }

        private void ReplicateOptionsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            var sv = lbFiles_.FindVisualChild<ScrollViewer>();
            if (sv != null)
            {
                // Removing before adding keeps one subscription if Loaded fires more than once.
                sv.IsVisibleChanged -= this.scrollbar_VisibilityChanged;
                sv.IsVisibleChanged += this.scrollbar_VisibilityChanged;

                // The components list takes the horizontal scroll bar state of the files list.
                componentHorizontalScrollbarVisibility = sv.ComputedHorizontalScrollBarVisibility;

                sv.ScrollChanged -= filesOrComponents_ScrollChanged;
                sv.ScrollChanged += filesOrComponents_ScrollChanged;
            }

            var sv1 = lbComponents_.FindVisualChild<ScrollViewer>();
            if (sv1 != null)
            {
                sv1.ScrollChanged -= filesOrComponents_ScrollChanged;
                sv1.ScrollChanged += filesOrComponents_ScrollChanged;
            }
        }

        /// <summary>
        /// Whichever list scrolled becomes the master and the other is moved to its vertical
        /// offset.
        /// </summary>
        private void filesOrComponents_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer sv1 = lbComponents_.FindVisualChild<ScrollViewer>();
            ScrollViewer sv2 = lbFiles_.FindVisualChild<ScrollViewer>();

            if (sv1 != null && sv2 != null)
            {
                var svMaster = sender == sv1 ? sv1 : sv2;
                var svSlave = sender == sv1 ? sv2 : sv1;

                // The equality check ends the loop: the follower's own ScrollChanged then finds
                // equal offsets and does nothing.
                if (svMaster.VerticalOffset != svSlave.VerticalOffset)
                {
                    svSlave.ScrollToVerticalOffset(svMaster.VerticalOffset);
                }
            }
        }

        /// <summary>
        /// Clears and refills both lists with one row pair per source that has a component in
        /// qmToUse, then stores qmToUse as the current method.
        /// </summary>
        private void msInitialise(ms_quant_method qmToUse)
        {
            this.lbFiles_.Items.Clear();
            this.lbComponents_.Items.Clear();

            var multifile = document_.ProjectManager.GetAllSources();

            ISource s;
            bool? checkedIsFileFolder = null;

            for (var i = 1; i <= multifile.Count; i++)
            {
                s = multifile[i - 1];

                var fileName = s.GetRawFileName();

                // For file-folder sources, all raw names are checked once; if any repeat, the full
                // path is shown instead. Example: two folder sources both named "a" are shown by
                // their paths.
                if (s.Format.IsFileFolder())
                {
                    if (!checkedIsFileFolder.HasValue)
                    {
                        var distinctFileNames = new HashSet<string>();
                        foreach (var ss in multifile)
                        {
                            distinctFileNames.Add(ss.GetRawFileName());
                        }

                        checkedIsFileFolder = distinctFileNames.Count == multifile.Count;
                    }

                    if (!checkedIsFileFolder.Value)
                    {
                        fileName = s.Path;
                    }
                }

                // Components are matched on their 1-based file index; only the first match is
                // used.
                var component = qmToUse.GetComponents().Where(c => c.getFileIndex() == i).FirstOrDefault();
                // A source without a component gets no row in either list, which keeps the two
                // lists paired row by row.
                if (component != null)
                {
                    // Tag records the source's 1-based index for UpdatedQuantMethod.
                    this.lbFiles_.Items.Add(new ListBoxItem() { Content = fileName, ToolTip = s.Path, Tag = i });
                    this.lbComponents_.Items.Add(new ListBoxItem() { Content = component.getName(), ToolTip = component.getName() });
                }
            }

            selectedQuantMethod_ = qmToUse;
        }

        private void scrollbar_VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            componentHorizontalScrollbarVisibility = ((ScrollViewer)sender).ComputedHorizontalScrollBarVisibility;
        }

        /// <summary>
        /// Every call in this class passes the property name explicitly.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string property = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private void btnUp__Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedIndex > 0)
            {
                var oldSelectedIndex = this.SelectedIndex;

                // The item object itself is moved, so its ToolTip moves with it.
                var selectedItem = lbComponents_.Items[oldSelectedIndex] as ListBoxItem;
                lbComponents_.Items.RemoveAt(oldSelectedIndex);
                lbComponents_.Items.Insert(oldSelectedIndex - 1, selectedItem);

                this.SelectedIndex = oldSelectedIndex - 1;
                lbComponents_.ScrollIntoView(lbComponents_.Items[this.SelectedIndex]);

                raiseComponentsChanged(new EventArgs());
            }
        }

        private void btnDown__Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedIndex < lbComponents_.Items.Count - 1)
            {
                try
                {
                    var newSelectedIndex = this.SelectedIndex + 1;

                    // Moving down swaps Content and ToolTip between the two items instead of
                    // moving the items; the file list is not touched.
                    var itemContent = (lbComponents_.Items[newSelectedIndex] as ListBoxItem).Content;

                    var oldSelected = lbComponents_.Items[this.SelectedIndex];

                    (lbComponents_.Items[newSelectedIndex] as ListBoxItem).Content = (oldSelected as ListBoxItem).Content;
                    (lbComponents_.Items[newSelectedIndex] as ListBoxItem).ToolTip = (oldSelected as ListBoxItem).ToolTip;
                    (lbComponents_.Items[this.SelectedIndex] as ListBoxItem).Content = itemContent;
                    (lbComponents_.Items[this.SelectedIndex] as ListBoxItem).ToolTip = itemContent;

                    this.SelectedIndex = newSelectedIndex;
                    lbComponents_.ScrollIntoView(lbComponents_.Items[this.SelectedIndex]);

                    raiseComponentsChanged(new EventArgs());
                }
                catch (Exception ex)
                {
                    // Any failure while swapping is logged and not rethrown, and ComponentsChanged
                    // is not raised.
                    MsParserExtensionMethods.LogException(purifier_api.internalclasses.PurifierApiEnvironment.LoggingMonitor, ex, ms_loggingmonitor.Source_e.Purifier, purifier_api.internalclasses.PurifierApiEnvironment.IsLogExceptionStackTrace);
                }
            }
        }

        private void replicateOptionsPanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the panel's own notifications are handled; the switch runs only for a source
            // change.
            if (sender == this)
            {
                if (e.PropertyName == "ComponentSource")
                {
                    ms_quant_method qm = null;

                    switch (this.ComponentSource)
                    {
                        case ComponentRatioSource_e.Automatic:
                            qm = new ms_quant_method();
                            // Automatic copies the search's method, sets components from the
                            // project and adds default ratios.
                            qm.copyFrom(document_.LoadedSearch.QuantitationMethod);
                            qm.SetAutomaticReplicateComponents(document_.ProjectManager);
                            qm.SetupDefaultRatios();
                            break;
                        case ComponentRatioSource_e.QuantitationMethod:
                            qm = new ms_quant_method();
                            // The result of getQuantitationMethod is ignored; the method is used
                            // whatever it returns.
                            document_.ProjectManager.LoadedSearch.Mascotresfile.getQuantitationMethod(qm);
                            break;
                        case ComponentRatioSource_e.Custom:
                            // Custom copies the search's method, clears its ratios and components,
                            // and adds one component per source named C1, C2, and so on.
                            qm = new ms_quant_method();
                            qm.copyFrom(document_.LoadedSearch.QuantitationMethod);
                            qm.clearReportRatios();
                            qm.clearComponents();

                            var multifile = document_.ProjectManager.GetAllSources();

                            for (int i = 1; i <= multifile.Count; i++)
                            {
                                ms_quant_component component = new ms_quant_component();
                                component.setFileIndex(i);

                                component.setName(string.Format("C{0}", i));
                                qm.appendComponent(component);
                            }

                            // A single source has no second component, so no default ratio is made.
                            if (qm.getNumberOfComponents() < 2)
                            {
                                break;
                            }

                            // The ratio is second component over first, each with coefficient 1.
                            // With 3 sources this gives C2/C1.
                            ms_quant_ratio ratio = new ms_quant_ratio();
                            ms_quant_numerator num = new ms_quant_numerator();
                            num.setCoefficient("1");
                            num.setName(qm.getComponentByNumber(1).getName());

                            ms_quant_numerator denum = new ms_quant_numerator();
                            denum.setCoefficient("1");
                            denum.setName(qm.getComponentByNumber(0).getName());

                            ratio.appendNumerator(num);

                            ratio.appendDenominator(denum);

                            ratio.setName(Purifier.IDS_NEW_RATIO);

                            qm.appendReportRatio(ratio);
                            break;
                    }

                    if (qm != null)
                    {
                        // Rebuilds the lists from the new method and selects the first component
                        // row.
                        msInitialise(qm);
                        lbComponents_.SelectedIndex = 0;
                    }
                }

                // Runs for every property the panel raises about itself, not only a source change.
                this.raiseComponentsChanged(new EventArgs());
                if (this.ComponentSource == ComponentRatioSource_e.Custom)
                {
                    this.raiseRatiosChanged(new EventArgs());
                }
            }
        }

        private void btnRatios__Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits a copy, so cancelling leaves selectedQuantMethod_ unchanged.
            var qmDlg = new QuantitationMethodDlg(false)
            {
                IsRatiosOnly = true,
                QuantitationMethod = new ms_quant_method(selectedQuantMethod_),
                Owner = this.FindParentWindow()
            };

            if (qmDlg.BusyShowDialog() == true)
            {
                // On acceptance only the report ratios are replaced, by copies of the dialog's
                // ratios; components and their order stay as they are.
                selectedQuantMethod_.clearReportRatios();
                for (int i = 0; i < qmDlg.QuantitationMethod.getNumberOfReportRatios(); ++i)
                {
                    selectedQuantMethod_.appendReportRatio(new ms_quant_ratio(qmDlg.QuantitationMethod.getReportRatioByNumber(i)));
                }

                raiseRatiosChanged(new EventArgs());
            }
        }

        private void raiseComponentsChanged(EventArgs e)
        {
            ComponentsChanged?.Invoke(this, e);
        }

        private void raiseRatiosChanged(EventArgs e)
        {
            RatiosChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Where the shown components and ratios come from: the result file's method, automatic
        /// assignment, or one custom component per source.
        /// </summary>
        internal enum ComponentRatioSource_e { QuantitationMethod, Automatic, Custom }
    }
}
