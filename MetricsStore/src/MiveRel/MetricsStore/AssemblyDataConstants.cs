/*
 * Holds the product name and title, both set to the same text.
 */
namespace MiveRel.MetricsStore
{
    internal class AssemblyDataConstants
    {
        public const string AssemblyDescription = "";
        public const string AssemblyProduct = "Metrics Store";
        public const string AssemblyTitle = "Metrics Store";
    }
}
