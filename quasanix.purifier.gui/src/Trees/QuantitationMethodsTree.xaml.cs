using quasanix.purifier.gui.Utilities;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace quasanix.purifier.gui.Trees
{
    public partial class QuantitationMethodsTree : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Defines a dependency property that indicates a document associated with this tree.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(Lib.GUIProjectDocument), typeof(QuantitationMethodsTree),
                new PropertyMetadata(null, (d, e) => ((QuantitationMethodsTree)d).msInitialise()));

        /// <summary>
        /// Description of the method chosen in the tree. It is empty when nothing or a group
        /// heading is chosen.
        /// </summary>
        private string selectedMethodDetails_;


        /// <summary>
        /// Defines an event to be informed when the details of the selected method have changed. 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property that obtains the details of the selected QuantMethod that was selected from the TreeView.
        /// </summary>
        public string SelectedMethodDetails
        {
            get { return selectedMethodDetails_; }
            private set
            {
                if (selectedMethodDetails_ != value)
                {
                    selectedMethodDetails_ = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedMethodDetails"));
                    }
                }
            }
        }
        /// <summary>
        /// The header that can be used to announce the detail text.
        /// </summary>
        public string DetailsHeader
        {
            // Text from the resource table, for labelling the description area.
            get { return resources.Purifier.IDH_DETAILS; }
        }

        /// <summary>
        /// Getter and setter of the Document defining the underlying project.   This is in fact a dependency
        /// property to allow bindings to be set.  When set, the end user components will be re-initialised to
        /// ensure they are synchronised.
        /// </summary>
        public Lib.GUIProjectDocument Document
        {
            get { return (Lib.GUIProjectDocument)GetValue(DocumentProperty); }
            set
            {
                SetValue(DocumentProperty, value);
                // The property callback rebuilds the tree whenever the value changes by any route.
                // This setter also rebuilds it when the same value is set again.
                msInitialise();
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Document"));
                }
            }
        }

        /// <summary>
        /// Constructors the end user object.  Most of the objects are set up when 
        /// the Document has been set.
        /// </summary>
        public QuantitationMethodsTree()
        {
            // Set before InitializeComponent so the bound description starts empty rather than
            // null.
            SelectedMethodDetails = string.Empty;
            InitializeComponent();
        }

        /// <summary>
        /// Updates the values displayed on the tree view with the values from the current
        /// project.
        /// </summary>
        private void msInitialise()
        {
            // Cleared first so that setting Document again does not duplicate entries.
            quantMethodsTree_.Items.Clear();

            // configure the presentation of quantitation methods taken from the currnt
            // project.
            quasanix.msparser.ms_quant_configfile qconfig = Document.ProjectManager.MascotConfigFiles.QuantConfigFile;

            // create the hierarchy of items
            Dictionary<string, TreeViewItem> typeMap = new Dictionary<string, TreeViewItem>();
            // Methods are grouped under one node per protocol type. Groups appear in the order
            // their first method is met, and methods keep the config file order within a group.
            for (int x = 0; x < qconfig.getNumberOfMethods(); ++x)
            {
                var quantMethod = qconfig.getMethodByNumber(x);

                // do not show the None method as it applies to implicit methods - where a 
                // method is not set
                if (quantMethod.getProtocol() != null && !quantMethod.getProtocol().getType().IsNullOrWhiteSpace() && !quantMethod.getName().EqualsIgnoreCase("None"))
                {
                    string mtype = quantMethod.getProtocol().getType();
                    if (!typeMap.ContainsKey(mtype))
                    {
                        // create the type tree item
                        TreeViewItem typeTreeItem = new TreeViewItem { Header = mtype };
                        quantMethodsTree_.Items.Add(typeTreeItem);
                        typeMap[mtype] = typeTreeItem;
                    }
                    // now add the quant method to the appropriate tree type
                    typeMap[mtype].Items.Add(new TreeViewItem() { Header = quantMethod.getName() });
                }
            }
        }


        /// <summary>
        /// Called when the selection of the tree changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void quantMethodsTree__SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is TreeViewItem)
            {
                bool found = false;
                // Items are matched to methods by their header text. A group heading matches only
                // if a method has the same name, and otherwise the description is cleared.
                var valueText = (e.NewValue as TreeViewItem).Header.ToString();

                // configure the presentation of quantitation methods taken from the currnt
                // project.
                quasanix.msparser.ms_quant_configfile qconfig = Document.ProjectManager.MascotConfigFiles.QuantConfigFile;

                // configure the quantitation method
                for (int i = 0; i < qconfig.getNumberOfMethods(); ++i)
                {
                    var quantMethod = qconfig.getMethodByNumber(i);
                    // The comparison is case sensitive and the first method with that name wins.
                    if (quantMethod.getName().Equals(valueText))
                    {
                        SelectedMethodDetails = quantMethod.getDescription();
                        // The tooltip repeats the description so long text can be read in full.
                        tbQuentMethodDetails_.ToolTip = this.SelectedMethodDetails;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    SelectedMethodDetails = string.Empty;
                }
            }
        }

        /// <summary>
        /// Called when the end user presses the edit button
        /// This is used to activate the quantitation details method dialog
        /// </summary>
        /// <param name="sender">The object that invoked the event</param>
        /// <param name="e">For normal events this gives access to relevant parameters of the
        /// event, e.g. arguments.  The args have no relevant entries in this case.</param>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Nothing opens unless the selected node's text names a method. Every method whose
            // name matches opens its own dialog in turn.
            if (quantMethodsTree_.SelectedItem is TreeViewItem)
            {
                var valueText = (quantMethodsTree_.SelectedItem as TreeViewItem).Header.ToString();

                // configure the presentation of quantitation methods taken from the currnt
                // project.
                quasanix.msparser.ms_quant_configfile qconfig = Document.ProjectManager.MascotConfigFiles.QuantConfigFile;

                // configure the quantitation method
                for (int i = 0; i < qconfig.getNumberOfMethods(); ++i)
                {
                    var qMethod = qconfig.getMethodByNumber(i);
                    if (qMethod.getName().Equals(valueText))
                    {
                        string title = String.Format("{0} {1}", resources.Purifier.IDH_QUANTITATION_METHOD, qMethod.getName());
                        Dialogs.QuantitationMethodDlg qdlg = new Dialogs.QuantitationMethodDlg(true)
                        {
                            Title = title,
                            QuantitationMethod = qMethod,
                            Width = 650,
                            Height = 600,
                            MaxWidth = 700,
                            MinWidth = 650,
                            MinHeight = 400,
                            Owner = this.FindParent<Window>()
                        };
                        qdlg.BusyShowDialog();
                    }
                }
            }
        }
    }
}
