/*
 * Platform service that is also an IChangeTracker and raises events when entities are added,
 * updated or removed.
 */
using DraroVia.Common.Configuration;
using DraroVia.Common.Log;
using DraroVia.Common.Storage.ChangeTracker;
using System;
using System.Collections.Concurrent;

namespace DraroVia.Common.Interfaces
{
	public interface IChangeTrackerService : IPlatformService, IChangeTracker
    {
        event EventHandler EntityAdded;
		event EventHandler EntityUpdated;
		event EventHandler EntityRemoved;
    }
}
