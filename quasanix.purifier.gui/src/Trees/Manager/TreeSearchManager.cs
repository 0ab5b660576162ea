/*
 * Runs text searches over the application's active tree, steps through further matches and selects
 * each hit. Find stores the search string, the tree it searched and the matching node in shared
 * fields. FindNext reads those fields to carry on from the previous hit, so it is usable only
 * after a matching Find, which IsFindNext reports. The async variants run the same calls on a pool
 * thread; from there Find hands itself back to the UI thread.
 */
namespace quasanix.purifier.gui.Trees.Manager
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using quasanix.purifier.gui.settings;
    using quasanix.purifier.gui.Utilities;
    using quasanix.purifier_api.internalclasses;
    using PurifierApiExtensionMethods;

    public class TreeSearchManager
    {

        /// <summary>
        /// Application window that supplies the active tree and the two managers the wait helper is
        /// built from.
        /// </summary>
        private IPurifierGUIApplication purifierMainWindow_;
        /// <summary>
        /// Tree searched by the last Find; FindNext keeps searching this tree even if the user has
        /// activated another one since.
        /// </summary>
        private IPurifierTree searchTree_;
        /// <summary>
        /// Node of the most recent hit, passed to SearchTree as the starting point of the next
        /// search; null until a Find matches, and again after FindNext finds nothing.
        /// </summary>
        private IPurifierTreeNode lastNode_;

        /// <summary>
        /// Text of the last Find, reused by FindNext; starts empty.
        /// </summary>
        public string SearchString { get; set; }

        /// <summary>
        /// True only between a matching Find and the first FindNext that finds nothing.
        /// </summary>
        public bool IsFindNext { get { return searchTree_ != null && lastNode_ != null; } }

        public TreeSearchManager(IPurifierGUIApplication window)
        {
            this.purifierMainWindow_ = window;
            this.SearchString = String.Empty;
        }

        public bool? Find(String searchString, out IPurifierTreeNode matchingNode)
        { 
            // Off the UI thread, and unless IsMDRONTA is true, Find re-enters itself on the UI
            // thread through doFindOnUIThread, which turns a null search result into no node, so
            // this path returns only true or false.
            if (!Thread.CurrentThread.IsUIThread())
            {
                if (PurifierApiEnvironment.IsMDRONTA != true)
                {
                    matchingNode = null;
                    matchingNode = RunOnUIThread<IPurifierTreeNode>.Run(PurifierGUISettings.PurifierApplication, this.doFindOnUIThread, searchString);
                    return matchingNode != null;
                }
            }
            // The using block releases the wait helper on every exit, including the early return
            // for blank input.
            using (new WFHLongWaitHelper(purifierMainWindow_.ScanViewManager, purifierMainWindow_.ExplorerTreesManager))
            {
                this.SearchString = searchString;
                searchTree_ = purifierMainWindow_.ActiveTree;
                // Cleared before searching, so a failed or blank search leaves IsFindNext false.
                lastNode_ = null;
                if (searchString.IsNullOrWhiteSpace())
                {
                    matchingNode = null;
                    return false;
                }
                bool? n;
                matchingNode = null;
                // A null start node is passed here; the result can be true, false or null, and
                // null is returned unchanged on this path.
                n = searchTree_.SearchTree(searchString, out matchingNode, null);
                if (n == true)
                {
                    lastNode_ = matchingNode;
                    // Selection runs directly when already on the UI thread; otherwise it is
                    // handed to the UI thread.
                    if (GUIUtils.IsUIThread)
                    {
                        searchTree_.SelectNode(matchingNode);
                    }
                    else
                    {
                        // An out parameter can't be used inside a lambda, hence the local copy.
                        IPurifierTreeNode toSelect = matchingNode;
                        RunOnUIThread<bool>.RunActionOnUIThread(
                            PurifierGUISettings.PurifierApplication, () =>
                        {
                            searchTree_.SelectNode(toSelect);
                        }, false);
                    }
                }
                return n;
            }
        }

        public async Task<Tuple<bool?, IPurifierTreeNode>> FindAsync(String searchString)
        {
            Tuple<bool?, IPurifierTreeNode> returnValue = null;
            // Runs Find on a pool thread, so it takes the marshalling branch; the result comes
            // back paired with the matching node.
            await Task.Factory.StartNew(() => { returnValue = callFind(searchString); });
            return returnValue;
        }

        private Tuple<bool?, IPurifierTreeNode> callFind(String searchString)
        {
            IPurifierTreeNode matchingNode = null;
            return new Tuple<bool?, IPurifierTreeNode>(Find(searchString, out matchingNode), matchingNode);
        }

        /// <summary>
        /// Adapter for RunOnUIThread: reads the search string from the first parameter and returns
        /// the node only for a true result, null otherwise.
        /// </summary>
        private IPurifierTreeNode doFindOnUIThread(params Object[] parameters) 
        {
            IPurifierTreeNode matchingNode = null;
            bool? result = Find((string)parameters[0], out matchingNode);
            if (result == true)
                return matchingNode;
            return null;
        }

        public bool? FindNext(out IPurifierTreeNode matchingNode)
        {
            using (new WFHLongWaitHelper(purifierMainWindow_.ScanViewManager, purifierMainWindow_.ExplorerTreesManager))
            {
                matchingNode = null;
                // FindNext has no marshalling branch, so this search runs on the caller's thread;
                // searchTree_ must already have been set by Find.
                bool? result = searchTree_.SearchTree(SearchString, out matchingNode, lastNode_);
                // Same test as result == true; false and null are both treated as no match.
                if (result.HasValue && result.Value)
                {
                    // Makes the searched tree active again if the user moved to another tree after
                    // Find.
                    if (purifierMainWindow_.ActiveTree != searchTree_)
                    {
                        purifierMainWindow_.ActiveTree = searchTree_;
                    }
                    lastNode_ = matchingNode;
                    if (GUIUtils.IsUIThread)
                    {
                        searchTree_.SelectNode(matchingNode);
                    }
                    else
                    {
                        IPurifierTreeNode toSelect = matchingNode;
                        RunOnUIThread<bool>.RunActionOnUIThread(
                            PurifierGUISettings.PurifierApplication, () =>
                        {
                            searchTree_.SelectNode(toSelect);
                        }, false);
                    }
                }
                else
                {
                    // With the start node cleared, IsFindNext turns false and any later FindNext
                    // passes null as its start, as Find does.
                    lastNode_ = null;
                }
                return result;
            }
        }

        public async Task<Tuple<bool?, IPurifierTreeNode>> FindNextAsync()
        {
            Tuple<bool?, IPurifierTreeNode> returnValue = null;
            await Task.Factory.StartNew(() => { returnValue = callFindNext(); });
            return returnValue;
        }

        private Tuple<bool?, IPurifierTreeNode> callFindNext()
        {
            IPurifierTreeNode matchingNode = null;
            return new Tuple<bool?, IPurifierTreeNode>(FindNext(out matchingNode), matchingNode);
        }
    }
}
