/*
 * Represents one protein of a search in the peak-list tree and serves it as a spectrum, protein
 * and peak-list source. Children are built on demand. A PMF mixture gets its component proteins,
 * and any other protein of the matching type gets sameset and subset grouping nodes. A protein
 * view child can be added and removed on its own without blocking that build. Spectrum requests go
 * to a cached summed-scan node found under the nearest peak-list ancestor. The peak list is read
 * from that ancestor on each access.
 */
using System;
using System.Drawing;

using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier_api;
using quasanix.purifier_api.Protein;
using System.Windows.Controls;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
  class PeakListTreeProteinNode : PurifierNode, ISpectrumSource, IProteinSource, IPeakListSource
  {
    /// <summary>
    /// Cached summed-scan node, null until found and cleared in Dispose; while null, each access
    /// searches again.
    /// </summary>
    private PeakListTreeSummedScanNode summedScan_;

    internal PeakListTreeSummedScanNode SummedScanNode
    {
      get
      {
        if (summedScan_ == null)
        {
          foreach (IPurifierTreeNode node in this.FindFirstParentNodeOfType<PeakListTreePeakListNode>().GetNodes())
          {
            if (node is PeakListTreeSummedScanNode)
            {
              summedScan_ = node as PeakListTreeSummedScanNode;
              break;
            }
          }
        }
        return summedScan_;
      }
    }

    internal Search Search{ get; private set; }

    internal IPurifierProtein Protein { get; private set; }
    
    internal PeakList PeakList
    {
      // Resolved from the nearest peak-list ancestor on each access, with no cache and no
      // exception handling.
      get { return this.FindFirstParentNodeOfType<PeakListTreePeakListNode>().PeakList; }
    }

    public PeakListTreeProteinNode(IPurifierProtein protein, Search search)
    {
      Protein = protein;
      Search = search;
      ImageId = (int)Image.IDB_PROTEIN_PEAKLIST;
      // The label shows the accession and the score, with a missing score shown as 0.
      this[0] = String.Format(resources.Trees.IDS_PROTEIN_NODE_PKL_TREE, protein.Accession, protein.Score.HasValue ? protein.Score.Value : 0);

      // PMF, sameset or subset nodes are children
      HasChildren = Protein.IsPMFMixture() || Protein.DoesProteinHaveSamesets() || Protein.DoesProteinHaveSubsets();
      // Silent expansion happens only when children are expected and the search is loaded.
      if(HasChildren && search.Loaded)
      {
        SilentlyExpand();
      }
    }

    public override object GetTooltip()
    {
      return Protein.GetPeakListTreeTooltip();
    }
    
    internal void AddProteinViewNode()
    {
      // With no children no protein view can exist yet, so the scan below runs only when children
      // exist.
      bool addNode = NodesCount == 0;
      // check protein view already present
      if (!addNode)
      {
        addNode = true;
        foreach (IPurifierTreeNode node in GetNodes())
        {
          if (node is PeakListTreeProteinViewNode)
          {
            addNode = false;
            break;
          }
        }
      }

      if (addNode)
      {
        // Layout is suspended around the add and the expand so the tree is laid out once, then
        // refreshed.
        Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().SuspendLayout();
        AddChildNode(new PeakListTreeProteinViewNode(this));
        Expanded = true;
        Expand();
        Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().ResumeLayout();
        Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().Refresh();
      }
    }

    /// <summary>
    /// Removes the first protein view child if one exists, and turns the node into a collapsed leaf
    /// when nothing else remains.
    /// </summary>
    internal void DeletePeptideTableNode()
    {
      IPurifierTreeNode tableNode = null;
      // check for protein view
      foreach (IPurifierTreeNode node in GetNodes())
      {
        if (node is PeakListTreeProteinViewNode)
        {
          tableNode = node;
          break;
        }
      }

      if (tableNode != null)
      {
        Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().SuspendLayout();
        RemoveChildNode(tableNode);
        if (NodesCount == 0)
        {
          HasChildren = false;
          Collapse();
        }
        Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().ResumeLayout();
        Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().Refresh();
      }
    }


    // child nodes can be on-demand
    public override void DoExpandNode(events.TreeNodeExpansionEventArgs args)
    {
      // Children count as built only if some child other than the protein view exists, so an
      // earlier protein view does not block the build.
      bool childrenBuilt = false;
      foreach (IPurifierTreeNode node in GetNodes())
      {
        if (!(node is PeakListTreeProteinViewNode))
        {
          childrenBuilt = true;
          break;
        }
      }
      if (childrenBuilt)
      {
        return;
      }

      // display components initially
      if (Protein.IsPMFMixture())
      {
        // protein1, protein2
        ms_protein mSpecMixtureProtein = Protein.GetMascotProtein();
        // Components are numbered from 1 up to getNumComponents inclusive, and components the
        // proteins manager cannot map are skipped.
        for (int comp = 1; comp <= mSpecMixtureProtein.getNumComponents(); comp++)
        {
          PurifierProteinMascot purifierProteinMascot = Search.ProteinsManager.GetProtein(mSpecMixtureProtein.getComponent(comp));
          if (purifierProteinMascot != null)
          {
            AddChildNode(new PeakListTreeProteinNode(purifierProteinMascot, Search));
          }
        }
      }
      // similar or subsets
      // this might be too much addchildnode prompting refresh of treeview.
      else if (Protein is PurifierProteinMascot)
      {
        // At most two grouping nodes are added, the sameset group first and then the subset group.
        if (Protein.DoesProteinHaveSamesets())
        {
          AddChildNode(new PeakListTreeProteinGroupingNode(this, true));
        }

        if (Protein.DoesProteinHaveSubsets())
        {
          AddChildNode(new PeakListTreeProteinGroupingNode(this, false));
        }
      }
    }

    public override bool IsNodeFromProjectManager(IProjectManager manager)
    {
      return Search.ProjectManager == manager;
    }
    
    public override string GetNodeId()
    {
      // The second part is the database from getDB for proteins of the matching type and 0
      // otherwise; for example, accession "ABC" with database 2 gives
      // "mascot_search_protein_ABC_2".
      return string.Format("mascot_search_protein_{0}_{1}", Protein.Accession, (Protein is PurifierProteinMascot) ? (Protein as PurifierProteinMascot).MascotProtein.getDB() : 0);
    }

    public Spectrum ToSpectrum()
    {
      // Returns null when no summed-scan node is found under the peak-list ancestor.
      return SummedScanNode != null ? SummedScanNode.ToSpectrum() : null;
    }
    
    public ISource GetSource()
    {
      return SummedScanNode != null ? SummedScanNode.GetSource() : null;
    }

    public IPurifierProtein ToProtein()
    {
      return Protein;
    }
    
    public IProjectManager ProjectManager
    {
      get { return Search.ProjectManager; }
    }

    public PeakList ToPeakList()
    {
      return PeakList;
    }

    private bool disposedValue_ = false; // To detect redundant calls

    protected override void Dispose(bool disposing)
    {
      if (!disposedValue_)
      {
        // Drops the search, protein and cached node references before base disposal.
        Search = null;
        Protein = null;
        summedScan_ = null;
      }

      // dispose base
      base.Dispose(disposing);
    }
  }
}
