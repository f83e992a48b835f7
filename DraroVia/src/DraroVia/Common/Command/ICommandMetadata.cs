/*
 * Identity and caller details attached to a command. It has a read-only string map that changes
 * only through the Try methods, each returning whether it succeeded, and converts to
 * DtoCommandMetadata.
 */
using DraroVia.Common.DTO;
using System.Collections.Generic;

namespace DraroVia.Common.Command
{
    public interface ICommandMetadata
    {
        string Uid { get; }
		CallerId CallerID { get; }
		string CallerName { get; }

		bool ReturnReference { get; }
		IReadOnlyDictionary<string, string> MetadataCollection { get; }

		bool TryAddData(string key, string value);
		bool TryChangeData(string key, string value);
		bool TryGetData(string key, out string value);

		DtoCommandMetadata GetDto();
	}
}
