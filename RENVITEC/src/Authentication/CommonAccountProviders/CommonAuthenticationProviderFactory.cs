/*
 * Holds one AccountsController and returns a new CommonAuthenticationAdapter over it on each
 * Create call, so all adapters share that controller. The adapter is internal and leaves only as
 * IAuthenticate.
 */
using AccountProvider;
using AccountProvider.Models;
using AccountProvidersManagement;
using Authentication.CommonAccountProviders;

namespace Authentication.CommonAccountProviders
{
    public class CommonAuthenticationProviderFactory
    {
        private AccountsController _accountProvider;
        public CommonAuthenticationProviderFactory(AccountsController accountProvider)
        {
            _accountProvider = accountProvider;
        }

        public IAuthenticate Create()
        {
            return new CommonAuthenticationAdapter(_accountProvider);
        }
    }
}
