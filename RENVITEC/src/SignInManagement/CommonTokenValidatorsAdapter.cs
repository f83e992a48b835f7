/*
 * Collects the validation parameters of the given token validators into one array. The array is
 * built once in the constructor, in the order the validators were passed.
 */
using LanroLia.Common.SignInManagement;
using System.Linq;

namespace SignInManagement
{
    public class CommonTokenValidatorsAdapter : ITokenValidatorsCollection
    {
        private ITokenValidator[] _validators;

        public Microsoft.IdentityModel.Tokens.TokenValidationParameters[] TokenValidationParameters { get; }

        public CommonTokenValidatorsAdapter(params ITokenValidator[] validators)
        {
            _validators = validators;

            TokenValidationParameters = _validators.Select(p => p.TokenValidationParameters).ToArray();
        }
    }
}
