/*
 * Describes a named profile as a sequence of namespace strings.
 */
using System.Collections.Generic;

namespace DraroVia.Common.Log.Configuration.Profile
{

    public interface ILogProfile
    {
        string Name { get; }

        IEnumerable<string> Namespaces { get; }
    }

}
