/*
 * Settable SSO data whose LoginData holds string key/value pairs, filled by the adapter during
 * conversion.
 */
using AccountProvider;
using System.Collections.Generic;

namespace Authentication.CommonAccountProviders
{
    public class SSOData : AccountProvider.ISingleSignOnData
    {
        public IReadOnlyDictionary<string, string> LoginData { get; set; }
    }
}
