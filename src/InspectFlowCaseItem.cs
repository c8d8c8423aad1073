/*
 * Carries named resources between parties. TrySet publishes into a concurrent dictionary.
 * WaitResourceAsync returns a present resource at once, or else polls for it on a pool thread
 * every 100 ms and counts itself in RequesterCount while it waits. Ex is shared by all waiters:
 * once it is set, by a timeout or by other code, pending waits throw it on their next poll and new
 * waits throw it before looking.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Threading;

namespace Valritix.Auto
{
    public class InspectFlowCaseItem : Valritix.Transmission.Handler.IHandleItem
    {
        object CountLocker = new object();
        public InspectFlowCaseItem()
        {
            Resources = new ConcurrentDictionary<string, object>();
        }
        internal ConcurrentDictionary<string, object> Resources { get; set; }
        public FlowCaseStep FlowCaseStep { get; set; }
        public Action<string> InvokeAsync { get; internal set; }
        /// <summary>
        /// The first value stored under a name wins; a later TrySet for the same name returns false
        /// and leaves that value unchanged.
        /// </summary>
        public bool TrySet(string resourceName, object resource = null)
        {
            return Resources.TryAdd(resourceName, resource);
        }
        public int RequesterCount { get; private set; }
        public void SetRequesterCount(bool add)
        {
            lock (CountLocker)
            {
                if (add) RequesterCount++;
                else RequesterCount--;
            }
        }

        public Exception Ex { get; internal set; }

        public async Task<object> WaitResourceAsync(string resourceName, int millisecondsTimeout)
        {
            if (Ex != null) throw Ex;
            object res;
            if (Resources.TryGetValue(resourceName, out res))
            {
                return res;
            }

            return await Task.Run(() =>
            {
                SetRequesterCount(true);
                object result = null;
                var startDateTime = DateTime.Now;
                while (!Resources.TryGetValue(resourceName, out result))
                {
                    // The timeout is checked only between 100 ms sleeps, so a wait can overrun it
                    // by up to one sleep.
                    if (DateTime.Now.Subtract(startDateTime).TotalMilliseconds > millisecondsTimeout)
                    {
                        // Ex stays set after a timeout, so every later WaitResourceAsync on this
                        // item throws it at once, whatever the name.
                        Ex = new Exception("waitResource " + resourceName + " timeout ");
                    }
                    if (Ex != null)
                    {
                        SetRequesterCount(false);
                        throw Ex;
                    }
                    Thread.Sleep(100);
                }
                SetRequesterCount(false);

                return result;
            });
        }

        public bool Handled { get; set; }
    }

    public struct FlowCaseStep
    {
        public string Name { get; set; }
        public bool Async { get; set; }
    }

    public class SubInspectFlowCaseItem : InspectFlowCaseItem
    {
    }
}
