/*
 * Exposes the manager's events through the service interface; the alias pins EventInfo to the
 * platform's type.
 */
using System.Collections.Generic;
using DraroVia.Common.Services;

namespace DraroVia.Core.EventLog
{
    using EventInfo = DraroVia.Common.EventLog.EventInfo;

    public partial class LogEventsManager : ILogEventsService
    {
        public IEnumerable<EventInfo> GetEvents() => GetAllEvents();
    }
}
