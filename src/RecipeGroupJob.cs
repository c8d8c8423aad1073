/*
 * Job that pairs the two recipe jobs set by MainJob.Link and passes checks and setting updates to
 * both, instead of walking a children tree.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Valritix.Auto.Setup;

namespace Valritix.Auto
{
    public abstract class RecipeGroupJob : Job
    {
        public Job Recipe_A { get; internal set; }
        public Job Recipe_B { get; internal set; }

        public void UpdateSetting<tsetting>(JobDataUpdater<tsetting> item) where tsetting : ISetting, new()
        {
            UpdateSetting(item, new Job[] { this.Recipe_A, this.Recipe_B });
        }
        /// <summary>
        /// Keys the updater by the setting type's GUID and calls DataUpdate on each job, which for
        /// settings jobs also reaches their children; a null job, such as an unset Recipe_B,
        /// throws.
        /// </summary>
        public static void UpdateSetting<tsetting>(JobDataUpdater<tsetting> item, params Job[] jobs) where tsetting : ISetting, new()
        {
            Dictionary<Guid, JobDataUpdater> settings = new Dictionary<Guid, JobDataUpdater>();
            settings.Add(typeof(tsetting).GUID, item);
            var info = new JobDataUpdaterInfo(0, 0, settings);
            foreach (var job in jobs)
            {
                job.DataUpdate(info);
            }
        }

        public override bool SelfCheck(List<string> steps)
        {
            // Uses & so Recipe_B still runs its check and adds its steps when Recipe_A fails.
            return this.Recipe_A.SelfCheck(steps) & this.Recipe_B.SelfCheck(steps);
        }

        protected RecipeGroupJob() { }
    }
}
