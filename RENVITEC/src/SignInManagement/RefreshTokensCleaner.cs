/*
 * Removes dead refresh tokens and then dead token families through the repository. It logs how
 * many of each were removed.
 */
using RefreshTokenManagement;

using DraroVia.Common.Log;

using System.Threading.Tasks;

namespace SignInManagement
{
    public class RefreshTokensCleaner : ICleaner
    {
        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private readonly IRefreshTokenRepository _refreshTokenRepository;

        public RefreshTokensCleaner(IRefreshTokenRepository refreshTokenRepository)
        {
            _refreshTokenRepository = refreshTokenRepository;
        }
        public async Task CleanAsync()
        {
            _logger.Info("Clean refresh tokens.");

            // The two removals run one after another. If the first throws, the second does not run
            // and the completion message is not logged.
            int removedRefreshTokensCount = await _refreshTokenRepository.CleanDeadRefreshTokens();
            int removedTokenFamiliesCount = await _refreshTokenRepository.CleanDeadTokenFamilies();

            _logger.Info($"Cleaning refresh tokens completed. [RemovedRefreshTokensCount: {removedRefreshTokensCount}, RemovedTokenFamiliesCount: {removedTokenFamiliesCount}]");
        }
    }
}
