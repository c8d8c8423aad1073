/*
 * State contract that also holds a separate model-level state in ModelState.
 */
namespace Valritix.Auto
{
    public interface IBusinessState : IState
    {
        IState ModelState { get; set; }
    }
}
