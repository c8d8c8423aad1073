/*
 * Builds a registration tree of jobs. Each node keeps its child flags in registration order, while
 * all nodes share one flag-to-node dictionary and one container. Register adds a child node,
 * records that job's setting type and registers the job type as a named singleton.
 */
using System.Collections.Generic;
using System;
using Valritix.IOC;

namespace Valritix.Auto.Setup
{
    public class JobNode
    {
        internal IOContainer Container { get; set; }

        /// <summary>
        /// Tree and Container must be set before Register is called, and each child node receives
        /// the same instances.
        /// </summary>
        internal Dictionary<string, JobNode> Tree { get; set; }

        public LinkedList<string> Chirldren { get; set; } = new LinkedList<string>();

        public Type SettingType { get; set; }

        public string Flag { get; set; }
        public JobNode Register<T>(string flag = null, Action<JobNode> resultJobHandler = null) where T : Job
        {
            // use container register whole type,so use autoflag.
            if (String.IsNullOrWhiteSpace(flag))
            {
                // A blank flag defaults to the type's assembly-qualified name, so registering one
                // type twice without a flag fails the duplicate check.
                flag = typeof(T).AssemblyQualifiedName;
            }
            // Flags must be unique across the whole shared tree, not only among one node's
            // children.
            if (Tree.ContainsKey(flag))
            {
                throw new ArgumentException("Exists same flag");
            }

            Chirldren.AddLast(flag);

            var result = new JobNode()
            {
                Flag = flag,
                Tree = Tree,
                Container = Container,
                SettingType = JobHelper.GetSettingTypeOfJob(typeof(T))
            };
            Tree.Add(flag, result);

            Container.RegisterSingleton<Job, T>(flag);

            // The callback receives the new child so that nested jobs can be registered under it,
            // while the method returns this parent so that sibling calls can chain.
            resultJobHandler?.Invoke(result);

            return this;
        }
    }
}
