using System.Collections.Generic;
using quasanix.purifier_api;
using quasanix.purifier_api.tasks;

namespace quasanix.purifier.gui.Trees.Managers
{
    /// <summary>
    /// The source tree's node of one project, which holds the project's source nodes
    /// (implemented by SourceTreeProjectManagerNode).
    /// </summary>
    public interface IProjectSourceTreeManager
    {
        SourceTreeScanNode FindScanNode(string sScanId);
    }
}
