/*
 * Abstract base for interface providers. Initialize calls the subclass's OnInitialize, keeps the
 * platform only if it succeeds, and leaves the state at Operating or Error. Each instance starts
 * with one default log profile named after the concrete subclass's namespace.
 * InterfaceProviderSettings holds descriptive provider and API data, with the support contact
 * fixed at construction.
 */
using System;
using System.Collections.Generic;
using Microsoft.OpenApi.Models;
using NLog;
using DraroVia.Common.DTO;
using DraroVia.Common.Log.Configuration.Profile;

namespace DraroVia.Common.ComponentModel.InterfaceProvider;

public abstract class
    InterfaceProvider : IInterfaceProvider
{
    protected ILogger Logger;
    protected IPlatform _platform;
    private readonly ComponentInfo _info;

    private bool _isInitialized;
    private PlatformComponentState _state;
    private readonly List<ILogProfile> _logProfiles;

    public abstract void Start();
    protected abstract bool OnInitialize(IPlatform platform);

    protected InterfaceProvider(ComponentInfo providerInfo)
    {
        _info = providerInfo;
        // GetType gives the runtime subclass, so the profile uses the derived type's namespace.
        _logProfiles = new List<ILogProfile>
            { LogProfile.CreateDefault(GetType().Namespace) };
    }

    public void Initialize(IPlatform platform)
    {
        try
        {
            _state = PlatformComponentState.Initializing;
            _isInitialized = OnInitialize(platform);
            // The platform field stays unset when OnInitialize returns false.
            if (_isInitialized)
            {
                _platform = platform;
            }
        }
        finally
        {
            // Runs even when OnInitialize throws. On a first call that throws, _isInitialized is
            // still false, so the state becomes Error while the exception propagates.
            _state = _isInitialized ? PlatformComponentState.Operating : PlatformComponentState.Error;
        }
    }

    public virtual void Reset(List<DtoNamedParameter> parameters)
    {
    }

    public ComponentUid Uid => _info.Uid;
    public bool Initialized => _isInitialized;
    public PlatformComponentState State => _state;
    /// <summary>
    /// Not assigned by this class.
    /// </summary>
    public Exception InitializationException { get; protected set; }
    public ComponentInfo Info => _info;
    public IEnumerable<ILogProfile> LogProfiles => _logProfiles;

    public void Dispose()
    {
    }
}

public abstract class InterfaceProviderSettings
{
    /// <summary>
    /// The contact can be set only through this constructor; every other setting is freely
    /// settable.
    /// </summary>
    public InterfaceProviderSettings(OpenApiContact contact)
    {
        ProviderSupportContact = contact;
    }

    public string ProviderName { get; set; }

    public string ProviderDescription { get; set; }

    public string ProviderVerStr { get; set; }

    public string ProviderApiVerStr { get; set; }

    public string ProviderApiName { get; set; }
    public string ProviderApiDescription { get; set; }

    public Uri ProviderTermsOfService { get; set; }

    public string LocalPath { get; set; }
    
    public OpenApiContact ProviderSupportContact { get; private set; }
}
