using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CommandExecutor;
using CommandExecutor.Bash;
using CommandExecutor.Http;
using CommandExecutor.Ssh;
using DraroVia.Common.Security;
using LanroLia.Common.Appliance;
using LanroLia.Core.Service.ApplianceSettings;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RemoteNodeClient;
using RemoteNodeClient.Exceptions;
using RENVITEC.InterfaceProvider.Rest.Api.Models.FileServices;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Task;
using SignInManagement;
using SshManagement;
using TokenManagement.CertificateBasedTokenManager;
using Xunit;
using Hardware = HardwareManagement.HardwareManagement;

namespace Tests;

/// <summary>
/// The RENVITEC console's libraries: partner-node client (021) against stubs/partner_node, command executor (006) through bash,
/// Debian's sshd on 127.0.0.1:22 and stubs/command_executor, hardware (019), SSH management (025) with stubs/systemctl first on PATH,
/// hypervisor type (011) through sudo virt-what. Commands faked on PATH are small scripts in a temp folder.
/// </summary>
public sealed class RenvitecLibrariesTests
{
  // ---- partner node (021)

  [Fact]
  public async Task PartnerNode_DirectCalls_CarryTheCertificateToken()
  {
    using var partner = new Partner();
    // The collections map gives canned JSON arrays per path, so the user list returns two items
    // and the pool list one.
    partner.Control("collections", new Dictionary<string, object> { ["/api/v1/users"] = new[] { new { name = "u1" }, new { name = "u2" } }, ["/api/v1/pools"] = new[] { new { id = "p1" } } });
    // The tokens come from a fresh self-signed certificate, and this same generator's token is
    // checked against every logged header at the end.
    var tokens = new CertificateTokenGenerator(AuthCert(), "admin", "10.0.0.5");
    // The direct calls work with a null task tracker; the task-based calls in the next tests need
    // a RemoteTaskTracker.
    var client = new PartnerNodeClient(new RemoteHostClient(tokens, partner.Ip), null);
    await client.PingAsync();
    await client.GetEnvironmentInfoAsync();
    Assert.Equal(2, (await client.GetUsersAsync("n1")).Count());
    Assert.Single(await client.GetStoragePoolsAsync("n1"));
    // GetStorageNodeAsync goes to the managed appliances route with the id and the include flags
    // in the query; it is the fifth logged request, index 4.
    await client.GetStorageNodeAsync("n7");
    Assert.Equal(new[] { "GET /api/v1/ping", "GET /api/v1", "GET /api/v1/users", "GET /api/v1/pools", "GET /api/v1/managedAppliances" }, partner.Routes());
    Assert.Equal("""{"Id":["n7"],"includeNetworkAdapters":["True"],"includeSshInfo":["False"],"includeHardwareInfo":["False"]}""", partner.Requests()[4]["query"].ToString(Formatting.None));
    // No refresh happens in this test, so every request must carry the same bearer value.
    Assert.All(partner.Requests(), r => Assert.Equal("Bearer " + tokens.Token, (string)r["authorization"]));
  }

  [Fact]
  public async Task PartnerNode_TaskCalls_PollTheTaskUntilItEnds()
  {
    // The stub is started with token t, which matches the Tokens("t") used for the client.
    using var partner = new Partner("t");
    var host = new RemoteHostClient(new Tokens("t"), partner.Ip);
    var client = new PartnerNodeClient(host, new RemoteTaskTracker(host));
    // With taskPolls 2, exactly two GETs of the task id follow the POST, and the returned task
    // ends in Success at progress 100.
    partner.Control("config", new { taskPolls = 2 });
    var task = await client.CreatePoolAsync(new CreationPoolsParamsModel());
    Assert.Equal((TaskStatusType.Success, 100), (task.Status, task.Progress));
    // With taskPolls 0 the remaining calls are logged without any task GETs.
    partner.Control("config", new { taskPolls = 0 });
    await client.EditPoolAsync(new EditingPoolParams());
    await client.DeletePoolAsync(new DeletePoolParams());
    await client.PrepareSpdkEnvironmentAsync();
    await client.ReleaseLockAsync("L1");
    Assert.Equal(new[] { "POST /api/v1/pools", $"GET /api/v1/tasks/{task.Id}", $"GET /api/v1/tasks/{task.Id}", "PUT /api/v1/pools", "DELETE /api/v1/pools",
      "POST /api/v1/virtualDisks/swhanvmf/prepareSpdkEnvironment", "DELETE /api/v1/managedAppliances/releaseLock/L1" }, partner.Routes());
    // Index 5 is the prepareSpdkEnvironment POST, which is sent without a body.
    Assert.Equal(JTokenType.Null, partner.Requests()[5]["body"].Type);
  }

  [Fact]
  public void PartnerNode_FileShares()
  {
    using var partner = new Partner();
    partner.Control("collections", new Dictionary<string, object> { ["/api/v1/fileShares"] = new[] { new { id = "s1" } } });
    // Responses overrides the status of one route, so the NFS reservation check gets 204 while the
    // SMB check keeps the stub's default and reports OK.
    partner.Control("responses", new Dictionary<string, object> { ["GET /api/v1/fileShares/reservations/nfs"] = new { status = 204 } });
    var host = new RemoteHostClient(new Tokens("t"), partner.Ip);
    var shares = new PartnerNodeClient(host, new RemoteTaskTracker(host)).FileSharesClient;
    Assert.Single(shares.GetFileShares("n1"));
    shares.CreateFileShareSMB(new FileShareCreateParamsSMB());
    Assert.Equal(HttpStatusCode.OK, shares.HasFileShareReservationsSMB("n1"));
    Assert.Equal(HttpStatusCode.NoContent, shares.HasFileShareReservationsNFS("n1"));
    shares.RemoveFileShare(new FileShareDeleteParams());
    Assert.Equal(new[] { "GET /api/v1/fileShares", "POST /api/v1/fileShares/smb", "GET /api/v1/fileShares/reservations/smb",
      "GET /api/v1/fileShares/reservations/nfs", "DELETE /api/v1/fileShares" }, partner.Routes());
    // Only the create and delete calls send a JSON object body; the GETs send none.
    Assert.Equal(new[] { JTokenType.Null, JTokenType.Object, JTokenType.Null, JTokenType.Null, JTokenType.Object }, partner.Requests().Select(r => r["body"].Type));
  }

  [Fact]
  public async Task PartnerNode_FailedTaskThrows_TaskThatNeverEndsTimesOut()
  {
    using var partner = new Partner();
    var host = new RemoteHostClient(new Tokens("t"), partner.Ip);
    var tracker = new RemoteTaskTracker(host);
    // With error status and code 500, PartnerNodeClient turns the failed task into
    // FailedPartnerCommandException, while the tracker on its own just returns the task with Error
    // status.
    partner.Control("config", new { taskPolls = 1, taskStatus = "error", taskStatusCode = 500 });
    await Assert.ThrowsAsync<FailedPartnerCommandException>(() => new PartnerNodeClient(host, tracker).CreatePoolAsync(new CreationPoolsParamsModel()));
    Assert.Equal(TaskStatusType.Error, (await tracker.ExecutePutTaskAsync("/api/v1/pools", new { })).Status);
    // With taskPolls -1 the task never finishes, so the 2500 passed to ExecutePostTaskAsync is the
    // only way out; the elapsed time must be at least 2.5 seconds and under 10.
    partner.Control("config", new { taskPolls = -1 });
    var watch = Stopwatch.StartNew();
    await Assert.ThrowsAsync<TimeoutException>(() => tracker.ExecutePostTaskAsync("/api/v1/pools", new { }, 2500));
    Assert.InRange(watch.Elapsed.TotalSeconds, 2.5, 10);
  }

  [Fact]
  public async Task PartnerNode_Unauthorized_RefreshesTheTokenOnceAndRetries()
  {
    using var partner = new Partner("fresh");
    // The stub accepts only fresh, so the first ping is sent with stale, refused, refreshed once
    // and resent with fresh.
    var tokens = new Tokens("stale", "fresh");
    var client = new PartnerNodeClient(new RemoteHostClient(tokens, partner.Ip), null);
    await client.PingAsync();
    Assert.Equal(new[] { "Bearer stale", "Bearer fresh" }, partner.Requests().Select(r => (string)r["authorization"]));
    // After the stub switches to token other, a refresh still yields fresh because the list is
    // used up, so the single retry also fails and WrongCredentialsException is thrown.
    partner.Control("config", new { token = "other" });
    await Assert.ThrowsAsync<WrongCredentialsException>(() => client.PingAsync());
    // The count works out as follows: stale is refused and then fresh is accepted, then fresh is
    // refused twice. That gives two refreshes and four logged requests.
    Assert.Equal((2, 4), (tokens.Refreshes, partner.Requests().Count));
  }

  [Fact]
  public void PartnerNode_CertificateToken_PassesTheCertificateBasedSignIn()
  {
    var cert = AuthCert();
    var tokens = new CertificateTokenGenerator(cert, "admin", "10.0.0.5");
    // The token manager gets only this certificate through AuthCertificates, so its validation
    // parameters accept tokens signed by it alone.
    var tokenManager = new CertificateBasedTokenManagerFactory(new AuthCertificates(cert)).Create();
    var parameters = new CertificateBasedTokenValidator(tokenManager).TokenValidationParameters;
    var first = tokens.Token;
    // A refresh must produce a different token string.
    tokens.RefreshToken();
    Assert.NotEqual(first, tokens.Token);
    new JwtSecurityTokenHandler().ValidateToken(tokens.Token, parameters, out _);
    var claims = tokenManager.ReadTokenClaims(tokens.Token);
    Assert.Equal(("admin", "10.0.0.5", "Miverel"), (claims.Username, claims.UserHost, claims.AuthenticationMethod));
    // A token from another freshly created certificate, with its own key, must fail validation.
    Assert.ThrowsAny<SecurityTokenException>(() => new JwtSecurityTokenHandler().ValidateToken(new CertificateTokenGenerator(AuthCert(), "admin", "x").Token, parameters, out _));
  }

  // ---- command executor (006)

  [Fact]
  public async Task CommandExecutor_Bash()
  {
    var bash = new BashCommandExecutorAdapter();
    // The exit code, stdout and stderr come back separately, and the script's exit 3 is passed
    // through.
    var result = bash.Execute(new CommandDescriptor { Command = "echo out; echo err >&2; exit 3" });
    Assert.Equal((3, "out", "err"), (result.ExitCode, result.StdOut.Trim(), result.StdError.Trim()));
    // CommandArguments are passed as separate words, so "a b" stays one argument and printf writes
    // a b|c|; the sync and async paths must agree.
    result = await bash.ExecuteAsync(new CommandDescriptor { Command = "printf", CommandArguments = new[] { "%s|", "a b", "c" } });
    Assert.Equal((0, "a b|c|"), (result.ExitCode, result.StdOut.Trim()));
    Assert.Equal("a b|c|", bash.Execute(new CommandDescriptor { Command = "printf", CommandArguments = new[] { "%s|", "a b", "c" } }).StdOut.Trim());
  }

  [Fact]
  public async Task CommandExecutor_Ssh_WithAndWithoutSudo()
  {
    // The process id makes the throw-away user name differ between runs while keeping it short;
    // for example, process 123456 gives rlssh3456.
    var user = $"rlssh{Environment.ProcessId % 10000}";
    const string password = "Ss-Pa55word!";
    // Removes any leftover user of the same name, then creates the user with a password in the
    // sudo group, prepares sshd's runtime folder and host keys, and allows passwordless sudo for
    // whoami only.
    Sh($"userdel -f -r {user} 2>/dev/null; useradd -m -G sudo {user} && echo '{user}:{password}' | chpasswd && mkdir -p /run/sshd && ssh-keygen -A && echo '{user} ALL=(root) NOPASSWD: /usr/bin/whoami' > /etc/sudoers.d/{user}");
    try {
      // started before sshd listens: the connection is tried again
      var early = new SshCommandExecutor("127.0.0.1", user, password).ExecuteAsync(new CommandDescriptor { Command = "true" });
      // The two-second delay makes sure the early call's first attempt happens before sshd is
      // started.
      await Task.Delay(2000);
      using var sshd = ProgramHost.RunIn("/usr/sbin/sshd", new[] { "-D", "-e", "-p", "22", "-o", "ListenAddress=127.0.0.1" });
      Assert.True(sshd.WaitForPort(22), sshd.Output);
      var ssh = new SshCommandExecutor("127.0.0.1", user, password);
      var result = await ssh.ExecuteAsync(new CommandDescriptor { Command = "id -un; echo err >&2; exit 4" });
      Assert.Equal((4, user, "err"), (result.ExitCode, result.StdOut.Trim(), result.StdError.Trim()));
      result = ssh.Execute(new CommandDescriptor { Command = "id -u", ElevantPriveleges = true, SudoPassword = password });
      // With elevated privileges and the sudo password, id -u reports 0, compared untrimmed, so
      // the elevated path returns the output without a trailing newline.
      Assert.Equal((0, "0"), (result.ExitCode, result.StdOut));
      // The exit code of a command run under sudo is passed through, which is 1 for false.
      Assert.Equal(1, ssh.Execute(new CommandDescriptor { Command = "false", ElevantPriveleges = true, SudoPassword = password }).ExitCode);
      // sudo without a password prompt
      result = ssh.Execute(new CommandDescriptor { Command = "whoami", ElevantPriveleges = true });
      Assert.Equal((0, "root"), (result.ExitCode, result.StdOut));
      // The early call, started before sshd listened, must have succeeded by now.
      Assert.Equal(0, (await early).ExitCode);
    }
    finally {
      // Runs even when an assertion fails, so the user and its sudoers entry are removed in every
      // case.
      Sh($"userdel -f -r {user}; rm -f /etc/sudoers.d/{user}");
    }
  }

  [Fact]
  public void CommandExecutor_Http()
  {
    var port = ProgramHost.FreePort();
    using var agent = ProgramHost.RunIn("python3", new[] { Stub("command_executor/command_executor.py"), "--port", port.ToString() });
    Assert.True(agent.WaitForPort(port), agent.Output);
    var http = new RequestExecutor(new Uri($"http://127.0.0.1:{port}/"), 30000);
    var result = http.Execute(new CommandDescriptor { Command = "echo err >&2; printf '%s|'", CommandArguments = new[] { "a b", "c" } });
    // Output is compared untrimmed: stderr keeps its newline, and printf's output has none.
    Assert.Equal((0, "a b|c|", "err\n"), (result.ExitCode, result.StdOut, result.StdError));
    Assert.Equal(7, http.Execute(new CommandDescriptor { Command = "exit 7" }).ExitCode);
  }

  // ---- hardware (019)

  [Fact]
  public async Task Hardware_ParsesFreeAndCpuinfo()
  {
    // The fake free prints a fixed table, and the fake cat answers only /proc/cpuinfo, handing any
    // other path to the real /bin/cat.
    var fakes = Fakes(new() {
      ["free"] = """printf '               total        used        free      shared  buff/cache   available\nMem:     8326123520  2147483648  4294967296     1048576  1883627520  5905580032\nSwap:             0           0           0\n'""",
      ["cat"] = """[ "$1" = /proc/cpuinfo ] || exec /bin/cat "$@"; printf 'processor\t: 0\ncpu MHz\t\t: 2599.996\n\nprocessor\t: 1\ncpu MHz\t\t: 2599.996\n'""",
    });
    var info = await WithPath(fakes, null, async () => (await Hardware.CreateAsync()).Hardware);
    Assert.Equal((8326123520m, 2147483648m, 4294967296m), (info.Memory.Total, info.Memory.Used, info.Memory.Free));
    // Two processor entries at 2599.996 MHz give CpuMhz 2600, CpuNumber 2, and CurrentSpeed 2 ×
    // 2600 = 5200.
    Assert.Equal((2600m, 2, 5200m), (info.Processor.CpuMhz, info.Processor.CpuNumber, info.Processor.CurrentSpeed));
    // a culture with a decimal comma reads the same speed
    System.Globalization.CultureInfo.CurrentCulture = new("de-DE");
    Assert.Equal(2600m, (await WithPath(fakes, null, async () => (await Hardware.CreateAsync()).Hardware)).Processor.CpuMhz);
  }

  // ---- SSH management (025)

  [Fact]
  public async Task SshManagement_ServiceStateAndAllowUsersDropIn()
  {
    var user = $"rlallow{Environment.ProcessId % 10000}";
    // The drop-in is named after the user, and the finally block deletes it even if an assertion
    // fails.
    var dropIn = $"/etc/ssh/sshd_config.d/sshd_config_for_{user}.conf";
    var state = Directory.CreateTempSubdirectory("systemctl_").FullName;
    // The systemctl stub keeps its state and logs its arguments in files under a new temp folder,
    // which are named through these variables.
    var env = new Dictionary<string, string> { ["SYSTEMCTL_STUB_STATE"] = Path.Combine(state, "state.json"), ["SYSTEMCTL_STUB_LOG"] = Path.Combine(state, "calls.log") };
    var ssh = new SshManagerFactory().Create();
    try {
      // Runs with the stubs folder first on PATH, so the manager's systemctl calls reach the stub.
      await WithPath(Stub("systemctl"), env, async () => {
        await ssh.ChangeSshSettingsAsync(new SshConfig { StateAction = ServiceStateAction.Enable });
        Assert.Equal(ServiceState.Enabled, (await ssh.GetSshSettingsAsync()).State);
        await ssh.ChangeSshSettingsAsync(new SshConfig { AllowNewUsers = new[] { user } });
        Assert.Equal(new[] { user }, await ssh.GetSshAccessAllowedUsersAsync());
        // sshd -T prints the effective configuration with keywords in lower case, so the drop-in's
        // AllowUsers line shows up as allowusers followed by the user.
        Assert.Contains($"allowusers {user}\n", Sh("mkdir -p /run/sshd && /usr/sbin/sshd -T"));
        await ssh.ChangeSshSettingsAsync(new SshConfig { ForbidUsers = new[] { user } });
        // Forbidding the only allowed user deletes the drop-in rather than leaving an empty one.
        Assert.False(File.Exists(dropIn));
        Assert.Empty(await ssh.GetSshAccessAllowedUsersAsync());
        Assert.DoesNotContain("allowusers", Sh("/usr/sbin/sshd -T"));
        await ssh.ChangeSshSettingsAsync(new SshConfig { StateAction = ServiceStateAction.Disable });
        Assert.Equal(ServiceState.Disabled, (await ssh.GetSshSettingsAsync()).State);
        // WithPath needs a result, so the lambda returns a dummy 0.
        return 0;
      });
      // Distinct keeps first-occurrence order, so this checks each systemctl call once, in the
      // order it was first made.
      Assert.Equal(new[] { "enable --now ssh", "is-enabled ssh", "restart ssh", "disable --now ssh" }, File.ReadAllLines(env["SYSTEMCTL_STUB_LOG"]).Distinct());
    }
    finally {
      File.Delete(dropIn);
    }
  }

  // ---- hypervisor (011)

  [Theory]
  [InlineData("vmware\n", HypervisorType.VMware)]
  [InlineData("hyperv\n", HypervisorType.HyperV)]
  [InlineData("kvm\n", HypervisorType.Kvm)]
  [InlineData("xen\nxen-hvm\n", HypervisorType.Unknown)]
  [InlineData("", HypervisorType.Unknown)]
  public async Task Hypervisor_ParsesVirtWhat(string output, HypervisorType expected)
  {
    // sudo resets PATH to its secure_path, so sudo itself is faked too
    var fakes = Fakes(new() { ["sudo"] = "exec \"$@\"", ["virt-what"] = $"printf '{output.Replace("\n", "\\n")}'" });
    // The fake virt-what gets each newline as \n, so printf in the script prints the same lines
    // back. One line naming a known hypervisor maps to it, while two lines or none give Unknown.
    Assert.Equal(expected, await WithPath(fakes, null, () => Task.FromResult(new VirtualMachineSettings().GetHypervisorType())));
  }

  // ---- helpers

  private static string Stub(string path) => Path.Combine(ProgramHost.RepoRoot, "stubs", path);

  private static string Sh(string command) => ProgramHost.Sh(command);

  /// <summary>
  /// Each call creates a new 2048-bit RSA key, so two calls give certificates whose tokens do not
  /// validate against each other; validity spans one day either side of now.
  /// </summary>
  private static X509Certificate2 AuthCert() => new CertificateRequest("CN=auth", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));

  /// <summary>Shell scripts standing in for commands, in a new folder.</summary>
  private static string Fakes(Dictionary<string, string> scripts)
  {
    // Each call gets a new temp folder, so fakes from different tests do not mix.
    var dir = Directory.CreateTempSubdirectory("fakes_").FullName;
    foreach (var (name, body) in scripts) {
      // Each body gets a /bin/sh shebang line, so it runs directly when found on PATH.
      File.WriteAllText(Path.Combine(dir, name), "#!/bin/sh\n" + body + "\n");
      // The mode makes the file executable, which a command found on PATH needs.
      File.SetUnixFileMode(Path.Combine(dir, name), (UnixFileMode)0b111_101_101);
    }
    return dir;
  }

  /// <summary>Runs an in-process call with <paramref name="dir"/> first on PATH (and more environment), restored afterwards.</summary>
  private static async Task<T> WithPath<T>(string dir, Dictionary<string, string> env, Func<Task<T>> call)
  {
    // The caller's dictionary is copied, and PATH is set in the initializer, so it overrides any
    // PATH the caller gave. The value is dir followed by the current PATH.
    env = new Dictionary<string, string>(env ?? new()) { ["PATH"] = dir + ":" + Environment.GetEnvironmentVariable("PATH") };
    // Old values are read before anything is set; a variable that was unset saves as null, and
    // setting null on restore removes it again.
    var saved = env.Keys.ToDictionary(k => k, Environment.GetEnvironmentVariable);
    foreach (var (key, value) in env) {
      Environment.SetEnvironmentVariable(key, value);
    }
    // Environment variables are process-wide, so the change is visible to the whole process until
    // the finally block restores it.
    try {
      return await call();
    }
    finally {
      foreach (var (key, value) in saved) {
        Environment.SetEnvironmentVariable(key, value);
      }
    }
  }

  /// <summary>stubs/partner_node on a free loopback port.</summary>
  private sealed class Partner : IDisposable
  {
    private readonly int _port = ProgramHost.FreePort();
    private readonly ProgramHost _host;
    private readonly HttpClient _http;

    public Partner(string token = null)
    {
      // The --token argument is passed only when a token is given.
      _host = ProgramHost.RunIn("python3", new[] { Stub("partner_node/partner_node.py"), "--port", _port.ToString() }.Concat(token == null ? Array.Empty<string>() : new[] { "--token", token }));
      // If the port never opens, the test fails and shows the stub's output.
      Assert.True(_host.WaitForPort(_port), _host.Output);
      // The stub's control and log endpoints live under /_stub/ on the same HTTPS port.
      _http = ProgramHost.Client($"https://127.0.0.1:{_port}/_stub/");
    }

    public string Ip => $"127.0.0.1:{_port}";

    /// <summary>
    /// Sends the serialized body with a PUT to /_stub/{what}, blocks until the stub answers and
    /// throws on a non-success status.
    /// </summary>
    public void Control(string what, object body) => _http.PutAsync(what, new StringContent(JsonConvert.SerializeObject(body))).Result.EnsureSuccessStatusCode();

    /// <summary>
    /// Each call fetches the stub's whole request log again, so the result holds every request made
    /// so far.
    /// </summary>
    public JArray Requests() => JArray.Parse(_http.GetStringAsync("requests").Result);

    /// <summary>
    /// Turns each logged request into "METHOD path", the form the route assertions compare.
    /// </summary>
    public IEnumerable<string> Routes() => Requests().Select(r => $"{r["method"]} {r["path"]}");

    public void Dispose()
    {
      _http.Dispose();
      _host.Dispose();
    }
  }

  /// <summary>Tokens handed in by the caller: the next one after each refresh.</summary>
  private sealed class Tokens(params string[] tokens) : RemoteNodeClient.ITokenGenerator
  {
    public int Refreshes;
    /// <summary>
    /// Refreshes picks the token, capped at the last one; with stale and fresh, 0 gives stale, 1
    /// gives fresh and 2 or more stay at fresh.
    /// </summary>
    public string Token => tokens[Math.Min(Refreshes, tokens.Length - 1)];
    public string Username => "admin";
    public string Ip => "127.0.0.1";
    public void RefreshToken() => Refreshes++;
  }

  private sealed class AuthCertificates(X509Certificate2 cert) : ISecurityProvider
  {
    /// <summary>
    /// Serves the one given certificate as the auth list, offers no HTTPS certificate, and refuses
    /// AddCertificate.
    /// </summary>
    public X509Certificate2 GetHttpsCertificate(string ip, SSLCertificateParameters parameters = null) => null;
    public X509Certificate2[] GetAuthCertificates() => new[] { cert };
    public bool AddCertificate(byte[] raw) => false;
  }
}
