/*
 * Storage contract to save, load by type and remove a setting, with an optional id.
 */
using Newtonsoft.Json;

namespace Valritix.Auto.Setup
{
    public interface ISaver<T>
    {
        void Save(T setting, string id = null);
        T2 Get<T2>(string id = null);
        void Remove(string id = null);
    }
}
