using System;
using System.Collections.Generic;
using Valritix.Auto.Setup;

namespace Valritix.Auto
{
    public abstract class JobDataUpdater
    {
        /// <summary>
        /// Returns true when the setting was changed.
        /// </summary>
        internal abstract bool Update(ISetting setting);
    }

    public class JobDataUpdater<TSetting> : JobDataUpdater where TSetting : ISetting, new()
    {
        private Action<TSetting> _Update;

        public JobDataUpdater(Action<TSetting> update)
        {
            _Update = update;
        }

        internal override bool Update(ISetting setting)
        {
            // Type GUIDs can be shared (Mono gives every type Guid.Empty), so only a TSetting is
            // changed.
            if (!(setting is TSetting typed))
            {
                return false;
            }
            _Update(typed);
            return true;
        }
    }

    /// <summary>
    /// The updaters of one update, keyed by the GUID of their setting type.
    /// </summary>
    public class JobDataUpdaterInfo
    {
        private Dictionary<Guid, JobDataUpdater> _Updaters;

        public JobDataUpdaterInfo(int fromVersion, int toVersion, Dictionary<Guid, JobDataUpdater> updaters)
        {
            _Updaters = updaters;
        }

        public bool Run(ISetting setting, Job job)
        {
            return _Updaters.TryGetValue(setting.GetType().GUID, out var updater) && updater.Update(setting);
        }
    }
}
