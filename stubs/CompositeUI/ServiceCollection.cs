// Stand-in for the Composite UI service collection of a work item, keyed by service type.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.CompositeUI.Collections
{
    public class ServiceCollection
    {
        private readonly Dictionary<Type, object> _Services = new Dictionary<Type, object>();

        public void Add<T>(T service)
        {
            _Services[typeof(T)] = service;
        }

        /// <summary>
        /// The service registered as T, or null.
        /// </summary>
        public T Get<T>()
        {
            return _Services.TryGetValue(typeof(T), out object service) ? (T)service : default(T);
        }
    }
}
