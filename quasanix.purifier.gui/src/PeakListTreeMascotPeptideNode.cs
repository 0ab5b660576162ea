/*
 * Represents one peptide hit in the peak-list tree, keyed by a query number and a rank within a
 * search, and serves it as a spectrum, peptide and peak-list source. Spectrum and source requests
 * go to the summed-scan node among the children of the nearest peak-list ancestor. That node is
 * looked up once and then cached. Peak-list requests resolve the ancestor on every call. Peptide
 * text, tooltip and data come from the search's peptides manager for the same query and rank. A
 * peptide table child is added only when none exists and can be removed again, with the peak-list
 * tree's layout suspended around each change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.Peptide;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
  class PeakListTreeMascotPeptideNode : PurifierNode, ISpectrumSource, IPeptideSource, IPeakListSource
  {
    /// <summary>
    /// Query and Rank together select this peptide in the search's peptides manager and also form
    /// the node id.
    /// </summary>
    internal int Query { get; private set; }
    internal int Rank { get; private set; }
    internal Search Search { get; private set; }
    
    /// <summary>
    /// Cached summed-scan node, null until the first successful lookup and cleared again in
    /// Dispose.
    /// </summary>
    private PeakListTreeSummedScanNode summedScan_;

    internal PeakListTreeSummedScanNode SummedScanNode 
    { 
      get 
      {
        // While nothing has been found the cache stays null, so each access repeats the search.
        if (summedScan_ == null)
        {
          // Only the direct children of the nearest peak-list ancestor are searched, and the first
          // summed-scan node wins.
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
    internal PeakList PeakList
    {
      get 
      {
        // Any exception while resolving the ancestor or its peak list is swallowed, and the
        // property then yields null.
        try
        {
          return this.FindFirstParentNodeOfType<PeakListTreePeakListNode>().PeakList;
        }
        catch { }
        return null;
      }
    }
    
    public PeakListTreeMascotPeptideNode(int query, int rank, Search search)
    {
      Query = query;
      Rank = rank;
      Search = search;
      
      // Column 0 shows display text that the peptides manager builds for this query and rank.
      this[0] = Search.PeptidesManager.GetPeptideTreeDisplayText(query, rank);
      
      ImageId = (int)Image.IDB_PEPTIDE;
    }

    public override object GetTooltip()
    {
      // A new borderless, light-yellow rich text box, 600 wide, is built on every call and filled
      // with RTF from the peptides manager.
      RichTextBox toolTip = new RichTextBox();
      toolTip.Background = Brushes.LightYellow;
      toolTip.BorderThickness = new Thickness(0);

      toolTip.SetRtf(Search.PeptidesManager.GetToolTipText(Query, Rank));
      toolTip.Width = 600;
      return toolTip;
    }

    public override string GetSearchableText()
    {
      IPurifierPeptide p;
      // Sequence, component, query, m/z and variable mods are joined by single spaces; an empty
      // string is returned when the manager cannot supply the peptide.
      if (Search.PeptidesManager.GetPurifierPeptide(Query, Rank, out p))
      {
        return string.Format("{0} {1} {2} {3} {4}", p.Sequence, p.ComponentStr, p.Query, p.MoverZ, p.GetReadableVariableModsString());
      }

      return string.Empty;
    }
    
    internal void AddPeptideTableNode()
    {
      // A node with no children cannot hold a table yet, so the scan below runs only when children
      // exist.
      bool addNode = NodesCount == 0;
      // check peptide table already present
      if (!addNode)
      {
        // Assume the table is missing until the scan finds one.
        addNode = true;
        foreach (IPurifierTreeNode node in GetNodes())
        {
          if (node is PeakListTreePeptideTableNode)
          {
            addNode = false;
            break;
          }
        }
      }

      if (addNode)
      {
        // Layout is suspended around the add and the expand so the tree is laid out once on
        // resume, then refreshed.
        Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().SuspendLayout();
        AddChildNode(new PeakListTreePeptideTableNode(this));
        // The flag is set and Expand is called so the new child is shown straight away.
        Expanded = true;
        Expand();
        Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().ResumeLayout();
        Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().Refresh();
      }
    }

    internal void DeletePeptideTableNode()
    {
      // Only the first peptide table child is removed; with none the method does nothing.
      IPurifierTreeNode tableNode = null;
      // check for peptide table
      foreach (IPurifierTreeNode node in GetNodes())
      {
        if (node is PeakListTreePeptideTableNode)
        {
          tableNode = node;
          break;
        }
      }

      if (tableNode != null)
      {
        Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().SuspendLayout();
        RemoveChildNode(tableNode);
        // If the table was the only child, the node is turned back into a collapsed leaf.
        if (NodesCount == 0)
        {
          HasChildren = false;
          Collapse();
        }
        Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().ResumeLayout();
        Application.ExplorerTreesManager.GetTree<PurifierPeakListTree>().Refresh();
      }
    }


    public override bool IsNodeFromProjectManager(IProjectManager manager)
    {
      return Search.ProjectManager == manager;
    }
    
    public override string GetNodeId()
    {
      // For example, query 12 and rank 1 give "mascot_search_pkl_peptide_q12_rank1".
      return string.Format("mascot_search_pkl_peptide_q{0}_rank{1}", Query, Rank);
    }

    // ISpectrumSource
    public Spectrum ToSpectrum()
    {
      // Returns null when no summed-scan node is found under the peak-list ancestor.
      return SummedScanNode != null ? SummedScanNode.ToSpectrum() : null;
    }
    
    // ISpectrumSource
    public ISource GetSource()
    {
      return SummedScanNode != null ? SummedScanNode.GetSource() : null;
    }

    // IPeptideSource
    public IPurifierPeptide ToPeptide()
    {
      IPurifierPeptide purifierPeptide;
      // Loaded is checked first, so an unloaded search yields null without asking the peptides
      // manager.
      if (Search.Loaded && Search.PeptidesManager.GetPurifierPeptide(Query, Rank, out purifierPeptide))
      {
        return purifierPeptide;
      }
      return null;
    }
    
    public IProjectManager GetPeptideProjectManager()
    {
      return Search.ProjectManager;
    }
    
    /// <summary>
    /// This node supplies no accession; DatabaseIndex below likewise reports -1.
    /// </summary>
    public string Accession
    {
      get { return string.Empty; }
    }
    
    public int DatabaseIndex
    {
      get { return -1; }
    }
    
    public PeakList GetPeptidePeakList()
    {
      // Both peptide and peak-list requests share the exception-swallowing PeakList property.
      return PeakList;
    }

    // IPeakListSource
    public PeakList ToPeakList()
    {
      return PeakList;
    }

    private bool disposedValue_ = false; // To detect redundant calls

    protected override void Dispose(bool disposing)
    {
      if (!disposedValue_)
      {
        // References to the search and the cached node are dropped before base disposal.
        Search = null;
        summedScan_ = null;
      }

      // dispose base
      base.Dispose(disposing);
    }
  }
}
