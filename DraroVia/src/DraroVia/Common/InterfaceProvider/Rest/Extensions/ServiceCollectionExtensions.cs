using Microsoft.Extensions.DependencyInjection;
using DraroVia.Common.Data.Model.Mapper;
using DraroVia.Common.InterfaceProvider.Rest.DataServices;

namespace DraroVia.Common.InterfaceProvider.Rest.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers a data service (one instance per web host) that the <see cref="IDataServiceRepository"/> looks up by <typeparamref name="TI"/>
        /// </summary>
        public static IServiceCollection RegisterDataService<TI, TImpl>(this IServiceCollection services)
            where TI : class, IDataService
            where TImpl : class, TI
        {
            // Singleton: one instance per container shared by all requests, so implementations
            // must tolerate concurrent calls.
            return services.AddSingleton<TI, TImpl>();
        }

        /// <summary>
        /// Registers a platform component adapter used by the controllers and data services
        /// </summary>
        public static IServiceCollection RegisterComponent<T>(this IServiceCollection services) where T : class
        {
            // Components get the same singleton lifetime.
            return services.AddSingleton<T>();
        }

        /// <summary>
        /// Binds the model mappers of the platform library
        /// </summary>
        public static ComponentsModelMapper BindPlatformModelMappers(this ComponentsModelMapper mapper)
        {
            // Returns the mapper so further bindings can be chained.
            return mapper.BindAllModelMappers();
        }
    }
}
