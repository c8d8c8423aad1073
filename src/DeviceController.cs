/*
 * Abstract base for device controllers whose Dispose does nothing unless a subclass overrides it.
 */
using System;
using Valritix.Auto.Exceptions;
using System.Runtime.CompilerServices;

namespace Valritix.Auto
{
    public abstract class DeviceController : IDeviceController, IDisposable
    {
        public virtual void Dispose()
        {
        }
    }
}
