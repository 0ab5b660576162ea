/*
 * Labels a protein view beneath one protein node and forwards the protein, project manager and
 * project check to that parent. Its id is the parent's id followed by "_proteintable".
 */
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.Protein;

namespace quasanix.purifier.gui
{
  class PeakListTreeProteinViewNode : PurifierNode, IProteinSource
  {
    /// <summary>
    /// Parent protein node that every forwarding member reads; set in the constructor and cleared
    /// in Dispose.
    /// </summary>
    private PeakListTreeProteinNode proteinNode_;
    
    internal PeakListTreeProteinNode ProteinNode 
    { 
      get { return proteinNode_; }
    }

    public PeakListTreeProteinViewNode(PeakListTreeProteinNode parentNode)
    {
      proteinNode_ = parentNode;
      this[0] = resources.Purifier.IDS_PROTEINVIEW;
      ImageId = (int)Image.IDB_PROTEIN_VIEW;
    }

    public override bool IsNodeFromProjectManager(IProjectManager manager)
    {
      return proteinNode_.IsNodeFromProjectManager(manager);
    }

    public override string GetNodeId()
    {
      // For example, a parent id of "mascot_search_protein_ABC_2" gives
      // "mascot_search_protein_ABC_2_proteintable".
      return string.Format("{0}_proteintable", proteinNode_.GetNodeId());
    }
    
    public IPurifierProtein ToProtein()
    {
      // Reads the parent through the ProteinNode property, which returns the same field.
      return ProteinNode.ToProtein();
    }

    public IProjectManager ProjectManager
    {
      get { return ProteinNode.ProjectManager; }
    }

    private bool disposedValue_ = false; // To detect redundant calls

    protected override void Dispose(bool disposing)
    {
      if (!disposedValue_)
      {
        // Releases the parent protein node before base disposal.
        proteinNode_ = null;
      }

      // dispose base
      base.Dispose(disposing);
    }
  }
}
