/*
 * Holds the short attribute keys used in X.509 distinguished names, such as CN for common name and
 * O for organization.
 */
namespace MetricsStore.Security
{
    public static class DistinguishedNames
    {
        public const string CommonName = "CN";
        public const string Organization = "O";
        public const string Department = "OU";
        public const string Email = "E";
        public const string Country = "C";
        public const string City = "L";
        public const string StateOrProvince = "S";
    }
}
