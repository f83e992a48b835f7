/*
 * Tests the console's accounts and role-based access control in-process, and in one test over
 * HTTPS through a started program. RbacSetup copies the repository's RENVITEC appsettings.json,
 * edited if asked, into a temp folder. From that folder it builds UserManagementBuilder and the
 * authorization provider over a JsonPersistService, and it can rebuild them to act as a restart.
 * Tests create Linux accounts through the AccountsController; their names are tracked and removed
 * with userdel when the setup is disposed. RegisterRules must run before Authorize is asked about
 * a command.
 */
using RENVITEC.InterfaceProvider.Rest.Api.Models.UserManagement.AccessManagement;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using AccountProvider.Models;
using AccountProvidersManagement;
using Authentication.CommonAccountProviders;
using Authorization.RoleBasedAccessControlProvider;
using DraroVia.Common.Storage.JsonStorage;
using LanroLia.Core.Common.Authorization;
using LanroLia.Core.Common.Authorization.DTO;
using LanroLia.Platform.Plugin.RENVITECManagement;
using LanroLia.Platform.Plugin.RENVITECManagement.UserManagement.UserManagementConfiguration;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using RoleBasedAccessControlProvider;
using RoleBasedAccessControlProvider.Interfaces;
using UserManagement.DTO;
using Xunit;

namespace Tests;

/// <summary>
/// The console's accounts and access control built as Program builds them (UserManagementBuilder, RBACAuthProviderFactory)
/// over a JSON storage of its own; removes the throw-away Linux users it made.
/// </summary>
public sealed class RbacSetup : IDisposable
{
  /// <summary>
  /// Owner id used both by every rule from Rule and by every ResourceIdentity from Resource, so
  /// Authorize finds the registered rule for a command.
  /// </summary>
  public const string Plugin = "5B0E6C9A-3D1F-4E7B-9A42-6C1D8E2F7A10";
  /// <summary>
  /// One password for every test account, so SignIn and the REST login in UsersOverRest can reuse
  /// it.
  /// </summary>
  public const string Password = "Pa55-word";
  /// <summary>
  /// A new folder per instance holds both appsettings.json and the JSON storage, so all state of
  /// one setup lives here and is deleted with it in Dispose.
  /// </summary>
  public readonly string Dir = Directory.CreateTempSubdirectory("rbac_").FullName;
  /// <summary>
  /// Names handed out by NewName; each is recorded before its account exists, so Dispose tries
  /// userdel on it even if creation failed.
  /// </summary>
  private readonly List<string> _linuxUsers = new();

  public RbacSetup(Action<JObject> settings = null)
  {
    // The edit is applied before the file is written, so the configuration built below already
    // sees it.
    var json = JObject.Parse(File.ReadAllText(Path.Combine(ProgramHost.RepoRoot, "RENVITEC", "appsettings.json")));
    settings?.Invoke(json);
    File.WriteAllText(Path.Combine(Dir, "appsettings.json"), json.ToString());
    Config = new ConfigurationBuilder().AddJsonFile(Path.Combine(Dir, "appsettings.json")).Build();
    // If building throws, as the settings cases in RefusalPaths expect, the folder is deleted here
    // because the caller never gets an instance to dispose.
    try {
      Restart();
    }
    catch {
      Directory.Delete(Dir, true);
      throw;
    }
  }

  public IConfigurationRoot Config { get; }
  public UserManagementBuilder Builder { get; private set; }
  public IAuthorizationProvider Authorization { get; private set; }
  public IRBACProvider Rbac => Builder.AccessControlProvider;
  public AccountsController Accounts => Builder.AccountsController;

  /// <summary>Builds the objects anew over the same storage, as a restarted console does.</summary>
  public void Restart()
  {
    // A new JsonPersistService over the same Dir reads what earlier instances stored, which is
    // what the persistence tests rely on; the previous Builder is dropped.
    Builder = UserManagementBuilder.CreateInstance(Config, new JsonPersistService(Dir).Storage, new HostDataProvider());
    // Authorization is made from the new builder's provider, so it must be rebuilt with Builder;
    // rules registered before a restart are registered again afterwards, as
    // GroupsAndBindingsPersistAcrossRestarts does.
    Authorization = new RBACAuthProviderFactory(Builder.AccessControlProvider).Create();
  }

  /// <summary>Changes the settings, then restarts.</summary>
  public void Restart(Action<JObject> settings)
  {
    // Reads the copy in Dir, not the repository file, so edits from the constructor and from
    // earlier restarts accumulate.
    var json = JObject.Parse(File.ReadAllText(Path.Combine(Dir, "appsettings.json")));
    settings(json);
    File.WriteAllText(Path.Combine(Dir, "appsettings.json"), json.ToString());
    // Reload makes Config re-read the rewritten file; without it Restart would build from the old
    // values.
    Config.Reload();
    Restart();
  }

  /// <summary>What a plug-in registers for its commands.</summary>
  public void RegisterRules() => Authorization.RegisterResourceAccessRules(new[] {
    Rule("ReadStorage", false, "Storage"), Rule("WriteStorage", true, "Storage"), Rule("ReadUsers", false, "UserManagement"), Rule("Ping", true) });

  /// <summary>
  /// A command with no registered rule makes Authorize throw ArgumentException, as
  /// AuthorizeAfterRulesAreRegistered and RefusalPaths expect.
  /// </summary>
  public static ResourceIdentity Resource(string command) => new(Plugin, null, command);
  public bool Can(IUserIdentity user, string command) => Authorization.Authorize(user, Resource(command));
  /// <summary>
  /// Single throws when no group or several groups carry the name, so each test keeps its group
  /// names unique.
  /// </summary>
  public string GroupId(string name) => Rbac.GetGroups().Single(p => p.Name == name).Id;

  public string NewName()
  {
    // "rb" plus the first 8 hex digits of a new GUID gives a 10-character name, short enough for a
    // Linux user name and unlikely to clash between runs.
    var name = "rb" + Guid.NewGuid().ToString("N")[..8];
    _linuxUsers.Add(name);
    return name;
  }

  /// <summary>
  /// When a name is passed in, it is cleaned up only if it came from NewName, as in the
  /// listed-users test.
  /// </summary>
  public IUserIdentity NewUser(string name = null) => Accounts.CreateUser(new UserCreationContext {
    Username = name ?? NewName(), Password = Password, OriginSystem = "linux", FullName = "Test User", Email = "test@mail.example" });

  public bool SignIn(string name, string password) => Accounts.Authenticate(new AuthenticationData(name, password, "linux", null)).Successfully;

  public void Dispose()
  {
    // userdel -r also removes the home directory; its exit code is not checked, so a name whose
    // account is already gone, as after RemoveUser, does not stop the loop.
    foreach (var name in _linuxUsers) {
      using var p = Process.Start(new ProcessStartInfo("userdel", "-r " + name) { RedirectStandardError = true, RedirectStandardOutput = true });
      p.WaitForExit();
    }
    Directory.Delete(Dir, true);
  }

  /// <summary>
  /// RequestModifyMode marks write commands; in AuthorizeAfterRulesAreRegistered the default
  /// ConsoleUser passes ReadStorage and also Ping, a modify rule with no resource names, but not
  /// WriteStorage.
  /// </summary>
  private static DtoCommandResourceDescription Rule(string command, bool modify, params string[] resources)
    => new() { ResourceOwnerId = Plugin, CommandName = command, RequestModifyMode = modify, ResourceNames = resources };
}

/// <summary>
/// Parameters left null mean no change to that list, as tests pass only the lists they change and
/// the user keeps the rest.
/// </summary>
public record AccessEdit(IUserIdentity User, IEnumerable<RoleType> RolesToInclude = null, IEnumerable<RoleType> RolesToExclude = null,
  IEnumerable<string> GroupsToInclude = null, IEnumerable<string> GroupsToExclude = null) : IUserAccessEditContext;

/// <summary>
/// xUnit runs tests with the same collection name one after another; all of these create and delete
/// system accounts.
/// </summary>
[Collection("RenvitecLinuxAccounts")]
public class RenvitecAccessTests
{
  [Fact]
  public void RolesFromSettingsAndUserRoleThatPersists()
  {
    // Index 1 of the Roles array is the entry whose permissions then show on ConsoleUser as
    // Storage:Read.
    using var r = new RbacSetup(j => j["UsersPermission"]["Roles"][1]["Permissions"] = JArray.Parse("[{'Storage':['read']}]"));
    Assert.Equal("GlobalAdministrator ConsoleUser CylenoService", string.Join(" ", r.Rbac.GetAllRoles().Select(p => p.Role)));
    Assert.Equal("Storage:Read", string.Join(" ", r.Rbac.GetAllRoles().Single(p => p.Role == RoleType.ConsoleUser).Permissions));
    // root is present as GlobalAdministrator without being created by the test.
    Assert.Equal("GlobalAdministrator", r.Authorization.GetUserRole(r.Accounts.GetUser("root", "linux")));
    var user = r.NewUser();
    Assert.Equal("ConsoleUser", r.Authorization.GetUserRole(user));
    // The role swap survives Restart because it is kept in the JSON storage, not in the rebuilt
    // objects.
    r.Rbac.ChangeUserAccess(new AccessEdit(user, new[] { RoleType.CylenoService }, new[] { RoleType.ConsoleUser }));
    r.Restart();
    Assert.Equal("CylenoService", r.Authorization.GetUserRole(user));
  }

  [Fact]
  public void AuthorizeAfterRulesAreRegistered()
  {
    using var r = new RbacSetup();
    var user = r.NewUser();
    // Asking before RegisterRules throws rather than returning false.
    var e = Assert.Throws<ArgumentException>(() => r.Can(user, "WriteStorage"));
    Assert.Equal($"Access rules of command 'WriteStorage' of plugin '{RbacSetup.Plugin}' are not registered.", e.Message);
    r.RegisterRules();
    Assert.True(r.Can(user, "ReadStorage"));
    Assert.False(r.Can(user, "WriteStorage"));
    Assert.True(r.Can(user, "Ping"));
    // Authorize also takes a bare role name: CylenoService may write Storage but may not read
    // UserManagement.
    Assert.True(r.Authorization.Authorize("CylenoService", RbacSetup.Resource("WriteStorage")));
    Assert.False(r.Authorization.Authorize("CylenoService", RbacSetup.Resource("ReadUsers")));
    Assert.False(r.Authorization.Authorize("ConsoleUser", RbacSetup.Resource("WriteStorage")));
  }

  [Fact]
  public void GroupsGiveTheirRolesToMembers()
  {
    using var r = new RbacSetup();
    r.RegisterRules();
    var user = r.NewUser();
    r.Rbac.CreateEditableGroup("backup", "Backup", new[] { RoleType.ConsoleUser });
    var id = r.GroupId("backup");
    // Groups are joined by id, not by name.
    r.Rbac.ChangeUserAccess(new AccessEdit(user, GroupsToInclude: new[] { id }));
    Assert.Equal("backup", r.Rbac.GetGroups(user).Single().Name);
    Assert.False(r.Can(user, "WriteStorage"));
    // EditGroup renames the group and swaps ConsoleUser for CylenoService, so the check below sees
    // a single role.
    r.Rbac.EditGroup(id, "storage", "Storage writers", new[] { RoleType.CylenoService }, new[] { RoleType.ConsoleUser });
    Assert.Equal("storage Storage writers CylenoService", string.Join(" ", r.Rbac.GetGroups().Select(p => $"{p.Name} {p.Description} {p.Roles.Single().Role}")));
    Assert.True(r.Can(user, "WriteStorage"));
    Assert.Contains(r.Rbac.GetUser(user).AllRoles, p => p.Role == RoleType.CylenoService);
    // ChangeGroupRoles takes roles to add, then roles to remove; either may be null.
    r.Rbac.ChangeGroupRoles(id, null, new[] { RoleType.CylenoService });
    Assert.False(r.Can(user, "WriteStorage"));
    r.Rbac.ChangeGroupRoles(id, new[] { RoleType.CylenoService }, null);
    Assert.True(r.Can(user, "WriteStorage"));
    // Removing the group takes its roles away from its members as well.
    r.Rbac.RemoveGroup(id);
    Assert.Empty(r.Rbac.GetGroups());
    Assert.False(r.Can(user, "WriteStorage"));
  }

  [Fact]
  public void EditRulesPerOriginAndGroup()
  {
    using var r = new RbacSetup();
    var root = r.Accounts.GetUser("root", "linux");
    // The root account cannot be edited or unregistered.
    var e = Assert.Throws<InvalidOperationException>(() => r.Rbac.ChangeUserAccess(new AccessEdit(root, new[] { RoleType.ConsoleUser })));
    Assert.Equal("Action 'Edit' is not allowed for user 'root'.", e.Message);
    Assert.Throws<InvalidOperationException>(() => r.Rbac.UnregisterUser(root));
    // Only the linux origin is accepted.
    e = Assert.Throws<InvalidOperationException>(() => r.Rbac.ChangeUserAccess(new AccessEdit(new UserIdentity("1", "bob", "windows"))));
    Assert.Equal("Account system 'windows' is not supported.", e.Message);
    // The false argument makes a group that can be neither edited nor removed.
    r.Rbac.CreateGroup("fixed", null, new[] { RoleType.GlobalAdministrator }, false);
    Assert.Throws<InvalidOperationException>(() => r.Rbac.EditGroup(r.GroupId("fixed"), "other", null, null, null));
    Assert.Throws<InvalidOperationException>(() => r.Rbac.RemoveGroup(r.GroupId("fixed")));
  }

  [Fact]
  public void ChangeUserAccessAndAccountEvents()
  {
    using var r = new RbacSetup();
    r.RegisterRules();
    var user = r.NewUser();
    r.Rbac.ChangeUserAccess(new AccessEdit(user, new[] { RoleType.CylenoService }, new[] { RoleType.ConsoleUser }));
    Assert.True(r.Can(user, "WriteStorage"));
    Assert.False(r.Can(user, "ReadUsers"));
    var newName = r.NewName();
    // The rename keeps the user id, so GetUser(user) finds the entry under its new name with its
    // role.
    r.Accounts.ChangeUsername(user, newName, RbacSetup.Password);
    var renamed = r.Rbac.GetUser(user);
    Assert.Equal((newName, RoleType.CylenoService), (renamed.Name, renamed.RolesLinkedToUser.Single().Role));
    // Removing the account also drops it from the access control, so Can turns false.
    Assert.True(r.Accounts.RemoveUser(r.Accounts.GetUser(newName, "linux")));
    Assert.DoesNotContain(r.Rbac.GetUsers(), p => p.Id == user.Id);
    Assert.False(r.Can(user, "ReadStorage"));
  }

  [Fact]
  public void PermissionsAreTheUnionOverGroups()
  {
    using var r = new RbacSetup();
    r.RegisterRules();
    var user = r.NewUser();
    r.Rbac.CreateEditableGroup("readers", null, new[] { RoleType.ConsoleUser });
    r.Rbac.CreateEditableGroup("writers", null, new[] { RoleType.CylenoService });
    // ConsoleUser is taken off the user's own roles while readers is joined, so ReadUsers now
    // comes only through the group.
    r.Rbac.ChangeUserAccess(new AccessEdit(user, null, new[] { RoleType.ConsoleUser }, new[] { r.GroupId("readers") }));
    Assert.Equal((true, false), (r.Can(user, "ReadUsers"), r.Can(user, "WriteStorage")));
    r.Rbac.ChangeUserAccess(new AccessEdit(user, GroupsToInclude: new[] { r.GroupId("writers") }));
    Assert.Equal((true, true), (r.Can(user, "ReadUsers"), r.Can(user, "WriteStorage")));
    // Leaving readers drops ReadUsers and keeps the write right from writers: (false, true).
    r.Rbac.ChangeUserAccess(new AccessEdit(user, GroupsToExclude: new[] { r.GroupId("readers") }));
    Assert.Equal((false, true), (r.Can(user, "ReadUsers"), r.Can(user, "WriteStorage")));
  }

  [Fact]
  public void RefusalPaths()
  {
    using var r = new RbacSetup();
    r.RegisterRules();
    var stranger = new UserIdentity("nobody-id", "nobody", "linux");
    Assert.False(r.Can(stranger, "ReadStorage"));
    Assert.False(r.Can(null, "ReadStorage"));
    // An unknown role name gives false, whereas an unknown command throws.
    Assert.False(r.Authorization.Authorize("Operator", RbacSetup.Resource("ReadStorage")));
    // For a user not registered in the access control, GetUserRole throws NullReferenceException
    // with this message.
    Assert.Equal("User 'nobody' is not registered in the access control.",
      Assert.Throws<NullReferenceException>(() => r.Authorization.GetUserRole(stranger)).Message);
    Assert.Throws<ArgumentException>(() => r.Authorization.Authorize("GlobalAdministrator", RbacSetup.Resource("Format")));
    // Role names and access modes in the settings are checked while the builder is made.
    Assert.Equal("Role 'operator' is not supported.", Assert.Throws<NotSupportedException>(
      () => new RbacSetup(j => j["UsersPermission"]["Roles"][0]["Name"] = "operator")).Message);
    Assert.Equal("Access mode 'execute' is not supported.", Assert.Throws<NotSupportedException>(
      () => new RbacSetup(j => j["UsersPermission"]["Roles"][0]["Permissions"] = JArray.Parse("[{'Storage':['execute']}]"))).Message);
  }

  [Fact]
  public void GroupsAndBindingsPersistAcrossRestarts()
  {
    using var r = new RbacSetup();
    var user = r.NewUser();
    r.Rbac.CreateEditableGroup("writers", "Storage writers", new[] { RoleType.CylenoService });
    // The user gets GlobalAdministrator directly, loses ConsoleUser and joins writers in one edit.
    r.Rbac.ChangeUserAccess(new AccessEdit(user, new[] { RoleType.GlobalAdministrator }, new[] { RoleType.ConsoleUser }, new[] { r.GroupId("writers") }));
    r.Restart();
    r.RegisterRules();
    Assert.Equal("writers Storage writers", string.Join(" ", r.Rbac.GetGroups(user).Select(p => $"{p.Name} {p.Description}")));
    // AllRoles lists the user's own roles first, then roles from groups.
    Assert.Equal("GlobalAdministrator CylenoService", string.Join(" ", r.Rbac.GetUser(user).AllRoles.Select(p => p.Role)));
    Assert.True(r.Can(user, "WriteStorage"));
    Assert.True(r.Can(user, "ReadUsers"));
    // The bindings are written to PlatformStorage.json in Dir, keyed by the user's id.
    var stored = JObject.Parse(File.ReadAllText(Path.Combine(r.Dir, "PlatformStorage.json")));
    Assert.Contains(stored["UserRolesAccessData"], p => (string)p["InternalMemberId"] == user.Id);
  }

  [Fact]
  public void ListedUsersGetTheirListedRolesAtEveryStartAndWhenTheirAccountAppears()
  {
    using var r = new RbacSetup();
    var seen = r.NewUser().Name; // registered with the default role, editable
    var later = r.NewName();     // listed before its account exists
    // Joins a user's roles with commas, then IsEditable; gives an empty string when no registered
    // user has the name.
    string Of(string name) => string.Join(" ", r.Rbac.GetUsers().Where(p => p.Name == name).Select(p => $"{string.Join(",", p.RolesLinkedToUser.Select(x => x.Role))} {p.IsEditable}"));
    void List(params (string Name, string Role)[] users)
      => r.Restart(j => j["UsersPermission"]["Users"] = JArray.FromObject(users.Select(u => new { u.Name, Origin = "linux", Roles = new[] { u.Role } })));

    // A listed user gets its listed role and becomes non-editable; later has no account yet.
    List((seen, "GlobalAdministrator"), (later, "CylenoService"));
    Assert.Equal("GlobalAdministrator False", Of(seen));
    // Creating the account of an already listed user applies its listed role at once.
    r.NewUser(later);
    Assert.Equal("CylenoService False", Of(later));
    List((seen, "CylenoService"));
    // After the list is cut down to seen alone, neither later nor root appears among registered
    // users.
    Assert.Equal(("CylenoService False", "", ""), (Of(seen), Of(later), Of("root")));
  }

  [Fact]
  public void UsersOverRest()
  {
    using var r = new RbacSetup();
    var user = r.NewUser();
    var port = ProgramHost.FreePort();
    // The Linux account made through r exists system-wide, so the started program can authenticate
    // it; listing it under Users makes it GlobalAdministrator there.
    using var host = new ProgramHost("MiveRel.RENVITEC", "RENVITEC", j => {
      j["WebHost"]["HttpsPort"] = port;
      ((JArray)j["UsersPermission"]["Users"]).Add(JObject.FromObject(new { user.Name, Origin = "linux", Roles = new[] { "GlobalAdministrator" } }));
    }).Start();
    try {
      // The program's output becomes the failure message.
      Assert.True(host.WaitForPort(port), host.Output);
      using var http = ProgramHost.Client($"https://127.0.0.1:{port}");
      // Without a bearer token the user list is refused.
      Assert.Equal(HttpStatusCode.Unauthorized, http.GetAsync("/api/v1/users").Result.StatusCode);
      var login = new { username = user.Name, password = RbacSetup.Password, originSystem = "linux" };
      var reply = http.PostAsync("/api/v1/account/login", new StringContent(JObject.FromObject(login).ToString(), Encoding.UTF8, "application/json")).Result;
      var token = (string)JObject.Parse(reply.Content.ReadAsStringAsync().Result)["accessToken"];
      http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
      var users = JArray.Parse(http.GetStringAsync("/api/v1/users").Result);
      // The email comes from the values that NewUser sets.
      Assert.Contains(users, p => (string)p["name"] == user.Name && (string)p["originSystem"] == "linux" && (string)p["email"] == "test@mail.example");
      Assert.Contains(users, p => (string)p["name"] == "root");
    }
    finally {
      // Stop sends SIGTERM, and the test expects a clean exit code 0; the folder is deleted here
      // because ProgramHost's Dispose only kills the process.
      Assert.Equal(0, host.Stop());
      Directory.Delete(host.Dir, true);
    }
  }
}
