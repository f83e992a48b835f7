using Microsoft.AspNetCore.Identity;
using DraroVia.Common.Authentication.DTO;
using System;

namespace DraroVia.Common.Authentication.Identity
{
    /// <summary>
    /// This class is a repository for user managment and storing users
    /// </summary>
    public interface IPlatformUserStore : IUserStore<DtoUser>, IDisposable, IUserPasswordStore<DtoUser>, IQueryableUserStore<DtoUser>
    {
        /// <summary>
        /// Registers new user allows us to supply custom id
        /// </summary>
        DtoUser RegisterUser(string userName, string password, string id = null);

        /// <summary>
        /// Updates data for a user
        /// </summary>
        DtoUser UpdateUser(string id, string newUserName, string newPassword);
    }
}
