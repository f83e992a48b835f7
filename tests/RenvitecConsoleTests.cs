/*
 * Starts the built console as a child process on a free HTTPS port and checks its root JSON, its
 * log file and its exit codes. A second process started in the same folder must exit non-zero
 * while the first keeps running. Each test deletes the program folder after a clean stop.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests;

/// <summary>Issue 6: the RENVITEC console starts from the built program, serves HTTPS, runs one instance, stops on SIGTERM.</summary>
public class RenvitecConsoleTests
{
  /// <summary>
  /// Each host's settings change only the HTTPS port, and passing an existing folder reuses that
  /// instance's files.
  /// </summary>
  private static ProgramHost Console(int port, string dir = null) => new("MiveRel.RENVITEC", "RENVITEC", s => s["WebHost"]["HttpsPort"] = port, dir);

  private static async Task<JObject> GetRoot(int port) => JObject.Parse(await ProgramHost.Client($"https://127.0.0.1:{port}").GetStringAsync("/"));

  [Fact]
  public async Task StartsServesRefusesSecondInstanceAndStopsOnSigterm()
  {
    var port = ProgramHost.FreePort();
    using var host = Console(port).Start();
    Assert.True(host.WaitForPort(port), host.Output);
    Assert.Equal("MiveRel RENVITEC", (string)(await GetRoot(port))["product"]);
    Assert.True(host.WaitForOutput("is running"));
    var log = Path.Combine(host.Dir, "Logs", "MiveRel.RENVITEC.log");
    Assert.Contains("started", File.ReadAllText(log));

    using var second = Console(port, host.Dir).Start();
    Assert.True(second.Process.WaitForExit(60000));
    second.Process.WaitForExit(); // all output read
    Assert.NotEqual(0, second.Process.ExitCode);
    Assert.Contains("Only one instance", second.Output);
    Assert.False(host.Process.HasExited);

    Assert.Equal(0, host.Stop());
    Assert.Contains("stopped", File.ReadAllText(log));
    Directory.Delete(host.Dir, true);
  }

  [Fact]
  public async Task RunsAsService()
  {
    var port = ProgramHost.FreePort();
    // With --as-service the program must not print the interactive Ctrl+C prompt.
    using var host = Console(port).Start("--as-service");
    Assert.True(host.WaitForPort(port), host.Output);
    Assert.NotNull((await GetRoot(port))["version"]);
    Assert.Equal(0, host.Stop());
    Assert.DoesNotContain("Press Ctrl+C to stop", host.Output);
    Directory.Delete(host.Dir, true);
  }
}
