/*
 * Initializes platform components held in descriptors, handing each one the platform taken from a
 * shared activation context. Activate treats a missing descriptor or instance as failure and a
 * component that already reports Initialized as success. Otherwise OnInitializeComponent applies
 * the component's log profiles first and then calls Initialize, turning any exception into a
 * logged false result.
 */
using DraroVia.Common;
using DraroVia.Common.ComponentModel;
using System;
using System.Collections.Generic;
using NLog;
using DraroVia.Common.EventLog;
using DraroVia.Common.Log;

namespace DraroVia.Core.ComponentModel
{
    class ComponentActivationContext
    {
        public IPlatform Platform;
    }

    class ComponentActivator<TComponent, TContext> 
        where TComponent : class, IPlatformComponent
        where TContext : ComponentActivationContext
    {
        readonly TContext _context;
        protected NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public ComponentActivator(TContext context)
        {
            _context = context;
        }

        public bool Activate(ComponentDescriptor<TComponent> component)
        {
            if (component?.Instance == null)
                return false;

            if (component.Instance.Initialized)
                return true;

            return OnInitializeComponent(component.Instance, _context);
        }

        /// <summary>
        /// The per-component results are discarded and the same sequence is handed back, so a
        /// lazily built sequence is enumerated again by whoever reads the return value.
        /// </summary>
        public IEnumerable<ComponentDescriptor<TComponent>> Activate(IEnumerable<ComponentDescriptor<TComponent>> components)
        {
            foreach (var component in components)
            {
                Activate(component);
            }
            
            return components;
        }

        /// <summary>
        /// Subclasses can override this step; the base version returns false only when log profile
        /// setup or Initialize throws.
        /// </summary>
        protected virtual bool OnInitializeComponent(TComponent componentInstance, TContext context)
        {
            try
            {
                PlatformLogManager.ApplyPluginLogProfiles(context.Platform.Parameters.AppConfig, componentInstance.Info.Name, componentInstance.LogProfiles);
                componentInstance.Initialize(context.Platform);
            }
            catch(Exception e)
            {
                _logger.Error($"Error: Failed to initialize component {typeof(TComponent).Name}. Error {e.Message}");
                _logger.Debug(e.StackTrace);

                return false;
            }            

            return true;
        }
    }
}
