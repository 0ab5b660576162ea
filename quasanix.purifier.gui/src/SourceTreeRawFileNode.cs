/*
 * Represents one source file in the source tree, with a tic node for that source as its single
 * child. For independent multifile projects the node tracks the source's IsLoaded property: an
 * unloaded source shows a placeholder icon and has no children. When the source loads, the node
 * restores its child, expands, and clears the parent project node's lookups. Every tree change
 * made from the handler runs on the UI thread, either directly or marshalled through
 * RunOnUIThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using System.ComponentModel;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
    public class SourceTreeRawFileNode : PurifierNode
    {
        public ISource Source { get; private set; }

        public SourceTreeRawFileNode(ISource source)
        {
            Source = source;
            this[0] = source.GetRawFileName();
            this.HasChildren = true;
            // Every node starts expanded with one tic child; only independent multifile sources
            // that are not yet loaded are stripped back below.
            this.AddChildNode(new SourceTreeTicNode(this.Source));
            Expanded = true;
            this.ImageId = this.Source.GetSourceIconIndex();

            if (this.Source.Project.ProjectManager.IsIndependentMultifile) 
            {
                // Only independent multifile sources subscribe to load changes, so every other raw
                // file node keeps its child fixed.
                this.Source.PropertyChanged += new PropertyChangedEventHandler(source_PropertyChanged);
                if (!this.Source.IsLoaded)
                {
                    this.Expanded = false;
                    this.HasChildren = false;
                    this.ClearChildNodes(true);
                    this.ImageId = 40;
                }
            }
        }

        private void source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from other senders, and changes to any property other than IsLoaded, are
            // ignored.
            if (sender == this.Source && e.PropertyName == nameof(Source.IsLoaded))
            { 
                if (this.Source.IsLoaded)
                {
                    this.ImageId = this.Source.GetSourceIconIndex();
                    // A loaded source with zero scans shows no expand marker.
                    this.HasChildren = this.Source.ScanCount > 0;
                    // The parent is found before the children change, so its caches can be cleared
                    // afterwards.
                    SourceTreeProjectManagerNode ptn = this.FindFirstParentNodeOfType<SourceTreeProjectManagerNode>();
                    if (this.NodesCount == 0)
                    {
                        // Adds the tic child, then clears and re-adds every top-level node of the
                        // source tree with layout suspended, so the tree redraws with the new
                        // child in place.
                        Action forceExpand = () =>
                        {
                            Application.ExplorerTreesManager.SourceTree.SuspendLayout();

                            this.AddChildNode(new SourceTreeTicNode(this.Source));
                            var list = new List<IPurifierTreeNode>(Application.ExplorerTreesManager.SourceTree.GetNodes());
                            Application.ExplorerTreesManager.SourceTree.ClearTree();
                            foreach (var node in list) Application.ExplorerTreesManager.SourceTree.AddNode(node);

                            Application.ExplorerTreesManager.SourceTree.ResumeLayout();
                            Application.ExplorerTreesManager.SourceTree.RecalcLayout();
                        };


                        if (GUIUtils.IsUIThread) forceExpand();
                        else
                            RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, forceExpand, false);
                    }
                    if (!this.Expanded)
                    {
                        Action forceExpand = () =>
                        {
                            this.Expanded = true;
                        };
                        if (GUIUtils.IsUIThread) forceExpand();
                        else
                            RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, forceExpand, false);
                    }

                    // Clearing the parent's caches makes FindScanNode rebuild them and include the
                    // scan nodes just added.
                    if (ptn != null) ptn.ClearChildNodeLookups();
                    if (this.Application != null)
                    {
                        var tree = this.Application.ExplorerTreesManager.GetTree<PurifierSourceTree>();
                        if (tree != null)
                        {
                            Action forceSelectOfParent = () =>
                            {
                                // If this node is selected, the selection moves to its first
                                // child.
                                if (tree.IsNodeSelected(this))
                                    tree.SelectNode(GetNodes().First());
                            };
                            if (GUIUtils.IsUIThread) forceSelectOfParent();
                            else
                                RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, forceSelectOfParent, false);
                        }
                    }                    
                }
                else
                {
                    // On unload, sets the placeholder icon, removes the children with tree layout
                    // suspended, collapses the node and hides its expand marker.
                    Action removeBogusChilds = () =>
                    {
                        this.ImageId = 40;
                        Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.Source);
                        this.ClearChildNodes(true);
                        this.Expanded = false;
                        Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.Source);
                        this.HasChildren = false;
                    };
                    if (GUIUtils.IsUIThread) removeBogusChilds();
                    else
                        RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, removeBogusChilds, false);
                }
                // A GUI refresh of the owning document is requested after both load and unload,
                // and any exception it throws is swallowed.
                try
                {
                    if (Application != null)
                    {
                        var pp = this.Application.GetProjectDocument(Source.Project.ProjectManager);
                        if (pp != null) pp.RaiseGUIRefreshRequest();
                    }
                }
                catch {}
            }
        }
        public override object GetTooltip()
        {
            return this[0] + "\n" + Source.Path;
        }
        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return Source.Project.ProjectManager == manager;
        }

        public override string GetNodeId()
        {            
            if (!this.Source.IsLoaded && this.Source.Project.ProjectManager.IsIndependentMultifile)
            {
                // While an independent multifile source is unloaded, the id uses a fixed 1 in
                // place of the data source id, so this node's id changes once the source loads.
                return 1 + " " + this.Source.GetRawFileName();
            }
            return this.Source.MdroDataSource.Id + " " + this.Source.GetRawFileName();
        }

        #region IDisposable Support
        private bool disposedValue_ = false;

        protected override void Dispose(bool disposing)
        {
            // Source is released only once, but base.Dispose runs on every call.
            if (!disposedValue_)
            {
                this.Source = null;
                disposedValue_ = true;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
