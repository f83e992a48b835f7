/*
 * Holds one passwd entry: name, user ID, and the full name and e-mail taken from GECOS.
 */
namespace DraroVia.Utils.Linux.Pam.Interop
{
    /// <summary>
    /// Linux account (passwd entry)
    /// </summary>
    public class AccountInfo
    {
        public string Username { get; set; }

        public uint UserID { get; set; }

        public string FullName { get; set; }

        public string Email { get; set; }
    }
}
