/*
 * Fixed set of origin kinds; with default numbering Linux is 0, Windows 1 and VCenter 2.
 */
namespace AccessControlProvider
{
    public enum OriginType
    {
        Linux,
        Windows,
        VCenter
    }
}
