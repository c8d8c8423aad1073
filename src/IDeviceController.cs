using System;

namespace Valritix.Auto
{
    /// <summary>
    /// A device handed out by DeviceFactory; disposing its proxy releases the claim on it.
    /// </summary>
    public interface IDeviceController : IDisposable
    {
    }
}
