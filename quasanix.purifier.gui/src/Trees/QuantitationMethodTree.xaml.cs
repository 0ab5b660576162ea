/*
 * Shows a quantitation method as a tree of PurifierTreeViewItem nodes and fills an HTML help pane
 * with the selected node's help text. Setting QuantitationMethod or IsRatiosOnly clears the tree
 * and rebuilds it from the method through ToPurifierTreeViewItems, which also receives the
 * read-only and ratios-only flags. The constructor hooks up the selection handler and shows a
 * blank help page. On Loaded, it splits the height between the tree and help rows using a value
 * stored in the registry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.settings;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Trees
{
    /// <summary>
    /// Interaction logic for qauntitationMethodTree.xaml
    /// </summary>
    public partial class QuantitationMethodTree : UserControl
    {
        private bool isRatiosOnly_ = false;
        private ms_quant_method method_ = null;
        private bool readonly_ = false;

        
        public bool IsReadOnly
        {
            get { return readonly_; }
            set
            {
                // Swapping in null and back is how a flag change forces a rebuild: the
                // QuantitationMethod setter rebuilds only when the reference changes. If no method
                // is set, only the flag changes.
                if (readonly_ != value)
                {
                    ms_quant_method temp = this.QuantitationMethod;
                    this.QuantitationMethod = null;                 // causes the tree to be cleared.

                    readonly_ = value;

                    this.QuantitationMethod = temp;
                }
            }
        }
        public ms_quant_method QuantitationMethod
        {
            get { return this.method_; }
            set
            {
                // Reference comparison, so assigning the same object again does not rebuild the
                // tree.
                if (this.method_ != value)
                {
                    this.method_ = value;
                    this.initialiseTree();
                }
            }
        }
        public bool IsRatiosOnly
        {
            get { return isRatiosOnly_; }
            set
            {
                if (isRatiosOnly_ != value)
                {
                    isRatiosOnly_ = value;
                    initialiseTree();
                }
            }
        }

        /// <summary>
        /// Head block wrapped around every help page, so empty and filled help pages share one
        /// background and font.
        /// </summary>
        private string htmlStyle_ = "<head>\r\n<style>\r\nbody {\r\n    background-color: #DCDCDC;\r\n    font-family: sans-serif;\r\n    font-size: 12px;\r\n}\r\n</style>\r\n</head>";

        /// <summary>
        /// These names serve as string keys for a node's dynamic fields; HelpText is looked up
        /// through its ToString() name.
        /// </summary>
        public enum ItemDynamicFields_e
        {
            HelpText = 0,
            SetValueField,
            SourceObject,
            ItemAction
        }

        /// <summary>
        /// Values are distinct powers of two, so several actions can be combined in one flags
        /// value.
        /// </summary>
        public enum ItemActions_e
        {
            AddRatio = (1 << 0),
            Delete = (1 << 1),
            AddNumerator = (1 << 2),
            AddDenominator = (1 << 3),
            DefinePeptides = (1 << 4),
            DefineProteins = (1 << 5),
            AddPeptide = (1 << 6),
            AddProtein = (1 << 7)
        }

        /// <summary>
        /// Applies the HeaderFormattingStyles resource to each node that AsDepthFirst yields from
        /// the given root.
        /// </summary>
        internal void SetNodeItemContainerStyle(PurifierTreeViewItem root)
        {
            foreach (var child in root.AsDepthFirst())
                child.ItemContainerStyle = this.Resources["HeaderFormattingStyles"] as Style;
        }

        private void msInitialise()
        {
            methodTree_.SelectedItemChanged += methodTree__SelectedItemChanged;
            // Shows an empty styled page so the help pane is blank before anything is selected.
            helpText_.NavigateToString("<html>" + htmlStyle_ + "<body scroll=\"auto\"></body></html>");
        }
        
        private void initialiseTree()
        {
            // Clearing first keeps a rebuild from adding to the old nodes; with a null method the
            // tree is left empty.
            methodTree_.Items.Clear();
            if (this.QuantitationMethod != null)
            {
                foreach (PurifierTreeViewItem tree in this.QuantitationMethod.ToPurifierTreeViewItems(this.IsReadOnly, this.IsRatiosOnly))
                {
                    this.SetNodeItemContainerStyle(tree);
                    methodTree_.Items.Add(tree);
                }
            }
        }

        void methodTree__SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if ((methodTree_.SelectedItem != null) && (methodTree_.SelectedItem is PurifierTreeViewItem))
            {
                string s = String.Empty;

                // When the node has no help text, an empty body is shown; otherwise the text is
                // placed inside one paragraph.
                if (!(methodTree_.SelectedItem as PurifierTreeViewItem).GetDynamicFieldValue<string>(QuantitationMethodTree.ItemDynamicFields_e.HelpText.ToString(), ref s))
                    s = "<html>" + htmlStyle_ + "<body scroll=\"auto\"></body></html>";
                else
                    s = "<html>" + htmlStyle_ + "<body scroll=\"auto\"><p>" + s + "</p></body></html>";

                helpText_.NavigateToString(s);
            }
        }

        public QuantitationMethodTree()
        {
            InitializeComponent();
            this.msInitialise();

            this.Loaded += (s, e) =>
                {
                    double tree = 75.0;
                    double help = 25.0;
                    // The stored value is expected as three semicolon-separated parts; the first
                    // is ignored, the second is the total and the third is the help share.
                    String windowPosition = RegistryHelper.ReadString("Settings", "QuantPropertyWindowPos", "", RegistryHelper.RegistryKey_e.CURRENT_USER);

                    if (!windowPosition.IsNullOrWhiteSpace())
                    {
                        string[] item = windowPosition.Split(new char[] { ';' });
                        if (item.Length == 3)
                        {
                            double total = item[1].ToDouble(0.0);
                            double helpi = item[2].ToDouble(0.0);
                            // For "a;100;30" the tree gets 70 and help 30. A missing value, a
                            // wrong part count, or a total that parses to zero or less keeps the
                            // 75/25 default.
                            if (total > 0)
                            {
                                tree = total - helpi;
                                help = helpi;
                            }
                        }
                    }
                    // Star units make the two rows share the available height in proportion to
                    // these numbers.
                    rowDefTree_.Height = new System.Windows.GridLength(tree, System.Windows.GridUnitType.Star);
                    rowDefHelp_.Height = new System.Windows.GridLength(help, System.Windows.GridUnitType.Star);
                };
        }
    }
}
