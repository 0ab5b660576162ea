/*
 * Groups the sequence tags of one peak list and creates a child node for each tag not flagged
 * deleted. The tags collection is held weakly and is reloaded from the project when collected.
 * When active tags exist at construction, the children are built at once and the node is marked
 * expanded. The node also subscribes to the project document's property changes. When the
 * "SequenceTags" property changes for the same project and every tag child is deleted, the node
 * removes itself from its parent.
 */
using System;

using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.sequencetags;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
  class PeakListTreeSequenceTagsNode : PurifierNode
  {
    private const ms_loggingmonitor.Source_e LogSource = (ms_loggingmonitor.Source_e)7;

    private PeakListTreePeakListNode peakListNode_;
    /// <summary>
    /// Weakly held collection, reloaded by the SequenceTags getter when collected.
    /// </summary>
    private WeakReference<ms_sequencetags> tags_;
    
    internal PeakListTreePeakListNode PeakListNode
    {
      get { return peakListNode_; }
    }

    internal ms_sequencetags SequenceTags
    {
      get
      {
        ms_sequencetags t = null;
        // After collection the tags are reloaded only if the project has sequence tags; otherwise
        // the getter yields null.
        if (!tags_.TryGetTarget(out t))
        {
          if (peakListNode_.Project.HasSequenceTags)
          {
            t = peakListNode_.Project.SequenceTags.GetPeakListSequenceTags(peakListNode_.PeakList);
            tags_.SetTarget(t);
          }
        }
        return t;
      }
    }
    
    internal PeakListTreeSequenceTagsNode(PeakListTreePeakListNode parentNode, ms_sequencetags tags)
    {
      peakListNode_ = parentNode;
      tags_ = new WeakReference<ms_sequencetags>(tags);
      
      // title
      this[0] = resources.Purifier.IDS_SEQUENCETAGS;
      ImageId = (int)Image.IDB_SEQUENCETAGS;

      // add child tag nodes if present.
      HasChildren = tags.GetActiveCount() > 0;
      // Active tags trigger an eager build and mark the node expanded, instead of waiting for the
      // user to expand it.
      if (HasChildren)
      {
        DoExpandNode(null);
        Expanded = true;
      }

      // listen to changes to sequence tags
      GUIProjectDocument doc = Application.GetProjectDocument(parentNode.ProjectManager);
      // Without a project document no change subscription is made.
      if (doc != null)
      {
        doc.PropertyChanged += document_PropertyChanged;
      }
    }

    // list tags
    public override void DoExpandNode(events.TreeNodeExpansionEventArgs args)
    {
      // Children are built only once; later expansions keep the existing ones.
      if (NodesCount > 0)
      {
        return;
      }

      ms_sequencetags tags = SequenceTags;
      // list tags
      if (tags != null && tags.Count > 0)
      {
        foreach (var tag in tags)
        {
          // Tags flagged deleted get no child node.
          if (!tag.IsDelete)
          {
            PeakListTreeSequenceTagNode node = new PeakListTreeSequenceTagNode(this, tag);
            AddChildNode(node);
          }
        }
      }

      ReselectHiddenSelectedNode();
    }

    public override bool IsNodeFromProjectManager(IProjectManager manager)
    {
      return peakListNode_.IsNodeFromProjectManager(manager);
    }
    
    public override string GetNodeId()
    {
      // For example, a parent id of "P" gives "P tags".
      return peakListNode_.GetNodeId() + " tags";
    }

    private void document_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      try
      {
        // Acts only on a "SequenceTags" change raised by a document whose project manager matches
        // this peak list's, and only while the peak-list node and its project are set.
        if (sender is GUIProjectDocument && PeakListNode != null && PeakListNode.Project != null && ((sender as GUIProjectDocument).ProjectManager == PeakListNode.ProjectManager && e.PropertyName == "SequenceTags"))
        {
          bool hasNoTags = true;
          foreach (var node in GetNodes())
          {
            if (node is PeakListTreeSequenceTagNode)
            {
              // hasNoTags is the AND of IsDelete over the tag children seen so far. Deleted tags
              // before the first live one are unsubscribed. For example, deleted, live, deleted
              // leaves the node in place with only the first unsubscribed. With no tag children
              // the flag stays true and the node is removed.
              hasNoTags &= (node as PeakListTreeSequenceTagNode).SequenceTag.IsDelete;
              if (hasNoTags)
              {
                (node as PeakListTreeSequenceTagNode).PrepareForNodeDeletion();
              }
            }
          }

          if (hasNoTags)
          {
            Application.ExplorerTreesManager.PeakListsTree.SuspendLayout();
            // The node removes itself from its parent with layout suspended, then the tree layout
            // is recalculated.
            ParentNode.RemoveChildNode(this);
            Application.ExplorerTreesManager.PeakListsTree.ResumeLayout();
            // we also need to update the treeview
            Application.ExplorerTreesManager.PeakListsTree.RecalcLayout();
          }
        }
      }
      catch (Exception ex)
      {
        // Exceptions are logged instead of being passed back to whoever raised the document event.
        PurifierApiEnvironment.LoggingMonitor.LogException(ex, LogSource, PurifierApiEnvironment.IsLogExceptionStackTrace);
      } 
    }

    private bool disposedValue_ = false; // To detect redundant calls

    protected override void Dispose(bool disposing)
    {
      if (!disposedValue_)
      {
        // Drops the peak-list node reference before base disposal.
        peakListNode_ = null;
        tags_ = null;    // to allow garbage collection
      }

      // dispose base
      base.Dispose(disposing);
    }
  }
}
