/*
 * Root job built from a JobEntity: it loads the setup entity and every recipe entity up front and
 * creates their jobs on demand. Each such job gets a child of the container registered under its
 * entity's JobType, with the entity registered as IEntity. That child is stored in RootContainers
 * under the entity Id, which also becomes the job's EntityID so Job.Container finds it. Recipe
 * groups pair two recipe jobs, and Dispose releases the per-entity containers.
 */
using Valritix.Auto;
using Valritix.Auto.Setup;
using System;
using System.Collections.Generic;
using Valritix.Transmission.Handler;
using Valritix.IOC;

namespace Valritix.Auto
{
    public abstract class MainJob : Job
    {
        public readonly JobEntity jobEntity;
        public SetupEntity SetupEntity { get; protected set; }

        /// <summary>
        /// Both recipe Ids must be among this job's Recipes, or the lookup in GetRecipeJob throws;
        /// the group's EntityID is its own Id, and no container is registered for it here.
        /// </summary>
        public RecipeGroupJob Link<T>(RecipeGroupEntity entity) where T : RecipeGroupJob, new()
        {
            var obj = new T();
            obj.EntityID = entity.Id.ToString();
            obj.Recipe_A = GetRecipeJob(entity.A_Id.ToString());
            obj.Recipe_B = GetRecipeJob(entity.B_Id.ToString());
            RecipeGroups.Add(obj);
            return obj;
        }

        public void Unlink(Guid id)
        {
            // Removes every group with that Id; the recipe jobs it pointed to stay cached.
            RecipeGroups.RemoveAll(g => g.EntityID == id.ToString());
        }

        public Job SetupJob
        {
            get
            {
                // Builds the setup job once per setup Id, in its own child container, and
                // registers that container under the same key for later disposal.
                // The lock keeps two first calls from both running the factory and adding the key.
                lock (RootContainers)
                return _Chirldren.GetOrAdd(SetupEntity.Id.ToString(), key =>
                {
                    // The setup's JobType must have been passed to Register, and
                    // RootContainers.Add throws if a container is already registered under this
                    // setup Id.
                    var container = RootContainers[SetupEntity.JobType].CreateChildContainer();
                    container.RegisterInstance<IEntity>(SetupEntity);
                    var job = container.Resolve<Job>(SetupEntity.JobType);
                    RootContainers.Add(key, container);
                    job.EntityID = key;
                    job.Parent = this;
                    return job;
                });
            }
        }
        public Dictionary<string, IEntity> Recipes { get; private set; } = new Dictionary<string, IEntity>();
        public List<RecipeGroupJob> RecipeGroups { get; private set; } = new List<RecipeGroupJob>();
        internal MainJob() { }
        /// <summary>
        /// Validates every Id before loading the entities; a duplicate recipe Id throws from
        /// Recipes.Add.
        /// </summary>
        public MainJob(JobEntity jobEntity)
        {
            if (jobEntity == null)
            {
                throw new ArgumentNullException(nameof(jobEntity));
            }
            if (string.IsNullOrWhiteSpace(jobEntity.SetupId))
            {
                throw new ArgumentNullException(nameof(jobEntity.SetupId));
            }
            this.SetupEntity = JobHelper.GetSetup(jobEntity.SetupId);
            if (SetupEntity == null)
            {
                throw new Exception($"{nameof(MainJob)}.{nameof(Chirldren)}: cannot get setupEntity");
            }
            foreach (var recipeId in jobEntity.RecipeIds)
            {
                if (string.IsNullOrWhiteSpace(recipeId))
                {
                    throw new ArgumentNullException(nameof(jobEntity.RecipeIds));
                }
                var recipe = JobHelper.GetRecipe(recipeId);
                if (recipe == null)
                {
                    throw new Exception($"{nameof(MainJob)}.{nameof(Chirldren)}: cannot get recipeEntity");
                }
                Recipes.Add(recipe.Id.ToString(), recipe);
            }
            this.jobEntity = jobEntity;
            this.EntityID = this.jobEntity.Id.ToString();
        }

        public Job GetRecipeJob(string entityId)
        {
            // The factory reads SetupJob, whose lock on RootContainers re-enters on the same
            // thread instead of blocking.
            lock (RootContainers)
            return this._Chirldren.GetOrAdd(entityId, key =>
            {
                var container = RootContainers[this.Recipes[key].JobType].CreateChildContainer();
                container.RegisterInstance<IEntity>(this.Recipes[key]);
                var job = container.Resolve<Job>(this.Recipes[key].JobType);
                RootContainers.Add(key, container);
                job.EntityID = key;
                // Lets the recipe job resolve its setup job by the name Setup; this builds the
                // setup job first if it does not exist yet.
                container.RegisterInstance<Job>(this.SetupJob, "Setup");
                job.Parent = this;
                return job;
            });
        }

        /// <summary>
        /// Replaces the base class's tree lookup: the setup job comes first, then one job per
        /// recipe in dictionary order, so Active and SelfCheck reach them in that order.
        /// </summary>
        public override IEnumerable<Job> Chirldren
        {
            get
            {
                yield return this.SetupJob;

                foreach (var item in Recipes)
                {
                    yield return GetRecipeJob(item.Key);
                }
            }
        }

        public override Guid ID { get { return jobEntity.Id; } }

        public string Name { get { return jobEntity.Name; } }

        /// <summary>
        /// Disposes and removes the setup and recipe containers, so their Ids can be registered
        /// again by another MainJob.
        /// </summary>
        public override void Dispose()
        {
            string setupKey = this.SetupEntity.Id.ToString();
            if (RootContainers.ContainsKey(setupKey))
            {
                ((IDisposable)RootContainers[setupKey]).Dispose();
                RootContainers.Remove(setupKey);
            }
            foreach (var recipe in Recipes)
            {
                if (RootContainers.ContainsKey(recipe.Key))
                {
                    ((IDisposable)RootContainers[recipe.Key]).Dispose();
                    RootContainers.Remove(recipe.Key);
                }
            }
            base.Dispose();
        }
    }
}
