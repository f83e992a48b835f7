namespace DraroVia.Common
{
    /// <summary>
    /// Marker of the services the platform publishes through <see cref="Configuration.IPlatformServiceProvider"/>.
    /// </summary>
    public interface IPlatformService
    {
    }
}
