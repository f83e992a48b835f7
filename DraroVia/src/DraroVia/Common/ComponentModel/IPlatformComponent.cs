/*
 * A disposable component that the platform sets up through Initialize(IPlatform). It exposes a
 * uid, component info, log profiles and its lifecycle State, which takes the values of
 * PlatformComponentState. InitializationException sits alongside the InitializationFailed state.
 */
using DraroVia.Common.Log.Configuration.Profile;
using System;
using System.Collections.Generic;

namespace DraroVia.Common.ComponentModel
{
	public enum PlatformComponentState
	{
		Uninitialized,
		Initializing,
		Initialized,
		InitializationFailed,
		Operating,
		Error
	}

    public interface IPlatformComponent: IDisposable
    {
        ComponentUid Uid { get; }
        bool Initialized { get;  }

        PlatformComponentState State { get; }
        Exception InitializationException { get; }

        ComponentInfo Info { get; }
		IEnumerable<ILogProfile> LogProfiles { get; }

        void Initialize(IPlatform platform);
    }
}
