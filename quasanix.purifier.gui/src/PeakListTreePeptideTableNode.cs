/*
 * Labels a peptide table beneath one peptide node and forwards every peptide-source member and the
 * project check to that parent, so it reports the same peptide, peak list and project manager. Its
 * id is the parent's id plus a suffix, which keeps it distinct per peptide.
 */
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.Peptide;

namespace quasanix.purifier.gui
{
  class PeakListTreePeptideTableNode : PurifierNode, IPeptideSource
  {
    /// <summary>
    /// Parent peptide node read by every forwarding member; set in the constructor and cleared in
    /// Dispose.
    /// </summary>
    private PeakListTreeMascotPeptideNode peptideNode_;
    
    internal PeakListTreeMascotPeptideNode MascotPeptideNode 
    { 
      get { return peptideNode_; } 
    }

    public PeakListTreePeptideTableNode(PeakListTreeMascotPeptideNode parentNode)
    {
      peptideNode_ = parentNode;
      // The label is a fixed resource string, so it is the same for every peptide.
      this[0] = resources.Trees.IDS_PEPTIDE_TABLE;
      ImageId = (int)Image.IDB_PROTEIN_VIEW;
    }
    
    // IPeptideSource
    public string Accession
    {
      get { return peptideNode_.Accession; }
    }
    
    // IPeptideSource
    public int DatabaseIndex
    {
      get { return peptideNode_.DatabaseIndex; }
    }
    
    // IPeptideSource
    public IPurifierPeptide ToPeptide()
    {
      return peptideNode_.ToPeptide();
    }
    
    public IProjectManager GetPeptideProjectManager()
    {
      return peptideNode_.GetPeptideProjectManager();
    }
    
    public PeakList GetPeptidePeakList()
    {
      return peptideNode_.GetPeptidePeakList();
    }

    public override bool IsNodeFromProjectManager(IProjectManager manager)
    {
      return peptideNode_.IsNodeFromProjectManager(manager);
    }

    public override string GetNodeId()
    {
      // For example, a parent id of "mascot_search_pkl_peptide_q12_rank1" gives
      // "mascot_search_pkl_peptide_q12_rank1_peptidetable".
      return string.Format("{0}_peptidetable", peptideNode_.GetNodeId());
    }

    private bool disposedValue_ = false; // To detect redundant calls

    protected override void Dispose(bool disposing)
    {
      if (!disposedValue_)
      {
        // Releases the reference to the parent peptide node before base disposal.
        peptideNode_ = null;
      }

      // dispose base
      base.Dispose(disposing);
    }
  }
}
