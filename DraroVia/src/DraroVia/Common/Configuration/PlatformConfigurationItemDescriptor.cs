/*
 * Describes one registered service type, holding either a ready instance or a factory that builds
 * it from the configuration.
 */
using System;

namespace DraroVia.Common.Configuration
{
    public class PlatformConfigurationItemDescriptor
    {
        public Type ItemType { get; private set; }

        public object Instance { get; private set; }

        public Func<IPlatformConfiguration, object> ImplementationFactory { get; }

        public PlatformConfigurationItemDescriptor(Type itemType, Object instance)
        {
            ItemType = itemType;
            Instance = instance;
        }

        /// <summary>
        /// Instance stays null here, and the other constructor leaves the factory null, so readers
        /// must check which one is set.
        /// </summary>
        public PlatformConfigurationItemDescriptor(Type itemType, Func<IPlatformConfiguration, object> factory)
        {
            ItemType = itemType;
            ImplementationFactory = factory;
        }
    }
}
