/*
 * Lists three kinds of log entry; Info is the zero value and so the default.
 */
namespace DraroVia.Common.DTO
{
    public enum EMessageLogType
    {
        Info,
        Error,
        Warning
    }
}
