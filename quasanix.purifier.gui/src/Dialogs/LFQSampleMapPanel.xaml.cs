/*
 * Shows one table row per raw-file source of the loaded project, holding its replicate component
 * name and fraction, and keeps a working quantitation method, selectedQuantMethod_, in step with
 * those rows. Setting Document picks a starting method: the results file's own method if its
 * replicate settings verify, otherwise the search's method. If the picked method still fails
 * verification it gets automatic components and default ratios, and then the table is built from
 * it. Switching the component source to Automatic or to the method rebuilds the table from a fresh
 * method and locks the grid, while Custom unlocks it for editing. Rows are written back into the
 * method's components by updateQuantComponents, then ratios naming missing components are pruned,
 * and ComponentsChanged and RatiosChanged are raised on tab leave, on successful validation and
 * around the ratios dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using quasanix.msparser;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Tables;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for LFQSampleMapPanel.xaml
    /// </summary>
    public partial class LFQSampleMapPanel : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raised whenever any row reports a property change, and again after components are
        /// rebuilt on tab leave or on successful validation.
        /// </summary>
        public event EventHandler ComponentsChanged;
        /// <summary>
        /// Raised after ratios are pruned on tab leave or validation, and when the ratios dialog is
        /// accepted.
        /// </summary>
        public event EventHandler RatiosChanged;

        public static RoutedCommand AddIntegerSeries = new RoutedCommand();
        private GUIProjectDocument document_;
        /// <summary>
        /// Decides which of the three IsTakeComponentsFrom properties reads true; changing it
        /// through ComponentSource drives sampleMap_PropertyChanged once that handler is attached.
        /// </summary>
        private ReplicateOptionsPanel.ComponentRatioSource_e componentSource_;
        /// <summary>
        /// Working method whose components map to table rows by 1-based file index; outside callers
        /// only ever receive copies of it.
        /// </summary>
        private ms_quant_method selectedQuantMethod_;

        public LFQSampleMapPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaced on every msInitialise, with the columns raw file, component and fraction.
        /// </summary>
        public PurifierDataTableDataSource SampleMap { get; private set; }

        public GUIProjectDocument Document
        {
            get
            {
                return document_;
            }
            set
            {
                // The table is rebuilt only when a different, non-null document arrives; setting
                // null keeps the previous table and method.
                if (document_ != value)
                {
                    document_ = value;
                    if (document_ != null)
                    {
                        initialiseTable();
                    }
                }
            }
        }

        internal ms_quant_method UpdatedQuantMethod
        {
            // Reading this has a side effect: the working method's components are rewritten from
            // the current rows without validation, and a copy is returned so callers cannot alter
            // the panel's method.
            get
            {
                updateQuantComponents(selectedQuantMethod_, false);
                return new ms_quant_method(selectedQuantMethod_);
            }
        }

        internal ReplicateOptionsPanel.ComponentRatioSource_e ComponentSource
        {
            get
            {
                return componentSource_;
            }
            set
            {
                // Raises the change for itself and for all three boolean views, so every bound
                // radio button refreshes together.
                if (componentSource_ != value)
                {
                    componentSource_ = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(@"IsTakeComponentsFromMethod");
                    RaisePropertyChanged(@"IsTakeComponentsFromAuto");
                    RaisePropertyChanged(@"IsTakeComponentsFromCustom");
                }
            }
        }

        public bool IsTakeComponentsFromMethod
        {
            get
            {
                return componentSource_ == ReplicateOptionsPanel.ComponentRatioSource_e.QuantitationMethod;
            }
            set
            {
                // A false value is ignored; the source only moves when another option is set to
                // true.
                if (value)
                {
                    ComponentSource = ReplicateOptionsPanel.ComponentRatioSource_e.QuantitationMethod;
                }
            }
        }

        public bool IsTakeComponentsFromAuto
        {
            get
            {
                return ComponentSource == ReplicateOptionsPanel.ComponentRatioSource_e.Automatic;
            }
            set
            {
                if (value)
                {
                    ComponentSource = ReplicateOptionsPanel.ComponentRatioSource_e.Automatic;
                }
            }
        }

        public bool IsTakeComponentsFromCustom
        {
            get
            {
                return ComponentSource == ReplicateOptionsPanel.ComponentRatioSource_e.Custom;
            }
            set
            {
                if (value)
                {
                    ComponentSource = ReplicateOptionsPanel.ComponentRatioSource_e.Custom;
                }
            }
        }

        public string Components
        {
            get
            {
                return Purifier.TXT_COMPONENTS;
            }
        }

        public string ComponentsRatios
        {
            get
            {
                // Joins the components and ratios labels with a slash.
                return string.Format(@"{0}/{1}", Components, Ratios);
            }
        }

        public string Ratios
        {
            get
            {
                return Purifier.IDH_RATIOS;
            }
        }

        public string TakeFromMethod
        {
            get
            {
                return Purifier.IDH_TAKE_FROM_METHOD;
            }
        }

        public string Automatic
        {
            get
            {
                return Purifier.TXT_AUTOMATIC;
            }
        }

        public string Custom
        {
            get
            {
                return Purifier.TXT_CUSTOM;
            }
        }

        /// <summary>
        /// Chooses the starting working method for a newly set document and builds the table from
        /// it with the source forced to Custom.
        /// </summary>
        private void initialiseTable()
        {
            using (ms_quant_method method = new ms_quant_method())
            {
                // Disabled first so the radio button stays off when the results file yields no
                // quantitation method.
                rbTakeFromMethod_.IsEnabled = false;
                if (Document.ProjectManager.LoadedSearch.Mascotresfile.getQuantitationMethod(method))
                {
                    rbTakeFromMethod_.IsEnabled = method.VerifyReplicateComponentSettings(Document.ProjectManager);
                }
                // Prefers the method stored with the quantitation results when those exist,
                // otherwise the search's own method.
                ms_quant_method searchMethod = new ms_quant_method(Document.ProjectManager.LoadedSearch.QuantitationResults != null ? Document.ProjectManager.LoadedSearch.QuantitationResults.GetQuantitationMethod() : Document.ProjectManager.LoadedSearch.QuantitationMethod);
                selectedQuantMethod_ = rbTakeFromMethod_.IsEnabled ? new ms_quant_method(method) : new ms_quant_method(searchMethod);
                // If even the chosen method fails verification against the project, automatic
                // components and default ratios replace its settings.
                if (!selectedQuantMethod_.VerifyReplicateComponentSettings(Document.ProjectManager))
                {
                    selectedQuantMethod_.SetAutomaticReplicateComponents(Document.ProjectManager);
                    selectedQuantMethod_.SetupDefaultRatios();
                }
            }
            // The handler is detached while the source is forced to Custom, so that change does
            // not run the grid handling. It is reattached only after the table is built, so later
            // source changes rebuild the table. Removing it first also stops it being added twice
            // when Document changes again.
            this.PropertyChanged -= this.sampleMap_PropertyChanged;
            IsTakeComponentsFromCustom = true;
            msInitialise();
            this.PropertyChanged += this.sampleMap_PropertyChanged;
        }

        /// <summary>
        /// Rebuilds SampleMap from the working method and binds it to the grid.
        /// </summary>
        private void msInitialise()
        {
            // The old rows are unsubscribed so discarded rows stop raising ComponentsChanged.
            if (SampleMap != null)
            {
                foreach (PurifierDataTableRow sampleRow in SampleMap.Data)
                {
                    sampleRow.PropertyChanged -= this.sampleRow_PropertyChanged;
                }
            }

            SampleMap = new SampleMapTableDataSource(Document,
                new string[]
                {
                    Purifier.IDH_RAW_FILE,
                    Purifier.IDH_COMPONENT,
                    Purifier.TXT_FRACTION
                }
                );

            List<ISource> sources = Document.ProjectManager.GetAllSources();
            for (int i = 0; i < sources.Count; ++i)
            {
                SampleMap.StartNewRow();
                ms_quant_component quantComponent = null;
                // Row i stands for file index i + 1; for example the third source looks up file
                // index 3. A source with no component or fraction gets empty cells.
                selectedQuantMethod_.TryGetReplicateComponentFromFileIndex(i + 1, out quantComponent);
                int? fraction = selectedQuantMethod_.TryGetReplicateComponentFractionFromFileIndex(i + 1);
                SampleMap.AddRowValue(Purifier.IDH_RAW_FILE, sources[i].GetRawFileName());
                SampleMap.AddRowValue(Purifier.IDH_COMPONENT, quantComponent != null ? quantComponent.getName() : string.Empty);
                SampleMap.AddRowValue(Purifier.TXT_FRACTION, fraction.HasValue ? fraction.Value.ToString() : string.Empty);
            }

            // Removing before adding keeps exactly one LoadingRow subscription however often the
            // table is rebuilt.
            sampleMapTable_.Table.LoadingRow -= new System.EventHandler<System.Windows.Controls.DataGridRowEventArgs>(sampleMapTable_.DataGrid_LoadingRow);
            sampleMapTable_.Table.LoadingRow += new System.EventHandler<System.Windows.Controls.DataGridRowEventArgs>(sampleMapTable_.DataGrid_LoadingRow);
            sampleMapTable_.DataSource = SampleMap;
            // Rows are subscribed only after binding, so edits to any cell report a components
            // change.
            foreach (PurifierDataTableRow sampleRow in SampleMap.Data)
            {
                sampleRow.PropertyChanged += this.sampleRow_PropertyChanged;
            }
        }

        /// <summary>
        /// Replaces the working ratios with copies of the given method's ratios; components stay as
        /// they are and no event is raised.
        /// </summary>
        internal void UpdateQuantitationRatios(ms_quant_method method)
        {
            selectedQuantMethod_.clearReportRatios();
            for (int i = 0; i < method.getNumberOfReportRatios(); ++i)
            {
                selectedQuantMethod_.appendReportRatio(new ms_quant_ratio(method.getReportRatioByNumber(i)));
            }
        }

        /// <summary>
        /// Validates the rows and then prunes ratios, requiring at least one ratio to remain. On
        /// any failure it refocuses the owning window and returns false. Events are raised only on
        /// success.
        /// </summary>
        internal bool CheckValidDisplayAnyErrorMessage()
        {
            // With validation on, the result is true or false, never null.
            bool? result = updateQuantComponents(selectedQuantMethod_, true);
            if (result == true)
            {
                pruneRatiosAfterComponentsChanged(selectedQuantMethod_);
                if (selectedQuantMethod_.getNumberOfReportRatios() == 0)
                {
                    GUIUtils.DisplayWarningMessage(ErrorMessagesGUI.ERR_NO_RATIOS_DEFINED, true);
                    this.FindParent<Window>().Focus();
                    return false;
                }
                raiseComponentsChanged(new EventArgs());
                raiseRatiosChanged(new EventArgs());
                return true;
            }
            this.FindParent<Window>().Focus();
            return false;
        }

        /// <summary>
        /// Commits the table when the user leaves the tab that holds this panel. No validation is
        /// done, so a non-numeric fraction simply leaves that file index without a fraction.
        /// </summary>
        internal void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors as well, so only events raised by
            // a TabControl are considered.
            if ((e.Source is TabControl && e.RemovedItems != null && e.RemovedItems.Count > 0))
            {
                if (e.RemovedItems[0] is TabItem && (e.RemovedItems[0] as TabItem).Content == this)
                {
                    updateQuantComponents(selectedQuantMethod_, false);
                    pruneRatiosAfterComponentsChanged(selectedQuantMethod_);
                    raiseComponentsChanged(new EventArgs());
                    raiseRatiosChanged(new EventArgs());
                }
            }
        }

        private void sampleRow_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            raiseComponentsChanged(new EventArgs());
        }

        /// <summary>
        /// Clears the method's components and rebuilds them from the rows in order, each row adding
        /// a file index equal to its 1-based position. For example, rows A, B, A give component A
        /// file indexes 1 and 3 and component B index 2. Without validation it returns null. With
        /// validation it returns true unless a fraction is non-numeric or the method fails
        /// verification, and only the first problem is shown.
        /// </summary>
        private bool? updateQuantComponents(ms_quant_method method, bool validate)
        {
            bool? valid = null;
            if (validate)
                valid = true;
            method.clearComponents();
            Dictionary<string, ms_quant_component> existingComponentNames = new Dictionary<string, ms_quant_component>();
            int i = 0;
            foreach (PurifierDataTableRow sampleRow in SampleMap.Data)
            {
                ++i;
                string componentName = sampleRow[Purifier.IDH_COMPONENT];
                ms_quant_component quantComponent = null;
                if (existingComponentNames.ContainsKey(componentName))
                {
                    // The dictionary only records seen names; the component is fetched from the
                    // method because the dictionary holds the object before it was appended.
                    quantComponent = method.getComponentByName(componentName);
                }
                else
                {
                    quantComponent = new ms_quant_component();
                    quantComponent.setName(componentName);
                    existingComponentNames[componentName] = quantComponent;
                    method.appendComponent(quantComponent);
                    // Without this, the file indexes below would go to an object the method does
                    // not hold.
                    quantComponent = method.getComponentByName(componentName); // get reference to pushed copy
                }

                ms_quant_file_index fileIndex = new ms_quant_file_index();
                fileIndex.setContent(i);
                // A fraction is set only when the cell is numeric; blank cells leave the index
                // without a fraction.
                if (sampleRow[Purifier.TXT_FRACTION].IsNumeric())
                {
                    fileIndex.setFraction(sampleRow[Purifier.TXT_FRACTION].ToInt(0));
                }
                else if (validate && !sampleRow[Purifier.TXT_FRACTION].IsNullOrWhiteSpace())
                {
                    // Only the first warning is shown, since valid stays false afterwards.
                    if (valid != false)
                    {
                        GUIUtils.DisplayWarningMessage(ErrorCodes_e.ERRS_FRACTION_VALUES_MUST_BE_NUMERIC.GetErrorString(ErrorMessagesGUI.ERR_FRACTION_VALUES_MUST_BE_NUMERIC), true);
                        this.FindParent<Window>().Focus();
                        valid = false;
                    }
                }
                quantComponent.appendFileIndex(fileIndex);
            }

            if (validate)
            {
                // An error handler is passed so that the verification failure message can be shown
                // to the user.
                var errors = ErrorHandlerHelper.CreateErrorHandler();
                if (!method.VerifyReplicateComponentSettings(Document.ProjectManager, errors))
                {
                    if (valid != false)
                    {
                        GUIUtils.DisplayWarningMessage(errors.getLastErrorString(), true);
                        this.FindParent<Window>().Focus();
                        valid = false;
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Deletes every report ratio that names, as a numerator or a denominator, a component the
        /// method no longer has. For example, with components A and B, a ratio whose numerator is C
        /// is removed. Names are gathered first and deleted after the loop so indices stay stable
        /// while scanning. It returns whether anything was removed.
        /// </summary>
        private bool pruneRatiosAfterComponentsChanged(ms_quant_method method)
        {
            HashSet<string> componentNamesAsSet = new HashSet<string>(method.GetComponentNames());
            HashSet<string> namesOfInvalidRatios = new HashSet<string>();
            for (int i = 0; i < method.getNumberOfReportRatios(); ++i)
            {
                ms_quant_ratio ratio = method.getReportRatioByNumber(i);
                for (int j = 0; j < ratio.getNumberOfNumerators(); ++j)
                {
                    if (!componentNamesAsSet.Contains(ratio.getNumeratorByNumber(j).getName()))
                    {
                        namesOfInvalidRatios.Add(ratio.getName());
                        break;
                    }
                }
                // Denominators are checked only when every numerator was found.
                if (!namesOfInvalidRatios.Contains(ratio.getName()))
                {
                    for (int j = 0; j < ratio.getNumberOfDenominators(); ++j)
                    {
                        if (!componentNamesAsSet.Contains(ratio.getDenominatorByNumber(j).getName()))
                        {
                            namesOfInvalidRatios.Add(ratio.getName());
                            break;
                        }
                    }
                }
            }
            foreach (String name in namesOfInvalidRatios)
            {
                method.deleteReportRatioByName(name);
            }
            return namesOfInvalidRatios.Count > 0;
        }

        /// <summary>
        /// Yields the non-blank component names in row order; with uniqueOnly repeats are skipped.
        /// For example, rows A, B, A, blank yield A, B, or A, B, A without it.
        /// </summary>
        private IEnumerable<string> getTableComponentNames(bool uniqueOnly = false)
        {
            HashSet<string> observedComponents = new HashSet<string>();
            foreach (PurifierDataTableRow sampleRow in SampleMap.Data)
            {
                string componentName = sampleRow[Purifier.IDH_COMPONENT];
                if (!componentName.IsNullOrWhiteSpace())
                {
                    if ((uniqueOnly && !observedComponents.Contains(componentName)) || !uniqueOnly)
                    {
                        observedComponents.Add(componentName);
                        yield return componentName;
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to ComponentSource changes raised by this panel. Automatic copies the
        /// search's method and gives it automatic components and default ratios, while the method
        /// source reads the results file's method. Both rebuild the table and lock the grid, and
        /// Custom keeps the current rows but unlocks them.
        /// </summary>
        private void sampleMap_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender == this)
            {
                if (e.PropertyName == "ComponentSource")
                {
                    ms_quant_method method = null;
                    switch (ComponentSource)
                    {
                        case ReplicateOptionsPanel.ComponentRatioSource_e.Automatic:
                            method = new ms_quant_method();
                            method.copyFrom(document_.LoadedSearch.QuantitationMethod);
                            method.SetAutomaticReplicateComponents(document_.ProjectManager);
                            method.SetupDefaultRatios();
                            break;
                        case ReplicateOptionsPanel.ComponentRatioSource_e.QuantitationMethod:
                            method = new ms_quant_method();
                            document_.ProjectManager.LoadedSearch.Mascotresfile.getQuantitationMethod(method);
                            break;
                        case ReplicateOptionsPanel.ComponentRatioSource_e.Custom:
                            // do nothing
                            break;
                        default:
                            // should not be possible
                            break;
                    }
                    if (method != null)
                    {
                        selectedQuantMethod_ = new ms_quant_method(method);
                        msInitialise();
                        // Rows take the table's background to show they are locked, and return to
                        // white when editable.
                        sampleMapTable_.dataGrid_.IsReadOnly = true;
                        sampleMapTable_.dataGrid_.RowBackground = sampleMapTable_.Background;
                    }
                    else
                    {
                        sampleMapTable_.dataGrid_.IsReadOnly = false;
                        sampleMapTable_.dataGrid_.RowBackground = System.Windows.Media.Brushes.White;
                    }
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName makes the argument-free call in ComponentSource's setter pass
        /// "ComponentSource", the name sampleMap_PropertyChanged tests for.
        /// </summary>
        private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string property = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// In Custom mode, the working method is first brought in line with the table so the dialog
        /// offers only ratios over the current components. The dialog edits a copy of the method.
        /// </summary>
        private void btnRatios__Click(object sender, RoutedEventArgs e)
        {
            if (IsTakeComponentsFromCustom)
            {
                HashSet<string> componentsFromThisSet = new HashSet<string>(getTableComponentNames(true));
                HashSet<string> componentsFromMethod = new HashSet<string>(selectedQuantMethod_.GetComponentNames());
                bool addedOrRemovedComponents = false;
                // Equal counts plus every table name being present in the method means the two
                // sets match; any other case counts as changed.
                if (componentsFromThisSet.Count != componentsFromMethod.Count)
                {
                    addedOrRemovedComponents = true;
                }
                else
                {
                    foreach (string s in componentsFromThisSet)
                    {
                        if (!componentsFromMethod.Contains(s))
                        {
                            addedOrRemovedComponents = true;
                            break;
                        }
                    }
                }
                if (addedOrRemovedComponents)
                {
                    updateQuantComponents(selectedQuantMethod_, false);
                    pruneRatiosAfterComponentsChanged(selectedQuantMethod_);
                }
                else
                {
                    // we need this here so updates to the fractions
                    // are respected on the dialog launch
                    pruneRatiosAfterComponentsChanged(selectedQuantMethod_);
                }
            }

            // show the dialog we use to edit the ratios
            QuantitationMethodDlg dlg = new QuantitationMethodDlg(false)
            {
                IsRatiosOnly = true,
                QuantitationMethod = new ms_quant_method(selectedQuantMethod_),
                Owner = this.FindParentWindow()
            };
            // Only a true result copies the edited ratios back; the dialog's components are not
            // taken, and a cancelled dialog leaves the working method untouched.
            if (dlg.BusyShowDialog() == true)
            {
                selectedQuantMethod_.clearReportRatios();
                for (int i = 0; i < dlg.QuantitationMethod.getNumberOfReportRatios(); ++i)
                {
                    selectedQuantMethod_.appendReportRatio(new ms_quant_ratio(dlg.QuantitationMethod.getReportRatioByNumber(i)));
                }
                raiseRatiosChanged(new EventArgs());
            }
        }

        void raiseComponentsChanged(EventArgs e)
        {
            // Copying the delegate first means a subscriber removed between the check and the call
            // cannot cause a null invocation.
            var handler = ComponentsChanged;
            if (handler != null)
                handler(this, e);
        }

        void raiseRatiosChanged(EventArgs e)
        {
            var handler = RatiosChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
