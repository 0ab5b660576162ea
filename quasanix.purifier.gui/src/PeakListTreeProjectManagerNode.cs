/*
 * Stands in the peak-list tree for a source-tree project manager node and passes that node's
 * label, image, tooltip, id and source manager through. In an independent multifile manager, the
 * constructor adds one child per project at once. Otherwise, children are built on expansion by a
 * job on the default worker queue: its work step adds a node per project or populates peak-list
 * nodes from the single project, and its completion step finishes the parent for non-multifile
 * managers. The node listens to the project document for a loaded search and pushes its matches
 * into the tree on the UI thread. Dispose detaches that listener and disposes all descendant
 * nodes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using quasanix.purifier.gui.events;
using quasanix.purifier_api;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.progress;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Lib;
using quasanix.purifier_api.errors;
using quasanix.purifier.gui.Utilities;
using quasanix.msparser;
using System.Windows.Threading;
using DevExpress.Xpf.Bars;
using quasanix.msquantlib;
using quasanix.purifier.gui.settings;

namespace quasanix.purifier.gui
{
  internal class PeakListTreeProjectManagerNode : PurifierNode, IProjectDocumentNode
  {
    /// <summary>
    /// Every property and several overrides read through this field; Dispose sets it to null.
    /// </summary>
    private SourceTreeProjectManagerNode projectManagerNode_;

    #region Properties
    internal SourceTreeProjectManagerNode SourceTreeProjectManagerNode { get { return projectManagerNode_; } }
    public IProjectManager ProjectManager { get { return projectManagerNode_.ProjectManager; } }
    public GUIProjectDocument ProjectDocument { get { return SourceTreeProjectManagerNode.ProjectDocument; } }
    #endregion

    public PeakListTreeProjectManagerNode(SourceTreeProjectManagerNode pm)
    {
      projectManagerNode_ = pm;
      base[0] = projectManagerNode_[0];
      base.ImageId = projectManagerNode_.ImageId;
      base.HasChildren = true;
      // The sorter is looked up by its full type name as a string, so renaming or moving
      // IncreasingScanIdSort makes Type.GetType return null.
      ChildNodeSort = Type.GetType("quasanix.purifier.gui.IncreasingScanIdSort");

      // Independent multifile children exist from the start, so DoExpandNode's NodesCount check
      // returns before queuing any load.
      if (ProjectManager.IsIndependentMultifile)
      {
        foreach (IProject proj in ProjectManager.Projects)
          AddChildNode(new PeakListTreeProjectNode(proj));

        base.Expanded = true;
      }
      // Removed again in Dispose; without that, the document would keep this node alive and keep
      // calling its handler.
      ProjectDocument.PropertyChanged += new PropertyChangedEventHandler(projectDocument_PropertyChanged);


    }

    public override IProjectSourceTreeManager GetProjectDocumentSourceManager()
    {
      return projectManagerNode_.GetProjectDocumentSourceManager();
    }

    public override bool IsNodeFromProjectManager(IProjectManager manager)
    {
      return ProjectManager == manager;
    }

    public override object GetTooltip()
    {
      return projectManagerNode_.GetTooltip();
    }

    public override string GetNodeId()
    {
      return projectManagerNode_.GetNodeId();
    }

    /// <summary>
    /// Because this is async void, the caller is not told when the preliminary peak-list count
    /// finishes, and the load job is queued only after it.
    /// </summary>
    public async override void DoExpandNode(TreeNodeExpansionEventArgs args)
    {
      using (TaskTimer tm = new TaskTimer(string.Format(Purifier.TXT_EXPANDING_NODE, "PeakListTreeProjectManagerNode"),
        ErrorCodes_e.Purifier_UTRACE_MODULE_AUTO))
      {
        //if the child nodes have been added via manual expansion then don't add them again.  This can happen
        //if a user double clicks on the node.
        using (WFHLongWaitHelper wfh = new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
        {
          if (NodesCount > 0)
            return;

          // The preliminary check runs only for raw-file or peak-list-file projects, and only when
          // the expansion came from a mouse click on this same node.
          if ((ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_TYPE_RAW_FILE ||
               ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_TYPE_PEAK_LIST_FILE) &&
              args != null && args.IsFromMouseClick && Application.ExplorerTreesManager.LastClickedNode == this)
          {
            var project = ProjectManager.GetProject(1);
            // Reading Count forces the lazy load, so an empty project can return early without
            // starting a job.
            if (project.HasPeaklists && !project.PeakLists.Loaded)
            {
              using (ApplicationBusyLock l = new ApplicationBusyLock())
              {
                // The application is disabled during the await only if it was enabled, and the
                // finally restores that state even if the count fails.
                bool wasEnabled = PurifierGUISettings.PurifierApplication.GetIsEnabled();
                bool havePeaklists = false;
                if (wasEnabled)
                  PurifierGUISettings.PurifierApplication.SetIsEnabled(false);

                try
                {
                  await Task.Run(delegate
                  {
                    int count = project.PeakLists.Count; // read lazy loaded properties on a background thread
                    havePeaklists = count > 0;
                  });
                }
                catch (Exception)
                {
                  // The load job below reads the peak lists again and reports any error itself.
                  havePeaklists = true;
                }
                finally
                {
                  if (wasEnabled)
                    PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
                }

                // With no peak lists the node is left without children and nothing is queued.
                if (!havePeaklists)
                  return;
              }
            }
          }
        }


        Worker worker = new Worker(true, false);
        worker.DoWork += new quasanix.purifier_api.tasks.DoWorkEventHandler(doExpandNodeImpl);
        worker.RunWorkerCompleted += new quasanix.purifier_api.tasks.RunWorkerCompletedEventHandler(doFinishExpandNode);
        // The expansion args travel to doExpandNodeImpl as the job argument.
        WorkerJobQueue.GetDefaultWorkerJobQueue().QueueWorker(
          new WorkerJob(worker, args, 2, TaskNames.TASK_LOADPEAKLISTS,
            WorkerJob.ThreadSettings.MdroBackgroundThread));
      }
    }

    private void doExpandNodeImpl(Worker worker, DoWorkEventArgs dwea)
    {

      TreeNodeExpansionEventArgs args = dwea.Argument as TreeNodeExpansionEventArgs;
      // With more than one project, each project gets its own child node instead of peak-list
      // nodes being added here.
      if (ProjectManager.Projects.Count > 1)
      {
        // create a sub node for each project manager project
        int projectCount = 0;
        int totalProject = ProjectManager.Projects.Count;

        // Layout is suspended while children are added, and the finally resumes it, including on
        // the cancellation return.
        Application.ExplorerTreesManager.SuspendTreeLayout(TreeType_e.PeakList);
        try
        {
          foreach (IProject aproj in ProjectManager.Projects)
          {
            quasanix.purifier_api.Project proj = (quasanix.purifier_api.Project)aproj;
            // Cancellation is checked before each project: partial children are removed, the node
            // collapses, and HasChildren stays true so it can be expanded again.
            if (worker.CancellationPending)
            {
              ClearChildNodes(false);
              SetExpanded(false);
              this.HasChildren = true;
              args.Cancelled = true;
              return;
            }

            AddChildNode(new PeakListTreeProjectNode(proj));
            projectCount++;

            // With 4 projects, after the 3rd the first progress value is 75 and the second is
            // Math.Floor(37.5) = 37.
            double progress = ((double)projectCount / (double)totalProject) * 100;
            worker.UpdateProgress(1, (short)Math.Floor(progress),
              (short)Math.Floor(progress / 2),
              false,
              String.Format(Purifier.TXT_POPULATING, proj.Title),
              ProgressStatus.UPDATE
              );
          }
        }
        finally
        {
          Application.ExplorerTreesManager.ResumeTreeLayout(TreeType_e.PeakList);
        }
      }
      else
      {
        // A comparer from the tree's SortOrder is supplied only when the caller set none and the
        // tree is not in scan-id order.
        if (args.SortHandler == null && !PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree.IsSortByScanID)
          args.SortHandler = PurifierGUISettings.PurifierApplication.ExplorerTreesManager.PeakListsTree.SortOrder.ToIComparer();

        IProject project = ProjectManager.Projects.First();

        TreeUtils.PopulatePeakListNodes(worker, project, this, args);
      }
    }

    private void doFinishExpandNode(Worker worker, RunWorkerCompletedEventArgs args)
    {
      // Independent multifile managers skip the finishing step.
      if (!ProjectManager.IsIndependentMultifile)
      {
        TreeUtils.FinishExpandingPeakListsParentNode(worker, args, this);
      }
    }

    public override void DoCollapseNode(TreeNodeExpansionEventArgs args)
    {
    }

    private void projectDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only a change of LoadedSearch matters, and only once that search reports Loaded.
      if (e.PropertyName == "LoadedSearch")
      {
        Search search = (sender as GUIProjectDocument).ProjectManager.LoadedSearch;
        if (search != null && search.Loaded)
        {
          if (ProjectManager.IsIndependentMultifile)
          {
            // Only the first project child whose source is loaded receives the matches, because
            // the break ends the loop after it.
            foreach (IPurifierTreeNode node in GetNodes())
            {
              if (node is PeakListTreeProjectNode && (node as PeakListTreeProjectNode).Source.IsLoaded)
              {
                Application.InvokeOnUIThread(() =>
                {
                  (sender as GUIProjectDocument).PopulatePeakListMascotMatches(node, search);
                });
                break;
              }
            }
          }
          else
          {
            Application.InvokeOnUIThread(() =>
            {
              (sender as GUIProjectDocument).PopulatePeakListMascotMatches(this, search);
            });
          }
        }
      }
    }

    #region IDisposable Support
    private bool disposedValue = false;

    protected override void Dispose(bool disposing)
    {
      // The flag turns every Dispose call after the first into a no-op.
      if (!disposedValue)
      {
        if (disposing)
        {
          if (projectManagerNode_ != null && projectManagerNode_.ProjectDocument != null)
          {
            // A new delegate for the same method and target removes the earlier subscription,
            // since delegate equality compares target and method; this must run before the field
            // is cleared below.
            projectManagerNode_.ProjectDocument.PropertyChanged -= new PropertyChangedEventHandler(projectDocument_PropertyChanged);
          }

          // Dispose children
          var disposableNodes = this.AsDepthFirst(false)
                                    .Where(node => (node is IDisposable) && (node != this))
                                    .Select(node => node as IDisposable);
          // All disposable descendants are disposed depth first, leaving out the node itself so
          // this Dispose is not re-entered.
          if (disposableNodes != null)
            foreach (IDisposable node in disposableNodes)
              node.Dispose();
        }

        // Cleared whether or not disposing, so afterwards the properties that dereference it throw
        // NullReferenceException.
        projectManagerNode_ = null;

        base.Dispose(disposing);

        disposedValue = true;
      }
    }


    #endregion
  }
}
