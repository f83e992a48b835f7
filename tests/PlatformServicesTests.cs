/*
 * Runs the platform inside the test process and tests its sign-in service and its
 * appliance-management service as the platform hands them out. A collection fixture shared by
 * every test sets environment variables so shell commands reach scripts under stubs/ that append
 * to calls.log. It also creates a Linux user with a password and a TOTP secret, starts the
 * platform with the Metrics Store's configuration on its own thread, and waits for the REST port.
 * Tests check tokens against the REST host's [Authorize] endpoint and read calls.log for the
 * commands the services ran. Writes to /etc happen only inside a private overlay, and Dispose
 * undoes the user, files and environment.
 */
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using DraroVia.Common.Authentication.DTO;
using DraroVia.Common.Authentication;
using DraroVia.Common.Configuration;
using DraroVia.Common.DTO.Appliance;
using DraroVia.Common.DTO;
using DraroVia.Common.InterfaceProvider.Rest.Controllers;
using DraroVia.Common.Log;
using DraroVia.Common.Services;
using DraroVia.Common;
using DraroVia.Core;
using DraroVia.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Tests;

/// <summary>
/// DisableParallelization stops other collections from running alongside, since these tests change
/// the process environment, the system users and /etc.
/// </summary>
[CollectionDefinition(nameof(PlatformServices), DisableParallelization = true)]
public class PlatformServices : ICollectionFixture<PlatformServices.Host>
{
  /// <summary>
  /// The platform run in-process with the Metrics Store's configuration (its REST host on a free port), stand-ins from stubs/
  /// first on PATH, a throw-away Linux user with a one-time-password secret and the PAM service "login-otp".
  /// </summary>
  public sealed class Host : IDisposable
  {
    public readonly int Port = ProgramHost.FreePort();
    public readonly string Stubs = Directory.CreateTempSubdirectory("appliance_").FullName;
    /// <summary>
    /// The user name comes from the process id; for example, pid 123456 gives 123456 % 10000 =
    /// 3456, so plsvc3456.
    /// </summary>
    public readonly string User = $"plsvc{Environment.ProcessId % 10000}", Password = "Pl-Pa55word!", OtpService = "/etc/pam.d/login-otp";
    /// <summary>
    /// Previous environment values, restored by Dispose; a variable that was unset (null) is
    /// removed again.
    /// </summary>
    private readonly Dictionary<string, string> _env = new();
    private readonly Thread _runner;
    /// <summary>
    /// True when this fixture created the PAM file and therefore must delete it.
    /// </summary>
    private readonly bool _otpService;

    public Host()
    {
      // The scripts go first on PATH; the Stub store type is set through an environment variable,
      // which the ASP.NET host's configuration reads.
      foreach (var (name, value) in new Dictionary<string, string> {
        ["PATH"] = $"{ProgramHost.RepoRoot}/stubs/appliance:{ProgramHost.RepoRoot}/stubs/systemctl:{Environment.GetEnvironmentVariable("PATH")}",
        ["APPLIANCE_STUB_DIR"] = Stubs, ["SYSTEMCTL_STUB_STATE"] = $"{Stubs}/systemctl.json", ["SYSTEMCTL_STUB_LOG"] = $"{Stubs}/calls.log",
        ["MetricsStoreInterfaceProvider__PerformanceStore__Type"] = "Stub" // the ASP.NET host's configuration
      }) {
        // The old value is saved before it is overwritten.
        _env[name] = Environment.GetEnvironmentVariable(name);
        Environment.SetEnvironmentVariable(name, value);
      }
      try {
        // A PAM service that asks for a google-authenticator code is written only when no such
        // file exists.
        _otpService = !File.Exists(OtpService);
        if (_otpService) {
          File.WriteAllText(OtpService, "auth required pam_google_authenticator.so\n@include common-account\n");
        }
        // Removes any leftover user of the same name, creates it with a home directory, sets its
        // password and writes a time-based secret into its home without prompts; each step runs
        // only if the previous one succeeded.
        Sh($"userdel -r {User} 2>/dev/null; useradd -m {User} && echo '{User}:{Password}' | chpasswd && runuser -u {User} -- google-authenticator -t -D -f -r 10 -R 30 -w 3 -q");
        // Fetches the Metrics Store's private static DoPlatformConfiguration by reflection for
        // PlatformRunner; the ! operators throw if the type or method is not found.
        var configure = typeof(MiveRel.MetricsStore.InterfaceProvider.Controllers.MetricsController).Assembly.GetType("MiveRel.MetricsStore.Program")!
          .GetMethod("DoPlatformConfiguration", BindingFlags.NonPublic | BindingFlags.Static)!.CreateDelegate<Action<IPlatformConfiguration>>();
        // Run blocks, so it gets its own thread. The arguments put the REST host on Port over
        // plain HTTP and ask for root and HTTPS certificates.
        _runner = new Thread(() => new PlatformRunner().Run("PlatformServicesTests",
          new[] { $"--MetricsStoreInterfaceProvider:WebHost:HttpPort={Port}", "--MetricsStoreInterfaceProvider:WebHost:UseHttps=false",
            "--Certificates:GenerateRootCertificate=true", "--Certificates:GenerateHttpsCertificate=true" }, configure));
        _runner.Start();
        // Polls every 200 ms for up to 90 s, stopping early if the runner thread ends.
        for (var until = DateTime.UtcNow.AddSeconds(90); !Listening() && _runner.IsAlive && DateTime.UtcNow < until;) {
          Thread.Sleep(200);
        }
        Assert.True(Listening(), "the platform's REST host does not listen");
      }
      catch {
        // Undoes what was set up so far, then rethrows.
        Dispose();
        throw;
      }
    }

    public static IPlatform Platform => Singleton<PlatformService>.Instance;
    /// <summary>
    /// Services are resolved from the running platform's singleton.
    /// </summary>
    public static T Get<T>() where T : class, DraroVia.Common.IPlatformService => Platform.Services.GetService<T>();
    /// <summary>
    /// Empty until a script has logged a call.
    /// </summary>
    public string Calls => File.Exists($"{Stubs}/calls.log") ? File.ReadAllText($"{Stubs}/calls.log") : "";
    /// <summary>
    /// Current code computed from the secret on the first line of the user's .google_authenticator
    /// file.
    /// </summary>
    public string Otp => Sh($"oathtool --totp -b $(head -1 ~{User}/.google_authenticator)").Trim();

    private bool Listening()
    {
      try {
        using var client = new System.Net.Sockets.TcpClient();
        // Any accepted TCP connection counts as listening; a refused one returns false.
        client.Connect(IPAddress.Loopback, Port);
        return true;
      }
      catch (System.Net.Sockets.SocketException) {
        return false;
      }
    }

    public static string Sh(string command) => ProgramHost.Sh(command);

    public void Dispose()
    {
      // Stops the platform, then gives the runner thread up to 30 s to end.
      Singleton<PlatformService>.Instance.Stop();
      _runner?.Join(30000);
      Sh($"userdel -r {User} 2>/dev/null");
      if (_otpService) {
        File.Delete(OtpService);
      }
      foreach (var (name, value) in _env) {
        Environment.SetEnvironmentVariable(name, value);
      }
      // Removes the temporary directory together with calls.log and the systemctl state.
      Directory.Delete(Stubs, true);
    }
  }
}

/// <summary>Issue 5: the sign-in engine and the appliance services, as the running platform hands them out.</summary>
[Collection(nameof(PlatformServices))]
public class PlatformServicesTests
{
  private readonly PlatformServices.Host F;
  public PlatformServicesTests(PlatformServices.Host fixture) => F = fixture;
  private static IAuthorizationService Auth => PlatformServices.Host.Get<IAuthorizationService>();
  private static IPlatformApplianceManagementService Appliance => PlatformServices.Host.Get<IPlatformApplianceManagementService>();
  /// <summary>
  /// Numeric uid from id -u, which the lookups report as the Id of a Linux user.
  /// </summary>
  private string Uid => PlatformServices.Host.Sh($"id -u {F.User}").Trim();

  /// <summary>
  /// Null for any failed status, so refused logins can be checked with Assert.Null.
  /// </summary>
  private static string Token(DtoStatus status) => status.IsSuccess ? status.GetResult<DtoAuthResult>().AccessToken : null;

  /// <summary>Status of the Metrics Store's [Authorize] endpoint GET api/v1/serviceHost/logSettings.</summary>
  private async Task<HttpStatusCode> Rest(string token, string host = "127.0.0.1")
  {
    using var http = new HttpClient { BaseAddress = new Uri($"http://{host}:{F.Port}/") };
    using var request = new HttpRequestMessage(HttpMethod.Get, "api/v1/serviceHost/logSettings");
    // A null token sends no Authorization header at all.
    request.Headers.Authorization = token == null ? null : new AuthenticationHeaderValue("Bearer", token);
    return (await http.SendAsync(request)).StatusCode;
  }

  [Fact]
  public async Task RegisteredUserLogsInWithATokenTheRestHostAccepts()
  {
    var user = Auth.RegisterUser("plsvc-reg", "Reg-Pa55!");
    Assert.Equal("plsvc-reg", user.Name);
    var token = Token(Auth.Login("plsvc-reg", "Reg-Pa55!"));
    Assert.Equal(HttpStatusCode.OK, await Rest(token));
    // Without a token the endpoint answers 401.
    Assert.Equal(HttpStatusCode.Unauthorized, await Rest(null));
    // Both the token and the id lead back to the registered user.
    Assert.Equal((user.Id, "plsvc-reg"), (Auth.FindUserByToken(token).Id, Auth.FindUserById(user.Id).Name));
    Assert.Null(Token(Auth.Login("plsvc-reg", "wrong")));
  }

  [Fact]
  public async Task LinuxUserLogsInThroughPamAndIsFoundByTokenNameAndId()
  {
    var token = Token(Auth.Login(F.User, F.Password));
    Assert.Equal(HttpStatusCode.OK, await Rest(token));
    // A Linux user found by token carries its system uid as Id.
    Assert.Equal((F.User, Uid), (Auth.FindUserByToken(token).Name, Auth.FindUserByToken(token).Id));
    Assert.Equal(Uid, Auth.FindUserByName(F.User).Id);
    Assert.Equal(F.User, Auth.FindUserById(Uid).Name);
    Assert.Null(Token(Auth.Login(F.User, "wrong")));
    // Probe reads CurrentUser from a bearer header, as a controller would; a token that was never
    // issued yields null.
    Assert.Equal(F.User, new Probe(token).Me.Name);
    Assert.Null(new Probe("not-issued").Me);
  }

  [Fact]
  public async Task RenewedTokenIsAcceptedAndLogoutRevokesTheSession()
  {
    var token = Token(Auth.Login(F.User, F.Password));
    var renewed = Auth.RenewJwt(token);
    Assert.Equal(HttpStatusCode.OK, await Rest(renewed));
    Assert.Equal(F.User, Auth.FindUserByToken(renewed).Name);
    // Logging out with the renewed token ends the original token's session too: both are refused
    // afterwards, and neither can be renewed.
    Assert.True(Auth.Logout(renewed));
    Assert.Equal(HttpStatusCode.Unauthorized, await Rest(token));
    Assert.Null(Auth.FindUserByToken(renewed));
    Assert.Null(Auth.RenewJwt(token));
    Assert.Null(Auth.RenewJwt("garbage"));
  }

  [Fact]
  public async Task OneTimePasswordCompletesALoginAndAWrongOneIsRefused()
  {
    // Each call logs in afresh with UseMFA to get a new FlowToken, which LoginOTP takes together
    // with the code.
    DtoLoginOTPParams Otp(string code) => new() {
      Username = F.User, OneTimePassword = code,
      FlowToken = Auth.Login(new DtoLoginParams { Username = F.User, Password = F.Password, UseMFA = true }).GetResult<DtoAuthResult>().FlowToken
    };
    Assert.Null(Token(Auth.LoginOTP(Otp("000000"))));
    // F.Otp computes the code that is valid now.
    var token = Token(Auth.LoginOTP(Otp(F.Otp)));
    Assert.Equal(HttpStatusCode.OK, await Rest(token));
    // With MFA, a wrong password already fails at the first step.
    Assert.False(Auth.Login(new DtoLoginParams { Username = F.User, Password = "wrong", UseMFA = true }).IsSuccess);
  }

  [Fact]
  public async Task BannedUserIsSignedOutAndRefused()
  {
    Auth.RegisterUser("plsvc-ban", "Ban-Pa55!");
    var token = Token(Auth.Login("plsvc-ban", "Ban-Pa55!"));
    // A one-minute ban also invalidates the token issued before it.
    Auth.BanUser(new DtoBanUserParams { Username = "plsvc-ban", BanTime = TimeSpan.FromMinutes(1) });
    Assert.Equal(HttpStatusCode.Unauthorized, await Rest(token));
    Assert.Equal(EStatus.LoginTempLockedOut, Auth.Login("plsvc-ban", "Ban-Pa55!").EStatus);
  }

  [Fact]
  public async Task ExpiredTokenIsRefused()
  {
    // Issuer, audience and signing key come from the platform itself, so the two tokens differ
    // only in their lifetime.
    var valid = PlatformServices.Host.Get<IAuthenticationService>().GetTokenValidationParameters();
    // The token is valid from 10 minutes ago until the given number of minutes from now, and is
    // signed with the first auth certificate's RSA key using RSA-SHA512.
    string Jwt(int minutes) => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(valid.ValidIssuer, valid.ValidAudience,
      new[] { new Claim("sub", F.User) }, DateTime.UtcNow.AddMinutes(-10), DateTime.UtcNow.AddMinutes(minutes),
      new SigningCredentials(new RsaSecurityKey(PlatformServices.Host.Platform.GetSecurityProvider().GetAuthCertificates()[0].GetRSAPrivateKey()), SecurityAlgorithms.RsaSha512)));
    Assert.Equal(HttpStatusCode.OK, await Rest(Jwt(5)));
    // This one expired a minute ago.
    Assert.Equal(HttpStatusCode.Unauthorized, await Rest(Jwt(-1)));
  }

  [Fact]
  public async Task CurrentNetworkSettingsHoldTheAddressTheRestHostServes()
  {
    var settings = Appliance.CurrentNetworkSettings;
    Assert.Contains(settings.IpAddress, NetHelper.GetIPAddresses());
    // The REST host also answers on the settings' address; the 401 shows a response came back.
    Assert.Equal(HttpStatusCode.Unauthorized, await Rest(null, settings.IpAddress));
  }

  [Fact]
  public void NetworkSettingsAreWrittenAndAppliedAndInvalidOnesRefused()
  {
    // Saved to show afterwards that the changes made inside WithPrivateEtc never reach the real
    // file.
    var hostname = File.ReadAllText("/etc/hostname");
    WithPrivateEtc(() => {
      // An octet of 300 is invalid, so the change is refused before any hostname command runs.
      Assert.Throws<InvalidOperationException>(() => Appliance.ChangeNetworkSettings(new DtoNetworkSettings("plsvc-host", "10.9.8.300", "255.255.255.0", null, null, false)));
      Assert.DoesNotContain("hostname", F.Calls);
      // Deleting /etc/network inside the overlay leaves no directory for the interfaces file; the
      // DHCP change fails, and still no hostname command is logged.
      Directory.Delete("/etc/network", true); // no ifupdown: the interfaces file cannot be written
      Assert.Throws<DirectoryNotFoundException>(() => Appliance.ChangeNetworkSettings(new DtoNetworkSettings("plsvc-dhcp", null, null, null, null, true)));
      Assert.DoesNotContain("hostname", F.Calls);
      Directory.CreateDirectory("/etc/network");
      Appliance.ChangeNetworkSettings(new DtoNetworkSettings("plsvc-host", "10.9.8.7", "255.255.255.0", "10.9.8.1", "10.9.8.2", false));
      // Static settings are written as an inet static block with netmask, gateway and DNS server.
      Assert.Contains("inet static\naddress 10.9.8.7\nnetmask 255.255.255.0\ngateway 10.9.8.1\ndns-nameservers 10.9.8.2\n", File.ReadAllText("/etc/network/interfaces"));
      Assert.Equal("plsvc-host", File.ReadAllText("/etc/hostname"));
      Assert.Equal("plsvc-host", Appliance.CurrentNetworkSettings.HostName);
      Appliance.ChangeNetworkSettings(new DtoNetworkSettings("plsvc-dhcp", null, null, null, null, true));
      // The DHCP change rewrites the block to end in inet dhcp.
      Assert.EndsWith(" inet dhcp\n", File.ReadAllText("/etc/network/interfaces"));
    });
    Assert.Equal(hostname, File.ReadAllText("/etc/hostname"));
    // The static change ran hostname, flushed the interface's addresses and restarted networking,
    // in that order.
    Assert.Matches("hostname plsvc-host\nip addr flush dev \\w+\nnetworking restart\n", F.Calls);
    // The platform's own unit: the entry assembly's name without dots plus .service, e.g. My.App
    // gives restart MyApp.service.
    var restart = $"restart {Assembly.GetEntryAssembly()!.GetName().Name!.Replace(".", "")}.service";
    // Three parts after Split mean two occurrences, one restart per applied change; the restarts
    // come later, so the check polls.
    Assert.True(WaitFor(() => F.Calls.Split(restart).Length == 3), F.Calls); // once for each applied change
  }

  [Fact]
  public void TimeZonesAreListedAndChanged()
  {
    Assert.Equal("Europe/Berlin", Appliance.GetAvailableTimeZoneIds()["Europe/Berlin"]);
    Assert.True(Appliance.ChangeTimeZoneSettings(new DtoTimeZoneSettings("Asia/Tokyo", EDateTimeSynchronizationMode.Manual, null)));
    Assert.Equal(("Asia/Tokyo", EDateTimeSynchronizationMode.Manual), (Appliance.CurrentTimeZoneSettings.TimeZoneId, Appliance.CurrentTimeZoneSettings.DateTimeSynchronizationMode));
    // An unknown zone makes the shell command fail.
    Assert.Throws<ShellCommandException>(() => Appliance.ChangeTimeZoneSettings(new DtoTimeZoneSettings("Mars/Olympus", EDateTimeSynchronizationMode.Manual, null)));
    WithPrivateEtc(() => {
      // Runs in the overlay so that any configuration this change writes to /etc is discarded.
      Assert.True(Appliance.ChangeTimeZoneSettings(new DtoTimeZoneSettings("Europe/Berlin", EDateTimeSynchronizationMode.NTP, new[] { "ntp1.example", "ntp2.example" })));
      var current = Appliance.CurrentTimeZoneSettings;
      Assert.Equal(("Europe/Berlin", EDateTimeSynchronizationMode.NTP, "ntp1.example ntp2.example"), (current.TimeZoneId, current.DateTimeSynchronizationMode, string.Join(" ", current.NtpServers)));
    });
    // Sets the zone, enables NTP, then restarts timesyncd, in that order.
    Assert.Contains("timedatectl set-timezone Europe/Berlin\ntimedatectl set-ntp true\nrestart systemd-timesyncd\n", F.Calls);
  }

  [Fact]
  public void SshServiceIsEnabledAndDisabled()
  {
    Appliance.SetSshServiceState(true);
    Assert.True(Appliance.GetSshServiceState());
    // Enabling unmasks ssh before enabling and starting it.
    Assert.Contains("unmask ssh\nenable --now ssh\n", F.Calls);
    Appliance.SetSshServiceState(false);
    Assert.False(Appliance.GetSshServiceState());
    Assert.Contains("disable --now ssh\n", F.Calls);
  }

  [Fact]
  public void SystemUserIsAddedAndItsPasswordValidatedAndChanged()
  {
    try {
      Assert.True(Appliance.AddSystemUser("plsvc-add", "Add-Pa55!"));
      // Adding an existing name again reports false.
      Assert.False(Appliance.AddSystemUser("plsvc-add", "Add-Pa55!"));
      Assert.True(Appliance.ValidateUser("plsvc-add", "Add-Pa55!", out _));
      Assert.False(Appliance.ValidateUser("plsvc-add", "wrong", out var error));
      Assert.NotEmpty(error);
      // With verification on, a wrong old password throws.
      Assert.Throws<InvalidCredentialException>(() => Appliance.UpdateUserPassword("plsvc-add", "wrong", "New-Pa55!", true));
      Appliance.UpdateUserPassword("plsvc-add", "Add-Pa55!", "New-Pa55!", true);
      Assert.True(Appliance.ValidateUser("plsvc-add", "New-Pa55!", out _));
      // With verification off, the old password is not checked and the change goes through.
      Appliance.UpdateUserPassword("plsvc-add", "wrong", "Other-Pa55!", false);
      Assert.True(Appliance.ValidateUser("plsvc-add", "Other-Pa55!", out _));
      Assert.False(Appliance.ValidateUser("plsvc-add", "New-Pa55!", out _));
    }
    finally {
      // Removes the user even if an assertion failed.
      PlatformServices.Host.Sh("userdel -r plsvc-add 2>/dev/null");
    }
  }

  [Fact]
  public void FolderIsSharedForAUser()
  {
    Appliance.ShareFolder("plsvc-share", F.Stubs, F.User, "Share-Pa55!");
    // The samba password is set before the share is added; the share gives full access to the one
    // user and no guest access.
    Assert.Contains($"smbpasswd -s -a {F.User}\nnet usershare add plsvc-share {F.Stubs} plsvc-share {F.User}:F guest_ok=n\n", F.Calls);
    // A path that does not exist makes the share command fail.
    Assert.Throws<ShellCommandException>(() => Appliance.ShareFolder("plsvc-gone", "/nonexistent", F.User, "Share-Pa55!"));
  }

  [Fact]
  public void ServiceIsRestartedAfterItsDelay()
  {
    Appliance.RestartService("plsvc-unit", 1);
    // With a delay of 1 the restart is not logged immediately, but it appears within WaitFor's 10
    // s.
    Assert.DoesNotContain("plsvc-unit", F.Calls);
    Assert.True(WaitFor(() => F.Calls.Contains("restart plsvc-unit\n")), F.Calls);
  }

  [Fact]
  public void ServiceHostSettingsHoldTheLogLevelAndVersion()
  {
    var settings = Appliance.GetServiceHostSettings();
    Assert.Equal(PlatformLogManager.GetLogSettings().LogLevel.Ordinal, settings.LogLevel);
    // Version and Build give major.minor and the build number of the entry assembly; for example,
    // 1.2 and 3 make 1.2.3.
    Assert.Equal(Assembly.GetEntryAssembly()!.GetName().Version!.ToString(3), $"{settings.Version}.{settings.Build}");
  }

  private static bool WaitFor(Func<bool> condition)
  {
    // Polls every 100 ms for up to 10 s and returns one last evaluation, so a condition met at the
    // deadline still counts.
    for (var until = DateTime.UtcNow.AddSeconds(10); !condition() && DateTime.UtcNow < until;) {
      Thread.Sleep(100);
    }
    return condition();
  }

  /// <summary>Runs <paramref name="action"/> on a thread of its own in a private mount namespace whose /etc is a throw-away overlay
  /// (with the stand-in for /etc/init.d/networking): what the code writes to /etc is gone afterwards.</summary>
  private static void WithPrivateEtc(Action action)
  {
    // Mount point for the tmpfs that holds the overlay's upper and work directories.
    var dir = Directory.CreateTempSubdirectory("etc_").FullName;
    Exception error = null;
    var thread = new Thread(() => {
      try {
        // unshare changes only the calling thread's mount namespace, so these mounts are visible
        // to this thread and the processes it starts. All three calls must return 0, and the
        // failure message gives errno.
        Assert.True(unshare(0x20000) == 0 && mount(null, "/", null, 0x44000, null) == 0 && mount("tmpfs", dir, "tmpfs", 0, null) == 0, $"errno {Marshal.GetLastPInvokeError()}");
        // Makes /etc/network exist in the overlay even where the real /etc has none.
        Directory.CreateDirectory($"{dir}/up/network"); // as ifupdown has it
        Directory.CreateDirectory($"{dir}/work");
        // The script copied here covers /etc/init.d/networking.
        File.Copy($"{ProgramHost.RepoRoot}/stubs/appliance/networking", Directory.CreateDirectory($"{dir}/up/init.d").FullName + "/networking");
        // Reads fall through to the real /etc, while writes land in the tmpfs.
        Assert.True(mount("overlay", "/etc", "overlay", 0, $"lowerdir=/etc,upperdir={dir}/up,workdir={dir}/work") == 0, $"errno {Marshal.GetLastPInvokeError()}");
        action();
      }
      catch (Exception e) {
        // Captured so it can be rethrown on the calling thread.
        error = e;
      }
    });
    thread.Start();
    thread.Join();
    // The tmpfs was mounted only in the thread's namespace, so on this thread the directory is
    // empty and a plain Delete removes it.
    Directory.Delete(dir);
    if (error != null) {
      // Rethrows with the original stack trace preserved.
      System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(error);
    }
  }

  /// <summary>
  /// SetLastError lets Marshal.GetLastPInvokeError report errno.
  /// </summary>
  [DllImport("libc", SetLastError = true)]
  private static extern int unshare(int flags);

  [DllImport("libc", SetLastError = true)]
  private static extern int mount(string source, string target, string type, ulong flags, string data);

  /// <summary>A REST controller of the platform, for a request with the bearer token.</summary>
  private sealed class Probe : RestController
  {
    public Probe(string token) : base(PlatformServices.Host.Platform, null)
    {
      // A bare HttpContext gives the controller a Request whose Authorization header can be set.
      ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext() };
      Request.Headers.Authorization = "Bearer " + token;
    }

    /// <summary>
    /// CurrentUser is resolved from the bearer header set in the constructor.
    /// </summary>
    public DtoUser Me => CurrentUser;
  }
}
