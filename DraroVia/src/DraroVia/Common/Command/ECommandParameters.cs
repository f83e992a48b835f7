/*
 * Keys for the enum indexer of ICommandParameters: the payload, its character set and its content
 * type.
 */
namespace DraroVia.Common.Command
{
    public enum ECommandParameters
    {
        Data,
        DataCharSet,
        DataContentType
    }
}
