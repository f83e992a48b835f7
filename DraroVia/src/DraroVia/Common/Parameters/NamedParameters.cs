/*
 * A list of NamedParameter objects with conversions to and from DTO parameter lists.
 */
using System.Linq;
using System.Collections.Generic;
using DraroVia.Common.DTO;

namespace DraroVia.Common.Parameters
{


    public class NamedParameters : List<NamedParameter>
    {
        public const string DefaultTemplateForAnonymousParameters = "param";

        public NamedParameters() { }

        public NamedParameters(IEnumerable<NamedParameter> items): base(items) { }

        public static NamedParameters CreateFrom(IEnumerable<DtoNamedParameter> parameters)
        {
            // Each DTO keeps its Name and Value in the same order. A null input makes LINQ's
            // Select throw ArgumentNullException.
            return new NamedParameters(
                parameters.Select(param => new NamedParameter(param.Name, param.Value)));
        }

        public List<DtoNamedParameter> GetDtoParameters()
        {
            return this.Select(param => param.GetDtoObject()).ToList();
        }

        public void AddParameter(string paramName, string paramValue)
        {
            // Plain List.Add, so a duplicate name is kept as a second entry.
            Add(new NamedParameter(paramName, paramValue));
        }

    }

}
