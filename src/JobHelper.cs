using System;
using System.Linq;
using Valritix.Auto.Setup;

namespace Valritix.Auto
{
    public static class JobHelper
    {
        /// <summary>
        /// Reads the setup entity from Job.SetupDir; null when there is none.
        /// </summary>
        public static SetupEntity GetSetup(string id)
        {
            return new EntityFileSaver(Job.SetupDir).Get<SetupEntity>(id);
        }

        public static RecipeEntity GetRecipe(string id)
        {
            return new EntityFileSaver(Job.RecipeDir).Get<RecipeEntity>(id);
        }

        /// <summary>
        /// Searches the entity's job tree from its root for the job whose setting type is T; a
        /// recipe asking for a setup setting searches the tree of its "Setup" job.
        /// </summary>
        public static T GetSetting<T>(IObjWithIOContainer obj, SetupRecipeType type) where T : class, ISetting, new()
        {
            var container = obj.Container;
            if (type == SetupRecipeType.Recipe && typeof(ISetupSetting).IsAssignableFrom(typeof(T)))
            {
                container = container.Resolve<Job>("Setup").Container;
            }
            var root = container.Resolve<Job>(container.Resolve<JobTree>().Tree.Keys.First());
            var job = FindJob(root, typeof(T));
            if (job == null)
            {
                throw new Exception($"{nameof(JobHelper)}.{nameof(GetSetting)}: no job has setting {typeof(T).Name}");
            }
            return (T)job.SettingObj;
        }

        private static Job FindJob(Job job, Type settingType)
        {
            if (GetSettingTypeOfJob(job.GetType()) == settingType)
            {
                return job;
            }
            return job.Chirldren.Select(child => FindJob(child, settingType)).FirstOrDefault(found => found != null);
        }

        /// <summary>
        /// 获取Job类型里定义的TSetting
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        internal static Type GetSettingTypeOfJob(Type type)
        {
            // Walks up the base types to the first closed Job<,> and returns its first type
            // argument; a job not derived from Job<,> gets a null SettingType.
            while (type != typeof(object))
            {
                if (type.IsGenericType)
                {
                    if (type.GetGenericTypeDefinition() == typeof(Job<,>))
                    {
                        return type.GetGenericArguments()[0];
                    }
                    else
                    {
                        type = type.BaseType;
                        continue;
                    }
                }
                else
                {
                    type = type.BaseType;
                    continue;
                }
            }
            return null;
        }
    }
}
