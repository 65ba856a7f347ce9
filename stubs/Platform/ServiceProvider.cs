// Stand-in for the host ERP platform: the service registry. Not the real platform code.
using System;
using System.Collections.Concurrent;

namespace Kingdee.BOS.DependencyInjection
{
    public class ServiceProvider
    {
        private static readonly ServiceProvider _current = new ServiceProvider();
        private readonly ConcurrentDictionary<Type, object> _services = new ConcurrentDictionary<Type, object>();

        public static ServiceProvider Current
        {
            get { return _current; }
        }

        /// <summary>Registers the instance for T; null removes the registration.</summary>
        public void Register<T>(T instance)
        {
            object removed;
            if (instance == null)
            {
                _services.TryRemove(typeof(T), out removed);
            }
            else
            {
                _services[typeof(T)] = instance;
            }
        }

        /// <summary>The instance registered for T, else the given default.</summary>
        public T GetService<T>(T defaultValue)
        {
            object service;
            return _services.TryGetValue(typeof(T), out service) ? (T)service : defaultValue;
        }
    }
}
