/*
 * Groups either the sameset or the subset proteins of its parent protein node, as chosen by a
 * flag. Children are built on the first expansion. Each pass asks the search's proteins manager
 * for the next related protein at a 1-based index until it returns null. Each result becomes a
 * protein node that shares the parent's search. The node expands silently at creation when the
 * search has a protein summary.
 */
using quasanix.purifier.gui.events;
using quasanix.purifier_api;
using quasanix.purifier_api.Protein;

namespace quasanix.purifier.gui
{
  class PeakListTreeProteinGroupingNode : PurifierNode
  {
    /// <summary>
    /// True selects sameset proteins and false subset proteins; the flag picks the icon, the label,
    /// the manager call and the id suffix.
    /// </summary>
    internal bool IsSameset { get; private set; }

    internal PeakListTreeProteinNode ParentProteinNode { get; private set; }

    internal PeakListTreeProteinGroupingNode(PeakListTreeProteinNode parent, bool sameset)
    {
      IsSameset = sameset;
      ParentProteinNode = parent;

      // Set up front so the expander shows before any child has been built.
      HasChildren = true;
      ImageId = IsSameset ? (int)Image.IDB_SAMESETS : (int)Image.IDB_SUBSET;
      this[0] = IsSameset ? resources.Trees.IDS_SAMESET : resources.Trees.IDS_SUBSET;

      // Silent expansion happens only when the parent's search has a protein summary.
      if (parent.Search.ProteinSummary != null)
      {
        SilentlyExpand();
      }
    }

    public override void DoExpandNode(TreeNodeExpansionEventArgs args)
    {
      // Children are built only once; later expansions keep the existing ones.
      if (NodesCount > 0)
      {
        return;
      }
      
      // similarity group proteins or subsets
      PurifierProteinMascot proteinMascot = ParentProteinNode.Protein as PurifierProteinMascot;
      Search ourSearch = ParentProteinNode.Search;
      PurifierProteinMascot siblingProtein;
      // The index starts at 1. For example, if the manager returns proteins for 1 and 2 and null
      // for 3, two child nodes are added.
      int proteinIndex = 1;
      while ((siblingProtein = IsSameset ? 
        ourSearch.ProteinsManager.GetNextSimilarProteinOf(proteinMascot, proteinIndex) : 
        ourSearch.ProteinsManager.GetNextSubsetProteinOf(proteinMascot, proteinIndex)) != null)
      {
        AddChildNode(new PeakListTreeProteinNode(siblingProtein, ourSearch));
        ++proteinIndex;
      }
    }
    
    public override bool IsNodeFromProjectManager(IProjectManager manager)
    {
      return ParentProteinNode.IsNodeFromProjectManager(manager);
    }
    
    public override string GetNodeId()
    {
      // The bool formats as "True" or "False", giving the parent's id plus "_True" or "_False".
      return string.Format("{0}_{1}", ParentProteinNode.GetNodeId(), IsSameset);
    }

    private bool disposedValue_ = false; // To detect redundant calls

    protected override void Dispose(bool disposing)
    {
      if (!disposedValue_)
      {
        // Releases the parent protein node before base disposal.
        ParentProteinNode = null;
      }

      // dispose base
      base.Dispose(disposing);
    }
  }
}
