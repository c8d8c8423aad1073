/*
 * State contract with bool Entry and Exist checks and a Run step.
 */
namespace Valritix.Auto
{
    public interface IState
    {
        bool Entry();

        bool Exist();

        void Run();
    }
}
