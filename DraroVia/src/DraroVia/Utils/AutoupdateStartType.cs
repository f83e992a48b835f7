/*
 * Defines three start modes for automatic updates: immediate, deferred, or disabled.
 */
namespace DraroVia.Utils
{
    public enum AutoupdateStartType
    {
        Immediate,
        Deferred,
        Disabled
    }
}
