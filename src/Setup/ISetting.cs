namespace Valritix.Auto.Setup
{
    /// <summary>
    /// A job's setting; it implements one of ISetupSetting and IRecipeSetting, which decides
    /// whether it is saved under Job.SetupDir or Job.RecipeDir.
    /// </summary>
    public interface ISetting
    {
    }

    public interface ISetupSetting : ISetting
    {
    }

    public interface IRecipeSetting : ISetting
    {
    }
}
