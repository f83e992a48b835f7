using System.Security.Claims;
using Common.SignInManagement.Dto;
using UserManagement.DTO;

namespace SignInManagement.Session
{
    /// <summary>
    /// Represents user session.
    /// </summary>
    public class UserSession
    {
        /// <summary>
        /// Gets user session identifier.
        /// </summary>
        public readonly string SessionUid;

        /// <summary>
        /// Gets user context.
        /// </summary>
        public readonly UserContext User;

        /// <summary>
        /// Gets session validity start time.
        /// </summary>
        public readonly DateTimeOffset ValidFrom;

        /// <summary>
        /// Gets authentication method used for session creation.
        /// </summary>
        public readonly string AuthenticationMethod;

        /// <summary>
        /// Gets user session claims.
        /// </summary>
        public readonly Claim[] Claims;

        /// <summary>
        /// Initializes new instance of <see cref="UserSession"/>.
        /// </summary>
        /// <param name="sessionUid">Session identifier.</param>
        /// <param name="user">User context.</param>
        /// <param name="authenticationMethod">Authentication method used for session creation</param>
        /// <param name="claims">Session claims.</param>
        public UserSession(string sessionUid, UserContext user, string authenticationMethod, Claim[] claims)
        {
            // Without an explicit identifier, a new GUID string is used, so each such session gets
            // a distinct identifier.
            SessionUid = sessionUid;
            User = user;
            // The start time is always stamped here at construction in UTC and can't be passed in,
            // so every constructor in the chain records when the object was built, not when
            // authentication happened.
            ValidFrom = DateTimeOffset.UtcNow;
            AuthenticationMethod = authenticationMethod;
            // Claims is null, not an empty array, when the constructor without claims is used, so
            // readers must check for null before enumerating.
            Claims = claims;
        }

        /// <summary>
        /// Initializes new instance of <see cref="UserSession"/>.
        /// </summary>
        /// <param name="user">User context.</param>
        /// <param name="authenticationMethod">Authentication method used for session creation</param>
        /// <param name="claims">Session claims.</param>
        public UserSession(UserContext user, string authenticationMethod, Claim[] claims)
            : this(Guid.NewGuid().ToString(), user, authenticationMethod, claims)
        {
        }

        /// <summary>
        /// Initializes new instance of <see cref="UserSession"/>.
        /// </summary>
        /// <param name="user">User context.</param>
        /// <param name="authenticationMethod">Authentication method used for session creation</param>
        public UserSession(UserContext user, string authenticationMethod)
            : this(user, authenticationMethod, null)
        {
        }
    }
}
