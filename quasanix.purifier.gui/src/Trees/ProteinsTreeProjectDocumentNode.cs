/*
 * Shows one project document as a node in the Proteins tree and fills it from the project
 * manager's currently loaded search. The constructor picks the label, icon and tooltip from how
 * many projects and sources the manager holds. It then subscribes to the document's property
 * changes. Through the LoadedSearch setter, each search change moves the search subscription to
 * the new search and rebuilds the children on the UI thread. Expansion adds a display-settings
 * node, a search-header node grouped by bracketed category, and then the document's protein nodes.
 * Closing the document or disposing the node detaches both handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using PurifierApiExtensionMethods;
using quasanix.purifier_api;
using quasanix.purifier.gui.Utilities;
using quasanix.msparser;

using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier.gui.Trees
{
    /// <summary>
    /// A node that appears in the Proteins tree, and represents an item in the <see cref="T:PurifierProjectDocument"/>'s collection
    /// </summary>
    public class ProteinsTreeProjectDocumentNode : PurifierNode,
        IProjectDocumentNode
    {
        /// <summary>
        /// Set once in the constructor and returned unchanged by GetTooltip.
        /// </summary>
        private string tip_;
        private Search loadedSearch_;
        private ProteinsTreeSearchDisplaySettingsNode settingsNode_;
        /// <summary>
        /// Serialises DoExpandNode, so two overlapping expansions cannot both pass the empty-node
        /// check and add duplicate children.
        /// </summary>
        private object lock_ = new object();
        /// <summary>
        /// Makes the body of Dispose run at most once.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Gets the project document that this belongs to
        /// </summary>
        public GUIProjectDocument ProjectDocument { get; private set; }


        /// <summary>
        /// Holds the one search whose events this node listens to; callers assign through the
        /// setter so the event subscription and the children stay in step.
        /// </summary>
        private Search LoadedSearch
        {
            get { return loadedSearch_; }
            set
            {
                // Assigning the search already held does nothing, so no subscription is doubled
                // and no rebuild happens.
                if (loadedSearch_ != value)
                {
                    if (loadedSearch_ != null)
                        loadedSearch_.PropertyChanged -= loadedSearch__PropertyChanged;
                    loadedSearch_ = value;
                    if (loadedSearch_ != null)
                        loadedSearch_.PropertyChanged += loadedSearch__PropertyChanged;

                    // The rebuild runs on the UI thread between suspend and resume of the tree
                    // layout, so the tree is not redrawn after each removal. A search that is not
                    // yet Loaded leaves the node empty until its "Loaded" change arrives.
                    Application.InvokeOnUIThread(() =>
                    {
                        Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.Proteins);
                        ClearChildNodes(true);
                        if (LoadedSearch != null && LoadedSearch.Loaded)
                        {
                            SilentlyExpand();
                        }
                        Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Proteins);
                    });
                }
            }
        }

        public ProteinsTreeProjectDocumentNode(GUIProjectDocument document)
        {
            this.ProjectDocument = document;

            // One project with one source shows the source title, cut by RoverAbbreviateName with
            // 20 as its limit, and that source's icon. One project with several sources shows the
            // project title. Several projects, or none, show the manager title. Both of the last
            // two cases use image 0.
            if (ProjectDocument.ProjectManager.Projects.Count == 1)
            {
                IProject project = ProjectDocument.ProjectManager.Projects.First();
                if (project.Sources.Count() == 1)
                {
                    ISource source = project.Sources.First();
                    this[0] = source.Title.RoverAbbreviateName(20);
                    this.ImageId = source.GetSourceIconIndex();
                    // A blank SampleName gives a tooltip of the path alone; otherwise the tooltip
                    // is the title, a line break and the path.
                    if (source.SampleName.IsNullOrWhiteSpace())
                    {
                        tip_ = source.Path;
                    }
                    else
                    {
                        tip_ = string.Format("{0}\n{1}", source.Title, source.Path);
                    }
                }
                else
                {
                    this[0] = project.Title;
                    tip_ = ProjectDocument.ProjectManager.Title;
                    this.ImageId = 0;
                }

            }
            else
            {
                this[0] = ProjectDocument.ProjectManager.Title;
                tip_ = ProjectDocument.ProjectManager.Title;
                this.ImageId = 0;
            }
            // The subscription comes first, and the assignment below goes through the setter,
            // which subscribes to the search and builds the children at once.
            ProjectDocument.PropertyChanged += ProjectDocument_PropertyChanged;

            if (ProjectDocument.ProjectManager.LoadedSearch != null)
                LoadedSearch = ProjectDocument.ProjectManager.LoadedSearch;
        }
        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            lock (lock_)
            {
                // A node that already has children or is expanded is left alone, so repeated
                // expand requests add nothing.
                if ((NodesCount > 0) || Expanded)
                    return;
                IPurifierWinFormsTree winFormsTree = null;
                if (Application.ExplorerTreesManager.ProteinsTree != null)
                {
                    winFormsTree = Application.ExplorerTreesManager.ProteinsTree;
                }
                // Layout is suspended for the whole build and resumed in the finally block, even
                // when the build throws.
                if (winFormsTree != null)
                    winFormsTree.SuspendLayout();
                try
                {
                    // Maps a category name to its group node, so every header line with the same
                    // category lands under one node, created the first time that category appears.
                    Dictionary<string, IPurifierTreeNode> cachedCategories = new Dictionary<string, IPurifierTreeNode>();
                    //add PurifierProteinsTreeSearchSettings
                    //add a child node for the header, whose children all display the individual header elements.

                    if (LoadedSearch != null && LoadedSearch.Loaded && !LoadedSearch.IsDelete && LoadedSearch.CanLoad)
                    {
                        settingsNode_ = new ProteinsTreeSearchDisplaySettingsNode(ProjectDocument);
                        AddChildNode(settingsNode_);
                        ProteinsTreeTextNode overview = new ProteinsTreeTextNode(resources.Trees.IDS_SEARCH_HEADER);
                        AddChildNode(overview);

                        foreach (Tuple<string, string> item in ProjectDocument.ProjectManager.LoadedSearch.GetSearchHeader(false))
                        {
                            string text = item.Item1;
                            string val = item.Item2;

                            // A label with a blank value loses its separator here. The format
                            // below adds one back, so ("Database : ", "") shows as "Database : ".
                            if (val.IsNullOrWhiteSpace() && item.Item1.EndsWith(" : "))
                                text = item.Item1.Replace(" : ", "");

                            //cache categories
                            if (text.StartsWith("[") && text.Contains("]"))
                            {
                                // For "[FDR]Target" the first ']' is at index 4, so Substring(1,
                                // 3) gives "FDR". The Replace then strips every "[FDR]", leaving
                                // "Target".
                                string category = text.Substring(1, text.IndexOf("]") - 1);
                                text = text.Replace(string.Format("[{0}]", category), "");
                                if (!cachedCategories.ContainsKey(category))
                                {
                                    cachedCategories[category] = new ProteinsTreeTextNode(category);
                                    overview.AddChildNode(cachedCategories[category]);

                                    // The FDR group gets a warning tooltip when the closest
                                    // achieved FDR is above the target, both scaled to percent: a
                                    // target of 0.01 and a closest FDR of 0.015 become 1.0 and
                                    // 1.5, so the tooltip is set. No tooltip is set when
                                    // ClosestFDR has no value.
                                    if (category.Equals("FDR") && (ProjectDocument.ProjectManager.LoadedSearch.TargetFDR != null))
                                    {
                                        if (ProjectDocument.ProjectManager.LoadedSearch.TargetFDR.ClosestFDR.HasValue)
                                        {
                                            double target = ProjectDocument.ProjectManager.LoadedSearch.TargetFDR.FDRTarget * 100.0;
                                            double actual = ProjectDocument.ProjectManager.LoadedSearch.TargetFDR.ClosestFDR.Value * 100.0;
                                            if (actual > target)
                                                (cachedCategories[category] as ProteinsTreeTextNode).SetTooltip(string.Format(Purifier.TXT_TARGET_FDR_MISSED, target, actual));
                                        }
                                    }
                                }
                                // Each header line is shown as "label : value" under its category
                                // node.
                                cachedCategories[category].AddChildNode(new ProteinsTreeTextNode(string.Format("{0} : {1}", text, val)));
                            }
                            else
                            {
                                overview.AddChildNode(new ProteinsTreeTextNode(string.Format("{0} : {1}", text, val)));
                            }
                        }

                        //populate proteins - this is a change from old behaviour (was done on Selection)
                        ProjectDocument.PopulateProteinsTreeProteins(this);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and reported, not rethrown, so a failed build keeps
                    // whatever children were already added.
                    Application.LoggingMonitor.LogException(ex, msparser.ms_loggingmonitor.Source_e.GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    ex.ReportException(msparser.ms_loggingmonitor.Source_e.GUI, true);
                }
                finally
                {
                    if (winFormsTree != null)
                    {
                        winFormsTree.ResumeLayout();
                        // Recalculates node positions after the resume.
                        winFormsTree.RecalcLayout(); //fix small tree/node positional drift
                    }
                }


            }
        }

        /// <summary>
        /// Collapsing keeps the children, so a later expansion stops at the NodesCount check.
        /// </summary>
        public override void DoCollapseNode(TreeNodeExpansionEventArgs args)
        {
        }

        public override object GetTooltip()
        {
            return tip_;
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return manager == ProjectDocument.ProjectManager;
        }

        public override string GetNodeId()
        {
            // The manager's hash code is added to its title, so two managers with the same title
            // can still get different ids.
            return string.Format("{0}_{1}_{2}", "ProteinsTreePDNode", ProjectDocument.ProjectManager.Title, ProjectDocument.ProjectManager.GetHashCode());
        }

        void ProjectDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == ProjectDocument)
            {
                // Property names are matched as plain strings and must equal what the document
                // raises.
                if (e.PropertyName == "LoadedSearch")
                {
                    LoadedSearch = ProjectDocument.ProjectManager.LoadedSearch;
                }
                else if (e.PropertyName == "LoadedSource")
                {
                    Application.InvokeOnUIThread(new Action(() => { Application.ExplorerTreesManager.ProteinsTree.Refresh(); }));
                }
                else if (e.PropertyName == "NumberOfSearches")
                {
                    // The node is removed from the tree when a change in the number of searches
                    // leaves no loaded search, or leaves a deleted one.
                    if ((ProjectDocument.ProjectManager.LoadedSearch == null) || (ProjectDocument.ProjectManager.LoadedSearch.IsDelete))
                    {
                        Application.InvokeOnUIThread(new Action(() => { Application.ExplorerTreesManager.ProteinsTree.deleteProjectDocumentNodes(ProjectDocument); }));
                    }
                }
                else if (e.PropertyName == "IsClosed")
                {
                    // On close both handlers are detached. The field is cleared directly rather
                    // than through the setter, so no UI rebuild is queued, and then the children
                    // are dropped.
                    ProjectDocument.PropertyChanged -= ProjectDocument_PropertyChanged;
                    if (loadedSearch_ != null)
                    {
                        loadedSearch_.PropertyChanged -= loadedSearch__PropertyChanged;
                        loadedSearch_ = null;
                    }
                    this.Nodes.Clear();
                }
            }
        }

        /// <summary>
        /// Only events from the current search are handled. "Loaded" rebuilds and re-expands the
        /// children, while "IsDelete" only clears them.
        /// </summary>
        void loadedSearch__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == LoadedSearch)
            {
                if (e.PropertyName == "Loaded")
                {
                    Application.InvokeOnUIThread(new Action(() =>
                        {
                            Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.Proteins);
                            ClearChildNodes(true);
                            // Unlike the setter, this re-expands without checking Loaded.
                            if (LoadedSearch != null)
                            {
                                SilentlyExpand();
                            }
                            Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Proteins);
                        }));
                }
                else if (e.PropertyName == "IsDelete")
                {
                    Application.InvokeOnUIThread(new Action(() =>
                    {
                        Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.Proteins);
                        ClearChildNodes(true);
                        Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Proteins);
                    }));
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Detaches both handlers and disposes the settings node this node created, before base
        /// disposal. Later calls do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (loadedSearch_ != null)
                    {
                        loadedSearch_.PropertyChanged -= loadedSearch__PropertyChanged;
                        loadedSearch_ = null;
                    }
                    if (ProjectDocument != null)
                    {
                        ProjectDocument.PropertyChanged -= ProjectDocument_PropertyChanged;
                        ProjectDocument = null;
                    }
                    if (settingsNode_ != null)
                    {
                        settingsNode_.Dispose();
                        settingsNode_ = null;
                    }
                }

                base.Dispose(disposing);
                disposedValue = true;
            }
        }
        #endregion
    }
}
