/*
 * Modes that decide which entity ViewModel.SetupEntity returns; None makes it throw.
 */
namespace Valritix.Auto
{
    public enum SetupRecipeType
    {
        Setup, Recipe, None
    }
}
