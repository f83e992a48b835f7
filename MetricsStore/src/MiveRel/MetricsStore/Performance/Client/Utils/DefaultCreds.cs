/*
 * Groups fallback username, password and organization values as compile-time constants.
 */
namespace MiveRel.MetricsStore.Performance.Client.Utils
{
    internal static class DefaultCreds
    {
        public const string Username = "exampleco";
        public const string Password = "<password>";
        public const string Organization = "exampleco";
    }
}
