/*
 * Windows implementation of the system account provider in which each member throws
 * NotImplementedException, so any call made through this provider fails with that exception. The
 * UserPasswordUpdated event is declared, but nothing in the class ever raises it, so subscribers
 * receive no notifications.
 */
using DraroVia.Common.Authentication.DTO;
using System;
using System.Collections.Generic;

namespace DraroVia.Common.Authentication.AccountProviders
{
    public sealed class WindowsAccountProvider : ISystemAccountProvider
    {
        public event EventHandler<DtoUser> UserPasswordUpdated;

        public DtoUser AuthenticateUser(string username, string password, out string errorMessage)
        {
            throw new NotImplementedException();
        }

        public DtoUser AuthenticateUserWithOTP(string username, string oneTimePassword, out string errorMessage)
        {
            throw new NotImplementedException();
        }

        public DtoUser GetUserInfo(string username)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<DtoUser> GetUsersInfo()
        {
            throw new NotImplementedException();
        }

        public bool TryAddUser(string username, string password, out DtoUser userInfo)
        {
            throw new NotImplementedException();
        }

        public void UpdateUserPassword(string username, string oldPassword, string newPassword, bool checkUserPassword)
        {
            throw new NotImplementedException();
        }
    }
}
