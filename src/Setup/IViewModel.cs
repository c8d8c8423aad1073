/*
 * Contract that exposes a setting with save, reload and clear operations.
 */
namespace Valritix.Auto.Setup
{
    public interface IViewModel<TSetting> where TSetting : ISetting
    {
        TSetting Setting { get; }
        void Save();
        void Reload();
        void Clear();
    }
}
