/*
 * Enumerable key/value bag of command arguments that also exposes the payload, call type, task id
 * and type, metadata and security descriptor. Values can be read by string key or by
 * ECommandParameters key, but only the enum key can be set. Both Add overloads return the
 * parameters object, so calls can be chained.
 */
using DraroVia.Common.DTO;
using DraroVia.DTO;
using System.Collections.Generic;

namespace DraroVia.Common.Command
{
    public interface ICommandParameters : IEnumerable<KeyValuePair<string, object>>
    {
        DtoBase Data { get; }
		CommandExecutionType CallType { get; set; }
		string TaskId { get; }
		TaskType TaskType { get;  }
		ICommandMetadata Metadata { get; }
		ISecurityDescriptor SecurityDescriptor { get; }
		object this[string key] { get; }
		object this[ECommandParameters key] { get; set; }
		ICommandParameters Add(string key, object value);
        ICommandParameters Add(object value);

        void Remove(string key);

        int Count { get; }
    }
}
