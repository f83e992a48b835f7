/*
 * Runs the built Metrics Store executable through ProgramHost, each in its own folder on free
 * loopback ports with a stub performance store. One shared instance, started by the Running
 * fixture, serves the tests that only send requests; tests that stop the process, change settings
 * or need new certificates start their own Service and dispose of it. Tokens come from an
 * in-process AuthenticationService whose security provider creates the Certificates folder on
 * first use; Service copies that folder into each instance, so the tokens issued here match the
 * keys the service checks against.
 */
using System.Buffers.Text;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using DraroVia.Common.Authentication.Token;
using DraroVia.Common.Configuration;
using DraroVia.Common.Security;
using DraroVia.Core.Services;
using MetricsStore.Security;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests;

/// <summary>Issue 3: the Metrics Store as its built executable (037 Program.Main → PlatformRunner), one shared instance plus own ones.</summary>
public class MetricsStoreServiceTests : IClassFixture<MetricsStoreServiceTests.Running>
{
  /// <summary>
  /// Relative path, resolved against each client's BaseAddress.
  /// </summary>
  private const string LogSettings = "api/v1/serviceHost/logSettings";
  /// <summary>
  /// Filled by the security provider when Issuer is first built, then used as the source that each
  /// Service copies.
  /// </summary>
  private static readonly string Certificates = Path.Combine(AppContext.BaseDirectory, "Certificates");

  /// <summary>Tokens as a client of the service gets them: the platform's AuthenticationService over 013's MSSecurityProvider,
  /// here on the test's Certificates folder (generated on first use and copied into each service).</summary>
  private static readonly Lazy<(AuthenticationService Auth, IPlatformConfiguration Cfg)> Issuer = new(() => {
    // The platform's configuration type is created by name through reflection; the final true lets
    // a non-public constructor be used.
    var cfg = (IPlatformConfiguration)Activator.CreateInstance(typeof(DraroVia.Core.PlatformRunner).Assembly.GetType("DraroVia.Core.PlatformConfiguration"), true);
    // Both generate flags are set, so a first run with an empty folder creates the CA and the
    // HTTPS certificate instead of failing.
    cfg.RegisterService<ISecurityProvider>(new MSSecurityProvider(new CertificatesOptions { GenerateRootCertificate = true, GenerateHttpsCertificate = true }));
    // The configuration is kept as well, so tests can reach the security provider and token
    // manager registered in it.
    return (new AuthenticationService(cfg), cfg);
  });

  private readonly Service _service;

  /// <summary>
  /// xUnit builds the Running fixture once for the class and passes the same instance to every
  /// test.
  /// </summary>
  public MetricsStoreServiceTests(Running service) => _service = service;

  /// <summary>
  /// Reading Issuer.Value builds the issuer, and with it the certificate files, on the first call.
  /// </summary>
  private static string Token() => Issuer.Value.Auth.GetLoginToken("tester");

  [Fact]
  public void Job1_RunsUntilSigintOrSigtermAndExitsWithSuccess()
  {
    using var service = new Service();
    var log = Path.Combine(service.Host.Dir, "Logs", "MiveRel.MetricsStore.log");
    // Signals 2 (SIGINT) and 15 (SIGTERM) are tried in turn on the same instance, which is started
    // again for the second signal.
    foreach (var signal in new[] { 2, 15 }) {
      Assert.True(service.Start() && service.Host.WaitForOutput("'MiveRel.MetricsStore' is running"), service.Host.Output);
      if (signal == 2) { // a log renamed by rotation keeps its lines and the log file is made anew
        // Waits until the start line has been written, so the file being renamed is known to hold
        // lines.
        Assert.True(SpinWait.SpinUntil(() => service.Log.Contains("Starting 'MiveRel"), 10000));
        File.Move(log, log + ".1");
        // The service has to create a new file under the old name by itself once its log has been
        // moved away.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(log), 10000));
        Assert.Contains("Starting 'MiveRel", File.ReadAllText(log + ".1"));
      }
      // Each stop must give exit code 0, whichever signal was sent.
      Assert.Equal(0, service.Host.Stop(signal: signal));
    }
    // Read after the rename, so the stop line has to reach the newly created file.
    Assert.Contains("'MiveRel.MetricsStore' stopped", service.Log);
  }

  [Fact]
  public void Rule_SecondInstanceEndsWithAlreadyRunning()
  {
    // A second process in the shared instance's folder, using its settings merged in, so it
    // clashes with the running instance.
    using var second = new ProgramHost("MiveRel.MetricsStore", "MetricsStore",
      j => j.Merge(JObject.Parse(File.ReadAllText(Path.Combine(_service.Host.Dir, "appsettings.json")))), _service.Host.Dir).Start();
    Assert.True(second.Process.WaitForExit(30000));
    // The call without a timeout also waits for the redirected output to be read to the end, which
    // the timed call does not.
    second.Process.WaitForExit(); // all output read
    Assert.Equal(2, second.Process.ExitCode);
    Assert.Contains("already running", second.Output);
    // The first instance must keep serving after the second one exits.
    Assert.Equal(HttpStatusCode.OK, _service.Client().GetAsync("/").Result.StatusCode);
  }

  [Fact]
  public void Rule_ExitCodes_MissingSettingsFile1_FailingMandatoryComponent3WithErrorLogged()
  {
    // Without the schema file, start-up fails before the ports open, so Start is false and the
    // exit code is 1.
    using var noSchema = new Service();
    File.Delete(Path.Combine(noSchema.Host.Dir, "appsettings.schema.json"));
    Assert.False(noSchema.Start());
    Assert.Equal(1, noSchema.Host.Stop());
    Assert.Contains("Could not find appsettings.schema.json", noSchema.Host.Output);

    // Points the performance store at a loopback port from FreePort with a single connection
    // retry, so initialization fails quickly.
    using var influxDown = new Service(j => j["MetricsStoreInterfaceProvider"]["PerformanceStore"] = JObject.FromObject(new {
      Type = "InfluxDB", InfluxDB = new { Url = $"http://127.0.0.1:{ProgramHost.FreePort()}", Organization = "o", Token = "t", MaxConnectionRetriesOnInit = 1 } }));
    Assert.False(influxDown.Start());
    // A failing mandatory provider gives exit code 3, and the log names the provider type.
    Assert.Equal(3, influxDown.Host.Stop());
    Assert.Contains("Failed to initialize mandatory interface provider", influxDown.Log);
    Assert.Contains("InfluxDB", influxDown.Log);

    // With no certificates copied and HTTPS generation turned off, no certificate can be loaded or
    // made, which also ends in exit code 3.
    using var noCertificate = new Service(j => j["Certificates"]["GenerateHttpsCertificate"] = false, certificates: false);
    Assert.False(noCertificate.Start());
    Assert.Equal(3, noCertificate.Host.Stop());
    Assert.Contains("generation of new Https certificate is disabled", noCertificate.Log);
  }

  [Fact]
  public void Job2_ComponentsGetProgramsSecurityProviderAndPlatformServices()
  {
    // HTTPS and token checks use the PEM files MSSecurityProvider loaded; log settings come from the platform's ILogService.
    Assert.Equal(X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(Certificates, "host.crt"))).Thumbprint, _service.ServedCertificate().Thumbprint);
    // The token is issued in process, so a 200 shows the service checks tokens with the copied key
    // files.
    var response = _service.Client(token: Token()).GetAsync(LogSettings).Result;
    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    // Expects Info; Job5 ends by setting Info again, so this holds in either test order on the
    // shared instance.
    Assert.Equal(NLog.LogLevel.Info.Ordinal, (int)JObject.Parse(response.Content.ReadAsStringAsync().Result)["logLevel"]);
  }

  [Fact]
  public void Job3_GeneratesCaAndHttpsCertificateAndServesIt()
  {
    // No certificates are copied, so this instance has to generate both the CA and the host
    // certificate itself.
    using var service = new Service(certificates: false);
    Assert.True(service.Start(), service.Host.Output);
    var folder = Path.Combine(service.Host.Dir, "Certificates");
    var ca = X509Certificate2.CreateFromPemFile(Path.Combine(folder, "certAuthority.crt"), Path.Combine(folder, "certAuthority.key"));
    var host = X509Certificate2.CreateFromPemFile(Path.Combine(folder, "host.crt"), Path.Combine(folder, "host.key"));
    Assert.Equal(host.Thumbprint, service.ServedCertificate().Thumbprint);
    // Only the generated CA is trusted and revocation is not checked, so the chain builds only if
    // the CA signed the host certificate.
    using var chain = new X509Chain { ChainPolicy = { TrustMode = X509ChainTrustMode.CustomRootTrust, RevocationMode = X509RevocationMode.NoCheck } };
    chain.ChainPolicy.CustomTrustStore.Add(ca);
    Assert.True(chain.Build(host));
    Assert.Equal(1095, (ca.NotAfter - ca.NotBefore).TotalDays); // MSSecurityProvider's CALifetimeInDays
    Assert.Equal(0, service.Host.Stop());
  }

  [Fact]
  public void Job4_RestHostServesRootAndSwaggerOnHttpAndHttps()
  {
    // Both the HTTP and the HTTPS port must answer, with the swagger document listing the log
    // settings route.
    foreach (var https in new[] { false, true }) {
      Assert.Equal(HttpStatusCode.OK, _service.Client(https).GetAsync("/").Result.StatusCode);
      Assert.Contains("/api/v1/serviceHost/logSettings", _service.Client(https).GetStringAsync("/swagger/v1/swagger.json").Result);
    }
  }

  [Fact]
  public void Job5_LogSettingsGetAndPutWithLoginToken()
  {
    var client = _service.Client(token: Token());
    // Local helpers read and change the shared instance's log level through the same authorized
    // client.
    int Level() => (int)JObject.Parse(client.GetStringAsync(LogSettings).Result)["logLevel"];
    HttpStatusCode Put(string body) => client.PutAsync(LogSettings, new StringContent(body, Encoding.UTF8, "application/json")).Result.StatusCode;

    // Level 7 is outside NLog's ordinals, which run from 0 (Trace) to 6 (Off), and truncated JSON
    // is rejected the same way.
    Assert.Equal(HttpStatusCode.BadRequest, Put("{\"logLevel\": 7}"));
    Assert.Equal(HttpStatusCode.BadRequest, Put("{\"logLevel\": "));
    // Each change is logged at Info before it applies: the one made while the level is Warn must not show.
    foreach (var level in new[] { NLog.LogLevel.Warn, NLog.LogLevel.Debug, NLog.LogLevel.Info }) {
      Assert.Equal(HttpStatusCode.OK, Put($"{{\"logLevel\": {level.Ordinal}}}"));
      Assert.Equal(level.Ordinal, Level());
      // Each accepted level is written back to appsettings.json under Log:LogLevel by its name.
      Assert.Equal(level.Name, (string)JObject.Parse(File.ReadAllText(Path.Combine(_service.Host.Dir, "appsettings.json")))["Log"]["LogLevel"]);
    }
    // Trace of the loop: Warn is logged at Info while the level is Info, so it shows; Debug is
    // logged while the level is Warn, so it is dropped; Info is logged while the level is Debug,
    // so it shows. The wait covers log writes that lag behind.
    Assert.True(SpinWait.SpinUntil(() => _service.Log.Contains("Set log level 'Info'"), 10000));
    Assert.Contains("Set log level 'Warn'", _service.Log);
    Assert.DoesNotContain("Set log level 'Debug'", _service.Log);
  }

  [Fact]
  public void Job6_ResetCultureInfoFromLocalhostOnly()
  {
    var reset = "api/v1/serviceHost/resetCultureInfo";
    Assert.Equal(HttpStatusCode.OK, _service.Client().PostAsync(reset, null).Result.StatusCode);
    // 127.0.0.2 → 127.0.0.1 is a caller other than the host itself: refused unless signed in.
    Assert.Equal(HttpStatusCode.Unauthorized, _service.Client(from: "127.0.0.2").PostAsync(reset, null).Result.StatusCode);
    Assert.Equal(HttpStatusCode.OK, _service.Client(from: "127.0.0.2", token: Token()).PostAsync(reset, null).Result.StatusCode);
  }

  [Fact]
  public void Rule_TokenRejected_None_Tampered_OtherKey()
  {
    // Header, payload and signature of a valid token; only the payload is rewritten below.
    var parts = Token().Split('.');
    var payload = JObject.Parse(Encoding.UTF8.GetString(Base64Url.DecodeFromChars(parts[1])));
    payload["sub"] = "admin";
    // The original header and signature are kept around a changed payload, so the signature no
    // longer matches.
    var tampered = $"{parts[0]}.{Base64Url.EncodeToString(Encoding.UTF8.GetBytes(payload.ToString()))}.{parts[2]}";
    var ca = new X509Certificate2(((MSSecurityProvider)Issuer.Value.Cfg.GetServiceInstance<ISecurityProvider>()).ExportCACertificatePfx());
    // A token created by the token manager with the CA certificate instead of the signing key.
    var otherKey = Issuer.Value.Cfg.GetServiceInstance<ITokenManager>().CreateToken(ca, "tester");
    // Null sends no Authorization header at all; all three cases must get 401.
    foreach (var token in new[] { null, tampered, otherKey }) {
      Assert.Equal(HttpStatusCode.Unauthorized, _service.Client(token: token).GetAsync(LogSettings).Result.StatusCode);
    }
  }

  /// <summary>A Metrics Store in its own folder on free loopback ports, with the stub performance store; the fixture one runs for the class.</summary>
  public class Service : IDisposable
  {
    /// <summary>
    /// Both ports are chosen when the object is built, before the settings are written.
    /// </summary>
    public readonly int Http = ProgramHost.FreePort(), Https = ProgramHost.FreePort();
    public readonly ProgramHost Host;

    public Service(Action<JObject> settings = null, bool certificates = true)
    {
      // The test's ports and the stub store are set first and the caller's changes last, so a
      // caller can override them.
      Host = new ProgramHost("MiveRel.MetricsStore", "MetricsStore", j => {
        j["MetricsStoreInterfaceProvider"]["WebHost"] = new JObject { ["HttpPort"] = Http, ["HttpsPort"] = Https };
        j["MetricsStoreInterfaceProvider"]["PerformanceStore"]["Type"] = "Stub";
        settings?.Invoke(j);
      });
      if (certificates) {
        // Makes the issuer build the certificate folder first, so there is something to copy.
        Token();
        Directory.CreateDirectory(Path.Combine(Host.Dir, "Certificates"));
        foreach (var file in Directory.GetFiles(MetricsStoreServiceTests.Certificates)) {
          File.Copy(file, Path.Combine(Host.Dir, "Certificates", Path.GetFileName(file)));
        }
      }
    }

    public string Log
    {
      get {
        // FileShare.ReadWrite lets this read open the log while the running service still holds it
        // open for writing.
        using var reader = new StreamReader(new FileStream(Path.Combine(Host.Dir, "Logs", "MiveRel.MetricsStore.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd();
      }
    }

    /// <summary>
    /// True only when both ports accept connections; if the HTTP port never opens, the HTTPS one is
    /// not waited for.
    /// </summary>
    public bool Start() => Host.Start().WaitForPort(Http) && Host.WaitForPort(Https);

    /// <summary>Client on HTTP or HTTPS, optionally from another loopback address and with a bearer token.</summary>
    public HttpClient Client(bool https = false, string token = null, string from = null)
    {
      // Any server certificate is accepted, since the test CA is not trusted by the machine.
      var handler = new SocketsHttpHandler { SslOptions = { RemoteCertificateValidationCallback = (_, _, _, _) => true } };
      if (from != null) {
        // The socket is bound to the given source address with port 0, so the OS picks the port;
        // the NetworkStream owns the socket and closes it when disposed.
        handler.ConnectCallback = async (context, cancel) => {
          var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
          socket.Bind(new IPEndPoint(IPAddress.Parse(from), 0));
          await socket.ConnectAsync(context.DnsEndPoint, cancel);
          return new NetworkStream(socket, true);
        };
      }
      var client = new HttpClient(handler) { BaseAddress = new Uri(https ? $"https://127.0.0.1:{Https}" : $"http://127.0.0.1:{Http}") };
      // A null token leaves the Authorization header unset.
      client.DefaultRequestHeaders.Authorization = token == null ? null : new AuthenticationHeaderValue("Bearer", token);
      return client;
    }

    public X509Certificate2 ServedCertificate()
    {
      // Opens a raw TLS connection to the HTTPS port only to read the certificate the server
      // presents.
      using var tcp = new TcpClient("127.0.0.1", Https);
      using var ssl = new SslStream(tcp.GetStream(), false, (_, _, _, _) => true);
      ssl.AuthenticateAsClient("127.0.0.1");
      return new X509Certificate2(ssl.RemoteCertificate);
    }

    public void Dispose() => Host.Dispose();
  }

  public sealed class Running : Service
  {
    /// <summary>
    /// The fixture fails at creation, showing the process output, if the shared instance does not
    /// start.
    /// </summary>
    public Running() => Assert.True(Start(), Host.Output);
  }
}
