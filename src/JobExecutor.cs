using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valritix.Auto
{
    /// <summary>
    /// Runs the Handle of a job and of its children, down the tree, all at the same time, since
    /// jobs may wait on the item for resources that others set.
    /// </summary>
    public class JobExecutor
    {
        private Job _Job;
        private InspectFlowCaseItem _Item;
        private CancellationToken _CancelToken;

        public JobExecutor(Job job, InspectFlowCaseItem item, CancellationToken cancelToken)
        {
            _Job = job;
            _Item = item;
            _CancelToken = cancelToken;
        }

        public Task RunAsync()
        {
            return Task.WhenAll(EnabledJobs(_Job).Select(job => Task.Run(() => Handle(job))).ToList());
        }

        /// <summary>
        /// A disabled job is skipped with its children.
        /// </summary>
        private static IEnumerable<Job> EnabledJobs(Job job)
        {
            if (!job.Enable)
            {
                return Enumerable.Empty<Job>();
            }
            return new[] { job }.Concat(job.Chirldren.SelectMany(EnabledJobs));
        }

        private async Task Handle(Job job)
        {
            try
            {
                await job.Handle(_Item, _CancelToken);
            }
            catch (Exception ex)
            {
                // The first failure is stored on the item, so every other wait on it stops.
                if (_Item.Ex == null)
                {
                    _Item.Ex = ex;
                }
                throw;
            }
        }
    }
}
