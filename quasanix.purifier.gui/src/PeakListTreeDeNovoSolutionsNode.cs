/*
 * Builds the grouping nodes that sit between a peak list and its de novo solutions, splitting the
 * solutions by charge state and by whether they were found with or without the enzyme. The
 * top-level node classifies itself from the solutions for its peak list, and each nested node
 * classifies itself from its parent's type in msInitialise. The type then fixes the label and what
 * DoExpandNode adds. Children are created lazily on first expansion. The leaves are solution nodes
 * filtered by enzyme flag and charge. A top-level node removes itself from the tree when its
 * solution set is marked deleted.
 */
using System;
using System.Linq;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api;
using quasanix.purifier_api.denovo;
using PurifierApiExtensionMethods;
using IProjectManager = quasanix.purifier_api.IProjectManager;

namespace quasanix.purifier.gui
{
    internal class PeakListTreeDeNovoSolutionsNode : PurifierNode
    {
        private PeakListTreePeakListNode pklNode_;
        /// <summary>
        /// Grouping type chosen in msInitialise; it selects the label and the children built on
        /// expansion.
        /// </summary>
        private NodeType_e type_;

        /// <summary>
        /// Charge state this node filters on; stays null on groups not tied to one charge.
        /// </summary>
        private int? charge_;
        /// <summary>
        /// Whether this group holds solutions found with the enzyme (true) or without it (false);
        /// null on groups created to cover both.
        /// </summary>
        private bool? enzyme_;
        private bool disposedValue_;

        internal DeNovoSearch DeNovoSearch { get { return pklNode_.Project.DenovoSearch; } }

        internal PeakList PeakList { get { return pklNode_.PeakList; } }

        internal Lib.GUIProjectDocument ProjectDocument { get { return settings.PurifierGUISettings.PurifierApplication.GetProjectDocument(pklNode_.ProjectManager); } }

        /// <summary>
        /// A null parentNode marks the top-level node, which derives its type, enzyme flag and
        /// charge from the results; nested nodes receive enzyme and charge from the parent's
        /// expansion.
        /// </summary>
        internal PeakListTreeDeNovoSolutionsNode(PeakListTreePeakListNode pklNode, bool? enzyme = null, int? charge = null, PeakListTreeDeNovoSolutionsNode parentNode = null)
        {
            pklNode_ = pklNode;
            enzyme_ = enzyme;
            charge_ = charge;

            msInitialise(parentNode);

            HasChildren = true;
            ImageId = 26;

            ms_denovo_solutions solutions = pklNode_.Project.DenovoSearch.DeNovoResults.GetSolutionsForPeakList(PeakList.Index, PeakList.PrecursorMZRatio);
            // Each node, nested ones included, subscribes to the solution set of its peak list so
            // that its deletion can be acted on in solutions_PropertyChanged.
            solutions.PropertyChanged += solutions_PropertyChanged;
        }

        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            // Children are built once; later expansions keep the existing ones.
            if (NodesCount > 0) return;

            ms_denovo_solutions solutions = DeNovoSearch.DeNovoResults.GetSolutionsForPeakList(PeakList.Index, PeakList.PrecursorMZRatio);

            int[] charges = solutions.Charges;

            // Example: a peak list with solutions both with and without enzyme at charges 2 and 3
            // gives a Type_6 top node. It has two Type_4 charge children, each with a Type_5
            // enzyme child and a Type_5 no-enzyme child, and the solutions are the leaves.
            switch (type_)
            {
                case NodeType_e.Type_1:
                    doAddDenovoSolutions();
                    return;
                case NodeType_e.Type_2:
                    foreach (int charge in charges)
                    {
                        // When both enzyme kinds are present, each charge gets one child per kind,
                        // enzyme first; otherwise it gets one child whose flag says whether the
                        // single kind is the enzyme one.
                        if (solutions.SolutionEnzymeTypes == ms_denovo_solutions.EnzymeTypesPresent_e.Yes_and_No)
                        {
                            for (int i = 0; i < 2; i++)
                            {
                                AddChildNode(new PeakListTreeDeNovoSolutionsNode(pklNode_, i == 0 ? true : false, charge, this));
                            }
                        }
                        else
                        {
                            AddChildNode(new PeakListTreeDeNovoSolutionsNode(pklNode_, solutions
                                                                                    .SolutionEnzymeTypes == ms_denovo_solutions
                                                                                                .EnzymeTypesPresent_e.Yes
                                                                                                         ? true
                                                                                                         : false, charge,
                                                                             this));
                        }
                    }
                    return;
                case NodeType_e.Type_3:
                    // Both enzyme kinds at a single charge give one child for the enzyme and one
                    // for no enzyme, both at that only charge.
                    for (int i = 0; i < 2; i++)
                    {
                        AddChildNode(new PeakListTreeDeNovoSolutionsNode(pklNode_, i == 0 ? true : false, charges[0], this));
                    }
                    return;
                case NodeType_e.Type_4:
                    // A charge group holding one enzyme kind lists its solutions directly; with
                    // both kinds it splits once more into enzyme and no-enzyme groups at its own
                    // charge.
                    if (solutions.SolutionEnzymeTypes != ms_denovo_solutions.EnzymeTypesPresent_e.Yes_and_No)
                    {
                        doAddDenovoSolutions();
                        return;
                    }
                    for (int i = 0; i < 2; i++)
                    {
                        AddChildNode(new PeakListTreeDeNovoSolutionsNode(pklNode_, i == 0 ? true : false, charge_, this));
                    }
                    return;
                case NodeType_e.Type_5:
                    doAddDenovoSolutions();
                    return;
                case NodeType_e.Type_6:
                    // Several charges with both enzyme kinds give one charge group per charge,
                    // with the enzyme left null so each group can split by kind.
                    foreach (int charge in charges)
                    {
                        AddChildNode(new PeakListTreeDeNovoSolutionsNode(pklNode_, null, charge, this));
                    }
                    return;
            }
        }

        /// <summary>
        /// Sets type_ and fills in enzyme_ and charge_ where they can be derived, then builds the
        /// label from them; it runs in the constructor, before the node is added to any parent.
        /// </summary>
        private void msInitialise(PeakListTreeDeNovoSolutionsNode parentNode = null)
        {
            if (parentNode == null)
            {
                ms_denovo_solutions solutions = DeNovoSearch.DeNovoResults.GetSolutionsForPeakList(PeakList.Index, PeakList.PrecursorMZRatio);
                // Top-level rule: one enzyme kind with several charges gives Type_2, one kind with
                // one charge Type_1, both kinds with several charges Type_6, and both kinds with
                // one charge Type_3.
                if (solutions.SolutionEnzymeTypes == ms_denovo_solutions.EnzymeTypesPresent_e.Yes ||
                    solutions.SolutionEnzymeTypes == ms_denovo_solutions.EnzymeTypesPresent_e.No)
                {
                    // Indexing charges[0] below expects the results to hold at least one charge.
                    int[] charges = solutions.Charges;
                    if (charges.Length > 1)
                    {
                        type_ = NodeType_e.Type_2;
                        enzyme_ = solutions.SolutionEnzymeTypes == ms_denovo_solutions.EnzymeTypesPresent_e.Yes;
                    }
                    else
                    {
                        type_ = NodeType_e.Type_1;
                        enzyme_ = solutions.SolutionEnzymeTypes == ms_denovo_solutions.EnzymeTypesPresent_e.Yes;
                        charge_ = charges[0];
                    }
                }
                else if (solutions.SolutionEnzymeTypes == ms_denovo_solutions.EnzymeTypesPresent_e.Yes_and_No)
                {
                    int[] charges = solutions.Charges;
                    if (charges.Length > 1)
                    {
                        type_ = NodeType_e.Type_6;
                        // With both kinds present this comparison is false, so enzyme_ is false
                        // here; the Type_6 and Type_3 labels do not use it.
                        enzyme_ = solutions.SolutionEnzymeTypes == ms_denovo_solutions.EnzymeTypesPresent_e.Yes;
                    }
                    else
                    {
                        charge_ = charges[0];
                        enzyme_ = solutions.SolutionEnzymeTypes == ms_denovo_solutions.EnzymeTypesPresent_e.Yes;
                        type_ = NodeType_e.Type_3;
                    }
                }
            }
            else
            {
                // Children of a Type_2 or Type_6 node become charge groups (Type_4); children of a
                // Type_3 or Type_4 node become enzyme groups (Type_5).
                switch (parentNode.type_)
                {
                    case NodeType_e.Type_2:
                        type_ = NodeType_e.Type_4;
                        break;
                    case NodeType_e.Type_3:
                    case NodeType_e.Type_4:
                        {
                            ms_denovo_solutions solutions = DeNovoSearch.DeNovoResults.GetSolutionsForPeakList(PeakList.Index, PeakList.PrecursorMZRatio);
                            // An enzyme flag passed in from the parent is kept; only a missing one
                            // is filled from the results.
                            if (!enzyme_.HasValue)
                            {
                                enzyme_ = solutions.SolutionEnzymeTypes == ms_denovo_solutions.EnzymeTypesPresent_e.Yes;
                            }
                            type_ = NodeType_e.Type_5;
                        }
                        break;
                    case NodeType_e.Type_6:
                        type_ = NodeType_e.Type_4;
                        break;
                }
            }

            // Labels: Type_1 shows enzyme and charge, Type_2 the enzyme, Type_3 the charge, Type_4
            // the charge alone, Type_5 the enzyme name or the no-enzyme text, and Type_6 the plain
            // title. The enzyme name comes from the de novo preferences.
            switch (type_)
            {
                case NodeType_e.Type_1:
                    Text = string.Format(resources.Trees.IDS_DENOVO_SOLUTIONS, string.Format("({0},{1})",
                                                                                   enzyme_.Value ? pklNode_.ProjectManager.DistillerData.DenovoTagPrefs.Parameters.Enzyme : resources.Trees.IDS_NO_ENZYME,
                                                                                   Utilities.GUIUtils.FormatChargeState(charge_.Value)));
                    break;

                case NodeType_e.Type_2:
                    Text = string.Format(resources.Trees.IDS_DENOVO_SOLUTIONS, string.Format("({0})", enzyme_.Value ? pklNode_.ProjectManager.DistillerData.DenovoTagPrefs.Parameters.Enzyme : resources.Trees.IDS_NO_ENZYME));
                    break;

                case NodeType_e.Type_3:
                    Text = string.Format(resources.Trees.IDS_DENOVO_SOLUTIONS, string.Format("({0})", Utilities.GUIUtils.FormatChargeState(charge_.Value)));
                    break;

                case NodeType_e.Type_4:
                    Text = string.Format(resources.Trees.IDS_CHARGE, Utilities.GUIUtils.FormatChargeState(charge_.Value));
                    break;

                case NodeType_e.Type_5:
                    Text = enzyme_.Value ? pklNode_.ProjectManager.DistillerData.DenovoTagPrefs.Parameters.Enzyme : resources.Trees.IDS_NO_ENZYME;
                    break;

                case NodeType_e.Type_6:
                    Text = string.Format(resources.Trees.IDS_DENOVO_SOLUTIONS, string.Empty);
                    break;
            }
        }

        /// <summary>
        /// Adds a solution node for each solution of this peak list whose enzyme value (1 for
        /// enzyme, 0 for none) and charge match this node; with charge_ null the lifted comparison
        /// is false and nothing is added.
        /// </summary>
        private void doAddDenovoSolutions()
        {
            foreach (ms_denovo_solution solution in pklNode_.Project.DenovoSearch.DeNovoResults.GetSolutionsForPeakList(PeakList.Index, PeakList.PrecursorMZRatio))
            {
                int expectedEnzyme = enzyme_.Value ? 1 : 0;

                if ((solution.GetEnzyme() == expectedEnzyme) &&
                    (solution.GetCharge() == charge_))
                {
                    AddChildNode(new PeakListTreeDeNovoSolutionNode(pklNode_, solution));
                }
            }
        }

        /// <summary>
        /// Reacts when the solution set is marked deleted: the node unsubscribes, and only a node
        /// whose parent is not another solutions node removes itself, while nested groups just
        /// unsubscribe.
        /// </summary>
        private void solutions_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is ms_denovo_solutions && e.PropertyName == "IsDelete" && (sender as ms_denovo_solutions).IsDelete)
            {
                (sender as ms_denovo_solutions).PropertyChanged -= solutions_PropertyChanged;

                IPurifierTree tree;
                // The tree lookup must succeed before removal; on a WinForms tree the layout is
                // suspended during the removal, then resumed and recalculated.
                if (Parent != null && !(Parent is PeakListTreeDeNovoSolutionsNode) && Trees.TreeUtils.GetTree(this, out tree))
                {
                    if (tree is IPurifierWinFormsTree)
                        (tree as IPurifierWinFormsTree).SuspendLayout();

                    ParentNode.RemoveChildNode(this);

                    if (tree is IPurifierWinFormsTree)
                    {
                        (tree as IPurifierWinFormsTree).ResumeLayout();
                        (tree as IPurifierWinFormsTree).RecalcLayout();
                    }
                }
            }
        }

        /// <summary>
        /// Places the node right after the peak list's first summed-scan child, or at the end when
        /// there is none; does nothing once pklNode_ has been cleared by disposal.
        /// </summary>
        internal void AddToTree()
        {
            if (pklNode_ != null)
            {
                IPurifierTreeNode afterNode = null;
                foreach (var node in pklNode_.GetNodes())
                {
                    if (node is PeakListTreeSummedScanNode)
                    {
                        afterNode = node;
                        break;
                    }
                }

                if (afterNode != null)
                    pklNode_.InsertChildNodeAfter(this, afterNode);
                else
                    pklNode_.AddChildNode(this);
            }
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return pklNode_.IsNodeFromProjectManager(manager);
        }

        public override string GetNodeId()
        {
            // Example: a charge group for charge 2 with no enzyme flag yields the suffix
            // "_dnvsols_Type_4,2,", since a null nullable formats as empty text.
            return pklNode_.GetNodeId() + "_dnvsols_" + string.Format("{0},{1},{2}", type_.ToString(), charge_, enzyme_);
        }

        #region IDisposable Support
        /// <summary>
        /// Clears the peak list node reference before the base class disposes the node.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                pklNode_ = null;
            }

            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Type_1, Type_2, Type_3 and Type_6 are assigned to the top-level node; Type_4 and Type_5
        /// are assigned only to nested nodes.
        /// </summary>
        internal enum NodeType_e
        {
            Type_1,
            Type_2,
            Type_3,
            Type_4,

            Type_5,

            Type_6,
        }
    }
}
