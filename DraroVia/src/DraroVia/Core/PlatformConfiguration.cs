/*
 * Acts as a small service container and component registry. Services can be registered as ready
 * instances, as factories, or as internal defaults. GetServiceInstance resolves a type by checking
 * stored instances first, then registered factories, then defaults, and caches whatever a factory
 * produces. Factory calls run under one shared lock with a second lookup, so concurrent first
 * requests create a single instance. Bind records component types in order so they can later be
 * filtered by kind. Every registration map is first-wins, so a repeated type is ignored.
 */
using DraroVia.Common.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DraroVia.Core
{
    internal class PlatformConfiguration : IPlatformConfiguration, IPlatformComponentBinder
    {
        private IPlatformParameters _params;
        internal string Name;
        /// <summary>
        /// A plain list, not a concurrent one, and it keeps duplicate types.
        /// </summary>
        private List<Type> _boundComponents = new List<Type>();

        private ConcurrentDictionary<Type, PlatformConfigurationItemDescriptor> _defaultInstanceFactory = new ConcurrentDictionary<Type, PlatformConfigurationItemDescriptor>();
        private ConcurrentDictionary<Type, PlatformConfigurationItemDescriptor> _instanceFactory = new ConcurrentDictionary<Type, PlatformConfigurationItemDescriptor>();
        /// <summary>
        /// Holds resolved singletons keyed by the requested type and is consulted before either
        /// factory map.
        /// </summary>
        private ConcurrentDictionary<Type, PlatformConfigurationItemDescriptor> _instances = new ConcurrentDictionary<Type, PlatformConfigurationItemDescriptor>();

        private readonly object _syncObj = new object();

        public PlatformConfiguration()
        {
        }

        public void SetName(string appName)
        {
            // A null or empty name leaves any earlier name unchanged.
            if (string.IsNullOrEmpty(appName))
                return;

            this.Name = appName;
        }

        public T GetServiceInstance<T>() where T: class
        {
            PlatformConfigurationItemDescriptor instance;
            if (_instances.TryGetValue(typeof(T), out instance))
            {
                return instance.Instance as T;
            }
                
            else
            {
                PlatformConfigurationItemDescriptor factory;
                if (_instanceFactory.TryGetValue(typeof(T), out factory))
                {
                    lock(_syncObj)
                    {
                        // Rechecks after taking the lock, because another thread may have created
                        // the instance after the first lookup.
                        if (_instances.TryGetValue(typeof(T), out instance))
                            return instance.Instance as T;
                        // The factory receives this configuration so it can resolve its own
                        // dependencies. A result that is not a T becomes null and is cached as
                        // null.
                        var instanceCreated = factory.ImplementationFactory(this) as T;
                        if (_instances.TryAdd(typeof(T), new PlatformConfigurationItemDescriptor(typeof(T), instanceCreated)))
                            return instanceCreated;
                        throw new InvalidOperationException($"Failed to register service [Type:'{typeof(T).Name}']");
                    }
                }

                if (_defaultInstanceFactory.TryGetValue(typeof(T), out factory))
                {
                    lock(_syncObj)
                    {
                        if (_instances.TryGetValue(typeof(T), out instance))
                            return instance.Instance as T;
                        // Here the result is cached before the cast, so an object of another type
                        // is stored but returned as null.
                        var instanceCreated = factory.ImplementationFactory(this);
                        if (_instances.TryAdd(typeof(T), new PlatformConfigurationItemDescriptor(typeof(T), instanceCreated)))
                            return instanceCreated as T;
                        throw new InvalidOperationException($"Failed getting service [Type:'{typeof(T).Name}']");
                    }
                }
            }

            // Reached only when T has no instance, factory or default, so the caller gets null.
            return default(T);
        }

        public void RegisterService<T>(T implementationInstance) where T:class
        {
            // TryAdd keeps the first instance, so a second registration of the same type has no
            // effect.
            _instances.TryAdd(typeof(T), new PlatformConfigurationItemDescriptor(typeof(T), implementationInstance));
        }

        public void RegisterService<T>(Func<IPlatformConfiguration, T> serviceConfigAction) where T: class
        {
            _instanceFactory.TryAdd(typeof(T), new PlatformConfigurationItemDescriptor(typeof(T), serviceConfigAction));
        }
        public IPlatformParameters PlatformParameters => _params;

        public string BuildVersion { get; set; }

        public IPlatformComponentBinder PlatformComponents => this;

        public IPlatformComponentBinder Bind<T>() where T : class, new()
        {
            _boundComponents.Add(typeof(T));


            return this;
        }

        internal IEnumerable<Type> BoundComponents => _boundComponents;

        internal void BindPlatformParameters(IPlatformParameters platformParams)
        {
            _params = platformParams;
        }

        internal PlatformConfiguration SetDefault<T>(Func<IPlatformConfiguration, Object> defaultInstance) where T: class
        {
            // A default is used only when T has neither a stored instance nor a registered
            // factory.
            _defaultInstanceFactory.TryAdd(typeof(T), new PlatformConfigurationItemDescriptor(typeof(T), defaultInstance));

            return this;
        }

        
    }
}
