using System;
using CommonTools;
using System.Collections.Generic;
using quasanix.purifier.gui.Trees;
using DevExpress.Xpf.Core;
using quasanix.purifier.gui.events;
using System.Windows;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier_api.errors;
using quasanix.msparser;
using System.Windows.Forms;
using quasanix.purifier.gui.settings;
using System.Linq;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// An extendable tree node base class for nodes in a Purifier GUI application
    /// </summary>
    public abstract class PurifierNode : Node, IPurifierTreeNode, IPurifierTreeWinFormsCheckBoxNode, IDisposable
    {
        /// <summary>
        /// Only the WinForms CheckBox is held here; IsCheckBoxNode is true exactly while this field
        /// is non-null.
        /// </summary>
        private CheckBox checkbox_ = null;   //cannot store on WinFormsHost directly
        private int? checkboxLeft_ = null;
        /// <summary>
        /// Creates the PurifierNode
        /// </summary>
        protected PurifierNode()
        {
        }

        /// <summary>
        /// -1 means "not yet loaded"; the getter then reads the value from the project preferences
        /// on first use.
        /// </summary>
        private int numDecimalPlaces_ = -1;

        /// <summary>
        /// Exposes the number of decimal places to show for float and double values
        /// </summary>
        protected int NumDecimalPlaces
        {
            get
            {
                // Stays -1 while the node has no project document ancestor, so the lookup is
                // retried on later reads instead of being cached.
                if (numDecimalPlaces_ == -1 && GetProjectDocumentNode() != null)
                {
                    numDecimalPlaces_ = GetProjectDocumentNode().ProjectDocument.ProjectManager.DistillerData.GeneralPrefs.NumDeciTable;
                }
                return numDecimalPlaces_;
            }
            set
            {
                numDecimalPlaces_ = value;
            }
        }

        /// <summary>
        /// Gets an IPurifierTreeNode obtained from the pointer property prevSibling_
        /// </summary>
        public IPurifierTreeNode OlderSibling
        {
            get
            {
                Node prev = PrevSibling;
                if (prev != null && prev is IPurifierTreeNode) return prev as IPurifierTreeNode;
                return null;
            }
        }

        /// <summary>
        /// Gets an IPurifierTreeNode obtained from the pointer property nextSibling_
        /// </summary>
        public IPurifierTreeNode YoungerSibling
        {
            get
            {
                Node next = NextSibling;
                if (next != null && next is IPurifierTreeNode) return next as IPurifierTreeNode;
                return null;
            }
        }

        /// <summary>
        /// Gets an IPurifierTreeNode obtained from the pointer property parentNode_
        /// </summary>
        public virtual IPurifierTreeNode ParentNode
        {
            get
            {
                if (Parent != null && Parent is IPurifierTreeNode) return Parent as IPurifierTreeNode;
                return null;
            }
        }

        /// <summary>
        /// Gets the number of children belonging to this Purifier Node instance
        /// </summary>
        public int NodesCount
        {
            get
            {
                if (Nodes != null) return Nodes.Count;
                return 0;
            }
        }

        /// <summary>
        /// Gets/sets the left position of the checkbox if this PurifierNode contains one
        /// </summary>
        public int? CheckBoxLeftPosition
        {
            get
            {
                // A stored position is hidden while the node has no checkbox, and the setter
                // ignores values in that state.
                if (IsCheckBoxNode) return checkboxLeft_;
                return null;
            }
            set
            {
                if (IsCheckBoxNode) checkboxLeft_ = value;
            }
        }

        /// <summary>
        /// Gets whether the object suppresses the above called OnNotifyBeforeExpand method
        /// </summary>
        public bool SuppressOnNotifyBeforeExpand { get; internal set; }

        /// <summary>
        /// Type of the comparer last used by Sort; a repeat sort with the same comparer type is
        /// skipped.
        /// </summary>
        protected Type ChildNodeSort { get; set; }

        /// <summary>
        /// Gets the tab the tree is on directly
        /// </summary>
        public virtual IPurifierGUIApplication Application
        {
            get { return settings.PurifierGUISettings.PurifierApplication; }
        }

        object IPurifierTreeNode.this[int index]
        {
            get { return base[index]; }
        }
        bool IPurifierTreeNode.HasChildren
        {
            get { return base.HasChildren; }
            set { base.HasChildren = value; }
        }

        void IPurifierTreeNode.Expand()
        {
            base.Expand();
        }

        void IPurifierTreeNode.Collapse()
        {
            base.Collapse();
        }

        bool IPurifierTreeNode.Expanded
        {
            get
            {
                return base.Expanded;
            }
            set
            {
                base.Expanded = value;
            }
        }

        /// <summary>
        /// Gets whether the node has a checkbox field
        /// </summary>
        public bool IsCheckBoxNode
        {
            get { return checkbox_ != null; }
            set
            {
                // Turning the flag on always creates a fresh, unchecked CheckBox, dropping any
                // earlier one and its checked state.
                if (value) checkbox_ = new System.Windows.Forms.CheckBox();
                else checkbox_ = null;
            }
        }

        /// <summary>
        /// Gets/sets whether the node's checkbox is checked if one exists, otherwise returns false
        /// </summary>
        public bool IsChecked
        {
            get { return IsCheckBoxNode && checkbox_.Checked; }
            set
            {
                // Writes only on a real change, so the CheckBox gets no redundant assignment.
                if (IsCheckBoxNode && checkbox_.Checked != value) checkbox_.Checked = value;
            }
        }

        /// <summary>
        /// Returns the internal CheckBox
        /// </summary>
        public CheckBox CheckBox
        {
            get { return checkbox_; }
        }

        /// <summary>
        /// Returns true if this node is eligible for an Expand All event.  
        /// Default behaviour returns true
        /// </summary>
        public virtual bool CanExpandAll
        {
            get { return true; }
        }

        private HashSet<string> expandedChildren_ = null;
        /// <summary>
        /// Contains a collection of child IDs that were recorded to be expanded
        /// </summary>
        public HashSet<string> ExpandedChildren { get { return expandedChildren_; } protected set { expandedChildren_ = value; } }

        /// <summary>
        /// Returns true if the child ID collection is not null and contains child IDs that were expanded
        /// </summary>
        public virtual bool HasExpandedChildren
        {
            get { return ExpandedChildren != null && ExpandedChildren.Count > 0; }
        }

        /// <summary>
        /// Adds a child node to the collection of expanded child nodes
        /// </summary>
        /// <param name="child"></param>
        public virtual void RecordExpandedChild(IPurifierTreeNode child)
        {
            if (ExpandedChildren == null) expandedChildren_ = new HashSet<string>();
            // Each child is keyed by GetNodeId, so two children with the same ID share one entry.
            if (!ExpandedChildren.Contains(child.GetNodeId())) ExpandedChildren.Add(child.GetNodeId());
        }

        /// <summary>
        /// Re-Expands applicable child nodes
        /// </summary>
        public virtual void ReExpandChildNodes()
        {
            // With nothing recorded the children keep their current state; otherwise every child
            // without a recorded ID is collapsed.
            if (HasExpandedChildren)
            {
                foreach (IPurifierTreeNode child in GetNodes())
                {
                    child.Expanded = ExpandedChildren.Contains(child.GetNodeId());
                }
            }
        }

        /// <summary>
        /// Records the expanded children of this node into expandedChildren_
        /// </summary>
        public virtual void RecordExpandedChildren()
        {
            // The set is rebuilt from scratch, so IDs of children that are no longer expanded drop
            // out.
            if (HasExpandedChildren) ExpandedChildren.Clear();
            foreach (IPurifierTreeNode child in GetNodes())
            {
                if (child.Expanded)
                {
                    RecordExpandedChild(child);
                }
            }
            // An empty set goes back to null so HasExpandedChildren and ReExpandChildNodes treat
            // "none recorded" the same way.
            if (expandedChildren_ != null && expandedChildren_.Count == 0) expandedChildren_ = null;
        }

        /// <summary>
        /// Gets the tooltip for this node 
        /// </summary>
        /// <returns></returns>
        public virtual object GetTooltip()
        {
            // The tooltip defaults to the node's first column value.
            return this[0];
        }

        /// <summary>
        /// Gets a bool that tells whether this node matches the passed search string
        /// </summary>
        /// <param name="searchString"></param>
        /// <returns></returns>
        public virtual bool Matches(string searchString)
        {
            // Both sides are lowered, so the match ignores case; a null searchString throws.
            return GetSearchableText().ToLower().Contains(searchString.ToLower());
        }

        /// <summary>
        /// Gets the string of text that should be searched when searching on this node (lower cased)
        /// </summary>
        /// <returns></returns>
        public virtual string GetSearchableText()
        {
            // First column and tooltip are joined with a newline so one search covers both.
            return $"{this[0]}\n{GetTooltip()}".ToLower();
        }

        /// <summary>
        /// Toggles the expanded state of the Node.
        /// May be used like this
        ///     TreeViewNode1.SetExpanded(false)
        /// </summary>
        /// <param name="expanded"></param> 
        public virtual void SetExpanded(bool expanded)
        {
            // The flag is raised only around the assignment, and finally clears it even if the
            // expand throws.
            SuppressOnNotifyBeforeExpand = true;
            try
            {
                Expanded = expanded;
            }
            finally
            {
                SuppressOnNotifyBeforeExpand = false;
            }
        }

        /// <summary>
        /// Silenty expands the node and adds nodes to it
        /// </summary>
        public virtual void SilentlyExpand()
        {
            // DoExpandNode fills the children first; the node is then marked expanded only when it
            // actually has children, so an empty node is not shown as open.
            SuppressOnNotifyBeforeExpand = true;//prevent on node expanding event from being thrown
            try
            {
                TreeNodeExpansionEventArgs args = new TreeNodeExpansionEventArgs(this, true);
                DoExpandNode(args);
                if (NodesCount > 0) Expanded = true;
            }
            finally
            {
                SuppressOnNotifyBeforeExpand = false;
            }
        }

        /// <summary>
        /// Silently collapses the node
        /// </summary>
        public virtual void SilentlyCollapse()
        {
            // The flag is set inside the try, so finally always resets it.
            try {
                SuppressOnNotifyBeforeExpand = true;
                Collapse();
            }
            finally
            {
                SuppressOnNotifyBeforeExpand = false;
            }
        }

        /// <summary>
        /// Can beused to retrieve the ProjectDocumentNode that contains the implemented class
        /// </summary>
        /// <returns></returns>
        public virtual IProjectDocumentNode GetProjectDocumentNode()
        {
            try
            {
                // Walks up through parents until a node that is itself the project document node
                // is found; null at the root.
                if (this is IProjectDocumentNode) return this as IProjectDocumentNode;
                if (ParentNode != null)
                    return ParentNode.GetProjectDocumentNode();
                return null;
            }
            catch (NullReferenceException e)
            {
                // A null reference anywhere along the parent chain is reported rather than thrown,
                // and treated as "no project document".
                Application.ReportException(e, quasanix.msparser.ms_loggingmonitor.Source_e.SRC_PURIFIERAPP);
                return null;
            }
        }

        /// <summary>
        /// Gets the source tree's project manager node that's storing the source XML for the data
        /// </summary>
        /// <returns></returns>
        public virtual IProjectSourceTreeManager GetProjectDocumentSourceManager()
        {
            // Only works when the main window is the Purifier application and its source tree is a
            // PurifierSourceTree; otherwise null.
            if (GetProjectDocumentNode() != null && System.Windows.Application.Current.MainWindow != null && System.Windows.Application.Current.MainWindow is IPurifierGUIApplication)
            {
                IPurifierTree tree = (System.Windows.Application.Current.MainWindow as IPurifierGUIApplication).ExplorerTreesManager.SourceTree;
                if (tree != null && tree is PurifierSourceTree)
                {
                    return (tree as PurifierSourceTree).GetSourceTreeProjectManagerNode(GetProjectDocumentNode().ProjectDocument.ProjectManager);
                }
            }
            return null;
        }

        /// <summary>
        /// Implemented on nodes that add child nodes when expanded
        /// </summary>
        /// <param name="args"></param>
        public virtual void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
        }

        /// <summary>
        /// Implemented on nodes that need to dynamically create child nodes without adding them to this node instance
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public virtual IEnumerable<IPurifierTreeNode> FetchChildNodes(TreeNodeExpansionEventArgs args)
        {
            return new PurifierNode[] { };
        }

        /// <summary>
        /// Records the expanded and selected child nodes and clears the child nodes on collapse
        /// </summary>
        /// <param name="args"></param>
        public virtual void DoCollapseNode(TreeNodeExpansionEventArgs args)
        {
            // Nothing is recorded or cleared for a node without children.
            if (HasChildren)
            {
                // Expanded children must be recorded before ClearChildNodes discards them, or
                // ReExpandChildNodes has nothing to restore.
                RecordExpandedChildren();
                IPurifierTree tree;
                if (TreeUtils.GetTree(this, out tree))
                {
                    foreach (IPurifierTreeNode node in GetNodes())
                    {
                        if (TreeUtils.IsNodeSelected(tree, node))
                        {
                            // Only the first selected child is kept as the hidden selection;
                            // ReselectHiddenSelectedNode matches it by node ID after the children
                            // are rebuilt.
                            tree.HiddenSelectedNode = node;
                            break;
                        }
                    }
                }
                // ClearChildNodes also collapses the node, while SuppressOnNotifyBeforeExpand is
                // raised.
                ClearChildNodes(true);
                // Restored after clearing so the node still shows as expandable and can rebuild
                // its children.
                HasChildren = true;
            }
        }

        /// <summary>
        /// Re-selects the hidden selected node (hidden on collapse of parent node) for the tree the node belongs to
        /// </summary>
        protected virtual void ReselectHiddenSelectedNode()
        {
            IPurifierTree tree;
            if (TreeUtils.GetTree(this, out tree) && tree.HiddenSelectedNode != null)
            {
                // Reselects only when the tree has no selection or the tree's first top-level node
                // has the hidden node's ID.
                if ((tree.SelectedNodes.Count == 0 || (tree.SelectedNodes[0] != null && tree.GetNodes().First().GetNodeId() == tree.HiddenSelectedNode.GetNodeId())))
                {
                    // A focused node other than the hidden one means the user has moved on, so the
                    // old selection is not restored.
                    if (tree.FocusedTreeNode != null && tree.FocusedTreeNode.GetNodeId() != tree.HiddenSelectedNode.GetNodeId()) return;
                    foreach (IPurifierTreeNode node in GetNodes())
                    {
                        if (node.GetNodeId() == tree.HiddenSelectedNode.GetNodeId())
                        {
                            tree.SelectedNodes.Clear();
                            tree.SelectedNodes.Add(node);
                            tree.FocusedTreeNode = node;
                            // The WinForms tree is relaid out after the selection change.
                            if (tree is IPurifierWinFormsTree)
                            {
                                (tree as IPurifierWinFormsTree).RecalcLayout();
                                return;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the child nodes in this node by the passed comparer
        /// </summary>
        /// <param name="comparer"></param>
        public virtual void Sort(IComparer<IPurifierTreeNode> comparer)
        {
            // Sorting is skipped, with a log message, when the last sort used a comparer of the
            // same type, even if children were added since.
            if (ChildNodeSort != null && ChildNodeSort == comparer.GetType())
            {
                EnumerationExtensions.LogMessage(ErrorCodes_e.PURIFIER_CHILD_NODE_SORT_IGNORED, ms_loggingmonitor.Source_e.SRC_PURIFIERAPP, 
                    new object[] { "Child node sort ignored.  Nodes are already sorted", "SRC_PURIFIERAPP" });
            }
            else if (NodesCount > 0)
            {
                ChildNodeSort = comparer.GetType();
                // HasChildren is saved and restored around the sort so reordering does not change
                // it.
                bool hasChildren = HasChildren;
                Nodes.Sort(comparer);
                HasChildren = hasChildren;
            }
        }

        /// <summary>
        /// Finds the first node of a specific type in the parent node hierarchy
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public virtual T FindFirstParentNodeOfType<T>() where T : IPurifierTreeNode
        {
            if (Parent != null && Parent is IPurifierTreeNode)
            {
                // Parent is cast directly once it is known to be a T.
                if (Parent is T) return (T)(object)Parent;
                return (Parent as IPurifierTreeNode).FindFirstParentNodeOfType<T>();
            }
            return default(T);
        }

        /// <summary>
        /// Returns an IEnumerable&lt;IPurifierTreeNode&gt; object for the nodes list
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<IPurifierTreeNode> GetNodes()
        {
            // Returns null, not an empty sequence, when there is no child collection; callers that
            // foreach over it must allow for that.
            if (Nodes != null) return Nodes.ToEnumerable();
            return null;
        }

        /// <summary>
        /// Implements functionality allowing movement of nodes between child collections of nodes
        /// </summary>
        /// <param name="node"></param>
        /// <param name="insertAfter"></param>
        public virtual void InsertChildNodeAfter(IPurifierTreeNode node, IPurifierTreeNode insertAfter)
        {
            if (node != null && insertAfter != null)
            {
                // Both nodes are cast to PurifierNode, so arguments of another implementation
                // arrive as null.
                Nodes.InsertAfter(node as PurifierNode, insertAfter as PurifierNode);
            }
        }

        /// <summary>
        /// Adds an IPurifierTreeNode to the child nodes of this node
        /// </summary>
        public virtual void AddChildNode(IPurifierTreeNode node)
        {
            if (node != null) Nodes.Add(node);
        }

        /// <summary>
        /// Removes an IPurifierTreeNode from the child nodes of this node
        /// </summary>
        public virtual void RemoveChildNode(IPurifierTreeNode node)
        {
            if (node != null) Nodes.Remove(node);
        }

        /// <summary>
        /// Empties child nodes and collapses the node
        /// </summary>
        public virtual void ClearChildNodes(bool collapseNode = true)
        {
            if (collapseNode)
            {
                // The collapse is marshalled to the UI thread because it touches the tree control;
                // emptying the collection then runs on the calling thread.
                Action collapse = () => SetExpanded(false);
                if (Utilities.GUIUtils.IsUIThread) collapse();
                else Application.InvokeOnUIThread(collapse);
            }
            Nodes.EmptyCollection();
            GC.Collect();
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (!disposedValue)
            {
                checkbox_ = null;
                ClearNodeForDestruction();
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// IDs must be stable across collapse and re-expand, since expanded children and the hidden
        /// selection are matched by this value.
        /// </summary>
        public abstract string GetNodeId();

        /// <summary>
        /// Icons of source tree nodes in the tree strip (tree16white).
        /// </summary>
        public enum ImageIds
        {
            TIC = 1,
            TIC_UNLOADED,
            SUMMED_SCAN,
            PARENT_SCAN_FUNCTION
        }

        /// <summary>
        /// Icons of peak list and protein tree nodes in the tree strip (tree16white).
        /// </summary>
        public enum Image
        {
            IDB_PEPTIDE = 20,
            IDB_PROTEIN_PEAKLIST,
            IDB_PROTEIN_VIEW,
            IDB_SAMESETS,
            IDB_SUBSET,
            IDB_SEQUENCETAGS,
            IDB_SEQUENCETAG_TREE
        }

        /// <summary>
        /// Whether this node shows data of the given project manager; by default, whether the
        /// node's project document belongs to it.
        /// </summary>
        public virtual bool IsNodeFromProjectManager(quasanix.purifier_api.IProjectManager manager)
        {
            IProjectDocumentNode documentNode = GetProjectDocumentNode();
            return documentNode != null && documentNode.ProjectDocument != null && documentNode.ProjectDocument.ProjectManager == manager;
        }
    }
}
