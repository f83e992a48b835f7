/*
 * Builds a named profile from namespace strings; the Register methods return the same instance so
 * calls can be chained, as CreateDefault does. Namespaces are appended without duplicate checks
 * and exposed as the live list.
 */
using System.Collections.Generic;
using System.Linq;

namespace DraroVia.Common.Log.Configuration.Profile
{

    public class LogProfile : ILogProfile
    {
        public const string DefaultLogProfileName = "Default";

        private readonly List<string> _namespaces;

        public LogProfile(string name)
        {
            Name = name;
            _namespaces = new List<string>();
        }

        public string Name { get; }

        public IEnumerable<string> Namespaces => _namespaces;

        public LogProfile RegisterNamespace(string newNamespace)
        {
            _namespaces.Add(newNamespace);
            return this;
        }

        public LogProfile RegisterNamespaces(IEnumerable<string> newNamespaces)
        {
            _namespaces.AddRange(newNamespaces);
            return this;
        }

        public override string ToString()
        {
            // Joins namespaces with ", ", e.g. a Default profile with "A" and "B" prints "Default:
            // A, B".
            return $"{Name}: {string.Join(", ", _namespaces)}";
        }

        public static LogProfile CreateDefault(string defaultNamespace)
        {
            return new LogProfile(DefaultLogProfileName)
                .RegisterNamespace(defaultNamespace);
        }
    }
}
