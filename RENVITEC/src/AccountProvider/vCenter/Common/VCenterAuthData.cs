/*
 * Takes the vCenter session URL and session id out of a login-data dictionary; a missing key
 * leaves the matching property null.
 */
namespace AccountProvider.vCenter.Common
{
    /// <summary>
    /// vCenter SSO session data taken from the login data.
    /// </summary>
    internal class VCenterAuthData
    {
        private const string SessionUrlKey = "vmware-api-gateway-url";
        private const string SessionIdKey = "vmware-api-session-id";

        public VCenterAuthData(IReadOnlyDictionary<string, string> loginData)
        {
            // GetValueOrDefault returns null for an absent key instead of throwing.
            SessionUrl = loginData.GetValueOrDefault(SessionUrlKey);
            SessionId = loginData.GetValueOrDefault(SessionIdKey);
        }

        public string SessionUrl { get; }

        public string SessionId { get; }
    }
}
