/*
 * Reads Linux accounts from the passwd database through libc and checks credentials through PAM.
 * Passwd reads share one lock, and ReadPasswd turns each C struct passwd into an AccountInfo.
 * Authenticate runs a PAM transaction for the login or login-otp service and answers every prompt
 * with the given secret. If the account check also succeeds, it returns the account read from
 * passwd. Passwords are set by giving chpasswd one name:password line.
 */
using DraroVia.Utils.Linux.Pam.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Authentication;

namespace DraroVia.Utils.Linux.Pam
{
    /// <summary>
    /// Linux accounts: lookup through the passwd database, authentication through PAM (libpam.so.0),
    /// creation and password change through useradd/chpasswd (needs root).
    /// </summary>
    public static class PamUtils
    {
        /// <summary>
        /// PAM service that checks passwords (/etc/pam.d/login)
        /// </summary>
        public const string ServiceName = "login";

        /// <summary>
        /// PAM service that checks one-time passwords (/etc/pam.d/login-otp, e.g. with pam_google_authenticator.so)
        /// </summary>
        public const string OtpServiceName = "login-otp";

        /// <summary>
        /// PAM's values for success and for the two prompt message styles; any other style is
        /// treated as text to report.
        /// </summary>
        private const int PAM_SUCCESS = 0;
        private const int PAM_PROMPT_ECHO_OFF = 1;
        private const int PAM_PROMPT_ECHO_ON = 2;
        /// <summary>
        /// getpwnam and getpwent return pointers into libc's shared static storage, and getpwent
        /// keeps a cursor. Each passwd read therefore runs under this lock and copies the strings
        /// out before releasing it.
        /// </summary>
        private static readonly object _pwdLock = new object();

        public static AccountInfo GetUserInfo(string username)
        {
            if (string.IsNullOrEmpty(username))
                return null;

            lock (_pwdLock)
            {
                return ReadPasswd(Native.getpwnam(username));
            }
        }

        public static IEnumerable<AccountInfo> GetUsersInfo()
        {
            var users = new List<AccountInfo>();
            lock (_pwdLock)
            {
                // setpwent rewinds to the first entry; endpwent in finally closes the database
                // even if a read throws.
                Native.setpwent();
                try
                {
                    IntPtr entry;
                    while ((entry = Native.getpwent()) != IntPtr.Zero)
                        users.Add(ReadPasswd(entry));
                }
                finally
                {
                    Native.endpwent();
                }
            }
            return users;
        }

        public static AccountInfo AuthenticateUser(string username, string password, out string errorMessage)
            => Authenticate(ServiceName, username, password, out errorMessage);

        public static AccountInfo AuthenticateUserWithOTP(string username, string oneTimePassword, out string errorMessage)
            => Authenticate(OtpServiceName, username, oneTimePassword, out errorMessage);

        public static void AddUser(string username, string password)
        {
            // -m also creates the home directory; the password is set afterwards, so a failing
            // SetPassword leaves the account in place.
            ShellHelper.ExecuteCommand("useradd", "-m", username);
            SetPassword(username, password);
        }

        public static void UpdateUserPassword(string username, string oldPassword, string newPassword, bool checkOldPassword)
        {
            // With checkOldPassword false the old password is never read, so null is accepted.
            if (checkOldPassword && AuthenticateUser(username, oldPassword, out string error) == null)
                throw new InvalidCredentialException($"Old password of user '{username}' is wrong: {error}");

            SetPassword(username, newPassword);
        }

        private static void SetPassword(string username, string password)
        {
            // chpasswd reads one "name:password" line per account
            if (username?.Contains(':') == true || $"{username}{password}".Contains('\n'))
                throw new ArgumentException($"User name or password of user '{username}' holds a character chpasswd can't take");

            ShellHelper.CreateCommand("chpasswd").AddInput($"{username}:{password}").Execute();
        }

        private static AccountInfo ReadPasswd(IntPtr entry)
        {
            if (entry == IntPtr.Zero)
                return null;

            // struct passwd { char *pw_name; char *pw_passwd; uid_t pw_uid; gid_t pw_gid; char *pw_gecos; ... }
            // GECOS: "full name,room,work phone,home phone,other"; the e-mail is kept in "other".
            var gecos = (Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(entry, 2 * IntPtr.Size + 8)) ?? string.Empty).Split(',');
            // On 64-bit, pw_uid is at 2 × 8 = 16 and pw_gecos at 16 + 8 = 24, after two 4-byte
            // ids; on 32-bit they are at 8 and 16. A GECOS of "name,,,,mail" splits into five
            // parts, giving FullName "name" and Email "mail".
            return new AccountInfo
            {
                Username = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(entry)),
                UserID = (uint)Marshal.ReadInt32(entry, 2 * IntPtr.Size),
                FullName = gecos[0],
                Email = gecos.Length > 4 ? gecos[4] : string.Empty
            };
        }

        private static AccountInfo Authenticate(string service, string username, string secret, out string errorMessage)
        {
            if (string.IsNullOrEmpty(username))
            {
                errorMessage = "User name is empty";
                return null;
            }

            // Collects informational text from PAM, which is appended to the error message on
            // failure.
            var messages = new List<string>();
            // PAM calls this with a batch of messages. It builds one pam_response per message,
            // giving every prompt, echoed or not, the same secret and every other message a null
            // answer.
            Native.PamConvFunc conv = (int count, IntPtr msg, out IntPtr resp, IntPtr appData) =>
            {
                // struct pam_response { char *resp; int resp_retcode; } freed by PAM with free()
                int size = 2 * IntPtr.Size;
                // On Unix, AllocHGlobal and StringToCoTaskMemUTF8 allocate with malloc, which
                // matches PAM's free().
                resp = Marshal.AllocHGlobal(count * size);
                for (int i = 0; i < count; i++)
                {
                    // msg is read as an array of pointers to struct pam_message { int msg_style;
                    // char *msg; }, whose text pointer lies IntPtr.Size bytes in.
                    IntPtr message = Marshal.ReadIntPtr(msg, i * IntPtr.Size);
                    int style = Marshal.ReadInt32(message);
                    bool prompt = style == PAM_PROMPT_ECHO_OFF || style == PAM_PROMPT_ECHO_ON;
                    if (!prompt)
                        messages.Add(Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(message, IntPtr.Size)));
                    Marshal.WriteIntPtr(resp, i * size, prompt ? Marshal.StringToCoTaskMemUTF8(secret ?? string.Empty) : IntPtr.Zero);
                    Marshal.WriteIntPtr(resp, i * size + IntPtr.Size, IntPtr.Zero);
                }
                return PAM_SUCCESS;
            };

            // PAM gets only a raw function pointer, so GC.KeepAlive in finally keeps the delegate
            // reachable until pam_end.
            var pamConv = new Native.PamConv { Conv = Marshal.GetFunctionPointerForDelegate(conv) };
            int res = Native.pam_start(service, username, ref pamConv, out IntPtr handle);
            if (res != PAM_SUCCESS)
            {
                errorMessage = $"pam_start failed ({res})";
                return null;
            }

            try
            {
                // Account checks such as expiry run only after the secret is accepted; either
                // failure code stays in res.
                res = Native.pam_authenticate(handle, 0);
                if (res == PAM_SUCCESS)
                    res = Native.pam_acct_mgmt(handle, 0);
                // On failure, the message is pam_strerror's text followed by any collected PAM
                // messages, joined with spaces.
                errorMessage = res == PAM_SUCCESS ? null : string.Join(" ", messages.Prepend(Marshal.PtrToStringUTF8(Native.pam_strerror(handle, res))));
            }
            finally
            {
                Native.pam_end(handle, res);
                GC.KeepAlive(conv);
            }

            // A successful login still returns null if the user is missing from passwd.
            return res == PAM_SUCCESS ? GetUserInfo(username) : null;
        }

        private static class Native
        {
            private const string LibPam = "libpam.so.0";
            private const string LibC = "libc.so.6";

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int PamConvFunc(int numMsg, IntPtr msg, out IntPtr resp, IntPtr appDataPtr);

            /// <summary>
            /// Same field order as C's struct pam_conv: the callback pointer, then application
            /// data, left zero here.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct PamConv
            {
                public IntPtr Conv;
                public IntPtr AppDataPtr;
            }

            [DllImport(LibPam)]
            public static extern int pam_start(string service, string user, ref PamConv conv, out IntPtr pamh);

            [DllImport(LibPam)]
            public static extern int pam_authenticate(IntPtr pamh, int flags);

            [DllImport(LibPam)]
            public static extern int pam_acct_mgmt(IntPtr pamh, int flags);

            [DllImport(LibPam)]
            public static extern int pam_end(IntPtr pamh, int status);

            [DllImport(LibPam)]
            public static extern IntPtr pam_strerror(IntPtr pamh, int errnum);

            [DllImport(LibC)]
            public static extern IntPtr getpwnam(string name);

            [DllImport(LibC)]
            public static extern void setpwent();

            [DllImport(LibC)]
            public static extern IntPtr getpwent();

            [DllImport(LibC)]
            public static extern void endpwent();
        }
    }
}
