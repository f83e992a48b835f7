/*
 * Declares a plain Exception subclass that only passes its message to the base.
 */
namespace AccountProvider.Exceptions
{
    public class UserNameDuplicateException : Exception
    {
        public UserNameDuplicateException(string message) : base(message)
        {
        }
    }
}
