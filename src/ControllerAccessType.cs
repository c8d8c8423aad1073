/*
 * Names two controller access kinds, Read and Write, with fixed numeric values.
 */
namespace Valritix.Auto
{
    public enum ControllerAccessType
    {
        Read = 1,
        Write = 32
    }
}
