/*
 * Task identifier that wraps a string compared case-insensitively, both with other TaskIDs and
 * with plain strings. A null or empty id gets a new GUID string, and hashing uses the same
 * comparison.
 */
using System;
using DraroVia.Common.Tasks;

namespace DraroVia.Core.Tasks
{
    /// <summary>
    /// Unique identifier of a platform task.
    /// </summary>
    public sealed class TaskID : ITaskID
    {
        private readonly string _id;

        public TaskID(string id = null)
        {
            _id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
        }

        public bool Equals(string obj) => string.Equals(_id, obj, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => obj is TaskID other ? Equals(other._id) : obj is string s && Equals(s);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(_id);

        public override string ToString() => _id;
    }
}
