/*
 * Removes dead sessions through the sessions repository. The count is logged at debug level only
 * when at least one session was removed.
 */
using System.Threading.Tasks;

using NLog;

using SignInManagement.Session;

using DraroVia.Common.Log;

namespace SignInManagement
{
    internal class SessionsCleaner : ICleaner
    {
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private ISessionsRepository _sessionsRepository;

        public SessionsCleaner(ISessionsRepository sessionsRepository)
        {
            _sessionsRepository = sessionsRepository;
        }

        public async Task CleanAsync()
        {
            _logger.Info("Clean sessions.");
            // An exception from the repository skips both later log lines and passes to the
            // caller, such as AuthEntitiesCleaner.
            int removedSessionsCount = await _sessionsRepository.CleanDeadSessionsAsync();
            if (removedSessionsCount > 0)
            {
                _logger.Debug($"Auto cleaner removed '{removedSessionsCount}' out of date sessions");
            }

            _logger.Info($"Clean sessions completed.");
        }
    }
}
