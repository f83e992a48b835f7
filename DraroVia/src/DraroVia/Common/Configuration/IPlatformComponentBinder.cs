/*
 * Fluent binder: Bind returns a binder, so calls can be chained.
 */
namespace DraroVia.Common.Configuration
{
    public interface IPlatformComponentBinder
    {
        IPlatformComponentBinder Bind<T>() where T : class, new();
    }
}
