/*
 * Builds the role-based access service. Each Create call makes a new RoleBasedAccessService whose
 * role permissions are read from the configuration root through a new
 * AppConfigAccessPermissionsProvider. The persistent storage, the member rule providers and the
 * group action validator are injected once and shared by every service the factory creates.
 */
using DraroVia.Common.Storage;
using Microsoft.Extensions.Configuration;
using RoleBasedAccessControlProvider.Interfaces;

namespace RoleBasedAccessControlProvider.Factory
{
    /// <summary>
    /// Creates the role-based access service with the role permissions of the application configuration.
    /// </summary>
    public class RBACProviderFactory
    {
        private readonly IConfigurationRoot _configuration;
        private readonly IPersistStorage _persistStorage;
        private readonly IEnumerable<IAccountPermissionsRulesProvider> _memberRulesProviders;
        private readonly IGroupActionValidator _groupActionValidator;

        public RBACProviderFactory(IConfigurationRoot configuration, IPersistStorage persistStorage,
            IEnumerable<IAccountPermissionsRulesProvider> memberRulesProviders, IGroupActionValidator groupActionValidator)
        {
            _configuration = configuration;
            _persistStorage = persistStorage;
            _memberRulesProviders = memberRulesProviders;
            _groupActionValidator = groupActionValidator;
        }

        public IRBACProvider Create()
        {
            // The permissions provider is rebuilt on each call, while the other three dependencies
            // are the same instances every time.
            return new RoleBasedAccessService(new AppConfigAccessPermissionsProvider(_configuration), _persistStorage,
                _memberRulesProviders, _groupActionValidator);
        }
    }
}
