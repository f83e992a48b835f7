using System.Security.Claims;

namespace Authentication
{
    /// <summary>
    /// Result of one authentication attempt. The failure constructor leaves UserContext null. The
    /// success constructors set ErrorMessage to an empty string. Claims stays null unless a
    /// constructor with claims is used, and it is the only property that can be replaced after
    /// construction.
    /// </summary>
    public class AuthenticationContext
    {
        /// <summary>
        /// change to true when successfull
        /// </summary>
        public bool Successfully { get; }

        /// <summary>
        /// error message when not successfull
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// the UserContext
        /// </summary>
        public UserContext UserContext { get; }

        /// <summary>
        /// UserClaims
        /// </summary>
        public Claim[] Claims { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="successfully">successfull</param>
        /// <param name="userContext">UserContext</param>
        /// <param name="errorMessage">ErrorMessage</param>
        /// <param name="claims">UserClaims</param>
        public AuthenticationContext(bool successfully, UserContext userContext, string errorMessage, Claim[] claims)
        {
            Successfully = successfully;
            UserContext = userContext;
            ErrorMessage = errorMessage;
            // The caller's array is stored by reference, so later changes to that array show up
            // here.
            Claims = claims;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="successfully">successfull</param>
        /// <param name="userContext">UserContext</param>
        /// <param name="errorMessage">ErrorMessage</param>
        public AuthenticationContext(bool successfully, UserContext userContext, string errorMessage)
            : this(successfully, userContext, errorMessage, null)
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="errorMessage">ErrorMessage</param>
        public AuthenticationContext(string errorMessage)
            : this(false, null, errorMessage)
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="user">UserContext</param>
        public AuthenticationContext(UserContext user)
            : this(true, user, string.Empty)
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="user">UserContext</param>
        /// <param name="claims">UserClaims</param>
        public AuthenticationContext(UserContext user, Claim[] claims)
            : this(true, user, string.Empty, claims)
        {
        }
    }
}
