using System;
using System.Collections.Generic;

namespace Zentelix.Common
{
    /// <summary>
    /// A component that finds the services it needs through a ResourceServiceProvider.
    /// </summary>
    public interface IServiceComponent : IDisposable
    {
        ResourceServiceProvider ResourceServiceProvider { get; set; }

        ServiceCallContext ServiceCallContext { get; set; }
    }

    /// <summary>
    /// What a call hands on to the components it connects.
    /// </summary>
    public class ServiceCallContext
    {
        public IDictionary<string, object> Items { get; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// Holds the services of a process by type and optional key.
    /// </summary>
    public class ResourceServiceProvider : IServiceProvider
    {
        private static readonly ResourceServiceProvider _default = new ResourceServiceProvider();

        private readonly Dictionary<Tuple<Type, object>, object> _services = new Dictionary<Tuple<Type, object>, object>();

        /// <summary>
        /// The provider of the process, used by components nobody connected.
        /// </summary>
        public static ResourceServiceProvider Default
        {
            get { return _default; }
        }

        public void AddService(Type serviceType, object service, object key = null)
        {
            lock (_services)
            {
                _services[Tuple.Create(serviceType, key)] = service;
            }
        }

        public void RemoveService(Type serviceType, object key = null)
        {
            lock (_services)
            {
                _services.Remove(Tuple.Create(serviceType, key));
            }
        }

        public object GetService(Type serviceType)
        {
            return GetService(serviceType, null);
        }

        public object GetService(Type serviceType, object key)
        {
            object service;
            lock (_services)
            {
                _services.TryGetValue(Tuple.Create(serviceType, key), out service);
            }
            return service;
        }
    }

    /// <summary>
    /// Base of the components: finds services through the provider it was connected to,
    /// or the process's default provider.
    /// </summary>
    public abstract class ServiceComponent : IServiceComponent
    {
        private ResourceServiceProvider _resourceServiceProvider;

        public ResourceServiceProvider ResourceServiceProvider
        {
            get { return _resourceServiceProvider ?? ResourceServiceProvider.Default; }
            set { _resourceServiceProvider = value; }
        }

        public ServiceCallContext ServiceCallContext { get; set; }

        protected bool Disposed { get; private set; }

        protected bool TryGetService<T>(out T service)
        {
            return TryGetService(null, out service);
        }

        protected bool TryGetService<T>(object key, out T service)
        {
            object found = ResourceServiceProvider.GetService(typeof(T), key);
            if (found is T)
            {
                service = (T)found;
                return true;
            }
            service = default(T);
            return false;
        }

        protected T GetService<T>()
        {
            T service;
            if (!TryGetService(out service))
                throw new InvalidOperationException("Service not found: " + typeof(T).FullName);
            return service;
        }

        public static void Connection(object component, ResourceServiceProvider provider, ServiceCallContext context)
        {
            var serviceComponent = component as IServiceComponent;
            if (serviceComponent == null)
                return;
            serviceComponent.ResourceServiceProvider = provider;
            serviceComponent.ServiceCallContext = context;
        }

        public static void Disconnection(IServiceComponent component)
        {
            if (component == null)
                return;
            component.ResourceServiceProvider = null;
            component.ServiceCallContext = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Disposed = true;
        }
    }
}
