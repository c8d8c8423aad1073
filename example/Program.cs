/*
 * Runs a demo of the job framework in a root folder given as the first argument, and needs that
 * argument. It points the setup and recipe folders there, registers two job trees, and writes one
 * setup and two recipe entities as JSON. It then builds a Line that holds a station job with its
 * light child and one recipe job per recipe. Next it teaches the station, reads that setting back
 * through a recipe and updates both recipes through a linked pair. Last, it runs one flow in which
 * the recipe jobs wait for the station's "aligned" resource, and claims a camera for write twice.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Valritix.Auto;
using Valritix.Auto.Setup;

namespace Example
{
    public class StationSetting : ISetupSetting
    {
        public int Threshold { get; set; } = 5;
        public ImageProp Mark { get; set; }
    }

    public class LightSetting : ISetupSetting
    {
        public int Level { get; set; } = 3;
    }

    public class RecipeSetting : IRecipeSetting
    {
        public int Speed { get; set; } = 10;
    }

    public class StationJob : Job<StationSetting, ViewModel<StationSetting>>
    {
        /// <summary>
        /// The fixed ID names the folder the job's setting is saved in, below its entity's folder,
        /// so changing it loses the saved setting.
        /// </summary>
        public override Guid ID { get; } = new Guid("e3a40000-0000-0000-0000-000000000001");

        public void Teach(int threshold, Image mark)
        {
            ViewModel.Setting.Threshold = threshold;
            // CreatImage wraps the bitmap in an ImageProp. On Save, serializing it writes the
            // image as a PNG under a new GUID file name, and the setting file keeps only that
            // name.
            ViewModel.Setting.Mark = ViewModel.CreatImage(mark);
            ViewModel.Save();
        }

        public override async Task Handle(InspectFlowCaseItem item, CancellationToken cancelToken)
        {
            await Task.Delay(100);
            Console.WriteLine("  station: aligned, sets the resource \"aligned\"");
            // The recipe jobs wait on this resource, so they cannot go on until the 100 ms delay
            // above has passed and the threshold is set.
            item.TrySet("aligned", ViewModel.Setting.Threshold);
        }
    }

    public class LightJob : Job<LightSetting, ViewModel<LightSetting>>
    {
        public override Guid ID { get; } = new Guid("e3a40000-0000-0000-0000-000000000002");

        public override Task Handle(InspectFlowCaseItem item, CancellationToken cancelToken)
        {
            Console.WriteLine($"  light: on at level {ViewModel.Setting.Level}");
            return Task.CompletedTask;
        }
    }

    public class RecipeJob : Job<RecipeSetting, ViewModel<RecipeSetting>>
    {
        public override Guid ID { get; } = new Guid("e3a40000-0000-0000-0000-000000000003");

        public int Speed => ViewModel.Setting.Speed;

        public override async Task Handle(InspectFlowCaseItem item, CancellationToken cancelToken)
        {
            // Returns the value the station set under "aligned". If none comes within the 3000
            // limit, the wait throws and the flow fails.
            var threshold = await item.WaitResourceAsync("aligned", 3000);
            Console.WriteLine($"  recipe {ViewModel.Entity.Name}: got threshold {threshold}, inspects at speed {Speed}");
        }
    }

    public class Line : MainJob
    {
        public Line(JobEntity jobEntity) : base(jobEntity) { }
    }

    public class RecipePair : RecipeGroupJob
    {
        /// <summary>
        /// Parsed from EntityID on each read, so EntityID must hold a GUID string.
        /// </summary>
        public override Guid ID => new Guid(EntityID);
    }

    public interface ICamera : IDeviceController
    {
        void Trigger();
    }

    public class Camera : DeviceController, ICamera
    {
        public void Trigger() => Console.WriteLine("  camera: triggered");
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            var root = Path.GetFullPath(args[0]);
            Job.SetupDir = Path.Combine(root, "setup");
            Job.RecipeDir = Path.Combine(root, "recipe");
            // Register returns the node of StationJob, so LightJob becomes its child in the tree
            // under the flag "Station". An entity's JobType picks its tree by that flag, and
            // registering the same flag twice throws ArgumentException.
            Job.Register<StationJob>("Station").Register<LightJob>();
            Job.Register<RecipeJob>("Recipe");

            var setup = new SetupEntity { Id = Guid.NewGuid(), Name = "setup", JobType = "Station" };
            WriteEntity(Job.SetupDir, setup);
            var recipeIds = new List<string>();
            foreach (var name in new[] { "die-A", "die-B" })
            {
                var recipe = new RecipeEntity { Id = Guid.NewGuid(), Name = name, JobType = "Recipe", SetupId = setup.Id.ToString() };
                WriteEntity(Job.RecipeDir, recipe);
                recipeIds.Add(recipe.Id.ToString());
            }
            // The entities must be on disk before this, because the line looks up the setup and
            // the recipes by these ids in Job.SetupDir and Job.RecipeDir.
            var line = new Line(new JobEntity { Id = Guid.NewGuid(), Name = "line", SetupId = setup.Id.ToString(), RecipeIds = recipeIds });
            Console.WriteLine("Jobs of the line:");
            foreach (var job in line.Chirldren)
            {
                Console.WriteLine($"  {job.GetType().Name} of entity {job.EntityID}, children: {string.Join(", ", job.Chirldren)}");
            }

            var station = (StationJob)line.SetupJob;
            station.Teach(8, new Bitmap(16, 16));
            var mark = station.GetSetting<StationSetting>().Mark;
            Console.WriteLine($"Setup setting saved, mark image {mark.FileName} in {mark.RootDir}");
            var recipeA = (RecipeJob)line.GetRecipeJob(recipeIds[0]);
            // StationSetting is a setup setting, so the recipe's lookup goes to the "Setup" job's
            // tree and finds the value taught above, 8.
            Console.WriteLine($"Recipe die-A reads the setup's threshold: {recipeA.GetSetting<StationSetting>().Threshold}");

            var pair = line.Link<RecipePair>(new RecipeGroupEntity { Id = Guid.NewGuid(), A_Id = new Guid(recipeIds[0]), B_Id = new Guid(recipeIds[1]) });
            // The updater changes only a setting that is a RecipeSetting, here the Speed of each
            // recipe job in the pair.
            pair.UpdateSetting(new JobDataUpdater<RecipeSetting>(setting => setting.Speed = 25));
            Console.WriteLine($"Recipe pair updated: speeds {((RecipeJob)pair.Recipe_A).Speed} and {((RecipeJob)pair.Recipe_B).Speed}");

            Console.WriteLine("Flow:");
            // Blocks until the flow ends; a failing job makes it throw an AggregateException.
            Job.ItemHandler(line, new InspectFlowCaseItem());

            // A device's claim and log are kept in a file under ApplicationData, which must exist.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify));
            var camera = DeviceFactory.CreateDevice<ICamera>(new Camera(), line, ControllerAccessType.Write);
            Console.WriteLine("Camera claimed for write by the line:");
            camera.Trigger();
            // The line still holds the write claim, so this claim by another owner returns null.
            var second = DeviceFactory.CreateDevice<ICamera>(new Camera(), station, ControllerAccessType.Write);
            Console.WriteLine("A second write claim by the station: " + (second == null ? "refused" : "granted"));
            camera.Dispose();
            line.Dispose();
            Console.WriteLine("Done; files are under " + root);
            return 0;
        }

        private static void WriteEntity(string dir, IEntity entity)
        {
            var folder = Path.Combine(dir, entity.Id.ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Entity.json"), JsonConvert.SerializeObject(entity, Formatting.Indented));
        }
    }
}
