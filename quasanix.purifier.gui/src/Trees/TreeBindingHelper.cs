namespace quasanix.purifier.gui.Trees
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using DevExpress.Xpf.Bars;
    using DevExpress.Xpf.Docking;
    using DevExpress.Xpf.Layout.Core;
    using quasanix.purifier.gui.events;
    using quasanix.purifier.gui.Lib;
    using quasanix.purifier.gui.settings;
    using quasanix.purifier.gui.Utilities;
    using quasanix.purifier_api;
    using quasanix.purifier_api.Events;

    /// <summary>
    /// Helper class for binding a tree to a user interface elements.
    /// </summary>
    public class TreeBindingHelper : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Backing field for the Tree property.
        /// </summary>
        private IPurifierTree tree_;

        /// <summary>
        /// Backing field for the panel property.
        /// </summary>
        private LayoutPanel panel_;
                
        /// <summary>
        /// The GUI application window.
        /// </summary>
        private IPurifierGUIApplication window_;
        
        /// <summary>
        /// Layout group that the panel was last contained within.
        /// </summary>
        private LayoutGroup layoutGroup_;

        /// <summary>
        /// Backing field for PanelClosedNotifier property.
        /// </summary>
        private PropertyChangeNotifier panelClosedNotifier_;
        
        /// <summary>
        /// Gets the type of the referenced tree.
        /// </summary>
        /// <value>
        /// The tree type.
        /// </value>
        private TreeType_e treeType
        {
            // Read from the tree on every access, so the tree must be non-null for the lifetime of
            // the helper.
            get
            {
                return this.tree_.TreeType;
            }
        }
                
        #region Panel and Window Bindings
        
        /// <summary>
        /// Backing field for the PanelVisibility property.
        /// </summary>
        private Visibility panelVisibility_;
        
        /// <summary>
        /// Gets or sets the visibility property for the bound panel.
        /// </summary>
        /// <value>
        /// The visibility of the bound panel.
        /// </value>
        public Visibility PanelVisibility
        {
            get
            {
                return this.panelVisibility_;
            }

            set
            {
                // setPanelVisibility drives the dock layout manager, which must run on the UI
                // thread. Callers on other threads are routed through the window.
                if (GUIUtils.IsUIThread)
                {
                    this.setPanelVisibility(value);
                }
                else
                {
                    this.window_.InvokeOnUIThread(() => { this.setPanelVisibility(value); });
                }
            }
        }

        /// <summary>
        /// Backing field for the IsMenuItemChecked property.
        /// </summary>
        private bool isMenuItemChecked_;

        /// <summary>
        /// Gets or sets the is checked state of the bound menu item.
        /// </summary>
        /// <value>
        /// The is checked property.
        /// </value>
        public bool IsMenuItemChecked
        {
            get
            {
                return this.isMenuItemChecked_;
            }

            set
            {
                this.isMenuItemChecked_ = value;
                this.RaisePropertyChanged("IsMenuItemChecked");
            }
        }

        /// <summary>
        /// Backing field for the IsMenuItemEnabled property.
        /// </summary>
        private bool isMenuItemEnabled_;

        /// <summary>
        /// Gets or sets the is enabled state of the bound menu item.
        /// </summary>
        /// <value>
        /// The is enabled property.
        /// </value>
        public bool IsMenuItemEnabled
        {
          get
          {
              // Reports disabled whenever the main window is disabled, whatever the stored flag
              // says. window__IsEnabledChanged re-raises this property so the bound menu item
              // picks up the change.
              return this.isMenuItemEnabled_ && this.window_.ApplicationMainWindow.IsEnabled;
          }

          set
          {
              this.isMenuItemEnabled_ = value;
              this.RaisePropertyChanged("IsMenuItemEnabled");
          }
        }
        
        /// <summary>
        /// Backing field for has been shown.
        /// </summary>
        private bool hasBeenShown_;
        
        /// <summary>
        /// Gets the referenced panel.
        /// </summary>
        /// <value>
        /// The panel.
        /// </value>
        public LayoutPanel Panel
        {
            get
            {
                return this.panel_;
            }
        }
        
        /// <summary>
        /// Gets the referenced tree.
        /// </summary>
        /// <value>
        /// The tree.
        /// </value>
        public IPurifierTree Tree
        {
            get
            {
                return this.tree_;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeBindingHelper"/> class.
        /// </summary>
        /// <param name="tree">The tree to bind.</param>
        /// <param name="panel">The panel to bind the tree to.</param>
        /// <param name="window">The window.</param>
        public TreeBindingHelper(IPurifierTree tree, LayoutPanel panel, IPurifierGUIApplication window)
        {
            this.tree_ = tree;
            this.panel_ = panel;
            this.window_ = window;
            this.initialise();
        }
        
        /// <summary>
        /// Initialises this instance.
        /// </summary>
        private void initialise()
        {
            this.panel_.SetBinding(LayoutPanel.ContentProperty, new Binding("TreeUIElement") { Source = this.tree_ });
            // Subscribed before the switch below sets the initial visibility, so that first
            // assignment already syncs the menu checked and enabled state.
            this.PropertyChanged += this.treeBindingHelper_PropertyChanged;

            // TwoWay, so visibility changes made on the panel itself flow back through the
            // PanelVisibility setter.
            this.panel_.SetBinding(LayoutPanel.VisibilityProperty, new Binding("PanelVisibility") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            // Watches LayoutPanel.IsClosed, which raises no event here. The notifier is released
            // in Dispose.
            this.panelClosedNotifier_ = new PropertyChangeNotifier(this.panel_, LayoutPanel.IsClosedProperty);
            this.panelClosedNotifier_.ValueChanged += this.panelClosedNotifier__ValueChanged;

            switch (this.treeType)
            {
                case TreeType_e.Precursor:
                    this.setupMenuBinding(this.window_.MenuShowPrecursors);
                    this.PanelVisibility = Visibility.Hidden;
                    this.window_.MenuShowPrecursors.ItemClick += new ItemClickEventHandler(this.menu__Click);
                    // Set after the visibility. Hiding never disables the item, so this explicit
                    // false is what leaves the menu disabled until the panel is shown.
                    this.IsMenuItemEnabled = false;
                    break;

                case TreeType_e.Source:
                    this.setupMenuBinding(this.window_.MenuShowAcquisition);
                    this.PanelVisibility = Visibility.Visible;
                    this.window_.MenuShowAcquisition.ItemClick += new ItemClickEventHandler(this.menu__Click);
                    this.IsMenuItemEnabled = true;
                    break;

                case TreeType_e.PeakList:
                      this.setupMenuBinding(this.window_.MenuShowPeakLists);
                      this.PanelVisibility = Visibility.Hidden;
                      this.window_.MenuShowPeakLists.ItemClick += new ItemClickEventHandler(this.menu__Click);
                      // Only the peak list tree listens for detection results, which may make its
                      // panel visible and select a peak list.
                      this.window_.PeakListsManager.PeakDetectionFinished += new PeakDetectionCompletedHandler(this.window__PeakDetectionFinished);
                      this.IsMenuItemEnabled = false;
                      break;

                case TreeType_e.Searches:
                    this.setupMenuBinding(this.window_.MenuShowSearches);
                    this.PanelVisibility = Visibility.Hidden;
                    this.window_.MenuShowSearches.ItemClick += new ItemClickEventHandler(this.menu__Click);
                    this.IsMenuItemEnabled = false;
                    break;

                case TreeType_e.Proteins:
                    this.setupMenuBinding(this.window_.MenuShowProteins);
                    this.PanelVisibility = Visibility.Hidden;
                    this.window_.MenuShowProteins.ItemClick += new ItemClickEventHandler(this.menu__Click);
                    this.IsMenuItemEnabled = false;
                    break;

                // Visibility and enabled state are set before the binding is made here. The
                // binding reads the current values when it is created.
                case TreeType_e.Calculator:
                    this.PanelVisibility = Visibility.Hidden;
                    this.IsMenuItemEnabled = false;
                    this.setupMenuBinding(this.window_.MenuShowCalculator);
                    this.window_.MenuShowCalculator.ItemClick += new ItemClickEventHandler(this.menu__Click);
                    break;
            }

            this.window_.ApplicationMainWindow.IsEnabledChanged += new DependencyPropertyChangedEventHandler(this.window__IsEnabledChanged);
            this.window_.PropertyChanged += new PropertyChangedEventHandler(this.window__PropertyChanged);

            // Only trees hosted as WinForms controls get file drag and drop. Implementers of
            // IPurifierWinFormsTree must derive from System.Windows.Forms.Control for these casts.
            if (this.Tree is IPurifierWinFormsTree)
            {
                (this.Tree as System.Windows.Forms.Control).AllowDrop = true;
                (this.Tree as System.Windows.Forms.Control).DragEnter += new System.Windows.Forms.DragEventHandler(this.treeBindingHelper_DragEnter);
                (this.Tree as System.Windows.Forms.Control).DragDrop += new System.Windows.Forms.DragEventHandler(this.treeBindingHelper_DragDrop);
            }
        }

        /// <summary>
        /// Handles the DragDrop event of the treeBindingHelper_DragDrop control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.DragEventArgs"/> instance containing the event data.</param>
        private void treeBindingHelper_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // The WPF DataFormats.FileDrop name is checked against a WinForms data object. Both
            // frameworks use the same "FileDrop" format name.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                IPurifierGUIApplicationExtensionMethods.HandleFilesDragAndDrop(PurifierGUISettings.PurifierApplication, files);
            }
        }

        /// <summary>
        /// Handles the DragEnter event of the treeBindingHelper_DragEnter control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.DragEventArgs"/> instance containing the event data.</param>
        private void treeBindingHelper_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Without an effect other than None, WinForms never raises DragDrop for the drag.
                e.Effect = System.Windows.Forms.DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Sets the panel visibility.
        /// </summary>
        /// <param name="value">The value.</param>
        private void setPanelVisibility(Visibility value)
        {
            // Only a real change updates the field, marks the panel as shown and moves it in the
            // dock layout. The field starts as Visible, the default of the enum, so an initial
            // request for Visible changes nothing and leaves hasBeenShown_ false.
            if (this.panelVisibility_ != value)
            {
                this.panelVisibility_ = value;
                if ((value != Visibility.Hidden) && (!this.hasBeenShown_))
                {
                    this.hasBeenShown_ = true;
                }

                // A panel with no parent group is left where it is. The field is still updated and
                // the change still raised.
                if (this.panel_.Parent != null)
                {
                    if (value == Visibility.Hidden)
                    {
                        if (this.panel_.Parent != null)
                        {
                            // Remembered so that showing the panel again can dock it back into the
                            // same group.
                            this.layoutGroup_ = this.panel_.Parent;
                            this.panel_.Parent.GetDockLayoutManager().DockController.Hide(this.panel_);
                        }
                        else
                        {
                            this.layoutGroup_ = null;
                        }
                    }
                    else if (value == Visibility.Visible)
                    {
                        // First looks for another visible pane in the remembered group, then
                        // retries against any visible pane. If neither is found, the panel is not
                        // docked, but PanelVisibility still reports Visible. Collapsed takes
                        // neither branch.
                        LayoutPanel lp = findDockablePanel(this.layoutGroup_);
                        if (lp != null)
                        {
                            // Fill docks the panel as a tab alongside lp. Multi-line headers keep
                            // every tab title visible.
                            lp.GetDockLayoutManager().DockController.Dock(panel_, lp, DockType.Fill);
                            if (lp.Parent != null)
                            {
                                lp.Parent.TabHeaderLayoutType = TabHeaderLayoutType.MultiLine;
                            }
                        }
                        else if (this.layoutGroup_ != null)
                        {
                            // retry without layout group.
                            lp = findDockablePanel(null);
                            if (lp != null)
                            {
                                lp.GetDockLayoutManager().DockController.Dock(panel_, lp, DockType.Fill);
                                if (lp.Parent != null)
                                {
                                    lp.Parent.TabHeaderLayoutType = TabHeaderLayoutType.MultiLine;
                                }
                            }
                        }
                    }
                }
            }
            
            // Raised even when the value did not change. The Source tree relies on this: its
            // initial Visible request is not a change, yet the event still drives the menu item to
            // checked and enabled.
            this.RaisePropertyChanged("PanelVisibility");
        }
        
        /// <summary>
        /// Handles the SearchSubmitted event of the SearchClient control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="MascotSearchSubmittedEventArgs"/> instance containing the event data.</param>
        internal void SearchClient_SearchSubmitted(object sender, MascotSearchSubmittedEventArgs args)
        {
            // May arrive off the UI thread, so the work is queued on the main window dispatcher at
            // Render priority. A panel the user has closed is not reopened.
            this.window_.ApplicationMainWindow.Dispatcher.BeginInvoke(
                (Action)delegate()
                {
                    if ((this.PanelVisibility == Visibility.Hidden) || (this.PanelVisibility == Visibility.Collapsed))
                    {
                        if (!this.panel_.IsClosed)
                        {
                            this.PanelVisibility = Visibility.Visible;
                        }
                    }

                    this.window_.ApplicationMainWindow.RequestRefresh();
                    this.window_.ExplorerTreesManager.SearchResultsTree.Refresh();
                }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Handles the SearchCompleted event of the SearchClient control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="MascotSearchSubmittedEventArgs"/> instance containing the event data.</param>
        internal void SearchClient_SearchCompleted(object sender, MascotSearchSubmittedEventArgs args)
        {
            // Queued on the main window dispatcher at Render priority, like the submitted handler.
            this.window_.ApplicationMainWindow.Dispatcher.BeginInvoke(
                (Action)delegate()
                {
                    this.window_.ApplicationMainWindow.RequestRefresh();
                    this.window_.ExplorerTreesManager.SearchResultsTree.Refresh();
                }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Handles the PeakDetectionFinished event of the window_ control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="PeakDetectionCompletedEventArgs"/> instance containing the event data.</param>
        private void window__PeakDetectionFinished(object sender, PeakDetectionCompletedEventArgs args)
        {
            // Show if there are any peak lists available.
            if ((args.Manager.HasPeakLists) &&
                (this.PanelVisibility == Visibility.Hidden) &&
                (!this.panel_.IsClosed))
            {
                // Shown only when peak lists exist, the panel is hidden and the user has not
                // closed it.
                this.PanelVisibility = Visibility.Visible;
            }
            // Update the peak lists
            if (this.tree_ is PurifierPeakListTree)
            {
                (this.tree_ as PurifierPeakListTree).UpdateProjectPeakLists(args.Manager, args.ProjectIndex);
                // A cancelled detection still refreshes the tree, but it does not change the
                // active tree or the selection.
                if (args.Status != PeakDetectionCompletedEventArgs.PeakListCompletionStatus_e.CANCELLED)
                {
                    PurifierGUISettings.PurifierApplication.ExplorerTreesManager.ActiveTree = this.Tree;
                    PeakListTreeProjectManagerNode managerNode = null;
                    foreach (IPurifierTreeNode n in this.tree_.GetNodes())
                    {
                        if (n is PeakListTreeProjectManagerNode)
                        {
                            if ((n as PeakListTreeProjectManagerNode).ProjectManager == args.Manager)
                            {
                                managerNode = n as PeakListTreeProjectManagerNode;
                                break;
                            }
                        }
                    }

                    // Only a manager node that was still collapsed is expanded and given a
                    // selection. An already expanded node keeps whatever the user selected.
                    if ((managerNode != null) && (!managerNode.Expanded))
                    {
                        managerNode.SilentlyExpand();
                        if (args.Manager.IsIndependentMultifile == false)
                        {
                            // Select first peak list or one that matches the current scan
                            if (managerNode.Nodes.Count > 0)
                            {
                                PeakListTreeSummedScanNode summedNode = null;
                                // With a single child, the first summed scan in depth-first order
                                // is chosen. Otherwise the summed scan whose child scan matches
                                // the current selection is chosen. With no selected scan, nothing
                                // is chosen.
                                if (managerNode.Nodes.Count == 1)
                                {
                                    summedNode = managerNode.AsDepthFirst().Where(n => n is PeakListTreeSummedScanNode).Select(n => n as PeakListTreeSummedScanNode).FirstOrDefault();
                                }
                                else if (PurifierGUISettings.PurifierApplication.ExplorerTreesManager.SelectedScan != null)
                                {
                                    summedNode = managerNode.AsDepthFirst().Where(n => n is PeakListTreeScanNode && (n as PeakListTreeScanNode).Scan == PurifierGUISettings.PurifierApplication.ExplorerTreesManager.SelectedScan).Select(n => n.ParentNode as PeakListTreeSummedScanNode).FirstOrDefault();
                                }

                                if (summedNode != null)
                                {
                                    PurifierGUISettings.PurifierApplication.ExplorerTreesManager.SelectedSummedScan = summedNode.SummedScan;
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles the PropertyChanged event of the window_ control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void window__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each tree auto-shows at most once, when the active project first has content for it.
            // hasBeenShown_ stops a panel the user hid from being reopened on later project
            // switches.
            if (e.PropertyName == "ActiveProjectManager")
            {
                IProjectManager pm = this.window_.ActiveProjectManager;
                if (pm != null)
                {
                    switch (this.treeType)
                    {
                        case TreeType_e.Precursor:
                            if (!this.hasBeenShown_)
                            {
                                this.PanelVisibility = Visibility.Visible;
                            }

                            break;
                        case TreeType_e.Source:
                            if (!this.hasBeenShown_)
                            {
                                this.PanelVisibility = Visibility.Visible;
                            }

                            break;
                        case TreeType_e.PeakList:
                            if ((!this.hasBeenShown_) && (pm.HasPeakLists))
                            {
                                this.PanelVisibility = Visibility.Visible;
                            }

                            break;
                        case TreeType_e.Searches:
                            if ((!this.hasBeenShown_) && (pm.HasSearches))
                            {
                                this.PanelVisibility = Visibility.Visible;
                            }

                            break;
                        case TreeType_e.Proteins:
                            // A null AnyPeptideSummaryMatches counts as no matches.
                            if ((!this.hasBeenShown_) && pm.HasSearches && pm.LoadedSearch != null && pm.LoadedSearch.AnyPeptideSummaryMatches.HasValue && pm.LoadedSearch.AnyPeptideSummaryMatches.Value)
                            {
                                this.PanelVisibility = Visibility.Visible;
                            }

                            break;
                        case TreeType_e.Calculator:
                            // The calculator is shown only when the project has at least one
                            // fragmentation or one digest.
                            if ((!this.hasBeenShown_) && pm.DistillerData != null && ((pm.DistillerData.Fragmentations != null && pm.DistillerData.Fragmentations.Count > 0) ||
                                (pm.DistillerData.Digests != null && pm.DistillerData.Digests.Count > 0)))
                            {
                                this.PanelVisibility = Visibility.Visible;
                            }
                            break;
                    }
                }
                else
                {
                    // With no active project, every menu item except Source is unchecked and
                    // disabled. Unchecking hides the panel through
                    // treeBindingHelper_PropertyChanged.
                    if (this.treeType != TreeType_e.Source)
                    {
                        this.IsMenuItemChecked = false;
                        this.IsMenuItemEnabled = false;
                    }
                }
            }
            else if (e.PropertyName == "SelectedSearch")
            {
                IProjectManager pm = this.window_.ActiveProjectManager;
                // Covers a search that loads after the project became active. The same rules as
                // the Proteins case above apply.
                if ((pm != null) && (this.treeType == TreeType_e.Proteins) && (!this.hasBeenShown_) && pm.HasSearches && pm.LoadedSearch != null) 
                {
                    if (pm.LoadedSearch.AnyPeptideSummaryMatches.HasValue)
                    {
                        if (pm.LoadedSearch.AnyPeptideSummaryMatches.Value)
                        {
                            this.PanelVisibility = Visibility.Visible;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles the IsEnabledChanged event of the window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void window__IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged("IsMenuItemEnabled");
        }

        /// <summary>
        /// Handles the ValueChanged event of the panelClosedNotifier control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void panelClosedNotifier__ValueChanged(object sender, EventArgs e)
        {
            // Closing the panel unchecks the menu item. That in turn sets PanelVisibility to
            // Hidden through treeBindingHelper_PropertyChanged.
            if ((this.panel_.IsClosed) && (this.IsMenuItemChecked))
            {
                this.IsMenuItemChecked = false;
            }
        }

        /// <summary>
        /// Sets up the menu binding.
        /// </summary>
        /// <param name="menu">The menu to bind.</param>
        private void setupMenuBinding(BarCheckItem menu)
        {
            // TwoWay, so clicking the check item writes IsMenuItemChecked, which then shows or
            // hides the panel.
            menu.SetBinding(BarCheckItem.IsCheckedProperty, new Binding("IsMenuItemChecked") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            // OneWay, because the enabled state is owned by this helper and the main window.
            menu.SetBinding(BarCheckItem.IsEnabledProperty, new Binding("IsMenuItemEnabled") { Source = this });
        }

        /// <summary>
        /// Finds a dockable panel.
        /// </summary>
        /// <param name="parentLayoutGroup">The parent layout group.</param>
        /// <returns>The dockable panel.</returns>
        private LayoutPanel findDockablePanel(LayoutGroup parentLayoutGroup = null)
        {
            // Candidates are tried in a fixed order, and the first visible pane other than this
            // one wins. Null means no other pane is visible.
            if (this.isPossibleDockPanel(this.window_.PaneAcquisition, parentLayoutGroup))
            {
                return this.window_.PaneAcquisition;
            }
            else if (this.isPossibleDockPanel(this.window_.PanePrecursors, parentLayoutGroup))
            {
                return this.window_.PanePrecursors;
            }
            else if (this.isPossibleDockPanel(this.window_.PanePeakLists, parentLayoutGroup))
            {
                return this.window_.PanePeakLists;
            }
            else if (this.isPossibleDockPanel(this.window_.PaneSearchResults, parentLayoutGroup))
            {
                return this.window_.PaneSearchResults;
            }
            else if (this.isPossibleDockPanel(this.window_.PaneProteins, parentLayoutGroup))
            {
                return this.window_.PaneProteins;
            }
            else if (this.isPossibleDockPanel(this.window_.PaneCalculator, parentLayoutGroup))
            {
                return this.window_.PaneCalculator;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Determines if <paramref name="pane"/> could act as the dockable panel.
        /// </summary>
        /// <param name="pane">The panel to check.</param>
        /// <param name="parentLayoutGroup">The parent layout group to target the same docking group.</param>
        /// <returns>True if <paramref name="pane"/> could act as the dockable panel, false otherwise.</returns>
        private bool isPossibleDockPanel(LayoutPanel pane, LayoutGroup parentLayoutGroup = null)
        {
            if (parentLayoutGroup != null)
            {
                // With a target group, the pane must sit directly in that group. Without one, any
                // visible pane other than this panel qualifies.
                return (this.panel_ != pane) && pane.IsVisible && (pane.Parent != null) && (pane.Parent == parentLayoutGroup);
            }
            else
            {
                return (this.panel_ != pane) && pane.IsVisible;
            }
        }

        /// <summary>
        /// Handles the Click event of the menu.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void menu__Click(object sender, RoutedEventArgs e)
        {
            // Events already handled by another listener are ignored. Each branch marks the event
            // handled so no other listener acts on it again.
            if (!e.Handled)
            {
                if ((e.Source is MenuItem) && ((e.Source as MenuItem).IsCheckable))
                {
                    if ((e.Source as MenuItem).IsChecked)
                    {
                        // A closed panel is reopened before it is shown, otherwise setting the
                        // visibility alone would leave it closed.
                        if (this.panel_.IsClosed)
                        {
                            this.panel_.Closed = false;
                        }

                        if (this.PanelVisibility == Visibility.Hidden)
                        {
                            this.PanelVisibility = Visibility.Visible;
                        }

                        e.Handled = true;
                    }
                    else
                    {
                        this.PanelVisibility = Visibility.Hidden;
                        e.Handled = true;
                    }
                }
                else if (e.Source is BarCheckItem)
                {
                    // IsChecked is nullable here, and null is handled the same as unchecked, which
                    // hides the panel.
                    if ((e.Source as BarCheckItem).IsChecked.HasValue && (e.Source as BarCheckItem).IsChecked.Value)
                    {
                        if (this.panel_.IsClosed)
                        {
                            this.panel_.Closed = false;
                        }

                        if (this.PanelVisibility == Visibility.Hidden)
                        {
                            this.PanelVisibility = Visibility.Visible;
                        }

                        e.Handled = true;
                    }
                    else
                    {
                        this.PanelVisibility = Visibility.Hidden;
                        e.Handled = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Notification property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="p">The property of the property changed event.</param>
        private void RaisePropertyChanged(string p)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
        
        /// <summary>
        /// Handles the PropertyChanged event of the PanelVisibility control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void treeBindingHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Keeps the menu check mark and the panel visibility in step in both directions. Each
            // branch assigns only on a mismatch, so the two properties settle after one round
            // instead of looping.
            if (e.PropertyName == "PanelVisibility")
            {
                if ((this.PanelVisibility == Visibility.Hidden) && (this.IsMenuItemChecked))
                {
                    this.IsMenuItemChecked = false;
                }
                else if ((this.PanelVisibility != Visibility.Hidden) && (!this.IsMenuItemChecked))
                {
                    this.IsMenuItemChecked = true;
                }

                // Showing the panel always enables its menu item. Hiding never disables it, so
                // disabling is left to explicit IsMenuItemEnabled assignments.
                if ((this.PanelVisibility != Visibility.Hidden) && (!this.IsMenuItemEnabled))
                {
                    this.IsMenuItemEnabled = true;
                }
            }
            else if (e.PropertyName == "IsMenuItemChecked")
            {
                if ((this.IsMenuItemChecked) && (this.PanelVisibility == Visibility.Hidden))
                {
                    this.PanelVisibility = Visibility.Visible;
                }
                else if ((!this.IsMenuItemChecked) && (this.PanelVisibility != Visibility.Hidden))
                {
                    this.PanelVisibility = Visibility.Hidden;
                }
            }
        }
        #endregion

        #region Disposable implementation
            
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the IsClosed notifier is released here. Handlers attached to the window and
                // the menus stay subscribed.
                if (this.panelClosedNotifier_ != null)
                {
                    this.panelClosedNotifier_.Dispose();
                }
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
