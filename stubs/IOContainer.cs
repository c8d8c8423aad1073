// Stand-in for the maker's Valritix.IOC library: a container that hands the work on to Unity.
using System;
using Unity;
using Unity.Lifetime;

namespace Valritix.IOC
{
    public static class Container
    {
        public static IOContainer Global { get; } = new IOContainer(new UnityContainer());
    }

    public class IOContainer : IDisposable
    {
        private readonly IUnityContainer _Unity;

        internal IOContainer(IUnityContainer unity)
        {
            _Unity = unity;
        }

        public IOContainer CreateChildContainer()
        {
            return new IOContainer(_Unity.CreateChildContainer());
        }

        /// <summary>
        /// One instance per container: a child resolving this registration gets its own.
        /// </summary>
        public void RegisterSingleton<TFrom, TTo>(string name) where TTo : TFrom
        {
            _Unity.RegisterType<TFrom, TTo>(name, new HierarchicalLifetimeManager());
        }

        public void RegisterInstance<T>(T instance, string name = null)
        {
            _Unity.RegisterInstance(name, instance);
        }

        public T Resolve<T>(string name = null)
        {
            return _Unity.Resolve<T>(name);
        }

        public void Dispose()
        {
            _Unity.Dispose();
        }
    }
}
