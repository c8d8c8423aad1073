/*
 * Tests the job framework end to end. Each test registers fresh job trees, writes a setup and two
 * recipe entities to a temporary folder and builds a Line from them. The tests then check the tree
 * the line builds, the saving and lookup of settings, images in settings and recipe groups. They
 * also check the concurrent flow with its resource waits, self checks and the copying of entities.
 * The flow tests read what ran from the marks the jobs leave on the item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valritix.Auto.Setup;
using Xunit;

// Jobs share static registries and folders (Job.RootContainers, Job.SetupDir).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valritix.Auto.Tests
{
    public class StationSetting : ISetupSetting
    {
        public int Threshold { get; set; } = 5;
        public ImageProp Mark { get; set; }
    }

    public class LightSetting : ISetupSetting
    {
        public int Level { get; set; } = 1;
    }

    public class RecipeSetting : IRecipeSetting
    {
        public int Speed { get; set; } = 10;
    }

    public class CameraSetting : IRecipeSetting
    {
        public int Exposure { get; set; } = 3;
    }

    /// <summary>
    /// Each job marks on the item that it ran and adds its name to the self check.
    /// </summary>
    public abstract class TestJob<TSetting> : Job<TSetting, ViewModel<TSetting>> where TSetting : ISetting, new()
    {
        public override Task Handle(InspectFlowCaseItem item, CancellationToken cancelToken)
        {
            // The mark is the class name plus the entity id, so each job instance leaves its own
            // resource, for example StationJob followed by the setup entity's id.
            item.TrySet(GetType().Name + EntityID);
            return Task.CompletedTask;
        }

        public override bool SelfCheck(List<string> steps)
        {
            steps.Add(GetType().Name);
            return base.SelfCheck(steps);
        }
    }

    public class StationJob : TestJob<StationSetting>
    {
        public override Guid ID { get; } = new Guid("5e7a0000-0000-0000-0000-000000000001");

        public override async Task Handle(InspectFlowCaseItem item, CancellationToken cancelToken)
        {
            await Task.Delay(100);
            // Set only after the delay, so the recipe jobs' waits on "station" must really block.
            item.TrySet("station", Setting.Threshold);
            await base.Handle(item, cancelToken);
        }
    }

    public class LightJob : TestJob<LightSetting>
    {
        public override Guid ID { get; } = new Guid("5e7a0000-0000-0000-0000-000000000002");
    }

    public class RecipeJob : TestJob<RecipeSetting>
    {
        public override Guid ID { get; } = new Guid("5e7a0000-0000-0000-0000-000000000003");

        public override async Task Handle(InspectFlowCaseItem item, CancellationToken cancelToken)
        {
            // If nothing sets "station" within the 2000 limit, this throws before the recipe marks
            // the item, which the disabled-setup test relies on.
            await item.WaitResourceAsync("station", 2000);
            await base.Handle(item, cancelToken);
        }
    }

    public class CameraJob : TestJob<CameraSetting>
    {
        public override Guid ID { get; } = new Guid("5e7a0000-0000-0000-0000-000000000004");
    }

    public class Line : MainJob
    {
        public Line(JobEntity jobEntity) : base(jobEntity) { }
    }

    public class Group : RecipeGroupJob
    {
        public override Guid ID => Guid.Empty;
    }

    public class Check : Job
    {
        public string Name;
        public bool Pass;

        public override Guid ID => Guid.Empty;

        public override bool SelfCheck(List<string> steps)
        {
            steps.Add(Name);
            // Records its name and returns Pass, so the group test can see which recipes were
            // checked and choose the result.
            return Pass;
        }
    }

    public class JobTests
    {
        static JobTests()
        {
            // The static constructor runs once, so all tests share this root, which is new on each
            // run.
            var root = Path.Combine(Path.GetTempPath(), "valritix-tests", Guid.NewGuid().ToString());
            Job.SetupDir = Path.Combine(root, "setup");
            Job.RecipeDir = Path.Combine(root, "recipe");
        }

        /// <summary>
        /// Registers a station tree and a recipe tree under new flags, writes one setup and two
        /// recipe entities and builds a line from them.
        /// </summary>
        private static Line Build()
        {
            string setupFlag = Guid.NewGuid().ToString(), recipeFlag = Guid.NewGuid().ToString();
            // Both flags are new GUID strings, because the registry is static and a flag can be
            // registered only once; Build can then run in every test.
            Job.Register<StationJob>(setupFlag).Register<LightJob>();
            Job.Register<RecipeJob>(recipeFlag).Register<CameraJob>();
            var setup = new SetupEntity { Id = Guid.NewGuid(), Name = "setup", JobType = setupFlag };
            new EntityFileSaver(Job.SetupDir).Save(setup, setup.Id.ToString());
            var recipeIds = new List<string>();
            for (int i = 0; i < 2; i++)
            {
                var recipe = new RecipeEntity { Id = Guid.NewGuid(), Name = "recipe" + i, JobType = recipeFlag, SetupId = setup.Id.ToString() };
                new EntityFileSaver(Job.RecipeDir).Save(recipe, recipe.Id.ToString());
                recipeIds.Add(recipe.Id.ToString());
            }
            return new Line(new JobEntity { Id = Guid.NewGuid(), Name = "line", SetupId = setup.Id.ToString(), RecipeIds = recipeIds });
        }

        [Fact]
        public void MainJobBuildsTheSetupJobAndOneJobPerRecipe()
        {
            var line = Build();
            var children = line.Chirldren.ToList();

            // The setup job comes first, then one recipe job per id, in RecipeIds order.
            Assert.Equal(3, children.Count);
            Assert.Equal(line.SetupEntity.Id.ToString(), Assert.IsType<StationJob>(children[0]).EntityID);
            Assert.IsType<LightJob>(Assert.Single(children[0].Chirldren));
            Assert.Equal(line.jobEntity.RecipeIds, children.Skip(1).Select(job => Assert.IsType<RecipeJob>(job).EntityID));
            // Each recipe job gets its own CameraJob instance, though both come from the same
            // registration.
            Assert.NotSame(children[1].Chirldren.Single(), children[2].Chirldren.Single());
        }

        [Fact]
        public void RegisterAndMainJobRefuseBadInput()
        {
            var flag = Guid.NewGuid().ToString();
            Assert.Throws<ArgumentException>(() => Job.Register<StationJob>(" "));
            var node = Job.Register<StationJob>(flag).Register<LightJob>();
            Assert.Throws<ArgumentException>(() => Job.Register<StationJob>(flag));
            Assert.Throws<ArgumentException>(() => node.Register<LightJob>());
            // An empty SetupId is refused with ArgumentNullException, and a well-formed id with no
            // setup entity on disk fails with a plain Exception.
            Assert.Throws<ArgumentNullException>(() => new Line(new JobEntity { SetupId = "" }));
            Assert.Throws<Exception>(() => new Line(new JobEntity { SetupId = Guid.NewGuid().ToString() }));
        }

        [Fact]
        public void SettingsAreSavedPerEntityAndFoundInTheTree()
        {
            var line = Build();
            var station = (StationJob)line.SetupJob;
            var recipe = (RecipeJob)line.Chirldren.ElementAt(1);

            Assert.Equal(5, station.Setting.Threshold);
            // The setting file exists right after the line is built, at SetupDir/<entity id>/<job
            // ID>/Setting.json, before any Save.
            Assert.True(System.IO.File.Exists(Path.Combine(Job.SetupDir, station.EntityID, station.ID.ToString(), "Setting.json")));
            station.ViewModel.Setting.Threshold = 7;
            station.ViewModel.Save();
            // Reload reads the setting back, so the 7 confirms the save round trip.
            station.ViewModel.Reload();
            Assert.Equal(7, station.Setting.Threshold);

            Assert.Equal(1, station.GetSetting<LightSetting>().Level);
            // A recipe asking for a setup setting looks in the setup job's tree, so it sees the 7
            // saved above.
            Assert.Equal(7, recipe.GetSetting<StationSetting>().Threshold);
            Assert.Equal(3, recipe.GetSetting<CameraSetting>().Exposure);
            Assert.True(System.IO.File.Exists(Path.Combine(Job.RecipeDir, recipe.EntityID, new CameraJob().ID.ToString(), "Setting.json")));
            // The station's tree has no job with a RecipeSetting, so the lookup throws.
            Assert.Throws<Exception>(() => station.GetSetting<RecipeSetting>());

            Assert.Equal(recipe.EntityID, recipe.ViewModel.Entity.Id.ToString());
            Assert.Equal(station.EntityID, recipe.ViewModel.SetupEntity.Id.ToString());
        }

        [Fact]
        public void ImageInASettingIsSavedBesideItAndReadBack()
        {
            var station = (StationJob)Build().SetupJob;
            var bitmap = new Bitmap(4, 3);
            // One red pixel at (1, 2) of a 4 by 3 bitmap is enough to tell the read-back image
            // from a blank one.
            bitmap.SetPixel(1, 2, Color.Red);
            station.ViewModel.Setting.Mark = station.ViewModel.CreatImage(bitmap);
            station.ViewModel.Save();
            station.ViewModel.Reload();

            var mark = station.Setting.Mark;
            // The PNG lies in the view model's FileStoreDir, under the generated name that the
            // setting file keeps.
            Assert.True(System.IO.File.Exists(Path.Combine(station.ViewModel.FileStoreDir, mark.FileName)));
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)mark.Image).GetPixel(1, 2).ToArgb());
        }

        [Fact]
        public void RecipeGroupUpdatesTheSettingOfBothRecipes()
        {
            var line = Build();
            var ids = line.jobEntity.RecipeIds.Select(Guid.Parse).ToList();
            var entity = new RecipeGroupEntity { Id = Guid.NewGuid(), A_Id = ids[0], B_Id = ids[1] };
            var group = line.Link<Group>(entity);
            // The group holds the line's own recipe jobs, not copies.
            Assert.Same(line.GetRecipeJob(ids[1].ToString()), group.Recipe_B);

            group.UpdateSetting(new JobDataUpdater<RecipeSetting>(setting => setting.Speed = 42));
            foreach (RecipeJob recipe in new[] { group.Recipe_A, group.Recipe_B })
            {
                // Reload comes before reading, so the check sees the saved setting and not only
                // the in-memory object.
                recipe.ViewModel.Reload();
                Assert.Equal(42, recipe.Setting.Speed);
                // The updater is typed to RecipeSetting, so the CameraSetting of the same recipe
                // keeps its default of 3.
                Assert.Equal(3, recipe.GetSetting<CameraSetting>().Exposure);
            }
            line.Unlink(entity.Id);
            Assert.Empty(line.RecipeGroups);
        }

        [Fact]
        public void FlowRunsEveryJobAndRecipesWaitForTheSetup()
        {
            var line = Build();
            var item = new InspectFlowCaseItem();
            Job.ItemHandler(line, item);

            // "station", then one mark each from the station, light, two recipe and two camera jobs.
            Assert.Equal(7, item.Resources.Count);
            Assert.Null(item.Ex);
        }

        [Fact]
        public void FlowSkipsADisabledJobAndFailsOnATimedOutWait()
        {
            var line = Build();
            // Disabling the setup job skips it together with its LightJob child, so nothing sets
            // "station".
            line.SetupJob.Enable = false;
            var item = new InspectFlowCaseItem();

            // Both recipe waits time out. The flow then throws an AggregateException, and item.Ex
            // holds the timeout failure.
            Assert.Throws<AggregateException>(() => Job.ItemHandler(line, item));
            Assert.Contains("timeout", item.Ex.Message);
            // Camera jobs do not wait, so their marks may be present; only the skipped jobs and
            // the failed recipe jobs are checked for none.
            Assert.DoesNotContain(item.Resources.Keys, name => name.StartsWith("Station") || name.StartsWith("Light") || name.StartsWith("Recipe"));
        }

        [Fact]
        public async Task FailedWaitLeavesTheRequesterCount()
        {
            var item = new InspectFlowCaseItem();
            await Assert.ThrowsAsync<Exception>(() => item.WaitResourceAsync("none", 150));
            // The count of waiters returns to 0 even when the wait fails.
            Assert.Equal(0, item.RequesterCount);
        }

        [Fact]
        public void SelfCheckGathersTheStepsOfEveryJob()
        {
            var steps = new List<string>();
            Assert.True(Build().SelfCheck(steps));
            // Each job comes before its child, and the two recipe trees follow the setup tree in
            // RecipeIds order.
            Assert.Equal(new[] { "StationJob", "LightJob", "RecipeJob", "CameraJob", "RecipeJob", "CameraJob" }, steps);
        }

        [Fact]
        public void RecipeGroupSelfCheckRunsBothRecipesWhenOneFails()
        {
            var group = new Group { Recipe_A = new Check { Name = "A" }, Recipe_B = new Check { Name = "B", Pass = true } };
            var steps = new List<string>();
            // A fails, yet B is still checked, and the group result is false.
            Assert.False(group.SelfCheck(steps));
            Assert.Equal(new[] { "A", "B" }, steps);
        }

        [Fact]
        public void CopyTakesTheEntityFolderWithItsSettings()
        {
            var station = (StationJob)Build().SetupJob;
            station.ViewModel.Setting.Threshold = 9;
            station.ViewModel.Save();
            var saver = new EntityFileSaver(Job.SetupDir);
            var source = saver.Get<SetupEntity>(station.EntityID);
            var copy = new SetupEntity { Id = Guid.NewGuid(), Name = "copy", JobType = source.JobType };

            // Copy writes the new entity's Entity.json and copies the folder with the settings
            // below it, as the next two checks show.
            saver.Copy(source, copy);
            Assert.Equal("copy", saver.Get<SetupEntity>(copy.Id.ToString()).Name);
            Assert.Equal(9, new JobFileSaver(Path.Combine(Job.SetupDir, copy.Id.ToString(), station.ID.ToString())).Get<StationSetting>().Threshold);
            // Copying onto an entity that already exists throws.
            Assert.Throws<Exception>(() => saver.Copy(source, copy));
        }
    }
}
