/*
 * Top node of the precursor tree for an independent multifile project. It holds one
 * PrecursorTreeProjectManagerNode per project, each built from that project's first source. It
 * starts expanded and takes its label and tooltip from the project manager's title.
 * Source-manager, id and ownership queries go to the source-tree project node it was built from.
 */
using System.Linq;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier_api;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;

namespace quasanix.purifier.gui
{
    public class PrecursorTreeRootNode : PurifierNode, IProjectDocumentNode
    {
        private SourceTreeProjectManagerNode projectManagerNode_;

        private string tip_;

        private bool disposedValue_ = false;

        public PrecursorTreeRootNode(SourceTreeProjectManagerNode projectManager)
        {
            this.projectManagerNode_ = projectManager;
            ImageId = 0;
            foreach (var project in projectManager.ProjectManager.Projects)
            {
                AddProjectManagerNode(project.Sources.First());
            }

            Expanded = true;

            this[0] = ProjectDocument.ProjectManager.Title;
            tip_ = ProjectDocument.ProjectManager.Title;
        }

        /// <summary>
        /// Prefers the child whose source is the document's selected source. Failing that, it takes
        /// the first child with a loaded source, and returns null when neither exists or there are
        /// no children.
        /// </summary>
        public PrecursorTreeProjectManagerNode GetActiveProjectManagerNode()
        {
            foreach (var node in GetNodes())
            {
                if (node is PrecursorTreeProjectManagerNode)
                {
                    if (projectManagerNode_.ProjectDocument.SelectedSource != null &&
                         (node as PrecursorTreeProjectManagerNode).Source ==
                         projectManagerNode_.ProjectDocument.SelectedSource)
                    {
                        return node as PrecursorTreeProjectManagerNode;
                    }
                }
            }
            foreach (var node in GetNodes())
            {
                if (node is PrecursorTreeProjectManagerNode &&
                    (node as PrecursorTreeProjectManagerNode).Source.IsLoaded)
                {
                    return node as PrecursorTreeProjectManagerNode;
                }
            }
            return null;
        }

        public override object GetTooltip()
        {
            return tip_;
        }

        

        public override IProjectSourceTreeManager GetProjectDocumentSourceManager()
        {
            return projectManagerNode_.GetProjectDocumentSourceManager();
        }

        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return projectManagerNode_.ProjectManager == manager;
        }

        public override string GetNodeId()
        {
            // The prefix keeps this id apart from the id of the source-tree project node it is
            // built on.
            return "Root_" + projectManagerNode_.GetNodeId();
        }

        #region IProjectDocumentNode Members

        public GUIProjectDocument ProjectDocument
        {
            get { return projectManagerNode_.ProjectDocument; }
        }

        #endregion

        /// <summary>
        /// Sources from another project manager are ignored, so only this document's projects get
        /// child nodes.
        /// </summary>
        internal void AddProjectManagerNode(ISource source)
        {
            if(source.Project.ProjectManager == ProjectDocument.ProjectManager) 

            {
                AddChildNode(new PrecursorTreeProjectManagerNode(projectManagerNode_,source));
            }

        }

        /// <summary>
        /// References are cleared only on the first call, but base.Dispose runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue_)
            {
                projectManagerNode_ = null;
                tip_ = null;
                disposedValue_ = true;
            }

            base.Dispose(disposing);
        }

    }
}
