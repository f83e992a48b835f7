/*
 * Exposes the users of the AccountsController to the REST layer as flat DtoUserIdentity records.
 * IUserDataProvider is covariant in T. GetUsers copies the id, name, origin, full name and e-mail
 * of each user.
 */
using AccountProvidersManagement;

namespace LanroLia.Platform.Plugin.RENVITECManagement.Security
{
    public interface IUserDataProvider<out T>
    {
        IEnumerable<T> GetUsers();
    }

    public class DtoUserIdentity
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string OriginSystem { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// The users of all account systems, as <see cref="DtoUserIdentity"/>.
    /// </summary>
    public class UserDataProviderAdapter : IUserDataProvider<DtoUserIdentity>
    {
        private readonly AccountsController _accountsController;

        public UserDataProviderAdapter(AccountsController accountsController)
        {
            _accountsController = accountsController;
        }

        public IEnumerable<DtoUserIdentity> GetUsers()
        {
            // The projection is deferred: users are mapped only when the caller enumerates the
            // result, and again on each enumeration.
            return _accountsController.GetUsers().Select(p => new DtoUserIdentity
            {
                Id = p.Id,
                Name = p.Name,
                OriginSystem = p.OriginSystem,
                FullName = p.FullName,
                Email = p.Email
            });
        }
    }
}
