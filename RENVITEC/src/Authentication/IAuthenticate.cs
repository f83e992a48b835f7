namespace Authentication
{
    /// <summary>
    /// Implementations report the outcome through the returned context's Successfully flag and
    /// ErrorMessage.
    /// </summary>
    public interface IAuthenticate
    {
        /// <summary>
        /// verify the login and return a object of authentication context.
        /// </summary>
        /// <param name="authenticationData">credencial data to user to login</param>
        /// <returns>return the object of authentication context</returns>
        AuthenticationContext Authenticate(IAuthenticationData authenticationData);
    }
}
