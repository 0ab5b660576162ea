/*
 * Hosts a tree editor for a quantitation method and drives three context buttons whose captions,
 * visibility and click handlers are rebuilt each time the tree selection changes, following the
 * action flags of the selected node. Each add, define and delete handler changes the method model
 * first and then inserts or removes the matching tree item. Several handlers map a child's
 * position in the tree straight to a model index, so tree order and model list order must stay
 * aligned. OK writes every edited node value back to its source object through reflection, but
 * only when no value node is invalid or recently blocked. The window size is restored from the
 * registry on load and saved there on closing.
 */
using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.settings;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for QuantitationMethodDlg.xaml
    /// </summary>
    public partial class QuantitationMethodDlg : Window, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Backing field for the first context button; it starts collapsed so no button shows until
        /// a node is selected.
        /// </summary>
        private Visibility buttonOneVisibility_ = Visibility.Collapsed;
        public Visibility ButtonOneVisibility
        {
            get  { return buttonOneVisibility_; }
            set
            {
                // A read-only tree pins the button collapsed. The field is set without raising a
                // change, so a binding keeps its last shown value, which starts out collapsed.
                if (quantMethodTree_.IsReadOnly)
                {
                    buttonOneVisibility_ = Visibility.Collapsed;
                    return;
                }

                // A notification is raised only on a real change, so repeated selections with the
                // same layout do not refresh the bindings.
                if (buttonOneVisibility_ != value)
                {
                    buttonOneVisibility_ = value;
                    raisePropertyChanged("ButtonOneVisibility");
                }
            }
        }

        /// <summary>
        /// Backing field for the second context button, collapsed until a selection calls for it.
        /// </summary>
        private Visibility buttonTwoVisibility_ = Visibility.Collapsed;
        public Visibility ButtonTwoVisibility
        {
            get { return buttonTwoVisibility_; }
            set
            {
                // Same read-only rule as ButtonOneVisibility: collapsed with no notification.
                if (quantMethodTree_.IsReadOnly)
                {
                    buttonTwoVisibility_ = Visibility.Collapsed;
                    return;
                }

                if (buttonTwoVisibility_ != value)
                {
                    buttonTwoVisibility_ = value;
                    raisePropertyChanged("ButtonTwoVisibility");
                }
            }
        }
        
        /// <summary>
        /// Backing field for the third button, which carries the delete actions.
        /// </summary>
        private Visibility buttonThreeVisibility_ = Visibility.Collapsed;
        public Visibility ButtonThreeVisibility
        {
            get  { return buttonThreeVisibility_; }
            set
            {
                // Same read-only rule as the other two buttons.
                if (quantMethodTree_.IsReadOnly)
                {
                    buttonThreeVisibility_ = Visibility.Collapsed;
                    return;
                }

                if (buttonThreeVisibility_ != value)
                {
                    buttonThreeVisibility_ = value;
                    raisePropertyChanged("ButtonThreeVisibility");
                }
            }
        }

        /// <summary>
        /// Caption bound to the first button. The selection handler sets it, and it is empty when
        /// no action applies.
        /// </summary>
        private string buttonOneHeader_;
        public string ButtonOneHeader
        {
            get { return buttonOneHeader_; }
            set
            {
                if (buttonOneHeader_ != value)
                {
                    buttonOneHeader_ = value;
                    raisePropertyChanged("ButtonOneHeader");
                }
            }
        }

        /// <summary>
        /// Caption for the second button, set together with ButtonTwoVisibility.
        /// </summary>
        private string buttonTwoHeader_;
        public string ButtonTwoHeader
        {
            get { return buttonTwoHeader_; }
            set
            {
                if (buttonTwoHeader_ != value)
                {
                    buttonTwoHeader_ = value;
                    raisePropertyChanged("ButtonTwoHeader");
                }
            }
        }

        /// <summary>
        /// Caption for the third button, which is the delete caption when the node allows deletion.
        /// </summary>
        private string buttonThreeHeader_;
        public string ButtonThreeHeader
        {
            get { return buttonThreeHeader_; }
            set
            {
                if (buttonThreeHeader_ != value)
                {
                    buttonThreeHeader_ = value;
                    raisePropertyChanged("ButtonThreeHeader");
                }
            }
        }

        // INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

                
        /// <summary>
        /// Gets the property OkHeader.
        /// </summary>
        public string OkHeader
        {
            // Localized caption for the OK button, read from resources on every get and never
            // changed, so it needs no change notification.
            get { return resources.Purifier.TXT_OK; }
        }

        /// <summary>
        /// Gets the property CancelHeader.
        /// </summary>
        public string CancelHeader
        {
            // Localized caption for the Cancel button, fixed like OkHeader.
            get { return resources.Purifier.TXT_CANCEL; }
        }

        #endregion

        /// <summary>
        /// The read-only flag defaults to false and is pushed into the tree right after the XAML is
        /// built, before any selection can fire, because the button visibility setters read it.
        /// </summary>
        public QuantitationMethodDlg(bool isreadonly = false)
        {
            InitializeComponent();
            quantMethodTree_.IsReadOnly = isreadonly;
            // Listens to the inner tree view's selection so the three buttons can be rebuilt for
            // each selected node.
            quantMethodTree_.methodTree_.SelectedItemChanged += methodTree__SelectedItemChanged;
            // Restores the size saved on closing, stored as width;height;helpHeight. For example,
            // 800;600;120 gives an 800 by 600 window; only the first two parts are read here.
            Loaded += (s, e) => 
            {
                string wi = RegistryHelper.ReadString("Settings", "QuantPropertyWindowPos", "");
                if (!wi.IsNullOrWhiteSpace())
                {
                    string[] sz = wi.Split(';');
                    // Any other part count is ignored and the XAML size stays.
                    if (sz.Length == 3)
                    {
                        double wid = sz[0].ToDouble(0);
                        double hit = sz[1].ToDouble(0);
                        if (wid > 0)
                        {
                            Width = wid;
                        }
                        if (hit > 0)
                        {
                            Height = hit;
                        }
                    }
                }
            };

            // Saves the size when the window closes, in the same three-part form that Loaded
            // reads.
            Closing += (s, e) =>
            {
                // Sizes are truncated to whole numbers, so a width of 812.6 is saved as 812. The
                // third part is the current rendered height of the help row.
                string pos = string.Format("{0};{1};{2}", (int)Width, (int)Height, (int)quantMethodTree_.rowDefHelp_.ActualHeight);
                string oldpos = RegistryHelper.ReadString("Settings", "QuantPropertyWindowPos", "");
                // Writes only when the text has changed, which avoids a registry write on every
                // close.
                if (pos != oldpos)
                {
                    RegistryHelper.WriteString("Settings", "QuantPropertyWindowPos", pos);
                }
            };
        }

        /// <summary>
        /// Notifies bindings that the named property changed; with no subscriber nothing happens.
        /// </summary>
        private void raisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #region Quantitation method properties

        /// <summary>
        /// Gets or sets the quantitation method to configure.
        /// </summary>
        /// <value>
        /// The quantitation method.
        /// </value>
        public ms_quant_method QuantitationMethod
        {
            // Passes through to the tree control, which holds the method model that every handler
            // below edits.
            get { return quantMethodTree_.QuantitationMethod; }
            set
            {
                    // Assigns only when a different value is given, so setting the same method
                    // again never reaches the tree's setter.
                    if (quantMethodTree_.QuantitationMethod != value)
                    {
                        quantMethodTree_.QuantitationMethod = value;
                    }
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating whether the quantitaion method configurable
        /// options are for a ratio based method only.
        /// </summary>
        public bool IsRatiosOnly
        {
            get { return quantMethodTree_.IsRatiosOnly; }
            set
            {
                // Forwarded unchanged to the tree control, which decides which options it shows.
                quantMethodTree_.IsRatiosOnly = value;
            }
        }
        #endregion

        #region UI event handlers


        /// <summary>
        /// Validates the whole tree. If nothing blocks, it writes each value back to its model
        /// object and closes with a true result; otherwise it reveals and focuses the first
        /// blocking node and stays open.
        /// </summary>
        private void ok__Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (new WaitCursor())
                {
                    PurifierTreeViewItem blocknode = null;
                    bool canclose = true;
                    // Flattens every root depth-first into one list, skipping children that are
                    // not purifier tree items, so the checks below cover nested values as well as
                    // roots.
                    List<PurifierTreeViewItem> allnodes = new List<PurifierTreeViewItem>();
                    foreach (var root in quantMethodTree_.methodTree_.Items)
                    {
                        if (root is PurifierTreeViewItem)
                        {
                            allnodes.AddRange((root as PurifierTreeViewItem).AsDepthFirst().Where(n => n is PurifierTreeViewItem).Select(n => n as PurifierTreeViewItem));
                        }
                    }

                    // A value node blocks closing if its value is invalid or its BlockOK field
                    // holds a millisecond time stamp less than 200 ms old. For example, a stamp of
                    // 1000 checked at 1150 blocks, but checked at 1250 it does not. Ticks divided
                    // by TicksPerMillisecond gives the current time in milliseconds.
                    blocknode = allnodes.Where(node => node.IsDefinableValueNode).Where(node => !node.IsValueValid || (node.IsDynamicFieldPresent("BlockOK") && (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - node.GetDynamicFieldValue<long>("BlockOK")) < 200)).FirstOrDefault();
                    if (blocknode != null)
                    {
                        canclose = false;
                    }

                    if (canclose)
                    {
                        // Only nodes flagged as definable values are written back; structural
                        // nodes are skipped.
                        foreach (var node in allnodes)
                        {
                            if (node.IsDefinableValueNode)
                            {
                                // Each value node names its model object and the name of a
                                // one-parameter setter method on it, which is found by reflection
                                // below.
                                object sourceobject = node.GetDynamicFieldValue<object>(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName());
                                string setvalue = node.GetDynamicFieldValue<string>(QuantitationMethodTree.ItemDynamicFields_e.SetValueField.GetFieldName());
                                object instancevalue = node.Value;
                                // Converts only when the value is null or its type differs from
                                // the setter's first parameter type.
                                if (instancevalue == null || sourceobject.GetType().GetMethod(setvalue).GetParameters()[0].ParameterType != instancevalue.GetType())
                                {
                                    Type paraType = sourceobject.GetType().GetMethod(setvalue).GetParameters()[0].ParameterType;
                                    if (paraType == typeof(string))
                                    {
                                        // Concatenating with an empty string turns null into an
                                        // empty string and any other value into its string form.
                                        instancevalue = instancevalue + "";
                                    }
                                    else if (paraType == typeof(int))
                                    {
                                        if (instancevalue is double)
                                        {
                                            // A double cast to int truncates toward zero, so 3.9
                                            // becomes 3.
                                            instancevalue = (int)((double)instancevalue);
                                        }
                                        else if (instancevalue is string)
                                        {
                                            // Text that cannot be parsed becomes 0 through the
                                            // default passed to ToInt.
                                            instancevalue = (instancevalue.ToString()).ToInt(0);
                                        }
                                    }
                                }
                                // Other mismatches are passed through unchanged, leaving Invoke to
                                // accept them or throw; a throw lands in the catch below and the
                                // dialog stays open.
                                sourceobject.GetType().GetMethod(setvalue).Invoke(sourceobject, new object[] { instancevalue });
                            }
                        }

                        // Setting DialogResult closes a modally shown window; canclose is always
                        // true on this path.
                        DialogResult = canclose;
                    }
                    else if (blocknode != null)
                    {
                        // Expands the blocking node and each collapsed ancestor so the node is
                        // visible before it takes focus. The walk stops at the first node whose
                        // parent is not a purifier tree item, which is a root.
                        for (PurifierTreeViewItem node = blocknode; node.Parent != null && node != null && node != null; node = node.Parent as PurifierTreeViewItem)
                        {
                            if (!node.IsExpanded)
                            {
                                node.IsExpanded = true;
                            }

                            if (!(node.Parent is PurifierTreeViewItem))
                            {
                                break;
                            }
                        }

                        // Focus moves to the blocking node so the user can correct it; the window
                        // stays open.
                        blocknode.Focus();
                    }
                }
            }
            catch (Exception ae)
            {
                // The exception is reported through the application with a GUI source and also
                // logged; the stack trace is included only if the environment setting asks for it.
                // DialogResult stays unset, so the dialog remains open.
                PurifierGUISettings.PurifierApplication.ReportException(ae, ms_loggingmonitor.Source_e.GUI);
                PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException(ae, ms_loggingmonitor.Source_e.EXCEPTION, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the three context buttons for the newly selected node. Old handlers are cleared
        /// first, then each action flag set on the node adds its handler, caption and parameter,
        /// and visibility and captions are published together at the end.
        /// </summary>
        void methodTree__SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (sender != null && sender == quantMethodTree_.methodTree_)
            {
                // A selection that is not a purifier tree item, or an empty selection, leaves the
                // buttons as they were.
                PurifierTreeViewItem selectedNode = (sender as TreeView).SelectedItem is PurifierTreeViewItem ? (sender as TreeView).SelectedItem as PurifierTreeViewItem : null;
                if (selectedNode != null)
                {
                    // Clear up any events from the configurable buttons
                    clearButtonOneClick();
                    clearButtonTwoClick();
                    clearButtonThreeClick();

                    // Setup all the configurable button visibility
                    Visibility b1visibility = Visibility.Collapsed;
                    Visibility b2visibility = Visibility.Collapsed;
                    Visibility b3visibility = Visibility.Collapsed;

                    string b1Header = string.Empty;
                    string b2Header = string.Empty;
                    string b3Header = string.Empty;

                    // Re-enables all three buttons; the define branches and setupDeleteButton may
                    // disable them again below.
                    buttonOne_.IsEnabled = true;
                    buttonTwo_.IsEnabled = true;
                    buttonThree_.IsEnabled = true;

                    // The checks are not exclusive. When several flags are set, a later check
                    // overwrites the caption and CommandParameter an earlier one gave the same
                    // button, while every matching check attaches its own handler.
                    if (selectedNode.IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.AddRatio))
                    {
                        b1visibility = Visibility.Visible;
                        b1Header = Purifier.IDH_ADD_RATIO;
                        buttonOne_.Click += new RoutedEventHandler(addRatio_Click);
                        // The node travels with the button as CommandParameter so the click
                        // handler knows where to add.
                        buttonOne_.CommandParameter = selectedNode;
                    }

                    if (selectedNode.IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.AddNumerator))
                    {
                        b1visibility = Visibility.Visible;
                        b1Header = Purifier.IDH_ADD_NUMERATOR;
                        buttonOne_.Click += new RoutedEventHandler(addNumerator_Click);
                        buttonOne_.CommandParameter = selectedNode;
                    }

                    if (selectedNode.IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.AddDenominator))
                    {
                        b2visibility = Visibility.Visible;
                        b2Header = Purifier.IDH_ADD_DENOMINATOR;
                        buttonTwo_.Click += new RoutedEventHandler(addDenominator_Click);
                        buttonTwo_.CommandParameter = selectedNode;
                    }

                    if (selectedNode.IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.Delete))
                    {
                        b3visibility = Visibility.Visible;
                        b3Header = Purifier.IDM_DELETE;
                        // Deleting needs node-specific handling, so setupDeleteButton chooses the
                        // handler, parameter and enabled state.
                        setupDeleteButton(selectedNode);
                    }

                    if (selectedNode.IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.DefinePeptides))
                    {
                        b1visibility = Visibility.Visible;
                        b1Header = Purifier.IDH_DEFINE_PEPTIDES;
                        buttonOne_.CommandParameter = selectedNode;
                        // Defining peptides or proteins is offered only once. Both define buttons
                        // are disabled as soon as the normalisation holds either list, and
                        // doDefineProteinsOrPeptides switches from one list to the other.
                        if (this.QuantitationMethod.getNormalisation() != null)
                        {
                            if (this.QuantitationMethod.getNormalisation().havePeptides()|| this.QuantitationMethod.getNormalisation().haveProteins())
                            {
                                buttonOne_.IsEnabled = false;
                            }
                        }
                        buttonOne_.Click += new RoutedEventHandler(definePeptides_Click);
                    }

                    if (selectedNode.IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.DefineProteins))
                    {
                        b2visibility = Visibility.Visible;
                        b2Header = Purifier.IDH_DEFINE_PROTEINS;
                        if (this.QuantitationMethod.getNormalisation() != null)
                        {
                            if (this.QuantitationMethod.getNormalisation().havePeptides() || this.QuantitationMethod.getNormalisation().haveProteins())
                            {
                                buttonTwo_.IsEnabled = false;
                            }
                        }
                        // Button two carries the same selected node, so defineProteins_Click works
                        // from the same place as definePeptides_Click.
                        buttonTwo_.CommandParameter = selectedNode;
                        buttonTwo_.Click += new RoutedEventHandler(defineProteins_Click);
                    }

                    if (selectedNode.IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.AddPeptide))
                    {
                        b1visibility = Visibility.Visible;
                        b1Header = Purifier.IDH_ADD_PEPTIDE;
                        buttonOne_.CommandParameter = selectedNode;
                        buttonOne_.Click += new RoutedEventHandler(addPeptide_Click);
                    }

                    if (selectedNode.IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.AddProtein))
                    {
                        b1visibility = Visibility.Visible;
                        b1Header = Purifier.IDH_ADD_PROTEIN;
                        buttonOne_.CommandParameter = selectedNode;
                        buttonOne_.Click += new RoutedEventHandler(addProtein_Click);
                    }

                    // Publishing through the properties raises change notifications, but in
                    // read-only mode each visibility stays collapsed.
                    ButtonOneVisibility = b1visibility;
                    ButtonOneHeader = b1Header;
                    ButtonTwoVisibility = b2visibility;
                    ButtonTwoHeader = b2Header;
                    ButtonThreeVisibility = b3visibility;
                    ButtonThreeHeader = b3Header;
                }
            }
        }

        /// <summary>
        /// Appends an empty protein to the model and then builds a tree item for the last protein,
        /// so the new item mirrors the entry just added.
        /// </summary>
        void addProtein_Click(object sender, RoutedEventArgs e)
        {
            PurifierTreeViewItem selectedNode = (sender as Button).CommandParameter as PurifierTreeViewItem;
            QuantitationMethod.getNormalisation().getProteins().appendProtein(new ms_quant_normalisation_protein());
            // The last index is the count minus one; for example, after appending to two proteins
            // the new one is number 2.
            PurifierTreeViewItem t = QuantitationMethod.getNormalisation().getProteins().getProtein(QuantitationMethod.getNormalisation().getProteins().getNumberOfProteins() - 1).ToPurifierTreeViewItem(false);
            t.AdjustLeftGridWidth(2);
            Type sourceObjectType;

            // Add the protein under the proteins node, or beside the selected protein
            if (selectedNode.GetDynamicFieldType(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName(), out sourceObjectType))
            {
                if (sourceObjectType == typeof(ms_quant_normalisation_proteins))
                {
                    selectedNode.Items.Add(t);
                }
                else if (sourceObjectType == typeof(ms_quant_normalisation_protein))
                {
                    (selectedNode.Parent as TreeViewItem).Items.Add(t);
                }
            }
        }

        /// <summary>
        /// Same steps as addProtein_Click for the peptide list: the model entry is appended first
        /// and the tree item is built from the last peptide.
        /// </summary>
        void addPeptide_Click(object sender, RoutedEventArgs e)
        {
            PurifierTreeViewItem selectedNode = (sender as Button).CommandParameter as PurifierTreeViewItem;
            QuantitationMethod.getNormalisation().getPeptides().appendPeptide(new ms_quant_normalisation_peptide());
            // Count minus one is the peptide just appended.
            PurifierTreeViewItem t = QuantitationMethod.getNormalisation().getPeptides().getPeptide(QuantitationMethod.getNormalisation().getPeptides().getNumberOfPeptides() - 1).ToPurifierTreeViewItem(false);
            t.AdjustLeftGridWidth(2);
            Type sourceObjectType;
            
            // Add the peptide under the peptides node, or beside the selected peptide
            if (selectedNode.GetDynamicFieldType(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName(), out sourceObjectType))
            {
                if (sourceObjectType == typeof(ms_quant_normalisation_peptides))
                {
                    selectedNode.Items.Add(t);
                }
                else if (sourceObjectType == typeof(ms_quant_normalisation_peptide))
                {
                    (selectedNode.Parent as TreeViewItem).Items.Add(t);
                }
            }
        }

        void defineProteins_Click(object sender, RoutedEventArgs e)
        {
            PurifierTreeViewItem selectedNode = (sender as Button).CommandParameter as PurifierTreeViewItem;
            // Button two's define action shares its logic with peptides through the ispeptide
            // flag.
            doDefineProteinsOrPeptides(selectedNode, false);
        }

        void definePeptides_Click(object sender, RoutedEventArgs e)
        {
            PurifierTreeViewItem selectedNode = (sender as Button).CommandParameter as PurifierTreeViewItem;
            doDefineProteinsOrPeptides(selectedNode, true);
        }

        /// <summary>
        /// Switches the normalisation to peptides or proteins. It creates the normalisation if
        /// absent, drops the other list and its tree node, makes sure the chosen list exists, then
        /// adds one empty entry to both the model and the tree.
        /// </summary>
        private void doDefineProteinsOrPeptides(PurifierTreeViewItem normalisationNode, bool ispeptide)
        {
            if (QuantitationMethod.getNormalisation() == null)
            {
                QuantitationMethod.setNormalisation(new ms_quant_normalisation());
            }

            Type sourceObjectType;
            // When the normalisation node itself was selected, the work continues from its parent,
            // where the list nodes are searched for and added.
            if (normalisationNode.GetDynamicFieldType(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName(), out sourceObjectType) &&
                sourceObjectType == typeof(ms_quant_normalisation))
            {
                normalisationNode = normalisationNode.Parent as PurifierTreeViewItem;
            }

            // need to change the display node so delete the existing peptides or proteins
            ms_quant_normalisation normalisation = this.QuantitationMethod.getNormalisation();
            PurifierTreeViewItem definedionsNode;
            if (ispeptide)
            {
                if (normalisation.haveProteins())
                {
                    // remove the existing proteins
                    PurifierTreeViewItem addProteinNode = normalisationNode.AsDepthFirst().Where(n => n is PurifierTreeViewItem).Where(n => (n as PurifierTreeViewItem).IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.AddProtein)).Select(n => n as PurifierTreeViewItem).FirstOrDefault();
                    normalisation.dropProteins();
                    if (addProteinNode != null)
                    {
                        normalisationNode.Items.Remove(addProteinNode);
                    }
                }
                // An existing peptide list is kept, so defining again appends to it.
                if (!normalisation.havePeptides())
                {
                    normalisation.setPeptides(new ms_quant_normalisation_peptides());
                }
            }
            else
            {
                if (normalisation.havePeptides())
                {
                    // remove the existing peptides
                    PurifierTreeViewItem addPeptideNode = normalisationNode.AsDepthFirst().Where(n => n is PurifierTreeViewItem).Where(n => (n as PurifierTreeViewItem).IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.AddPeptide)).Select(n => n as PurifierTreeViewItem).FirstOrDefault();
                    normalisation.dropPeptides();
                    if (addPeptideNode != null)
                    {
                        normalisationNode.Items.Remove(addPeptideNode);
                    }
                }
                if (!normalisation.haveProteins())
                {
                    normalisation.setProteins(new ms_quant_normalisation_proteins());
                }
            }

            QuantitationMethodTree.ItemActions_e actionType = ispeptide ? QuantitationMethodTree.ItemActions_e.DefinePeptides : QuantitationMethodTree.ItemActions_e.DefineProteins;
            // Reuses an existing node that carries the define action for this kind. Otherwise a
            // list node is built from the model list and added under normalisationNode.
            definedionsNode = normalisationNode.AsDepthFirst().Where(n => n is PurifierTreeViewItem).Where(n => (n as PurifierTreeViewItem).IsQuantTreeNodeActionSet(actionType)).Select(n => (n as PurifierTreeViewItem)).FirstOrDefault();
            if (definedionsNode == null)
            {
                if (ispeptide)
                {
                    definedionsNode = normalisation.getPeptides().ToPurifierTreeViewItems(false);
                }
                else
                {
                    definedionsNode = normalisation.getProteins().ToPurifierTreeViewItems(false);
                }
                // The new list node gets the tree's container style before insertion, as the other
                // newly built subtrees here do.
                quantMethodTree_.SetNodeItemContainerStyle(definedionsNode);
                normalisationNode.Items.Add(definedionsNode);
            } 
            
            // Appends one empty entry so the user has a row to fill in; its tree item is built
            // from the last model entry just below.
            if (ispeptide)
            {
                normalisation.getPeptides().appendPeptide(new ms_quant_normalisation_peptide());
            }
            else
            {
                normalisation.getProteins().appendProtein(new ms_quant_normalisation_protein());
            }

            if (ispeptide)
            {
                PurifierTreeViewItem t = normalisation.getPeptides().getPeptide(normalisation.getPeptides().getNumberOfPeptides() - 1).ToPurifierTreeViewItem(false);
                definedionsNode.Items.Add(t);
            }
            else
            {
                PurifierTreeViewItem t = normalisation.getProteins().getProtein(normalisation.getProteins().getNumberOfProteins() - 1).ToPurifierTreeViewItem(false);
                definedionsNode.Items.Add(t);
            }
            definedionsNode.AdjustLeftGridWidth(1);

            // The list node is expanded so the new empty entry is visible at once.
            definedionsNode.IsExpanded = true;
            // Both define buttons are disabled together, matching the selection handler, which
            // disables them whenever a list exists.
            buttonOne_.IsEnabled = false;
            buttonTwo_.IsEnabled = false;
        }

        void addDenominator_Click(object sender, RoutedEventArgs e)
        {
            // Button two's add action; shares addNumeratorOrDenominator with numerators.
            addNumeratorOrDenominator(sender, e, false);
        }

        void addNumerator_Click(object sender, RoutedEventArgs e)
        {
            // Button one's add action when a ratio or numerator is selected.
            addNumeratorOrDenominator(sender, e, true);
        }

        /// <summary>
        /// Adds a report ratio that already holds one numerator and one denominator, so a new ratio
        /// is complete from the start. Both name the method's first component with coefficient 1.0,
        /// so the method must hold at least one component.
        /// </summary>
        void addRatio_Click(object sender, RoutedEventArgs e)
        {
            PurifierTreeViewItem selectedNode = (sender as Button).CommandParameter as PurifierTreeViewItem;

            ms_quant_ratio ratio = new ms_quant_ratio();
            ms_quant_numerator numerator = new ms_quant_numerator();
            // The denominator is also built as an ms_quant_numerator, and appendDenominator
            // accepts it.
            ms_quant_numerator denominator = new ms_quant_numerator();
            
            // On adding a new ratio it should have a numerator and a denominator pre-exist

            numerator.setName(QuantitationMethod.getComponentByNumber(0).getName());
            numerator.setCoefficient("1.0");
            ratio.appendNumerator(numerator);

            denominator.setName(QuantitationMethod.getComponentByNumber(0).getName());
            denominator.setCoefficient("1.0");
            ratio.appendDenominator(denominator);
            // New ratios start with the resource default name, which UniqueRatioNameCheck later
            // compares against the sibling names.
            ratio.setName(Purifier.IDS_DEFAULT_NEW_RATIO_NAME);
            QuantitationMethod.appendReportRatio(ratio);
            // If the last stored ratio carries the new name, the tree is built from that stored
            // object instead of the local one, so edits in the tree reach the ratio held by the
            // method.
            if (QuantitationMethod.getReportRatioByNumber(QuantitationMethod.getNumberOfReportRatios() - 1).getName() == ratio.getName())
            {
                ratio = QuantitationMethod.getReportRatioByNumber(QuantitationMethod.getNumberOfReportRatios() - 1);
            }

            // The ratio subtree is built with the method passed in, then styled and added as a
            // child of the selected node.
            PurifierTreeViewItem t = ratio.ToPurifierTreeViewItems(QuantitationMethod, false);
            
            t.AdjustLeftGridWidth(1);
            quantMethodTree_.SetNodeItemContainerStyle(t);
            selectedNode.Items.Add(t);
        }

        /// <summary>
        /// Detaches every handler button one may carry. Removing with a new delegate works because
        /// delegates to the same instance method compare equal, and removing one that is not
        /// attached does nothing.
        /// </summary>
        private void clearButtonOneClick()
        {
            buttonOne_.Click -= new RoutedEventHandler(addRatio_Click);
            buttonOne_.Click -= new RoutedEventHandler(addNumerator_Click);
            buttonOne_.Click -= new RoutedEventHandler(definePeptides_Click);
            buttonOne_.Click -= new RoutedEventHandler(addPeptide_Click);
            buttonOne_.Click -= new RoutedEventHandler(addProtein_Click);
            // Clearing the parameter drops the reference to the previously selected node.
            buttonOne_.CommandParameter = null;
        }

        private void clearButtonTwoClick()
        {
            // Button two only ever carries the add denominator and define proteins handlers.
            buttonTwo_.Click -= new RoutedEventHandler(addDenominator_Click);
            buttonTwo_.Click -= new RoutedEventHandler(defineProteins_Click);
            buttonTwo_.CommandParameter = null;
        }

        private void clearButtonThreeClick()
        {
            // Removes all seven delete handlers that setupDeleteButton can attach.
            buttonThree_.Click -= new RoutedEventHandler(deleteReportRatio_Click);
            buttonThree_.Click -= new RoutedEventHandler(deleteNumerator_Click);
            buttonThree_.Click -= new RoutedEventHandler(deleteDenominator_Click);
            buttonThree_.Click -= new RoutedEventHandler(deleteNormalisationPeptides_Click);
            buttonThree_.Click -= new RoutedEventHandler(deleteNormalisationPeptide_Click);
            buttonThree_.Click -= new RoutedEventHandler(deleteNormalisationProteins_Click);
            buttonThree_.Click -= new RoutedEventHandler(deleteNormalisationProtein_Click);
            buttonThree_.CommandParameter = null;
        }

        /// <summary>
        /// Chooses the delete handler and enabled state for the node and stores its target in
        /// CommandParameter. Numerator and denominator deletes get a tuple of node and ratio,
        /// because their handlers need both.
        /// </summary>
        private void setupDeleteButton(PurifierTreeViewItem node)
        {
            bool isenabled = true;
            buttonThree_.CommandParameter = node;

            // what must be deleted should be the report ratio. if the report ratio is determined then
            // the type of ratio and numerator or denominator can be determined as well.

            if (node.IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.AddNumerator))
            {
                // is the numerator or a denominator it must be a report ratio
                if (node.IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.AddDenominator))
                {
                    // is a report ratio
                    //disable the delete item if there is only one report ratio left
                    if (QuantitationMethod.getNumberOfReportRatios() <= 1)
                    {
                        isenabled = false;
                    }
                    buttonThree_.Click += new RoutedEventHandler(deleteReportRatio_Click);
                }
                else
                {
                    // Is a numerator but which numerator in which ratio.. need a tuple
                    int ratioindex = (node.Parent as TreeViewItem).Parent is TreeViewItem ? ((node.Parent as TreeViewItem).Parent as TreeViewItem).Items.IndexOf(node.Parent) : -1;
                    // An index out of range attaches no handler, so button three has no click
                    // action for this node.
                    if (ratioindex >= 0 && ratioindex < QuantitationMethod.getNumberOfReportRatios())
                    {
                        ms_quant_ratio ratio = QuantitationMethod.getReportRatioByNumber(ratioindex);

                        //disable the delete item if there is only one numerator left
                        if (ratio.getNumberOfNumerators() <= 1)
                        {
                            isenabled = false;
                        }
                        
                        buttonThree_.CommandParameter = new Tuple<PurifierTreeViewItem, ms_quant_ratio>(node, ratio);
                        buttonThree_.Click += new RoutedEventHandler(deleteNumerator_Click);
                    }
                }
            }
            else if (node.IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.AddDenominator))
            {
                // Is a denominator but which denominator in which ratio.. need a tuple
                int ratioindex = (node.Parent as TreeViewItem).Parent is TreeViewItem ? ((node.Parent as TreeViewItem).Parent as TreeViewItem).Items.IndexOf(node.Parent) : -1;
                if (ratioindex >= 0 && ratioindex < QuantitationMethod.getNumberOfReportRatios())
                {
                    ms_quant_ratio ratio = QuantitationMethod.getReportRatioByNumber(ratioindex);

                    //disable the delete item if there is only one denominator left
                    if (ratio.getNumberOfDenominators() <= 1)
                    {
                        isenabled = false;
                    }

                    buttonThree_.CommandParameter = new Tuple<PurifierTreeViewItem, ms_quant_ratio>(node, ratio);
                    buttonThree_.Click += new RoutedEventHandler(deleteDenominator_Click);
                }
            }
            else if (node.IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.AddPeptide))
            {
                // Both the peptide list node and single peptide nodes carry AddPeptide, so the
                // source object type decides whether the whole list or one peptide is deleted.
                Type sourceObjectType;
                if (node.GetDynamicFieldType(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName(), out sourceObjectType))
                {
                    if (sourceObjectType == typeof(ms_quant_normalisation_peptides))
                    {
                        buttonThree_.Click += new RoutedEventHandler(deleteNormalisationPeptides_Click);
                    }
                    else if (sourceObjectType == typeof(ms_quant_normalisation_peptide))
                    {
                        buttonThree_.Click += new RoutedEventHandler(deleteNormalisationPeptide_Click);
                    }
                }
            }
            else if (node.IsQuantTreeNodeActionSet(QuantitationMethodTree.ItemActions_e.AddProtein))
            {
                // Same split for proteins: the list node deletes the whole list and a protein node
                // deletes only itself.
                Type sourceObjectType;
                if (node.GetDynamicFieldType(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName(), out sourceObjectType))
                {
                    if (sourceObjectType == typeof(ms_quant_normalisation_proteins))
                    {
                        buttonThree_.Click += new RoutedEventHandler(deleteNormalisationProteins_Click);
                    }
                    else if (sourceObjectType == typeof(ms_quant_normalisation_protein))
                    {
                        buttonThree_.Click += new RoutedEventHandler(deleteNormalisationProtein_Click);
                    }
                }
            }
            // A report ratio, numerator or denominator that is the last of its kind stays visible
            // but disabled.
            buttonThree_.IsEnabled = isenabled;
        }

        /// <summary>
        /// Deletes one protein, using its index among its parent's children as its model number, so
        /// the children of the proteins node must follow model order. Removing the last protein
        /// also drops the whole list and its node.
        /// </summary>
        void deleteNormalisationProtein_Click(object sender, RoutedEventArgs e)
        {
            PurifierTreeViewItem proteinNode = (sender as Button).CommandParameter as PurifierTreeViewItem;
            PurifierTreeViewItem pnode = (proteinNode.Parent as PurifierTreeViewItem);
            int protnumber = pnode.Items.IndexOf(proteinNode);
            // A node not found under its parent gives -1, and then nothing is deleted.
            if (protnumber >= 0)
            {
                QuantitationMethod.getNormalisation().getProteins().deleteProtein(protnumber);
                // The model entry is deleted first, then its tree item, keeping both lists
                // aligned.
                pnode.Items.Remove(proteinNode);
                if (QuantitationMethod.getNormalisation().getProteins().getNumberOfProteins() == 0)
                {
                    doDeleteNormalisationProteins(pnode);
                }
            }
        }

        void deleteNormalisationProteins_Click(object sender, RoutedEventArgs e)
        {
            doDeleteNormalisationProteins((sender as Button).CommandParameter as PurifierTreeViewItem);
        }

        /// <summary>
        /// Drops the proteins list from the normalisation and removes the list node from its
        /// parent.
        /// </summary>
        private void doDeleteNormalisationProteins(PurifierTreeViewItem proteinsNode)
        {
            QuantitationMethod.getNormalisation().dropProteins();
            (proteinsNode.Parent as TreeViewItem).Items.Remove(proteinsNode);
        }

        /// <summary>
        /// Mirrors deleteNormalisationProtein_Click for peptides: the child index is used as the
        /// model number, and the last deletion removes the whole list.
        /// </summary>
        void deleteNormalisationPeptide_Click(object sender, RoutedEventArgs e)
        {
            PurifierTreeViewItem peptideNode = (sender as Button).CommandParameter as PurifierTreeViewItem;
            int peptidenumber = (peptideNode.Parent as TreeViewItem).Items.IndexOf(peptideNode);
            if (peptidenumber >= 0)
            {
                QuantitationMethod.getNormalisation().getPeptides().deletePeptide(peptidenumber);
                // The parent is captured before the node is removed from it, because
                // doDeletePeptidesNode needs it afterwards.
                PurifierTreeViewItem pnode = (peptideNode.Parent as PurifierTreeViewItem);
                (peptideNode.Parent as TreeViewItem).Items.Remove(peptideNode);
                if (QuantitationMethod.getNormalisation().getPeptides().getNumberOfPeptides() == 0)
                {
                    doDeletePeptidesNode(pnode);
                }
            }
        }

        void deleteNormalisationPeptides_Click(object sender, RoutedEventArgs e)
        {
            PurifierTreeViewItem peptidesNode = (sender as Button).CommandParameter as PurifierTreeViewItem;
            doDeletePeptidesNode(peptidesNode);
        }

        /// <summary>
        /// Drops the peptides list from the normalisation and removes its node from the parent
        /// node.
        /// </summary>
        private void doDeletePeptidesNode(PurifierTreeViewItem peptidesNode)
        {
            QuantitationMethod.getNormalisation().dropPeptides();
            (peptidesNode.Parent as PurifierTreeViewItem).Items.Remove(peptidesNode);
        }

        /// <summary>
        /// Deletes a denominator. The ratio node holds numerators first and denominators after
        /// them, so the denominator number is the node's position minus the numerator count.
        /// </summary>
        void deleteDenominator_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Tuple<PurifierTreeViewItem, ms_quant_ratio> cp = (sender as Button).CommandParameter as Tuple<PurifierTreeViewItem, ms_quant_ratio>;
                PurifierTreeViewItem purifierTreeNode = cp.Item1;
                PurifierTreeViewItem parenttreenode = (purifierTreeNode.Parent as PurifierTreeViewItem);
                ms_quant_numerator n = purifierTreeNode.GetDynamicFieldValue<ms_quant_numerator>(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName());
                // Counts children from the first denominator slot up to the node. For example,
                // with 2 numerators and the node at child 3, the loop passes child 2 and stops at
                // child 3, giving index 1.
                int index = 0;
                for (int i = cp.Item2.getNumberOfNumerators(); i < parenttreenode.Items.Count; i++)
                {
                    if (parenttreenode.Items[i] == purifierTreeNode)
                    {
                        break;
                    }
                    index++;
                }

                // The model entry is removed before the tree item, while the node's position is
                // still known.
                cp.Item2.deleteDenominatorByNumber(index);
                parenttreenode.Items.Remove(purifierTreeNode);
            }
        }

        /// <summary>
        /// Numerators occupy the first children of the ratio node, so the node's child index equals
        /// its numerator number; child 1 deletes numerator 1.
        /// </summary>
        void deleteNumerator_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Tuple<PurifierTreeViewItem, ms_quant_ratio> cp = (sender as Button).CommandParameter as Tuple<PurifierTreeViewItem, ms_quant_ratio>;
                PurifierTreeViewItem purifierTreeNode = cp.Item1;
                ms_quant_numerator n = purifierTreeNode.GetDynamicFieldValue<ms_quant_numerator>(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName());
                PurifierTreeViewItem parenttreenode = (purifierTreeNode.Parent as PurifierTreeViewItem);
                int index = parenttreenode.Items.IndexOf(purifierTreeNode);

                cp.Item2.deleteNumeratorByNumber(index);
                parenttreenode.Items.Remove(purifierTreeNode);
            }
        }

        /// <summary>
        /// Deletes a report ratio whose model number is its position among its parent's children.
        /// The tree item is removed only when it was found there.
        /// </summary>
        void deleteReportRatio_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                PurifierTreeViewItem purifierTreeNode = (sender as Button).CommandParameter as PurifierTreeViewItem;
                ms_quant_ratio ratio = purifierTreeNode.GetDynamicFieldValue<ms_quant_ratio>(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName());
                if (ratio != null)
                {
                    bool deletedratio = false;
                    for (int i = 0; i < (purifierTreeNode.Parent as TreeViewItem).Items.Count; i++)
                    {
                        if (purifierTreeNode == (purifierTreeNode.Parent as TreeViewItem).Items[i])
                        {
                            // The child index is used directly as the report ratio number, so the
                            // ratio nodes must follow the method's ratio order.
                            QuantitationMethod.deleteReportRatioByNumber(i);
                            deletedratio = true;
                        }
                    }
                    if (deletedratio)
                    {
                        (purifierTreeNode.Parent as TreeViewItem).Items.Remove(purifierTreeNode);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a numerator or denominator to the ratio found from the selected node. That is the
        /// node itself when its source is a ratio, or its parent when the node holds a numerator;
        /// any other source adds nothing.
        /// </summary>
        private void addNumeratorOrDenominator(object sender, RoutedEventArgs e, bool isnumerator)
        {
            PurifierTreeViewItem selectedNode = (sender as Button).CommandParameter as PurifierTreeViewItem;
            object o = selectedNode.GetDynamicFieldValue<object>(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName());
            if (o != null)
            {
                // If the selected node already has either a numerator or denominator it is simple to find the ration for the center numerator or denominator
                ms_quant_ratio ratio = null;
                PurifierTreeViewItem ratioNode = null;
                if (o is ms_quant_ratio)
                {
                    ratio = o as ms_quant_ratio;
                    ratioNode = selectedNode;
                }
                else if (o is ms_quant_numerator && selectedNode.Parent is PurifierTreeViewItem)
                {
                    // For a numerator or denominator node, the ratio is read from the parent's
                    // source object.
                    o = (selectedNode.Parent as PurifierTreeViewItem).GetDynamicFieldValue<object>(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName());
                    if (o is ms_quant_ratio)
                    {
                        ratio = o as ms_quant_ratio;
                        ratioNode = selectedNode.Parent as PurifierTreeViewItem;
                    }
                }
                if (ratio != null)
                {
                    ms_quant_numerator numerator = new ms_quant_numerator();
                    // New entries name the first component with coefficient 1.0, like those made
                    // by addRatio_Click.
                    numerator.setName(QuantitationMethod.getComponentByNumber(0).getName());
                    numerator.setCoefficient("1.0");
                    if (isnumerator)
                    {
                        ratio.appendNumerator(numerator);
                        // The tree item is built from the stored last entry rather than the local
                        // object, so edits reach the entry held by the ratio.
                        numerator = ratio.getNumeratorByNumber(ratio.getNumberOfNumerators() - 1);
                    }
                    else
                    {
                        ratio.appendDenominator(numerator);
                        numerator = ratio.getDenominatorByNumber(ratio.getNumberOfDenominators() - 1);
                    }

                    
                    PurifierTreeViewItem t = numerator.ToPurifierTreeViewItems(QuantitationMethod, false, isnumerator);
                    quantMethodTree_.SetNodeItemContainerStyle(t);
                    // Numerators go after the existing numerators, denominators at the end of the ratio
                    if (isnumerator)
                    {
                        // After appending, the count includes the new numerator, so count minus
                        // one is the slot right after the existing ones. For example, two
                        // numerators become three and the item is inserted at child 2, ahead of
                        // the denominators.
                        int numeratorcount = ratio.getNumberOfNumerators();
                        ratioNode.Items.Insert(numeratorcount - 1, t);
                    }
                    else
                    {
                        // Denominators follow all numerators, so the end of the ratio node is
                        // their place.
                        ratioNode.Items.Add(t);
                    }
                    t.AdjustLeftGridWidth(2);

                    // Clean up the button event handler from the delete node and add in a new event handler based upon this node.
                    clearButtonThreeClick();
                    // Counts have changed, so the delete button is rebuilt for the selected node;
                    // for example, a numerator that gains a sibling can now be deleted.
                    setupDeleteButton(selectedNode);
                }
            }
        }
        # endregion // UI event handlers

        #region Validation Rules

        /// <summary>
        /// Validation rule that fails with a warning when the value is null, empty or only white
        /// space. Concatenating with an empty string first turns null into an empty string.
        /// </summary>
        internal static bool EmptyStringCheck(PurifierTreeViewItem node, object value, object oldValue = null)
        {
            bool rst = !(value + "").IsNullOrWhiteSpace();
            if (!rst)
            {
                GUIUtils.DisplayWarningMessage(resources.ErrorMessagesGUI.ERR_MUST_ENTER_VALUE,true);
            }
            return rst;
        }

        /// <summary>
        /// Validation rule requiring a ratio name to differ, ignoring case, from the values of all
        /// sibling nodes; for example, Ratio1 clashes with ratio1. A null value fails without a
        /// warning.
        /// </summary>
        internal static bool UniqueRatioNameCheck(PurifierTreeViewItem node, object value, object oldValue = null)
        {
            if (value == null)
            {
                return false;
            }
            TreeViewItem parent = node.Parent as TreeViewItem;
            string newName = value.ToString();
            for (int i = 0; i < parent.Items.Count; i++)
            {
                // The node itself is skipped, so keeping its own name passes.
                if (parent.Items[i] != node)
                {
                    // Sibling values are compared as strings, and a null sibling value becomes an
                    // empty string.
                    string compareName = (parent.Items[i] as PurifierTreeViewItem).Value + "";
                    if (newName.EqualsIgnoreCase(compareName))
                    {
                        GUIUtils.DisplayWarningMessage(ErrorMessagesGUI.ERR_RATIO_NAME_NOT_UNIQUE,true);
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion // Validation Rules
        
    }
}
