/*
 * Declares the account lockout contract, whose checks and increments return the lockout end time
 * through out parameters, plus fixed authentication message texts.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization.Json;
using NLog;
using DraroVia.Common.Log;

namespace DraroVia.Core.Services
{
    public interface IAccountLockoutService
    {
        TimeSpan LockoutTime { get; }

        bool IsLockedOut(string username, out DateTimeOffset lockoutFinishTime);
        bool IncrementFailedLoginAttempts(string username, out DateTimeOffset lockoutFinishTime, out bool justLocked);
        void ResetFailedLoginAttempts(string username);
        void LockOut(string username, TimeSpan lockoutTime);
    }

    internal static class Messages
    {
        public static class Auth
        {
            /// <summary>
            /// The {0} placeholders need one string.Format argument; AuthFailedAccountLocked has
            /// none and is used as it stands.
            /// </summary>
            public const string AccountLocked = "The limit on the number of login attempts has been reached. Account is locked until '{0}'";
            public const string AccountAlreadyLocked = "Account is locked until '{0}'";
            public const string AuthFailedAccountLocked = "Authentication failed: the limit on the number of login attempts has been reached.";
            public const string FailedToValidateOTP = "Failed to validate OTP for user '{0}'";
        }
    }
}
