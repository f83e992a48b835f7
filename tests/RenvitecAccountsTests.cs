/*
 * Drives the account provider through an RBAC test setup on the local Linux host. One test takes a
 * Linux account through creation, lookup, sign-in, password, e-mail, full-name and username
 * changes, and removal, and checks each step through lookup, sign-in or the RBAC store. The other
 * signs in through a locally started SSO stub. Both tests share one xUnit collection, so they do
 * not run in parallel with each other.
 */
using AccountProvider.Exceptions;
using AccountProvider.Models;
using Authentication.CommonAccountProviders;
using Xunit;

namespace Tests;

[Collection("RenvitecLinuxAccounts")]
public class RenvitecAccountsTests
{
  [Fact]
  public void LinuxAccountsThroughAccountsController()
  {
    using var r = new RbacSetup();
    var user = r.NewUser();
    var name = user.Name;
    Assert.Contains(r.Accounts.GetUsers(), p => p.Id == user.Id && p.Name == name);
    var found = r.Accounts.GetUser(name, "linux");
    Assert.Equal((user.Id, "Test User", "test@mail.example"), (found.Id, found.FullName, found.Email));
    Assert.True(r.SignIn(name, RbacSetup.Password));
    // A duplicate username is refused with UserNameDuplicateException, and the message names the
    // account.
    Assert.Equal($"An account named {name} already exists.", Assert.Throws<UserNameDuplicateException>(() => r.Accounts.CreateUser(
      new UserCreationContext { Username = name, Password = "x", OriginSystem = "linux" })).Message);

    r.Accounts.ChangePassword(user, RbacSetup.Password, "N3w-pass");
    Assert.True(r.SignIn(name, "N3w-pass"));
    // A wrong current password raises a plain Exception, and Assert.Throws matches that exact base
    // type.
    Assert.Equal($"Failed to change the password of account {name}.",
      Assert.Throws<Exception>(() => r.Accounts.ChangePassword(user, "wrong", "Other-pass")).Message);
    // The two-argument overload sets a new password without asking for the current one.
    r.Accounts.ChangePassword(user, "Reset-pass");
    Assert.True(r.SignIn(name, "Reset-pass"));

    r.Accounts.ChangeEmail(user, "new@mail.example");
    r.Accounts.ChangeFullName(user, "New Name");
    var newName = r.NewName();
    r.Accounts.ChangeUsername(user, newName, "Reset-pass");
    // After the rename the old name looks up as null rather than throwing, while the id stays the
    // same and the RBAC record carries the new name.
    Assert.Null(r.Accounts.GetUser(name, "linux"));
    found = r.Accounts.GetUser(newName, "linux");
    Assert.Equal((user.Id, "New Name", "new@mail.example"), (found.Id, found.FullName, found.Email));
    Assert.Equal(newName, r.Rbac.GetUser(user).Name);

    Assert.True(r.Accounts.RemoveUser(found));
    Assert.DoesNotContain(r.Accounts.GetUsers(), p => p.Id == user.Id);
    Assert.DoesNotContain(r.Rbac.GetUsers(), p => p.Id == user.Id);
    // Once the account is removed, a change made through the stale account object fails with
    // ArgumentException naming the user.
    Assert.Equal($"User '{newName}' was not found.", Assert.Throws<ArgumentException>(() => r.Accounts.ChangeEmail(found, "a@mail.example")).Message);
  }

  [Fact]
  public void VCenterAccountSignsInThroughSso()
  {
    var port = ProgramHost.FreePort();
    using var sso = ProgramHost.RunIn("python3", new[] { Path.Combine(ProgramHost.RepoRoot, "stubs/vcenter/vcenter_sso.py"), "--port", port.ToString(), "--session", @"s1=VSPHERE.LOCAL\vcadmin" });
    Assert.True(sso.WaitForPort(port), sso.Output);
    // The setup's settings are edited so the SSO plugin endpoint points at the stub's loopback
    // port.
    using var r = new RbacSetup(j => j["Integration"]["VCenter"]["PluginEndpoint"] = $"http://127.0.0.1:{port}");
    var sessionData = new SSOData { LoginData = new Dictionary<string, string> { ["vmware-api-session-id"] = "s1" } };
    var auth = r.Accounts.Authenticate(new AuthenticationData(null, null, "vCenter", sessionData));
    var user = auth.User;
    Assert.Equal((true, "vcadmin@VSPHERE.LOCAL"), (auth.Successfully, user.Name));
    Assert.Contains(r.Accounts.GetUsers(), p => p.Id == user.Id);
    // A user that exists only through SSO sign-in is listed among the accounts and gets the
    // ConsoleUser role.
    Assert.Equal("ConsoleUser", r.Authorization.GetUserRole(user));
  }
}
