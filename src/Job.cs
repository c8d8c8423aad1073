/*
 * Builds the job tree. A job finds its IoC container in the static RootContainers map by its
 * EntityID and resolves its children from it by key, caching them in _Chirldren with the same
 * EntityID and a Parent link. Register<T> creates such a container per flag, holding a JobTree and
 * T as a named singleton. Active, SelfCheck and DataUpdate walk the tree recursively.
 * Job<TSetting,TViewModel> adds a settings view model that is built on first use and saved under a
 * directory derived from the job.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Valritix.Auto.Setup;
using Valritix.Transmission.Handler;
using System.IO;
using Valritix.Auto.Exceptions;
using Valritix.IOC;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Threading;

namespace Valritix.Auto
{
    public abstract class Job : IDisposable, IObjWithIOContainer
    {
        public abstract Guid ID { get; }

        /// <summary>
        /// Parent of each container created by Register; it is itself a child of the global
        /// container.
        /// </summary>
        internal static IOContainer MainContainer = Valritix.IOC.Container.Global.CreateChildContainer();
        /// <summary>
        /// Shared by all jobs and keyed by registration flag or entity Id; it is a plain
        /// Dictionary, and MainJob locks on it while adding entries.
        /// </summary>
        internal static Dictionary<string, IOContainer> RootContainers = new Dictionary<string, IOContainer>();

        public static string SetupDir { get; set; }
        public static string RecipeDir { get; set; }
        public static MainJob Current { get; set; }
        /// <summary>
        /// The token comes from a source that is not kept, so it is never cancelled; Wait blocks
        /// until the executor finishes and rethrows any failure wrapped in an AggregateException.
        /// </summary>
        public static void ItemHandler(Job job, InspectFlowCaseItem hitem)
        {
            CancellationToken cancelToken = new CancellationTokenSource().Token;
            new JobExecutor(job, hitem, cancelToken).RunAsync().Wait();
        }
        /// <summary>
        /// The flag is both the registration name of T and the RootContainers key, so registering
        /// the same flag twice throws from Dictionary.Add.
        /// </summary>
        public static JobNode Register<T>(string flag) where T : Job
        {
            if (string.IsNullOrWhiteSpace(flag))
            {
                throw new ArgumentException("", nameof(flag));
            }
            var container = MainContainer.CreateChildContainer();

            JobNode jobNode = new JobNode() { Flag = flag, Container = container, SettingType = JobHelper.GetSettingTypeOfJob(typeof(T)) };

            var jobTree = new JobTree(jobNode);

            container.RegisterInstance<JobTree>(jobTree);
            container.RegisterSingleton<Job, T>(flag);
            RootContainers.Add(flag, container);
            return jobNode;
        }

        /// <summary>
        /// A child gets the parent's EntityID, so its Container property returns the same container
        /// the parent resolved it from.
        /// </summary>
        private Job _Create(string key)
        {
            var job = Container.Resolve<Job>(key);
            job.EntityID = this.EntityID;
            job.Parent = this;
            return job;
        }

        public virtual IEnumerable<Job> Chirldren
        {
            get
            {
                // Without a container, only children already cached are listed.
                if (Container == null)
                {
                    foreach (var child in this._Chirldren)
                    {
                        yield return child.Value;
                    }
                    yield break;
                }

                var tree = Container.Resolve<JobTree>();
                // The tree is keyed by a job type's assembly-qualified name; a job type missing
                // from it falls back to the first entry's children.
                var chirldren = tree.Tree.ContainsKey(this.GetType().AssemblyQualifiedName) ? tree.Tree[this.GetType().AssemblyQualifiedName].Chirldren : tree.Tree.First().Value.Chirldren;
                foreach (var key in chirldren)
                {
                    // GetOrAdd keeps one instance per key, so repeated enumeration returns the
                    // same child jobs.
                    yield return this._Chirldren.GetOrAdd(key, _Create);
                }
            }
        }

        public string EntityID { get; set; }
        public Job Parent { get; internal set; }
        public SetupRecipeType SetupRecipeType { get; protected set; } = SetupRecipeType.None;
        protected ConcurrentDictionary<string, Job> _Chirldren = new ConcurrentDictionary<string, Job>();
        internal virtual ISetting SettingObj { get; }

        /// <summary>
        /// Null when EntityID is unset or nothing is registered under it in RootContainers.
        /// </summary>
        public IOContainer Container
        {
            get
            {
                if (this.EntityID == null)
                {
                    return null;
                }
                if (RootContainers.ContainsKey(EntityID))
                {
                    return RootContainers[EntityID];
                }
                return null;
            }
        }

        public T GetSetting<T>() where T : class, ISetting, new()
        {
            return JobHelper.GetSetting<T>(this, this.SetupRecipeType);
        }

        protected void ChildrenActive()
        {
            foreach (var job in this.Chirldren)
            {
                job.Active();
            }
        }

        public virtual bool Enable { get; set; } = true;

        public virtual void Active()
        {
            this.ChildrenActive();
        }

        /// <summary>
        /// Uses &amp;= so every child is checked and can add its steps even after one fails; with
        /// no children the result is true.
        /// </summary>
        public virtual bool SelfCheck(List<string> steps)
        {
            bool passResult = true;
            foreach (var job in this.Chirldren)
            {
                passResult &= job.SelfCheck(steps);
            }

            return passResult;
        }

        public virtual void Dispose()
        {
        }

        public virtual async Task Handle(InspectFlowCaseItem item, CancellationToken cancelToken)
        {
        }

        protected internal virtual void DataUpdate(JobDataUpdaterInfo updateInfo)
        {
        }
    }

    public abstract class Job<TSetting, TViewModel> : Job where TSetting : ISetting, new() where TViewModel : ViewModel<TSetting>
    {
        private object locker = new object();
        private string SaverDir;
        public Job()
        {
            // GetInterfaces includes interfaces inherited from base types and other interfaces, so
            // an indirect implementation also counts.
            bool flag_setupSetting = typeof(TSetting).GetInterfaces().Any(t => t == typeof(ISetupSetting));
            bool flag_recipeSetting = typeof(TSetting).GetInterfaces().Any(t => t == typeof(IRecipeSetting));
            // TSetting must implement exactly one of the two interfaces; both or neither throws
            // from the constructor.
            if (flag_setupSetting & flag_recipeSetting)
            {
                var jobName = this.GetType().AssemblyQualifiedName;
                throw new Exception(jobName + ":Cannot implement both ISetupSetting and IRecipeSetting");
            }
            if (flag_setupSetting)
            {
                this.SetupRecipeType = SetupRecipeType.Setup;
            }
            else if (flag_recipeSetting)
            {
                this.SetupRecipeType = SetupRecipeType.Recipe;
            }
            else
            {
                throw new Exception($"{nameof(TSetting)} must implement {nameof(ISetupSetting)} or {nameof(IRecipeSetting)}");
            }
        }

        /// <summary>
        /// Reading Setting creates the view model on first use.
        /// </summary>
        internal TSetting Setting { get { return this.ViewModel.Setting; } }
        internal override ISetting SettingObj => Setting;

        public bool Match<T>()
        {
            return typeof(TSetting) == typeof(T);
        }

        /// <summary>
        /// Children are updated before this job, and the view model is saved only when Run returns
        /// true.
        /// </summary>
        protected internal override void DataUpdate(JobDataUpdaterInfo updateInfo)
        {
            foreach (Job job in Chirldren)
            {
                job.DataUpdate(updateInfo);
            }

            if (updateInfo.Run(Setting, this))
            {
                ViewModel.Save();
            }
        }
        protected internal TViewModel ViewModel
        {
            get
            {
                // The lock makes the first access build a single view model; later calls return
                // that same one.
                lock (locker)
                {
                    if (_ViewModel != null)
                        return _ViewModel;
                    switch (this.SetupRecipeType)
                    {
                        case SetupRecipeType.Setup:
                            // The save directory is SetupDir or RecipeDir, then EntityID, then ID,
                            // so EntityID and the matching static directory must be set before
                            // first access.
                            SaverDir = Path.Combine(Job.SetupDir, this.EntityID.ToString(), this.ID.ToString());
                            break;
                        case SetupRecipeType.Recipe:
                            SaverDir = Path.Combine(Job.RecipeDir, this.EntityID.ToString(), this.ID.ToString());
                            break;
                        case SetupRecipeType.None:
                        default:
                            break;
                    }
                    JobFileSaver saver = new JobFileSaver(SaverDir);
                    // Resolved from this job's container, which must exist, and given its saver,
                    // type, container and directory inside the lock before any other caller can
                    // read it.
                    _ViewModel = Container.Resolve<TViewModel>();
                    _ViewModel.Saver = saver;
                    _ViewModel.SetupRecipeType = this.SetupRecipeType;
                    _ViewModel.Container = Container;
                    _ViewModel.FileStoreDir = SaverDir;
                    return _ViewModel;
                }
            }
        }
        private TViewModel _ViewModel;
    }
}
