/*
 * Contract for objects that expose their own IOContainer through Container.
 */
using Valritix.IOC;

namespace Valritix.Auto
{
    public interface IObjWithIOContainer
    {
        IOContainer Container { get; }
    }
}
