/*
 * Defines the refresh-token records and the contracts around them. A token stores its string
 * value, session, UTC expiry and a used flag, and belongs to a TokenFamily together with the
 * tokens that rotation derives from it. IRefreshTokenRepository is the storage the manager reads
 * and writes. IRefreshTokenManager is the issuing and rotation contract. UseRefreshTokenResult
 * reports a rotation's outcome through RefreshTokenStatus and fills its token fields according to
 * that status.
 */
using DraroVia.DTO;

namespace RefreshTokenManagement
{
    /// <summary>
    /// Refresh token issued for a session; rotated tokens of one login share a <see cref="TokenFamily"/>.
    /// </summary>
    public class RefreshToken : DtoBase
    {
        /// <summary>
        /// RefreshTokenManager looks tokens up by exact equality on this string.
        /// </summary>
        public string Value { get; set; } = string.Empty;

        public string SessionId { get; set; } = string.Empty;

        /// <summary>
        /// RefreshTokenManager writes this from DateTime.UtcNow and compares it against
        /// DateTime.UtcNow.
        /// </summary>
        public DateTime ExpirationTime { get; set; }

        /// <summary>
        /// Set once the token has been exchanged. A later exchange of the same value reports Used,
        /// not a new token.
        /// </summary>
        public bool IsUsed { get; set; }

        /// <summary>
        /// A rotated token gets the same family object as the token it replaces. CreateRefreshToken
        /// starts a new family.
        /// </summary>
        public TokenFamily TokenFamily { get; set; }
    }

    public class TokenFamily : DtoBase
    {
        public virtual ICollection<RefreshToken> RefreshTokens { get; set; } = new List<RefreshToken>();
    }

    /// <summary>
    /// NotFound means no stored value matched. Used is checked before Expired, so a token that is
    /// both reports Used.
    /// </summary>
    public enum RefreshTokenStatus
    {
        Ok,
        Used,
        NotFound,
        Expired
    }

    /// <summary>
    /// With NotFound both tokens are null. With Used or Expired only UsedRefreshToken is set. With
    /// Ok both are set.
    /// </summary>
    public class UseRefreshTokenResult
    {
        public RefreshTokenStatus Status { get; set; }

        public RefreshToken NewRefreshToken { get; set; }

        public RefreshToken UsedRefreshToken { get; set; }
    }

    public interface IRefreshTokenRepository
    {
        /// <summary>
        /// The filter is a delegate, not an expression. The manager passes an exact match on Value.
        /// </summary>
        IEnumerable<RefreshToken> GetRefreshTokens(Func<RefreshToken, bool> filter);

        /// <summary>
        /// The manager returns the stored token this method gives back, not the object it built.
        /// </summary>
        RefreshToken AddRefreshToken(RefreshToken refreshToken);

        void UpdateRefreshToken(RefreshToken refreshToken);

        /// <summary>
        /// The returned count is what RefreshTokenManager logs after removal.
        /// </summary>
        Task<int> DeleteRefreshTokensBySessionIdAsync(string sessionId);

        Task<int> CleanDeadRefreshTokens();

        Task<int> CleanDeadTokenFamilies();
    }

    public interface IRefreshTokenManager
    {
        /// <summary>
        /// Starts a new token family for the given claims.
        /// </summary>
        RefreshToken CreateRefreshToken(TokenManagement.TokenClaims claims);

        /// <summary>
        /// Exchanges a token value for a new one. The outcome is in the result's Status.
        /// </summary>
        UseRefreshTokenResult TryUseRefreshToken(string token);

        void RevokeRefreshTokensForSession(string sessionId);

        Task RemoveRefreshTokensForSessionAsync(string sessionId);
    }
}
