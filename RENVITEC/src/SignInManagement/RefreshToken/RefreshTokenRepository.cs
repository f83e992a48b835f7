/*
 * Persists refresh tokens and their token families through the AuthStorageEf store, turning each
 * repository operation into a load, save, update or remove call. Reads load the whole token set
 * and filter it in memory. Bulk cleanups instead pass a query to RemoveAsync, which removes
 * whatever that query selects from the stored set. Deleting a single token also drops its family
 * once that family holds no tokens, so both single deletes and CleanDeadTokenFamilies prune empty
 * families.
 */
using System.Linq.Expressions;
using RefreshTokenManagement;
using SignInManagement.AuthStorage;
using SignInManagement.AuthStorage.Entities;

namespace SignInManagement.RefreshToken
{
    public class RefreshTokenRepository : IRefreshTokenRepository
    {
        private AuthStorageEf _authStorage;

        public RefreshTokenRepository(AuthStorageEf authStorage)
        {
            _authStorage = authStorage;
        }

        public IEnumerable<RefreshTokenManagement.RefreshToken> GetRefreshTokens()
        {
            return _authStorage.LoadObjects<RefreshTokenManagement.RefreshToken>();
        }

        public IEnumerable<RefreshTokenManagement.RefreshToken> GetRefreshTokens(Func<RefreshTokenManagement.RefreshToken, bool> filter)
        {
            // The filter is a plain delegate applied with LINQ to Objects, so every stored token
            // is loaded first and then tested one by one.
            return GetRefreshTokens().Where(filter);
        }

        public RefreshTokenManagement.RefreshToken AddRefreshToken(RefreshTokenManagement.RefreshToken refreshToken)
        {
            _authStorage.SaveObject(refreshToken);

            // Returns the same instance it was given, after the save call.
            return refreshToken;
        }

        public void UpdateRefreshToken(RefreshTokenManagement.RefreshToken refreshToken)
        {
            _authStorage.UpdateObject(refreshToken);
        }

        public void DeleteRefreshToken(string uid)
        {
            // The token is loaded before removal because its family uid is still needed after the
            // token is gone.
            var refreshToken = _authStorage.LoadObject<RefreshTokenManagement.RefreshToken>(uid);

            _authStorage.RemoveObject<RefreshTokenManagement.RefreshToken>(uid);

            // Throws when no token was loaded or its family has no uid; by this point the remove
            // call has already run.
            if (refreshToken?.TokenFamily.Uid == null)
            {
                throw new Exception($"Refresh token removing error. Token not found. [Uid: {uid}]");
            }

            TryRemoveUnusedTokenFamily(refreshToken.TokenFamily.Uid);
        }

        public async Task<int> DeleteRefreshTokensBySessionIdAsync(string sessionId)
        {
            // Removes whole families, not just this session's tokens: a family is removed if any
            // one of its tokens carries the session id, even when other tokens in it belong to
            // other sessions.
            return await _authStorage.RemoveAsync<TokenFamily, string>(
                (context, tokensFamilies) => tokensFamilies
                    .Where(tokenFamily => tokenFamily.RefreshTokens.Any(token => token.SessionId == sessionId))
            );
        }

        public Task<int> CleanDeadTokenFamilies()
        {
            return _authStorage.RemoveAsync<TokenFamily, string>(
                (context, tokenFamilies) =>
                    tokenFamilies.Where(tokenFamily => !tokenFamily.RefreshTokens.Any()));
        }

        public Task<int> CleanDeadRefreshTokens()
        {
            // The time is captured once so every row is compared against the same moment; a token
            // expiring exactly at now is kept.
            var now = DateTime.UtcNow;
            return _authStorage.RemoveAsync<RefreshTokenManagement.RefreshToken, string>(
                (context, refreshTokens) => refreshTokens.Where(token => token.ExpirationTime < now));
        }

        public void UpdateTokenFamily(TokenFamily tokenFamily)
        {
            _authStorage.UpdateObject(tokenFamily);
        }

        public void RemoveTokenFamily(string tokenFamilyId)
        {
            _authStorage.RemoveObject<TokenFamily>(tokenFamilyId);
        }

        private void TryRemoveUnusedTokenFamily(string tokenFamilyId)
        {
            var tokenFamily = _authStorage.LoadObject<TokenFamily>(tokenFamilyId);

            // A missing family, a null token collection and an empty one all lead to removal.
            if (tokenFamily?.RefreshTokens?.Any() != true)
            {
                _authStorage.RemoveObject<TokenFamily>(tokenFamilyId);
            }
        }
    }
}
