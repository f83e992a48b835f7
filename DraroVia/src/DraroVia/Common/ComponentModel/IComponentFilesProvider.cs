/*
 * Supplies the files belonging to a component as a sequence of strings.
 */
using System.Collections.Generic;

namespace DraroVia.Common.ComponentModel
{
    public interface IComponentFilesProvider
    {
        IEnumerable<string> GetFiles();
    }
}
