using System.Collections.Generic;
using System.Windows.Forms;

namespace LannoBex.Common.UIExtensions
{
    /// <summary>
    /// This is the TreeViewExtensions class
    /// </summary>
    public static class TreeViewExtensions
    {
        /// <summary>
        /// This method is used to get all paths to root
        /// </summary>
        /// <returns></returns>
        public static string ToGetAllPathsToRoot(this TreeNode node)
        {
            // Only one path is ever added, so the result is the single path from the root, e.g.
            // "Root/Child/Leaf".
            List<string> paths = new List<string>();
            GetPathsRecursive(node, "", paths);
            return string.Join("/", paths);
        }

        private static void GetPathsRecursive(TreeNode node, string currentPath, List<string> paths)
        {
            // Node texts are added to the front while walking up, so the root comes out first.
            string nodePath = string.IsNullOrEmpty(currentPath) ? node.Text : node.Text + "/" + currentPath;

            if (node.Parent == null)
            {
                paths.Add(nodePath);
                return;
            }

            GetPathsRecursive(node.Parent, nodePath, paths);
        }
    }
}
