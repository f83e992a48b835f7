/*
 * Issues refresh tokens and exchanges each one at most once. CreateRefreshToken opens a new
 * family. TryUseRefreshToken finds the presented value in the repository and rejects it if it is
 * unknown, already used or expired. Otherwise it marks the token used, saves it, and adds a
 * successor in the same family that ends when the old token would have ended. Token strings come
 * from ITokenManager and all storage goes through IRefreshTokenRepository. Session removal asks
 * the repository to delete a session's tokens, and the synchronous variant blocks on the
 * asynchronous one.
 */
using DraroVia.Common.Log;
using TokenManagement;

namespace RefreshTokenManagement
{
    /// <summary>
    /// Issues refresh tokens and rotates them; a token used twice is reported as <see cref="RefreshTokenStatus.Used"/>.
    /// </summary>
    public class RefreshTokenManager : IRefreshTokenManager
    {
        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private readonly ITokenManager _tokenManager;
        private readonly IRefreshTokenRepository _repository;
        /// <summary>
        /// Guards the read-check-mark sequence of TryUseRefreshToken. Without it, two concurrent
        /// calls in this instance could both see IsUsed false and both receive a new token. The
        /// lock does not reach other manager instances.
        /// </summary>
        private readonly object _syncObj = new object();

        public RefreshTokenManager(ITokenManager tokenManager, IRefreshTokenRepository repository)
        {
            _tokenManager = tokenManager;
            _repository = repository;
        }

        public RefreshToken CreateRefreshToken(TokenClaims claims)
        {
            // A fresh Guid uid gives each login its own family. The expiry comes from
            // claims.LifeTimeInMinutes.
            return AddToken(claims, new TokenFamily { Uid = Guid.NewGuid().ToString() });
        }

        public UseRefreshTokenResult TryUseRefreshToken(string token)
        {
            lock (_syncObj)
            {
                // FirstOrDefault takes the first match if several stored tokens share a value.
                var refreshToken = _repository.GetRefreshTokens(p => p.Value == token).FirstOrDefault();
                if (refreshToken == null)
                    return new UseRefreshTokenResult { Status = RefreshTokenStatus.NotFound };
                // A used token is rejected even if it has not expired yet.
                if (refreshToken.IsUsed)
                    return new UseRefreshTokenResult { Status = RefreshTokenStatus.Used, UsedRefreshToken = refreshToken };

                // Remaining time, for example an expiry of 12:30 UTC checked at 12:10 UTC gives 20
                // minutes.
                var lifeTime = refreshToken.ExpirationTime - DateTime.UtcNow;
                // The comparison is "<=", so a token checked at the exact expiry moment is already
                // Expired.
                if (lifeTime <= TimeSpan.Zero)
                    return new UseRefreshTokenResult { Status = RefreshTokenStatus.Expired, UsedRefreshToken = refreshToken };

                // The old token is marked and saved before the successor is created. If AddToken
                // throws, the old token stays used and no new one exists.
                refreshToken.IsUsed = true;
                _repository.UpdateRefreshToken(refreshToken);
                // Only the session and the remaining lifetime are passed on. With 20 minutes left,
                // the new token also expires about 20 minutes from now, so rotation never extends
                // the session.
                var claims = new TokenClaims { SessionId = refreshToken.SessionId, LifeTimeInMinutes = lifeTime.TotalMinutes };
                // Reuses the old token's family object, which keeps the chain of rotated tokens
                // together.
                var newToken = AddToken(claims, refreshToken.TokenFamily);
                return new UseRefreshTokenResult { Status = RefreshTokenStatus.Ok, NewRefreshToken = newToken, UsedRefreshToken = refreshToken };
            }
        }

        public void RevokeRefreshTokensForSession(string sessionId)
        {
            // Blocks the calling thread until the asynchronous delete completes.
            RemoveRefreshTokensForSessionAsync(sessionId).GetAwaiter().GetResult();
        }

        public async Task RemoveRefreshTokensForSessionAsync(string sessionId)
        {
            // Removes the session's tokens and logs the count the repository returns.
            var count = await _repository.DeleteRefreshTokensBySessionIdAsync(sessionId);
            _logger.Info($"Refresh tokens of session removed. [SessionId: {sessionId}, Token families: {count}]");
        }

        /// <summary>
        /// Builds and stores a token. The string comes from _tokenManager, and the expiry is UtcNow
        /// plus claims.LifeTimeInMinutes, so the stored expiry and the token's own lifetime claim
        /// come from the same number.
        /// </summary>
        private RefreshToken AddToken(TokenClaims claims, TokenFamily tokenFamily)
        {
            return _repository.AddRefreshToken(new RefreshToken
            {
                Uid = Guid.NewGuid().ToString(),
                Value = _tokenManager.CreateToken(claims),
                SessionId = claims.SessionId,
                ExpirationTime = DateTime.UtcNow.AddMinutes(claims.LifeTimeInMinutes),
                TokenFamily = tokenFamily
            });
        }
    }
}
