/*
 * Intercepts every call on a device controller interface through DispatchProxy and checks it
 * against the device claim held in an HOwner. Dispose goes to the claim instead of the wrapped
 * controller. Members marked with DeviceWriteMethodAttribute need Write authority. All other calls
 * are forwarded to the wrapped instance.
 */
using System;
using System.Linq;
using System.Reflection;
using Valritix.Auto;
using Valritix.Auto.Exceptions;

namespace Valritix.Auto
{
    [System.AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public class DeviceWriteMethodAttribute : Attribute { }

    public class DynamicProxy<T> : DispatchProxy where T : IDeviceController
    {
        private T _decorated;
        internal HOwner hOwner { get; set; }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (targetMethod.Name == "Dispose")
            {
                if (hOwner == null)
                {
                    throw new ArgumentNullException(nameof(hOwner));
                }
                return targetMethod.Invoke(hOwner, args);
            }

            if (hOwner == null)
            {
                throw new ArgumentNullException(nameof(hOwner));
            }

            // A marked property holds the attribute itself, not its setter, so the setter's
            // property is checked too.
            var writeDeviceAttr = Attribute.GetCustomAttribute(targetMethod, typeof(DeviceWriteMethodAttribute))
                ?? targetMethod.DeclaringType.GetProperties().Where(p => p.SetMethod == targetMethod)
                    .Select(p => Attribute.GetCustomAttribute(p, typeof(DeviceWriteMethodAttribute))).FirstOrDefault();
            // When the held claim lacks Write authority, a Write claim for the same device and
            // owner is taken for this one call and released by the using block, which appends the
            // end line; if the device is taken, AccessDeclinedException is thrown instead.
            if (writeDeviceAttr != null && !hOwner.HasAuthorityFor(ControllerAccessType.Write))
            {
                using (var writeOwner = DeviceFactory.GetHOwner(hOwner.DeviceName, hOwner.OwnerName, ControllerAccessType.Write))
                {
                    if (writeOwner == null)
                    {
                        throw new AccessDeclinedException(_decorated.GetType().Name + " write");
                    }
                    return targetMethod.Invoke(_decorated, args);
                }
            }
            return targetMethod.Invoke(_decorated, args);
        }

        /// <summary>
        /// SetParameters must run before the proxy is used; a null owner is accepted here but makes
        /// every later call throw.
        /// </summary>
        public static T Create(T decorated, HOwner owner)
        {
            object proxy = Create<T, DynamicProxy<T>>();
            ((DynamicProxy<T>)proxy).SetParameters(decorated, owner);
            return (T)proxy;
        }

        private void SetParameters(T decorated, HOwner owner)
        {
            if (decorated == null)
            {
                throw new ArgumentNullException(nameof(decorated));
            }
            hOwner = owner;
            _decorated = decorated;
        }
    }
}
