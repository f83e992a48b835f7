/*
 * Front end for reading platform events and for handing out event loggers, one per source.
 * Initialize takes the default EventProvider from an IPlatformConfiguration when one is passed and
 * sets the initialized flag. Each query method checks that flag and throws
 * InvalidOperationException before it is set. Queries go to the provider's reader: without a
 * provider they return null, and reader exceptions are logged and rethrown. GetLogger caches one
 * EventLogger per source Uid, so repeated calls share an instance.
 */
using DraroVia.Common.DTO.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Loader;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using DraroVia.Common.Storage;
using DraroVia.Common.EventLog;
using DraroVia.Common.Configuration;
using DraroVia.Common.Log;
using NLog;
using DraroVia.Utils;

namespace DraroVia.Core.EventLog
{
    using EventInfo = DraroVia.Common.EventLog.EventInfo;
    public partial class LogEventsManager : Manager<LogEventsManager, EventInfo>
    {
        #region Members
        /// <summary>
        /// Assigned in Initialize, so logging from the query methods depends on Initialize having
        /// run.
        /// </summary>
        ILogger _logger;
        Dictionary<string, EventLogger> _eventLoggers = new Dictionary<string, EventLogger>();
        EventProvider _defEventProvider = null;
        bool _isInitialized;
        #endregion

        /// <summary>
        /// Initialize events manager. This method must be called before start use this class methods.
        /// </summary>
        public override void Initialize(object config)
        {
            // Repeated Initialize calls keep the first logger.
            if (_logger == null)
            {
                _logger = PlatformLogManager.GetDefaultLogger();
            }

            // Any other config leaves the provider null, or keeps an earlier value on
            // re-initialization, yet the manager is still marked initialized.
            if(config is IPlatformConfiguration platformConfiguration)
            {
                _defEventProvider = platformConfiguration.GetServiceInstance<EventProvider>();
            }   
            _isInitialized = true;
        }

        #region Interface

        public void WriteEvent(EventInfo logEvent)
        {
        }
        #endregion

        #region Properties

        public bool Initialized { get { return _isInitialized; } }

        /// <summary>
        /// Get all events
        /// </summary>
        public IEnumerable<EventInfo> GetAllEvents()
        {
            if (!_isInitialized)
            {
                throw new System.InvalidOperationException("EventsManager isn't initialized");
            }

            try
            {
                // Both the provider and its reader are null-checked, so either one missing yields
                // null rather than an exception.
                return _defEventProvider?.GetReaderInstance()?.GetEvents();
            }
            catch (Exception e)
            {
                _logger.Error($"Can't get {typeof(IEnumerable<DtoEventInfo>)}. Error: {e.Message}");
                // A bare throw rethrows the original exception with its stack trace after logging.
                throw;
            }            
        }

        /// <summary>
        /// Get events from range of Times 
        /// </summary>
        /// <param name="fromUnixTime">from unix time</param>
        /// <param name="toUnixTime">to unix time</param>
        /// <returns>range of events</returns>
        /// <exception cref="InvalidOperationException">when events manager isn't initialized</exception>
        public IEnumerable<EventInfo> GetEvents(Int64 fromUnixTime, Int64 toUnixTime)
        {
            if (!_isInitialized)
            {
                throw new System.InvalidOperationException("EventsManager isn't initialized");
            }

            try
            {
                // The meaning of the time range, including whether its ends are inclusive, is up
                // to the reader.
                return _defEventProvider?.GetReaderInstance()?.GetEvents(fromUnixTime, toUnixTime);
            }
            catch (Exception e)
            {                
                _logger.Error($"Failed getting events for time period [From:'{fromUnixTime}', To:'{toUnixTime}'] . Error ('{e.Message}')");
                throw;
            }
        }
              


        public IEnumerable<EventInfo> GetEvents(EventQuery eventsQuery)
        {
            if (!_isInitialized)
            {
                throw new System.InvalidOperationException("EventsManager isn't initialized");
            }

            try
            {
                // Only the provider is null-checked here: a null reader throws
                // NullReferenceException, which is logged and rethrown.
                return _defEventProvider?.GetReaderInstance().GetEvents(eventsQuery);
            }
            catch (Exception e)
            {
                _logger.Error($"Failed getting events with query[Query:'TODO: print here the serialized query']. Error ('{e.Message}')");
                throw;
            }
        }

        public EventInfo GetEvent(string eventId)
        {
            if (!_isInitialized)
            {
                throw new System.InvalidOperationException("EventsManager isn't initialized");
            }

            try
            {
                // As with the query overload, a null reader surfaces as a logged and rethrown
                // NullReferenceException.
                return _defEventProvider?.GetReaderInstance().GetEvent(eventId);
            }
            catch (Exception e)
            {
                _logger.Error($"Failed getting event [Id:'{eventId}']. Error ('{e.Message}')");
                throw;
            }
        }
        #endregion     

        #region Helpers

        /// <summary>
        /// Does not check the initialized flag, so a call before Initialize builds a logger with a
        /// null reader and writer.
        /// </summary>
        public EventLogger GetLogger(EventSourceIdentity sourceIdentity)
        {
            EventLogger logger = null;
            // The lookup and the insert share one lock, so concurrent callers with the same Uid
            // end up with a single logger.
            lock (this)
            {
                if (_eventLoggers.ContainsKey(sourceIdentity.Uid))
                {
                    return _eventLoggers[sourceIdentity.Uid];
                }

                // The reader and writer are captured once, when the logger is created; because the
                // logger is cached, a later Initialize does not update them.
                logger = new EventLogger(sourceIdentity, _defEventProvider?.GetReaderInstance(), _defEventProvider?.GetWriterInstance());
                _eventLoggers.Add(sourceIdentity.Uid, logger);
            }

            return logger;
        }

        #endregion
    }
}
