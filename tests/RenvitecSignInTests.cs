/*
 * A shared fixture starts the console with a temporary Linux user, an auth certificate in its
 * store and an SSO stub. The tests call the console's account REST API over HTTPS (login, renew,
 * whoami, logout) and replay the returned tokens to check role claims, expiry, rotation and
 * revocation. Some tests reach past the API into the console's SQLite Auth.db to age refresh
 * tokens or count rows, and one builds a sign-in manager on that database directly. xUnit creates
 * the fixture once for the test class and disposes it afterwards, so all tests share one running
 * console and one database.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using LanroLia.Platform.Plugin.RENVITECManagement;
using Microsoft.Data.Sqlite;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SignInManagement;
using Xunit;
using static System.Net.HttpStatusCode;
using Reply = System.Threading.Tasks.Task<(System.Net.HttpStatusCode Code, Newtonsoft.Json.Linq.JObject Body)>;

namespace Tests;

/// <summary>
/// The RENVITEC console with a throw-away Linux user known to RBAC, an auth certificate in its store (HOME is its folder),
/// the vCenter SSO stand-in, and a cleaning interval of one minute.
/// </summary>
public sealed class RenvitecSignInConsole : IDisposable
{
  /// <summary>
  /// The process id makes the Linux user name differ between runs, and the password is set on the
  /// user with chpasswd.
  /// </summary>
  public readonly string User = $"rvsign{Environment.ProcessId % 10000}", Password = "Rv-Pa55word!";
  public readonly int Port = ProgramHost.FreePort(), VcPort = ProgramHost.FreePort();
  /// <summary>
  /// The key signs the test JWTs, while only its certificate goes into the console's store.
  /// </summary>
  public readonly RSA Key = RSA.Create(2048);
  public readonly X509Certificate2 Cert;
  public readonly ProgramHost Console, VCenter;
  private readonly HttpClient _http;

  public RenvitecSignInConsole()
  {
    // Creates the user without a home folder, after removing any leftover user of the same name.
    Sh($"userdel {User} 2>/dev/null; useradd -M {User} && echo '{User}:{Password}' | chpasswd");
    // The cleaning interval is one minute so the cleaner test ends in time, the SSO endpoint
    // points at the stub, and the user is added to RBAC as ConsoleUser with origin linux.
    Console = new ProgramHost("MiveRel.RENVITEC", "RENVITEC", s => {
      s["WebHost"]["HttpsPort"] = Port;
      s["Auth"]["CleaningUnusedSessionsIntervalInMinutes"] = 1;
      s["Integration"]["VCenter"]["PluginEndpoint"] = $"http://127.0.0.1:{VcPort}";
      ((JArray)s["UsersPermission"]["Users"]).Add(JObject.FromObject(new { Name = User, Origin = "linux", Roles = new[] { "ConsoleUser" } }));
    });
    // HOME points to the program folder, so the store written below is the one the console opens.
    Console.Env["HOME"] = Console.Dir;
    // the auth-certificate store is .NET's CurrentUser/My store: {HOME}/.dotnet/corefx/cryptography/x509stores/my/*.pfx
    Cert = new CertificateRequest("CN=management server", Key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
      .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30));
    var store = Directory.CreateDirectory(Path.Combine(Console.Dir, ".dotnet/corefx/cryptography/x509stores/my")).FullName;
    // The certificate is reloaded from RawData, which holds only the public certificate, so the
    // exported PKCS#12 carries no private key; the key stays in Key.
    File.WriteAllBytes(Path.Combine(store, Cert.Thumbprint + ".pfx"), X509CertificateLoader.LoadCertificate(Cert.RawData).Export(X509ContentType.Pkcs12));
    VCenter = ProgramHost.RunIn("python3", new[] { Path.Combine(ProgramHost.RepoRoot, "stubs/vcenter/vcenter_sso.py"), "--port", VcPort.ToString() });
    _http = ProgramHost.Client($"https://127.0.0.1:{Port}/api/v1/account/");
    // The first Restart is the initial start, because Process is still null.
    Restart();
    Assert.True(VCenter.WaitForPort(VcPort), VCenter.Output);
  }

  public void Restart()
  {
    // A running console must stop with exit code 0 before the next start; when none has started
    // yet, the check passes without stopping anything.
    Assert.Equal(0, Console.Process == null ? 0 : Console.Stop());
    Assert.True(Console.Start().WaitForPort(Port), Console.Output);
  }

  public async Reply Call(string path, object body = null, JToken bearer = null)
  {
    // Sends a GET when there is no body and a POST with a JSON body otherwise; the path is
    // relative to the account API base.
    using var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, path);
    request.Content = body == null ? null : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
    request.Headers.Authorization = bearer == null ? null : new("Bearer", (string)bearer);
    using var response = await _http.SendAsync(request);
    var text = await response.Content.ReadAsStringAsync();
    // The body is parsed only when it starts with {, so a reply that is not JSON gives null
    // instead of a parse error.
    return (response.StatusCode, text.StartsWith("{") ? JObject.Parse(text) : null);
  }

  public Reply Login(object body) => Call("login", body);
  /// <summary>
  /// By default this signs in the fixture's user with origin linux; a null password means the
  /// fixture's own password.
  /// </summary>
  public Reply Login(string origin = "linux", string password = null, bool autologin = false) =>
    Login(new { username = User, password = password ?? Password, originSystem = origin, autologin });
  public Reply Renew(JToken refreshToken) => Call("renew", new { refreshToken });
  public Reply WhoAmI(JToken accessToken) => Call("whoami", null, accessToken);

  /// <summary>A token as an outside management server issues it, signed with <paramref name="key"/>.</summary>
  public string Jwt(RSA key, string amr = null, int minutes = 5) => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken("issuer", "audience",
    new[] { new Claim("sub", User), new Claim("host", "mgmt.example"), new Claim("role", "ConsoleUser"), new Claim("amr", amr ?? "") }.Where(c => c.Value != ""),
    DateTime.UtcNow.AddMinutes(-20), DateTime.UtcNow.AddMinutes(minutes), new SigningCredentials(new RsaSecurityKey(key), SecurityAlgorithms.RsaSha256)));

  public long Sql(string sql)
  {
    // Pooling is off, so disposing the connection releases the database file.
    using var connection = new SqliteConnection($"Data Source={Console.Dir}/Auth.db;Pooling=False");
    connection.Open();
    using var command = connection.CreateCommand();
    command.CommandText = sql;
    // A null scalar becomes 0, so count queries and updates both return a number.
    return Convert.ToInt64(command.ExecuteScalar() ?? 0L);
  }

  /// <summary>
  /// Moves the expiry of the session's refresh tokens to a time long past, so renew fails and the
  /// cleaner sees them as expired.
  /// </summary>
  public void ExpireRefreshTokens(JToken session) => Sql($"UPDATE RefreshTokens SET ExpirationTime = '2000-01-01 00:00:00' WHERE SessionId = '{session}'");

  private static void Sh(string command) => ProgramHost.Sh(command);

  public void Dispose()
  {
    // Stops both processes before removing the user and deleting the console folder.
    Console.Stop();
    VCenter.Stop();
    Sh($"userdel {User}");
    Directory.Delete(Console.Dir, true);
  }
}

/// <summary>Issue 7: sign-in, tokens and sessions through the running console's REST provider.</summary>
public class RenvitecSignInTests(RenvitecSignInConsole F) : IClassFixture<RenvitecSignInConsole>
{
  /// <summary>
  /// Reads a JWT without validating it, which is enough to inspect claims and expiry.
  /// </summary>
  private static JwtSecurityToken Read(JToken token) => new JwtSecurityTokenHandler().ReadJwtToken((string)token);

  /// <summary>
  /// Returns the name, origin system and role from a whoami reply as one tuple for comparison.
  /// </summary>
  private static (string, string, string) Who(JObject me) => ((string)me["name"], (string)me["originSystem"], (string)me["role"]);

  /// <summary>
  /// Builds an SSO login body; the session id selects one of the sessions registered in the stub.
  /// </summary>
  private static object Sso(string session) => new {
    originSystem = "vCenter", ssoData = new Dictionary<string, string> { ["vmware-api-gateway-url"] = "https://vc.example", ["vmware-api-session-id"] = session }
  };

  [Fact]
  public async Task LinuxAccountSignsInThroughPam()
  {
    var (code, tokens) = await F.Login();
    Assert.Equal(OK, code);
    Assert.Equal("ConsoleUser", Read(tokens["accessToken"]).Claims.First(c => c.Type == "role").Value);
    // A normal login's refresh token expires within three hours, while autologin gives one valid
    // for more than 29 days.
    Assert.True(Read(tokens["refreshToken"]).ValidTo < DateTime.UtcNow.AddHours(3));
    Assert.Equal((F.User, "linux", "ConsoleUser"), Who((await F.WhoAmI(tokens["accessToken"])).Body));
    Assert.True(Read((await F.Login(autologin: true)).Body["refreshToken"]).ValidTo > DateTime.UtcNow.AddDays(29));

    var (refused, error) = await F.Login(password: "wrong");
    // A wrong password is refused with 401 and the error text "Authentication failure".
    Assert.Equal((Unauthorized, "Authentication failure"), (refused, (string)error["error"]));
  }

  [Fact]
  public async Task VCenterSsoSignsInThroughThePluginEndpoint()
  {
    using var stub = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{F.VcPort}") };
    // Registers s-ok and s-expired for the domain user with status Ok and Expired; s-nouser is
    // registered below with no user.
    foreach (var (id, status) in new[] { ("s-ok", "Ok"), ("s-expired", "Expired") }) {
      (await stub.PostAsync("/_stub/sessions", new StringContent(JsonConvert.SerializeObject(new { id, user = @"VSPHERE.LOCAL\operator", status })))).EnsureSuccessStatusCode();
    }
    (await stub.PostAsync("/_stub/sessions", new StringContent("""{"id": "s-nouser", "user": null}"""))).EnsureSuccessStatusCode();
    var (code, tokens) = await F.Login(Sso("s-ok"));
    Assert.Equal(OK, code);
    Assert.Equal(("operator@VSPHERE.LOCAL", "vCenter", "ConsoleUser"), Who((await F.WhoAmI(tokens["accessToken"])).Body));

    // An expired session, an unregistered id and a session without a user are all refused with the
    // same message.
    foreach (var session in new[] { "s-expired", "unknown", "s-nouser" }) {
      var (refused, error) = await F.Login(Sso(session));
      Assert.Equal((Unauthorized, "SSO validation failed."), (refused, (string)error["error"]));
    }
  }

  [Fact]
  public async Task CertificateSignedTokensSignInAndAreAcceptedDirectly()
  {
    // A login with a token signed by the stored certificate's key returns the console's own tokens
    // for the linux user.
    var (code, tokens) = await F.Login(new { token = F.Jwt(F.Key) });
    Assert.Equal(OK, code);
    Assert.Equal((F.User, "linux", "ConsoleUser"), Who((await F.WhoAmI(tokens["accessToken"])).Body));
    (code, var me) = await F.WhoAmI(F.Jwt(F.Key, "Miverel"));
    // Sent straight to whoami, a token with amr Miverel is accepted without a login and reported
    // as host/user with origin OutsideSystem.
    Assert.Equal((OK, ("mgmt.example/" + F.User, "OutsideSystem", "ConsoleUser")), (code, Who(me)));

    using var other = RSA.Create(2048);
    // Tokens signed by any other key are refused both at login and at whoami.
    Assert.Equal(Unauthorized, (await F.Login(new { token = F.Jwt(other) })).Code);
    Assert.Equal(Unauthorized, (await F.WhoAmI(F.Jwt(other, "Miverel"))).Code);
  }

  [Fact]
  public async Task RenewGivesNewTokensOnceAndReuseRevokesTheSession()
  {
    var tokens = (await F.Login()).Body;
    var (code, renewed) = await F.Renew(tokens["refreshToken"]);
    Assert.Equal(OK, code);
    // Renewal rotates the refresh token, and the new access token works.
    Assert.NotEqual((string)tokens["refreshToken"], (string)renewed["refreshToken"]);
    Assert.Equal(OK, (await F.WhoAmI(renewed["accessToken"])).Code);

    // Reusing the spent refresh token is refused and revokes the whole session, so the renewed
    // access and refresh tokens stop working too.
    Assert.Equal(Unauthorized, (await F.Renew(tokens["refreshToken"])).Code);
    Assert.Equal(Unauthorized, (await F.WhoAmI(renewed["accessToken"])).Code);
    Assert.Equal(Unauthorized, (await F.Renew(renewed["refreshToken"])).Code);
  }

  [Fact]
  public async Task LogoutEndsTheSession()
  {
    var tokens = (await F.Login()).Body;
    // Logout takes the access token as bearer and an empty JSON body.
    Assert.Equal(OK, (await F.Call("logout", new { }, tokens["accessToken"])).Code);
    Assert.Equal(Unauthorized, (await F.WhoAmI(tokens["accessToken"])).Code);
    Assert.Equal(Unauthorized, (await F.Renew(tokens["refreshToken"])).Code);
  }

  [Fact]
  public async Task SessionsSurviveRestartAndAreEndedByClaimAndCleaned()
  {
    var linux = (await F.Login()).Body;
    var byCertificate = (await F.Login(new { token = F.Jwt(F.Key) })).Body;
    // Sessions survive the restart, so the linux refresh token still renews afterwards.
    F.Restart();
    var (code, renewed) = await F.Renew(linux["refreshToken"]);
    Assert.Equal(OK, code);
    Assert.Equal(F.User, (string)(await F.WhoAmI(renewed["accessToken"])).Body["name"]);

    // RemoveSessionsByClaim through the sign-in manager Program builds, on the console's Auth.db (claims kept over the restart)
    new SignInManagerFactory(null, null, new HostDataProvider(), $"Data Source={F.Console.Dir}/Auth.db", null).Create()
      .RemoveSessionsByClaim(TokenAuthentication.ClaimTypes.CertificateThumbprint, F.Cert.Thumbprint);
    // Removing sessions by certificate thumbprint ends the certificate-based session, while the
    // renewed linux session keeps working.
    Assert.Equal(Unauthorized, (await F.Renew(byCertificate["refreshToken"])).Code);
    Assert.Equal(OK, (await F.WhoAmI(renewed["accessToken"])).Code);

    // the console's AuthEntitiesCleaner (every minute) removes the session and its refresh tokens once they expired
    var session = linux["sessionUid"];
    F.ExpireRefreshTokens(session);
    // Polls once a second for up to 90 seconds, longer than the one-minute cleaning interval,
    // until neither the session row nor its refresh tokens remain.
    var until = DateTime.UtcNow.AddSeconds(90);
    while (F.Sql($"SELECT (SELECT COUNT(*) FROM Sessions WHERE Uid = '{session}') + (SELECT COUNT(*) FROM RefreshTokens WHERE SessionId = '{session}')") > 0) {
      Assert.True(DateTime.UtcNow < until, "expired session not cleaned");
      await Task.Delay(1000);
    }
    // Once the session is cleaned, its access token is refused.
    Assert.Equal(Unauthorized, (await F.WhoAmI(renewed["accessToken"])).Code);
  }

  [Fact]
  public async Task RulesRefuseWrongOriginExpiryAndTamperedTokens()
  {
    // A password login for the linux user is refused under the vCenter origin and under an unknown
    // origin.
    Assert.Equal(Unauthorized, (await F.Login("vCenter")).Code);
    Assert.Equal(Unauthorized, (await F.Login("nosuch")).Code);

    // Passing -10 minutes makes tokens that expired ten minutes ago, and they are refused both at
    // login and at whoami.
    Assert.Equal(Unauthorized, (await F.Login(new { token = F.Jwt(F.Key, null, -10) })).Code);
    Assert.Equal(Unauthorized, (await F.WhoAmI(F.Jwt(F.Key, "Miverel", -10))).Code);
    var tokens = (await F.Login()).Body;
    F.ExpireRefreshTokens(tokens["sessionUid"]);
    Assert.Equal(Unauthorized, (await F.Renew(tokens["refreshToken"])).Code);

    tokens = (await F.Login()).Body;
    var parts = ((string)tokens["accessToken"]).Split('.');
    // Swaps the role in the decoded payload and re-encodes it with the original signature kept, so
    // the signature no longer matches.
    parts[1] = Base64UrlEncoder.Encode(Base64UrlEncoder.Decode(parts[1]).Replace("ConsoleUser", "GlobalAdministrator"));
    Assert.Equal(Unauthorized, (await F.WhoAmI(string.Join('.', parts))).Code);
    // One extra character on the refresh token is enough for it to be refused.
    Assert.Equal(Unauthorized, (await F.Renew((string)tokens["refreshToken"] + "x")).Code);
    // The untouched access token still works, so the refused attempts above left this session in
    // place.
    Assert.Equal(OK, (await F.WhoAmI(tokens["accessToken"])).Code);
  }
}
