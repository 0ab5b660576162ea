/*
 * Represents one project manager as a top-level node of the search-results tree, taking its
 * caption, icon, tooltip, id and manager from the source tree node it wraps. Children are created
 * lazily in DoExpandNode from the manager's searches: master searches for independent multifile
 * projects, or the first project's search status list otherwise. Dispose releases every disposable
 * descendant before dropping the wrapped node.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using DevExpress.Utils;

using quasanix.msparser;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier_api;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;




namespace quasanix.purifier.gui.Trees
{
    public class PurifierSearchResultsTreeProjectManagerNode : PurifierNode, IProjectDocumentNode
    {
        /// <summary>
        /// Wrapped source tree node, set to null by Dispose; ProjectManager, ProjectDocument and
        /// the delegating overrides all read through it.
        /// </summary>
        private SourceTreeProjectManagerNode projectManagerNode_;

        internal SourceTreeProjectManagerNode SourceTreeProjectManagerNode
        {
            get { return projectManagerNode_; }
        }

        public IProjectManager ProjectManager
        {
            get { return projectManagerNode_.ProjectManager; }
        }

        public GUIProjectDocument ProjectDocument
        {
            get { return SourceTreeProjectManagerNode.ProjectDocument; }
        }

   

        /// <summary>
        /// Copies caption column 0 and the icon from the source node. HasChildren is set from
        /// HasSearches so the node can show an expander before any children exist.
        /// </summary>
        public PurifierSearchResultsTreeProjectManagerNode(SourceTreeProjectManagerNode sourceNode)
        {
            projectManagerNode_ = sourceNode;
            this[0] = projectManagerNode_[0];
            ImageId = projectManagerNode_.ImageId;
            HasChildren = ProjectManager.HasSearches;
            
        }


        public override IProjectSourceTreeManager GetProjectDocumentSourceManager()
        {
            return SourceTreeProjectManagerNode.GetProjectDocumentSourceManager();
        }

        
        public override Boolean IsNodeFromProjectManager(IProjectManager manager)
        {
            return ProjectManager == manager;
        }

        public override Object GetTooltip()
        {
            return projectManagerNode_.GetTooltip();
        }

        public override string GetNodeId()
        {
            return projectManagerNode_.GetNodeId();
        }

        /// <summary>
        /// Fills children on first expansion only: a node that already has children is left as is,
        /// and nothing loads when HasChildren is false.
        /// </summary>
        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            if (NodesCount > 0)
            {
                return;
            }
            if (HasChildren)
            {
                if (ProjectManager.IsIndependentMultifile)
                {
                    var master_project = ProjectManager.GetMasterProject();
                    if (master_project != null)
                    {
                        // Master searches are numbered from 1, so a count of 3 loads indices 1, 2
                        // and 3. Null entries and those whose merged result is marked deleted are
                        // skipped.
                        for (int i = 1; i <= master_project.getNumSearches(); i++)
                        {
                            var master_search = master_project.GetMasterSearch(i);
                            if (master_search != null)
                            {
                                if(! ProjectManager.GetMergedSearchResult(master_search).IsDelete)
                                    AddChildNode(new PurifierSearchResultNode(ProjectManager, master_search));
                            }
                        }
                    }
                    else
                    {
                        Application.DisplayWarningMessage("Master project for the independent multifile project is not available");
                    }
                }
                else
                {

                    // Only the first project's status list is read, and deleted tasks are skipped.
                    foreach (var webTask in ProjectManager.Projects[0].PurifierSearchStatusList)
                    {
                        {
                            if (!webTask.isDelete())
                            {
                                // No results file and an error code of 0 mark a search still
                                // running, and its node comes from reconnecting to it, but only
                                // when the document's application is a PurifierMainWindow. A
                                // search with a results file or a non-zero error gets a result
                                // node.
                                if (webTask.getResultsFile().IsNullOrWhiteSpace() && webTask.getError() == 0)
                                {
                                    // search not completed
                                    if (GetProjectDocumentNode().ProjectDocument.Application is PurifierMainWindow )
                                    {
                                        AddChildNode(((PurifierMainWindow)GetProjectDocumentNode().ProjectDocument.Application).MascotSearchManager.ReconnectToSubmittedSearch(GetProjectDocumentNode().ProjectDocument,webTask.getTaskId()));
                                    }
                                }
                                else
                                {
                                    var ds = ProjectManager.DistillerData.GetSearch(webTask.getTaskId());
                                    // completed search
                                    AddChildNode(new PurifierSearchResultNode(ProjectManager, webTask, ds));
                                }

                            }
                        }
                    }
                }
            }
        }



        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Every disposable descendant is disposed in depth-first order, excluding this
                    // node itself, which base.Dispose handles.
                    var list = this.AsDepthFirst(false).Where(n => n is IDisposable && n != this)
                                   .Select(n => n as IDisposable);
                    if (list != null)
                    {
                        foreach (var d in list)
                        {
                            d.Dispose();
                        }
                    }
                    projectManagerNode_ = null;
                }
                base.Dispose(disposing);
                disposedValue = true;
            }
        }
        #endregion
    }
    
}
