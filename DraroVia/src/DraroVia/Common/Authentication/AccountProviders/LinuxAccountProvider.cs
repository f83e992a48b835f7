/*
 * Gives the platform its account operations on Linux by calling PamUtils and mapping each returned
 * AccountInfo to a DtoUser. Lookups and authentication catch any exception, log it and return null
 * or an empty list. User creation and password changes let PamUtils exceptions reach the caller.
 * Both of those re-read the user afterwards to judge the outcome. A successful password change
 * then raises UserPasswordUpdated.
 */
using NLog;
using DraroVia.Common.Authentication.DTO;
using DraroVia.Common.Log;
using DraroVia.Utils.Linux.Pam;
using DraroVia.Utils.Linux.Pam.Interop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraroVia.Common.Authentication.AccountProviders
{
    public class LinuxAccountProvider : ISystemAccountProvider
    {
        private ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public event EventHandler<DtoUser> UserPasswordUpdated;

        public DtoUser GetUserInfo(string username)
        {
            AccountInfo userInfo = PamUtils.GetUserInfo(username);
            return ConvertToDtoUser(userInfo);
        }

        public IEnumerable<DtoUser> GetUsersInfo()
        {
            try
            {
                IEnumerable<AccountInfo> userInfos = PamUtils.GetUsersInfo();
                // If PAM returns null this yields null, not an empty list; Select is deferred, so
                // conversion runs when the caller enumerates.
                return userInfos?.Select(p => ConvertToDtoUser(p));
            }
            catch (Exception ex)
            {
                _logger.Error("PAM error: " + ex.Message);
                _logger.Trace("PAM Stack trace: " + ex.StackTrace);
                // On failure the error is only logged and the caller receives an empty list.
                return new List<DtoUser>();
            }
        }

        public DtoUser AuthenticateUser(string username, string password, out string errorMessage)
        {
            _logger.Info($"Start authenticate user [Name:'{username}']");
            try
            {
                // PamUtils sets errorMessage on the normal path; the catch below sets it
                // otherwise, so the out value is assigned on every path.
                AccountInfo userInfo = PamUtils.AuthenticateUser(username, password, out errorMessage);
                if (userInfo == null)
                {
                    _logger.Error($"Failed to authenticate user [Name:'{username}']. Error ('{errorMessage}')");
                    return null;
                }

                _logger.Info($"User authenticated successfully [Name:'{username}']");
                return ConvertToDtoUser(userInfo);
            }
            catch (Exception ex)
            {
                _logger.Error("PAM error: " + ex.Message);
                _logger.Trace("PAM Stack trace: " + ex.StackTrace);
                // Required because an out parameter must be assigned before returning, including
                // on exceptions.
                errorMessage = ex.Message;
                return null;
            }
        }

        public DtoUser AuthenticateUserWithOTP(string username, string oneTimePassword, out string errorMessage)
        {
            _logger.Info($"Start authenticate user by OTP [Name:'{username}']");
            try
            {
                AccountInfo userInfo = PamUtils.AuthenticateUserWithOTP(username, oneTimePassword, out errorMessage);
                if (userInfo == null)
                {
                    _logger.Error($"Failed to authenticate user by OTP [Name:'{username}']. Error ('{errorMessage}')");
                    return null;
                }

                _logger.Info($"User authenticated successfully by OTP [Name:'{username}']");
                return ConvertToDtoUser(userInfo);
            }
            catch (Exception ex)
            {
                _logger.Error("PAM error: " + ex.Message);
                _logger.Trace("PAM Stack trace: " + ex.StackTrace);
                errorMessage = ex.Message;
                return null;
            }
        }

        public bool TryAddUser(string username, string password, out DtoUser userInfo)
        {
            _logger.Info($"Begin user creation [Name:'{username}']");
            // Checks for an existing account first; if one exists, the method returns false with
            // userInfo holding that existing user.
            userInfo = GetUserInfo(username);
            if (userInfo != null)
            {
                _logger.Info($"User already exists [Name:'{userInfo.Name}', Id:'{userInfo.Id}']");
                return false;
            }

            // The result of AddUser is not inspected; success is decided by whether a second
            // lookup now finds the user, and exceptions propagate.
            PamUtils.AddUser(username, password);
            userInfo = GetUserInfo(username);
            if (userInfo == null)
            {
                _logger.Warn($"Failed to create user [Name:'{username}']");
                return false;
            }

            _logger.Info($"User creation success [Username:'{userInfo.Name}', Id:'{userInfo.Id}']");
            return true;
        }

        public void UpdateUserPassword(string username, string oldPassword, string newPassword, bool checkOldPassword)
        {
            _logger.Info($"UpdateUserPassword started [Name:'{username}']");
            // No try block, so PAM failures such as a wrong old password surface as exceptions to
            // the caller.
            PamUtils.UpdateUserPassword(username, oldPassword, newPassword, checkOldPassword);
            DtoUser userInfo = GetUserInfo(username);
            if (userInfo == null)
            {
                string errorMessage = $"Failed to get user by the username '{username}'.";
                _logger.Error(errorMessage);
                throw new InvalidOperationException(errorMessage);
            }

            // Raised only after the user is re-read successfully; handlers run synchronously
            // before the completion log line.
            UserPasswordUpdated?.Invoke(this, userInfo);
            _logger.Info($"UpdateUserPassword completed successfully [Name:'{username}']");
        }

        private DtoUser ConvertToDtoUser(AccountInfo userInfo)
        {
            if (userInfo == null)
            {
                return null;
            }

            // Only name and numeric id are carried over, e.g. UserID 1000 becomes Id "1000".
            return new DtoUser
            {
                Name = userInfo.Username,
                Id = userInfo.UserID.ToString(),
            };
        }
    }
}
