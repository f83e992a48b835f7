/*
 * Three severity levels, numbered 0 for Information up to 2 for Critical.
 */
namespace MetricsStore.Utils.Configuration
{
    public enum EEmailEventSeverity
    {
        Information,
        
        Warning,
        
        Critical,
    }
}
