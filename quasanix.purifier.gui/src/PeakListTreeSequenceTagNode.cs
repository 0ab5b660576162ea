/*
 * Represents one sequence tag of a peak list as a leaf that serves as spectrum, peak-list and
 * sequence-tag provider. Displayable tags are computed from the tag and the parent's peak list on
 * demand. They are held only weakly, so they are recomputed after collection or after
 * RefreshSequenceTag. The node subscribes to the tag's property changes when built. If the tag is
 * flagged deleted while this node is selected, selection moves to the peak list's summed-scan
 * node. PrepareForNodeDeletion, or Dispose with disposing true, removes the subscription.
 * Spectrum, source, peak list and summed scan all return null once the project document node is
 * missing or its document is closed.
 */
using System;
using System.Collections.Generic;

using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.sequencetags;

namespace quasanix.purifier.gui
{
  class PeakListTreeSequenceTagNode : PurifierNode, ISpectrumSource, ISequenceTagProvider, IPeakListSource
  {
    /// <summary>
    /// Source taken from the peak-list node at construction and handed out by GetSource.
    /// </summary>
    private ISource source_;
    private PeakListTreeSequenceTagsNode parentNode_;
    private ms_sequencetag tag_;
    /// <summary>
    /// Null until the first read; the weak target may be collected at any time and is then rebuilt.
    /// </summary>
    private WeakReference<List<PurifierSequenceTag>> sequenceTags_;
    /// <summary>
    /// Reported by IsValid; only SetInvalid changes it.
    /// </summary>
    private bool valid_ = true;

    public bool IsValid
    {
      get { return valid_; }
    }
    
    public ms_sequencetag SequenceTag
    {
      get { return tag_; }
    }

    public List<PurifierSequenceTag> DisplayableSequenceTags
    {
      get
      {
        // get text from tag if not already previously displayed 
        List<PurifierSequenceTag> displayableTags = null;
        // The first read creates the weak reference, later reads reuse a live target, and a
        // collected or cleared target is recomputed and stored again.
        if (sequenceTags_ == null)
        {
          displayableTags = tag_.CalculateSequenceTag(parentNode_.PeakListNode.PeakList);
          sequenceTags_ = new WeakReference<List<PurifierSequenceTag>>(displayableTags);
        }
        else if (!sequenceTags_.TryGetTarget(out displayableTags))
        {
          displayableTags = tag_.CalculateSequenceTag(parentNode_.PeakListNode.PeakList);
          sequenceTags_.SetTarget(displayableTags);
        }

        return displayableTags;
      }
    }

    internal PeakListTreeSequenceTagNode(PeakListTreeSequenceTagsNode parent, ms_sequencetag tag)
    {
      parentNode_ = parent;
      tag_ = tag;
      source_ = parentNode_.PeakListNode.Source;     // should always be present

      ImageId = (int)Image.IDB_SEQUENCETAG_TREE;
      HasChildren = false;

      setNodeText();

      // Until PrepareForNodeDeletion runs, the tag holds this node through the handler.
      tag.PropertyChanged += tag_PropertyChanged;
    }

    internal void PrepareForNodeDeletion()
    {
      if (SequenceTag != null)
      {
        SequenceTag.PropertyChanged -= tag_PropertyChanged;
      }
    }

    private void tag_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only IsDelete changes raised by this node's own tag are handled.
      if (sender == SequenceTag && e.PropertyName == "IsDelete")
      {
        // Selection moves only when the tag is now deleted and this node is selected, and it goes
        // to the first summed-scan child of the peak-list node.
        if (SequenceTag.IsDelete && Application.ExplorerTreesManager.PeakListsTree.IsNodeSelected(this))
        {
          foreach (var node in parentNode_.PeakListNode.GetNodes())
          {
            if (node is PeakListTreeSummedScanNode)
            {
              Application.ExplorerTreesManager.PeakListsTree.SelectNode(node);
              break;
            }
          }
        }
      }
    }

    public override object GetTooltip()
    {
      List<PurifierSequenceTag> tags = DisplayableSequenceTags; // this will always return a valid sequence tag
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      foreach (PurifierSequenceTag t in tags)
      {
        // Tags are joined one per line, and the text falls back to "none" when every tag string is
        // empty or there are none.
        if (sb.Length > 0) sb.Append("\n");
        sb.Append(t.SequenceTag);
      }
      if (sb.Length == 0)
      {
        sb.Append("none");
      }

      return sb.ToString();
    }

    private void setNodeText()
    {
      double mass = 0;
      try
      {
        // The mass is the m/z of the tag's start peak; on a COMException it stays 0 and the label
        // shows zero.
        mass = parentNode_.PeakListNode.PeakList.Peaks[SequenceTag.StartPeakID].MZRatio;
      }
      catch (System.Runtime.InteropServices.COMException)
      {
        // Precursor used as tag
      }
      
      // The mass uses the project's table number format and the charge uses the shared
      // charge-state formatting.
      this[0] = String.Format(resources.Trees.IDS_SEQUENCETAGTREE, parentNode_.PeakListNode.ProjectManager.DistillerData.GeneralPrefs.FormatTableNumber(mass), GUIUtils.FormatChargeState(SequenceTag.PrecursorCharge));
    }

    public override bool IsNodeFromProjectManager(IProjectManager manager)
    {
      return parentNode_.IsNodeFromProjectManager(manager);
    }

    public override string GetNodeId()
    {
      // The id is the parent's id, an underscore and the current label, so it follows the mass and
      // charge in the label.
      return parentNode_.GetNodeId() + "_" + base[0];
    }

    public Spectrum ToSpectrum()
    {
      // The same null-or-closed check guards GetSource, ToPeakList and GetSummedScan below.
      if (GetProjectDocumentNode() == null || GetProjectDocumentNode().ProjectDocument.IsClosed)
      {
        return null;
      }

      return parentNode_.PeakListNode.PeakList.Spectrum;
    }

    public ISource GetSource()
    {
      if (GetProjectDocumentNode() == null || GetProjectDocumentNode().ProjectDocument.IsClosed)
      {
        return null;
      }
      
      return source_;
    }

    public PeakList ToPeakList()
    {
      // Like the methods around it, this checks for a missing project document node
      // first.
      if (GetProjectDocumentNode() == null || GetProjectDocumentNode().ProjectDocument.IsClosed)
      {
        return null;
      }

      return parentNode_.PeakListNode.PeakList;
    }

    public SummedScan GetSummedScan()
    {
      if (GetProjectDocumentNode() == null || GetProjectDocumentNode().ProjectDocument.IsClosed)
      {
        return null;
      }

      // Returns the SummedScan of the first summed-scan child of the peak-list node, or null if
      // there is none.
      foreach (var node in parentNode_.PeakListNode.GetNodes())
      {
        if (node is PeakListTreeSummedScanNode)
        {
          return (node as PeakListTreeSummedScanNode).SummedScan;
        }
      }
      return null;
    }

    public ms_sequencetag ToSequenceTag()
    {
      return SequenceTag;
    }

    public List<PurifierSequenceTag> ToDisplayableSequenceTags()
    {
      return DisplayableSequenceTags;
    }

    public GUIProjectDocument GetProjectDocument()
    {
      return GetProjectDocumentNode().ProjectDocument;
    }

    // build query in mgf format
    public string ToMGFQuery()
    {
      // The MGF query is generated from the tag against the parent's peak list.
      return SequenceTag.GenerateMGFSequenceTagQuery(parentNode_.PeakListNode.PeakList);
    }

    public void RefreshSequenceTag()
    {
      if (sequenceTags_ != null)
      {
        // Only the weak target is cleared, so the next DisplayableSequenceTags read recomputes;
        // before the first read there is nothing to clear.
        sequenceTags_.SetTarget(null);
      }
    }

    public void SetInvalid()
    {
      // Marks the node invalid, flags its tag as deleted and shows the no-tag warning.
      valid_ = false;
      SequenceTag.IsDelete = true;
      Application.DisplayWarningMessage(ErrorMessagesGUI.IDS_NOTAGFROMTHISPEAK);
    }

    private bool disposedValue_ = false; // To detect redundant calls

    protected override void Dispose(bool disposing)
    {
      if (!disposedValue_)
      {
        // Unsubscribing from the tag happens only on explicit disposal; the references are dropped
        // either way.
        if (disposing)
        {
          PrepareForNodeDeletion();
        }
        parentNode_ = null;
        tag_ = null;
        sequenceTags_ = null;
        source_ = null;
      }

      // dispose base
      base.Dispose(disposing);
    }
  }
}
