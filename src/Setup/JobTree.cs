using System.Collections.Generic;

namespace Valritix.Auto.Setup
{
    /// <summary>
    /// The registration tree of one job type; the root is its first entry.
    /// </summary>
    public class JobTree
    {
        internal Dictionary<string, JobNode> Tree { get; } = new Dictionary<string, JobNode>();

        public JobTree(JobNode root)
        {
            Tree.Add(root.Flag, root);
            root.Tree = Tree;
        }
    }
}
