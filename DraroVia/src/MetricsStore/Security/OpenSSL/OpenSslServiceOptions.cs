/*
 * Supplies the service's default settings: a Certificates/Temp folder under the application base
 * directory, plus the host and CA OpenSSL config templates read as text from resources embedded in
 * this assembly. Temp folders are deleted after use unless DeleteTempFiles is cleared.
 */
using MetricsStore.Utils;
using System.IO;

namespace MetricsStore.Security.OpenSSL
{
    public sealed class OpenSslServiceOptions
    {
        public string WorkingFolder { get; set; }

        public string HostTemplateConfigText { get; set; }

        public string CARootTemplateConfigText { get; set; }

        public bool DeleteTempFiles { get; set; } = true;

        public OpenSslServiceOptions()
        {
            WorkingFolder = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Certificates", "Temp");
            var manager = EmbeddedResourceManager.CreateManager(System.Reflection.Assembly.GetExecutingAssembly(), null);
            HostTemplateConfigText = manager.GetText("host.template.cnf");
            CARootTemplateConfigText = manager.GetText("openssl.template.cnf");
        }
    }
}
