/*
 * Builds a delimited path string for a tree node by walking Parent links up to the root, reversing
 * that chain so it runs root-first, and joining the text at index 0 of each node. A node whose
 * index 0 holds null contributes no text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using CommonTools;

namespace quasanix.purifier.gui.Lib
{
    static class CommonToolsExtensionMethods
    {     
        internal static string GetNodePath(this Node node, string deliminator)
        {
            StringBuilder path = new StringBuilder();
            List<Node> parentNodes = new List<Node>();
            // The list is ordered root first, so the string reads from the top of the tree down;
            // for a null-labelled root with children "A" then "B" and "/" this yields "A/B".
            node.GetNodePath(ref parentNodes);
            bool foundRoot = false;
            foreach (Node parent in parentNodes)
            {                
                // The root is visited first and appends nothing, so the path is still empty at the
                // next node and no leading delimiter is added.
                if (path.Length > 0)
                {
                    path.Append(deliminator);
                }
                if (parent[0] == null)
                {
                    foundRoot = true;
                    //this is the root node
                }
                else
                {
                    path.Append(parent[0]);
                }
            }
            return path.ToString();
        }
      

        internal static void GetNodePath(this Node node, ref List<Node> path)
        {            
            List<Node> buffer = new List<Node>();
            getNodePathImpl(node, ref buffer);

            // The recursion collects the node first and the root last, so reversing yields
            // root-to-node order; items are appended after anything already in the caller's list.
            buffer.Reverse();

            //Copy the path into the supplied list.
            path.AddRange(buffer);
        }

        private static void getNodePathImpl(this Node node, ref List<Node> path)
        {
            // Recursion depth equals the node's depth in the tree.
            path.Add(node);

            if (node.Parent != null)
            {
                getNodePathImpl(node.Parent, ref path);
            }
        }
    }
}
