namespace DraroVia.Common.Command
{
    /// <summary>
    /// Security context a command is executed in.
    /// </summary>
    public interface ISecurityDescriptor
    {
    }
}
