/*
 * Presents a tree's NodesSelection through the IPurifierTreeNodesSelection interface, passing
 * every read and change straight to the wrapped selection and casting the items it returns to
 * IPurifierTreeNode.
 */
using CommonTools;
using quasanix.purifier.gui.Trees;
using System.Collections.Generic;

namespace quasanix.purifier.gui
{
    /// <summary>
    /// Implementation of the IPurifierTreeNodesSelection interface
    /// </summary>
    internal class PurifierTreeNodesSelectionImpl : IPurifierTreeNodesSelection
    {
        /// <summary>
        /// Shared with the caller that supplied it, so changes made here show up in that selection.
        /// </summary>
        private NodesSelection selection_;

        public IPurifierTreeNode this[int index]
        {
            // An item that is not an IPurifierTreeNode comes back as null.
            get { return selection_[index] as IPurifierTreeNode; }
        }

        public int Count
        {
            get { return selection_.Count; }
        }

        internal PurifierTreeNodesSelectionImpl(NodesSelection selection)
        {
            selection_ = selection;
        }

        public void Clear()
        {
            selection_.Clear();
        }

        public void Add(IPurifierTreeNode node)
        {
            selection_.Add(node);
        }

        public void Remove(IPurifierTreeNode node)
        {
            selection_.Remove(node);
        }

        public IEnumerator<IPurifierTreeNode> GetEnumerator()
        {
            // Walks by index, re-reading Count on each step.
            for (int i = 0; i < Count; i++)
                yield return selection_[i] as IPurifierTreeNode;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
