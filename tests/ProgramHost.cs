using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Tests;

/// <summary>
/// Starts one of the built programs (or a stand-in from stubs/) as its own process, in a folder of its own
/// with its appsettings.json changed by the test, and stops it with SIGTERM.
/// </summary>
public sealed class ProgramHost : IDisposable
{
  /// <summary>
  /// CallerFilePath is fixed at compile time to this file's path, so two GetDirectoryName calls
  /// climb from tests/ProgramHost.cs to the repo root. This only resolves where the source tree
  /// still sits at its build path.
  /// </summary>
  public static readonly string RepoRoot = FindRoot();
  private readonly StringBuilder _output = new();
  public Process Process { get; private set; }
  public string Dir { get; }
  public string Output { get { lock (_output) return _output.ToString(); } }

  /// <param name="assembly">Program assembly name, e.g. MiveRel.MetricsStore.</param>
  /// <param name="part">Folder holding the program's appsettings.json, e.g. MetricsStore.</param>
  /// <param name="settings">Changes to appsettings.json.</param>
  public ProgramHost(string assembly, string part, Action<JObject> settings, string dir = null)
  {
    // A passed folder is reused. Files already in it are kept, and only the settings files below
    // are rewritten.
    Dir = dir ?? Directory.CreateTempSubdirectory("prog_").FullName;
    var bin = AppContext.BaseDirectory;
    foreach (var file in Directory.GetFiles(bin)) {
      var target = Path.Combine(Dir, Path.GetFileName(file));
      // Settings files are skipped here because the part's own copies are written below. Existing
      // files are left alone so a folder reused by a running program is not overwritten.
      if (!Path.GetFileName(file).StartsWith("appsettings") && !File.Exists(target)) {
        File.Copy(file, target);
      }
    }
    foreach (var sub in new[] { "runtimes" }.Where(s => Directory.Exists(Path.Combine(bin, s)))) {
      CopyTree(Path.Combine(bin, sub), Path.Combine(Dir, sub));
    }
    // Every appsettings*.json of the part is written, overwriting earlier copies, but only
    // appsettings.json gets the test's changes.
    foreach (var file in Directory.GetFiles(Path.Combine(RepoRoot, part), "appsettings*.json")) {
      var json = JObject.Parse(File.ReadAllText(file));
      if (Path.GetFileName(file) == "appsettings.json") {
        settings?.Invoke(json);
      }
      File.WriteAllText(Path.Combine(Dir, Path.GetFileName(file)), json.ToString());
    }
    // The private constructor leaves Assembly null, so Start works only on hosts from this
    // constructor.
    Assembly = assembly;
  }

  public string Assembly { get; }

  /// <summary>Environment of <see cref="Start"/>; TMPDIR is the program's folder, so instance locks of parallel tests don't collide.</summary>
  public Dictionary<string, string> Env { get; } = new();

  /// <summary>Starts `dotnet {assembly}.dll args` in <see cref="Dir"/>.</summary>
  public ProgramHost Start(params string[] args) => Run("dotnet", new[] { Path.Combine(Dir, Assembly + ".dll") }.Concat(args), new Dictionary<string, string>(Env) { ["TMPDIR"] = Env.GetValueOrDefault("TMPDIR", Dir) });

  /// <summary>
  /// Copies nothing, so only Run is usable on such a host.
  /// </summary>
  private ProgramHost(string dir) => Dir = dir;

  /// <summary>Starts any command in a new empty folder, e.g. a stand-in from stubs/ or a server.</summary>
  public static ProgramHost RunIn(string file, IEnumerable<string> args, IDictionary<string, string> env = null) => new ProgramHost(Directory.CreateTempSubdirectory("cmd_").FullName).Run(file, args, env);

  /// <summary>Starts any command, e.g. a stand-in from stubs/.</summary>
  public ProgramHost Run(string file, IEnumerable<string> args, IDictionary<string, string> env)
  {
    var psi = new ProcessStartInfo(file) { WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
    foreach (var arg in args) {
      psi.ArgumentList.Add(arg);
    }
    foreach (var (key, value) in env ?? new Dictionary<string, string>()) {
      psi.Environment[key] = value;
    }
    Process = new Process { StartInfo = psi };
    // e.Data is null at end of stream, which appends one empty line.
    Process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
    Process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
    Process.Start();
    // Reading can only begin after Start; output arrives in the buffer from here on.
    Process.BeginOutputReadLine();
    Process.BeginErrorReadLine();
    return this;
  }

  /// <summary>Waits until something listens on the loopback port; false if the process ended first.</summary>
  public bool WaitForPort(int port, int seconds = 60)
  {
    var until = DateTime.UtcNow.AddSeconds(seconds);
    // The loop ends early if the process exits, so a program that fails on startup gives false
    // instead of waiting the full time.
    while (DateTime.UtcNow < until && !Process.HasExited) {
      try {
        using var client = new TcpClient();
        client.Connect(IPAddress.Loopback, port);
        return true;
      }
      catch (SocketException) {
        Thread.Sleep(200);
      }
    }
    return false;
  }

  /// <summary>Waits until the output holds the text.</summary>
  public bool WaitForOutput(string text, int seconds = 60)
  {
    var until = DateTime.UtcNow.AddSeconds(seconds);
    while (DateTime.UtcNow < until && !Output.Contains(text)) {
      Thread.Sleep(200);
    }
    // The text is checked again after the loop, so text that arrives right at the deadline still
    // counts.
    return Output.Contains(text);
  }

  /// <summary>Sends SIGTERM (or <paramref name="signal"/>) and returns the exit code.</summary>
  public int Stop(int seconds = 30, int signal = 15)
  {
    if (!Process.HasExited) {
      // Process.Kill sends SIGKILL on Unix, so libc kill is used to let the program shut down on
      // SIGTERM. Its return value is ignored.
      kill(Process.Id, signal);
    }
    if (!Process.WaitForExit(seconds * 1000)) {
      Process.Kill(true);
    }
    // WaitForExit without a timeout also waits for the redirected streams to drain, so Output is
    // complete when the exit code is read.
    Process.WaitForExit();
    return Process.ExitCode;
  }

  public void Dispose()
  {
    // Process is null if nothing was ever started.
    if (Process is { HasExited: false }) {
      Process.Kill(true);
      Process.WaitForExit();
    }
  }

  /// <summary>Runs a bash command line and returns its standard output.</summary>
  public static string Sh(string command)
  {
    var psi = new ProcessStartInfo("bash") { RedirectStandardOutput = true };
    psi.ArgumentList.Add("-c");
    psi.ArgumentList.Add(command);
    using var process = Process.Start(psi);
    // stdout is read before WaitForExit, so a full pipe cannot stall the child. stderr is not
    // redirected.
    var output = process.StandardOutput.ReadToEnd();
    process.WaitForExit();
    return output;
  }

  public static int FreePort()
  {
    // Port 0 lets the OS pick a free port. The listener is stopped so the program can bind that
    // port later.
    var listener = new TcpListener(IPAddress.Loopback, 0);
    listener.Start();
    var port = ((IPEndPoint)listener.LocalEndpoint).Port;
    listener.Stop();
    return port;
  }

  /// <summary>An HTTP client for the programs' self-signed HTTPS certificates.</summary>
  public static HttpClient Client(string baseUrl) => new(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true }) { BaseAddress = new Uri(baseUrl) };

  private static void CopyTree(string from, string to)
  {
    foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) {
      var target = Path.Combine(to, Path.GetRelativePath(from, file));
      Directory.CreateDirectory(Path.GetDirectoryName(target));
      if (!File.Exists(target)) {
        File.Copy(file, target); // never overwrite: a program running in the folder has its native libraries mapped
      }
    }
  }

  private static string FindRoot([System.Runtime.CompilerServices.CallerFilePath] string source = "") => Path.GetDirectoryName(Path.GetDirectoryName(source));

  [DllImport("libc", SetLastError = true)]
  private static extern int kill(int pid, int sig);
}
