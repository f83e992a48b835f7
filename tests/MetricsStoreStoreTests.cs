/*
 * Runs the Metrics Store against a local InfluxDB 2.x server script and checks what it stores and
 * what it answers, then drives its processors and resampler directly. The class fixture starts the
 * server and one store, and posts a single nine-hour batch once. The ingest and query tests then
 * read that same data: the ingest test through Flux queries sent straight to the server's buckets,
 * the query test through the store's REST query. The remote-store and stub tests start further
 * stores with other PerformanceStore settings. The unit tests feed TelegrafMetric objects built by
 * the same helpers as the batch.
 */
using System.Globalization;
using System.Net;
using System.Text;
using DraroVia.Utils.Linux.IO;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.InterfaceProvider.Services.Processors;
using MiveRel.MetricsStore.InterfaceProvider.Services.Resampling;
using MiveRel.MetricsStore.InterfaceProvider.Services.Resampling.Options;
using MiveRel.MetricsStore.InterfaceProvider.Utils;
using MiveRel.MetricsStore.Performance.Client;
using MiveRel.MetricsStore.Performance.Client.DTO.Rest;
using MiveRel.MetricsStore.Performance.Client.Options;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests;

/// <summary>
/// Issue 4: the Metrics Store takes Telegraf batches into its store and answers queries from it
/// (InfluxDB 2.x stand-in, remote store, stub store), and the rules these jobs rest on.
/// </summary>
public sealed class MetricsStoreStoreTests : IClassFixture<MetricsStoreStoreTests.Service>
{
  /// <summary>
  /// Machine id tag that Metric puts on every metric; the query test expects it back as the
  /// MachineUuid tag.
  /// </summary>
  private const string Uuid = "8c5b7a52-6f3e-4d2a-9a51-3f1d2c4b5a60";
  /// <summary>
  /// Default host tag. The store's host filter keeps metrics carrying this machine's name and drops
  /// others, such as the "elsewhere" metric in Batch.
  /// </summary>
  private static readonly string Host = Dns.GetHostName();
  private readonly Service _s;

  public MetricsStoreStoreTests(Service service) => _s = service;

  /// <summary>The InfluxDB stand-in and a Metrics Store writing to it, fed with 9 hours of one-minute samples ending at <see cref="End"/>.</summary>
  public sealed class Service : IDisposable
  {
    public readonly int InfluxPort = ProgramHost.FreePort();
    /// <summary>
    /// Batch end in Unix seconds, rounded down to a whole hour (e.g. 7265 / 3600 * 3600 = 7200), so
    /// the nine-hour batch also begins on a whole hour; every query counts its span back from it.
    /// </summary>
    public readonly long End = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 3600 * 3600;
    public readonly ProgramHost Influx;
    public readonly MetricsStoreServiceTests.Service Store;
    public readonly HttpClient Client;
    /// <summary>
    /// Status of the one ingest of the shared batch, kept so the ingest test can check it while
    /// every test reads the same stored data.
    /// </summary>
    public readonly HttpStatusCode Ingested;

    public Service()
    {
      // The server script is started with token "t"; the store's options and Points both
      // authenticate with it.
      Influx = ProgramHost.RunIn("python3", new[] { Path.Combine(ProgramHost.RepoRoot, "stubs/influxdb/influxdb2.py"), "--port", InfluxPort.ToString(), "--token", "t" });
      // Fails with the script's output as message if its port does not open in time.
      Assert.True(Influx.WaitForPort(InfluxPort, 20), Influx.Output);
      Store = StartStore(new JObject { ["Type"] = "InfluxDB", ["InfluxDB"] = new JObject { ["Url"] = $"http://127.0.0.1:{InfluxPort}", ["Token"] = "t" } });
      Client = Store.Client();
      Ingested = Post(Client, "api/v1/metrics", Batch(End)).StatusCode;
    }

    public void Dispose()
    {
      // The store's host is stopped before the store is disposed, and the InfluxDB process goes
      // last, once nothing writes to it.
      Store.Host.Stop();
      Store.Dispose();
      Influx.Dispose();
    }
  }

  [Fact]
  public void Ingest_ProcessesFiltersResamplesAndStoresTheBatch()
  {
    Assert.Equal(HttpStatusCode.OK, _s.Ingested);
    // A body cut off in the middle of its JSON is refused with 400.
    Assert.Equal(HttpStatusCode.BadRequest, Post(_s.Client, "api/v1/metrics", "{\"metrics\":[{\"name\":").StatusCode);

    // live: every sample (integer and float values alike stored as double), UTC_offset dropped, the other host's metric filtered out
    var cpu = Points("live", "cpu");
    // Batch sends i = 0..540 inclusive, so 541 one-minute samples.
    Assert.Equal(541, cpu.Count);
    Assert.All(cpu, p => Assert.Equal((Host, false), (p["host"], p.ContainsKey("UTC_offset"))));
    // day / month / year: averages over 5 minutes, 30 minutes, 8 hours
    Assert.Equal(new[] { 2.5, 5.8333 }, Values(Points("day", "cpu"), "usage_idle").Distinct().Order());
    // Nine hours make 540 / 30 = 18 windows. Each window has 31 samples, three full 0..9 cycles
    // plus a 0, so 135/31 ≈ 4.3548.
    Assert.Equal(Enumerable.Repeat(4.3548, 18), Values(Points("month", "cpu"), "usage_idle"));
    // All 481 samples fall in one window: 48 cycles summing to 2160 plus a 0, so 2160/481 ≈
    // 4.4906.
    Assert.Equal(new[] { 4.4906 }, Values(Points("year", "cpu"), "usage_idle"));
    // available follows the same 0..9 cycle times 100, giving the same averages scaled by 100.
    Assert.Equal(new[] { 250.0, 583.3333 }, Values(Points("day", "mem"), "available").Distinct().Order());
    // counters become rates per second
    Assert.Equal(Enumerable.Repeat(10.0, 540), Values(Points("live", "net"), "bytes_recv"));
    // reads grows by 120 a minute, which is 2 per second.
    Assert.Equal(new[] { 2.0 }, Values(Points("year", "diskio"), "reads"));
    var disk = Points("day", "diskio")[0];
    // The wwn is ID_WWN lower-cased without its 0x prefix, serial is taken from ID_SERIAL, and the
    // ID_WWN tag itself is gone.
    Assert.Equal(("5000c500a1b2c3d4", "S1", false), (disk["wwn"], disk["serial"], disk.ContainsKey("ID_WWN")));
    // instant groups without aggregation: SMART ids fixed, mdstat renamed with boolean fields
    Assert.Single(Points("instant", "procstat"));
    var smart = Points("instant", "smart").Single();
    Assert.Equal(("5000c500a1b2c3d4", "S1"), (smart["wwn"], smart["serial_no"]));
    // Points returns CSV text, so the converted boolean reads back as "true".
    Assert.Equal("true", Points("instant", "mdstatraid").Single()["active"]);
    // the store's options are logged with the token hidden
    Assert.Contains("\"Token\": \"*****\"", _s.Store.Log);
  }

  [Fact]
  public void Query_ReturnsStoredValuesOfTheGroupFromTheTableForTheSpan()
  {
    // 1 hour from live (raw minute values), 10 hours from day, 3 days from month, 40 days from year
    var live = Query(_s.Client, "cpu", 3600, 1, 1);
    // One hour at factor 1 comes from live: the 60 minute samples inside the span.
    Assert.Equal(60, live.Count);
    // Values sent as long and as double both come back as the numbers 0..9.
    Assert.Equal(Enumerable.Range(0, 10).Select(i => (double)i), Values(live, "UsageIdle").Distinct().Order());
    Assert.Equal(Uuid, (string)live[0]["tags"]["MachineUuid"]);
    // Ten hours at factor 5 read the day table, with the same window averages as its bucket holds.
    Assert.Equal(new[] { 2.5, 5.8333 }, Values(Query(_s.Client, "cpu", 36000, 5, 1), "UsageIdle").Distinct().Order());
    // Three days at factor 30 read the month table, with its 18 windows of 135/31.
    Assert.Equal(Enumerable.Repeat(4.3548, 18), Values(Query(_s.Client, "cpu", 3 * 86400, 30, 1), "UsageIdle"));
    // Forty days at factor 8 and range 2 read the year table; the whole batch fits in one 8-hour
    // window.
    Assert.Equal(new[] { 4.4906 }, Values(Query(_s.Client, "cpu", 40 * 86400, 8, 2), "UsageIdle"));
    Assert.Equal(Enumerable.Repeat(10.0, 107), Values(Query(_s.Client, "net", 36000, 5, 1), "BytesRecv"));
    // no sampling range: the table's own values
    Assert.Equal(60, Query(_s.Client, "cpu", 3600, 1, 0).Count);
    // a step finer than the table's interval is refused; instant groups come from the instant table
    Assert.False(Post(_s.Client, "api/v1/metrics/query", QueryBody("cpu", 36000, 1, 1, _s.End)).IsSuccessStatusCode);
    // The stored field running comes back as Running, with the value 1 stamped at end - 60.
    Assert.Equal(1, (int)Query(_s.Client, "procstat", 3600, 1, 1).Single()["fields"]["Running"]);
    // a known group without data has no items; an unknown group is refused without items
    Assert.Empty(Query(_s.Client, "iptables", 3600, 1, 1));
    var unknown = Post(_s.Client, "api/v1/metrics/query", QueryBody("nosuch", 3600, 1, 1, _s.End));
    Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
    // The refusal has no items key at all, unlike the empty list returned for a known group.
    Assert.Null(JObject.Parse(unknown.Content.ReadAsStringAsync().Result)["items"]);
  }

  [Fact]
  public void RemoteStore_AnswersTheQueryThroughTheFirstStoreWithALoginToken()
  {
    // The machine's id, installed with the product; the token sent to the remote store is issued for it.
    const string uuidFile = "/etc/miverel/machine.uuid";
    // Remembers whether the file and its directory existed, so that finally removes only what this
    // test created.
    string dir = Path.GetDirectoryName(uuidFile);
    bool created = !File.Exists(uuidFile), newDir = !Directory.Exists(dir);
    if (created) {
      Directory.CreateDirectory(dir);
      // A fresh id on one line.
      File.WriteAllText(uuidFile, Guid.NewGuid() + "\n");
    }
    int proxyPort = ProgramHost.FreePort();
    string auth = null;
    // Proxy placed between the remote store and the first store. It records each request's
    // Authorization header, replays the request as a POST to the first store and copies the status
    // and body back.
    using var proxy = new HttpListener { Prefixes = { $"http://127.0.0.1:{proxyPort}/" } };
    proxy.Start();
    _ = Task.Run(async () => {
      while (proxy.IsListening) {
        var ctx = await proxy.GetContextAsync();
        auth = ctx.Request.Headers["Authorization"];
        // RawUrl keeps path and query; the leading slash is trimmed so the path resolves against
        // the first store's base address.
        var answer = await _s.Client.PostAsync(ctx.Request.RawUrl.TrimStart('/'), new StreamContent(ctx.Request.InputStream) { Headers = { ContentType = new("application/json") } });
        ctx.Response.StatusCode = (int)answer.StatusCode;
        await answer.Content.CopyToAsync(ctx.Response.OutputStream);
        ctx.Response.Close();
      }
    });
    // The remote store is pointed at the proxy's port, not at the first store.
    using var remote = StartStore(new JObject { ["Type"] = "RemoteStore", ["RemoteStore"] = new JObject { ["IpAddress"] = "127.0.0.1", ["Port"] = proxyPort } });
    try {
      var client = remote.Client();
      var items = Query(client, "cpu", 36000, 5, 1);
      // The batch covers 9 of the 10 hours: 540 minutes / 5 = 108 points.
      Assert.Equal(108, items.Count);
      Assert.True(JToken.DeepEquals(Query(_s.Client, "cpu", 36000, 5, 1), items));
      Assert.StartsWith("Bearer ", auth);
      // The JWT's second dot-separated part is its base64url payload; replacing '-' and '_' with
      // '+' and '/' turns it into standard base64.
      var payload = auth.Split('.')[1].Replace('-', '+').Replace('_', '/');
      // Padding to a multiple of four lets Convert.FromBase64String decode it; for example, length
      // 10 gives (10 + 3) / 4 * 4 = 12, so two '=' are added. The decoded payload must contain
      // this machine's id.
      Assert.Contains(File.ReadAllText(uuidFile).Trim(), Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight((payload.Length + 3) / 4 * 4, '='))));
      var get = new HttpRequestMessage(HttpMethod.Get, "api/v1/serviceHost/logSettings") { Headers = { { "Authorization", auth } } };
      // The captured token is also accepted by the remote store's own [Authorize] endpoint.
      Assert.Equal(HttpStatusCode.OK, client.Send(get).StatusCode);
      // the same REST client in 038's collector: the node's answer to an unknown group is an HTTP error with its status
      var collector = new MetricsStoreProvider(new MetricsStoreOptions { RemoteStore = new RemoteMetricsStoreOptions { Port = _s.Store.Http } }).GetMetricsCollector();
      var request = new GetTelegrafMetricsRequest { TimestampFrom = _s.End - 3600, TimestampTo = _s.End, SamplingFactor = 1, ResourceGroup = "nosuchgroup", Host = "localhost" };
      var error = Assert.Throws<HttpRequestException>(() => collector.GetMetricsFromHost(request, "127.0.0.1", Uuid));
      // The exception carries the node's 400 status and the text of its error message.
      Assert.Equal((HttpStatusCode.BadRequest, true), (error.StatusCode, error.Message.Contains("'nosuchgroup' is unknown")));
    }
    finally {
      // The remote host is stopped before the file cleanup; using disposes it afterwards.
      remote.Host.Stop();
      if (created) {
        File.Delete(uuidFile);
      }
      if (newDir) {
        Directory.Delete(dir);
      }
    }
  }

  [Fact]
  public void StubStore_TakesMetricsAndAnswersAnEmptyList()
  {
    using var stub = StartStore(new JObject { ["Type"] = "Stub" });
    var client = stub.Client();
    Assert.Equal(HttpStatusCode.OK, Post(client, "api/v1/metrics", Batch(_s.End)).StatusCode);
    // Even after accepting the batch, the stub answers with exactly an empty items list.
    Assert.Equal("{\"items\":[]}", Post(client, "api/v1/metrics/query", QueryBody("cpu", 3600, 1, 1, _s.End)).Content.ReadAsStringAsync().Result);
    stub.Host.Stop();
  }

  [Fact]
  public void Resampling_CounterBecomesRatesAcrossAReset()
  {
    // Collects each sample the resampler saves, paired with its table, instead of writing to
    // InfluxDB.
    var store = new SampleStore();
    var manager = new MetricResamplerManager(Microsoft.Extensions.Options.Options.Create(new MetricResamplerOptions()), store);
    // a counter growing by 600 a minute, reset at minute 7
    manager.AddSamples(Enumerable.Range(0, 11).Select(i =>
      M(i * 60, "net", new { @interface = "eth0" }, new { bytes_recv = i == 7 ? 0L : 600L * i, bytes_sent = 0L })));

    double[] Of(string table) => store.Where(s => s.Table == table).Select(s => s.Metric.GetDoubleField("bytes_recv")).ToArray();
    // Minutes 1..6 each give 600/60 = 10. The reset at minute 7 gives 0 rather than a negative
    // rate. Minute 8 counts from 0, so 4800/60 = 80.
    Assert.Equal(new[] { 10.0, 10, 10, 10, 10, 10, 0, 80, 10, 10 }, Of("live"));
    Assert.Equal(new[] { 10.0 }, Of("day"));
    // after a gap in a gauge, its first sample starts the next 5-minute window
    manager.AddSamples(new[] { 0, 1, 2, 3, 4, 10, 11, 12, 13, 14, 15 }.Select(i => M(i * 60, "cpu", new { }, new { usage_idle = (double)i })));
    // Filters on the cpu plugin because the store still holds the earlier net samples.
    Assert.Equal(new[] { 2.0, 12.5 }, store.Where(s => s.Table == "day" && s.Metric.PluginName == "cpu").Select(s => s.Metric.GetDoubleField("usage_idle")));
  }

  [Fact]
  public void HostFilter_DropsMetricsOfOtherHostsAndUnknownTypes()
  {
    var filter = new MetricFilter();
    var unknown = M(0, "cpu", new { }, new { usage_idle = 1.0 });
    // A metric built by M passes the filter; only its Type is changed here.
    unknown.Type = TelegrafMetricType.Unknown;
    Assert.False(filter.IsInvalid(M(0, "cpu", new { }, new { usage_idle = 1.0 })));
    // The host tag "elsewhere" differs from this machine's DNS name.
    Assert.True(filter.IsInvalid(M(0, "cpu", new { }, new { usage_idle = 1.0 }, "elsewhere")));
    Assert.True(filter.IsInvalid(unknown));
  }

  [Fact]
  public void Processors_CleanTags_FixDiskIds_RenameMdstat_ConvertDataTypes()
  {
    var cleaned = M(0, "cpu", new { cpu = "cpu0", UTC_offset = "+0100" }, new { usage_idle = 1.0 });
    new CleanerMetricProcessor().ProcessMetric(cleaned);
    // UTC_offset is removed, while the cpu tag and the three tags that Metric adds remain.
    Assert.Equal(new[] { "cpu", "host", "machine_uuid", "plugin_name" }, cleaned.Tags.Keys.Order());

    // disk I/O: ID_WWN normalised, (short) serial taken, wwn looked up by serial or name, else the serial
    var diskio = new DiskIOMetricProcessor(new Disks());
    // Runs one diskio metric through the processor and returns the requested tags in order, with
    // null for a missing tag; every case also checks that no ID_ tag survives.
    string[] Disk(object tags, params string[] keys)
    {
      var m = M(0, "diskio", tags, new { reads = 1L });
      diskio.ProcessMetric(m);
      Assert.DoesNotContain(m.Tags.Keys, k => k.StartsWith("ID_"));
      return keys.Select(k => m.GetTagOrDefault(k)).ToArray();
    }
    // The 0x prefix is dropped and the rest lower-cased; the serial comes from ID_SERIAL.
    Assert.Equal(new[] { "5000c500a1b2c3d4", "S1" }, Disk(new { ID_WWN = "0x5000C500A1B2C3D4", ID_SERIAL = "S1" }, "wwn", "serial"));
    // A serial tag of "unknown" is replaced by ID_SERIAL_SHORT rather than the long ID_SERIAL, and
    // the wwn is then found by that serial.
    Assert.Equal(new[] { "5000aaa", "ABC" }, Disk(new { serial = "unknown", ID_SERIAL_SHORT = "ABC", ID_SERIAL = "ABC-LONG" }, "wwn", "serial"));
    // With no serial tags, the wwn is found by device name and the serial stays missing.
    Assert.Equal(new[] { "5000bbb", null }, Disk(new { name = "sdb" }, "wwn", "serial"));
    // Nothing is known for sdz, so the wwn falls back to the serial Q9.
    Assert.Equal(new[] { "Q9", "Q9" }, Disk(new { name = "sdz", ID_SERIAL = "Q9" }, "wwn", "serial"));

    // SMART: ids normalised, the missing one looked up by the other or by the device
    var smart = new SmartMetricProcessor(new Disks());
    string[] Smart(object tags)
    {
      var m = M(0, "smart", tags, new { temp_c = 30L });
      smart.ProcessMetric(m);
      return new[] { m.GetTagOrDefault("wwn"), m.GetTagOrDefault("serial_no") };
    }
    // The wwn loses its prefix and is lower-cased, and the serial is trimmed.
    Assert.Equal(new[] { "5000c500a1b2c3d4", "S1" }, Smart(new { wwn = "0x5000C500A1B2C3D4", serial_no = " S1 " }));
    Assert.Equal(new[] { "5000aaa", "ABC" }, Smart(new { serial_no = "ABC" }));
    // /dev/sdb matches the name lookups by its suffix, so both ids are filled in.
    Assert.Equal(new[] { "5000bbb", "XYZ" }, Smart(new { device = "/dev/sdb" }));

    // mdstat: arrays (with a personality) and disks become their own groups, flags become booleans
    var raid = M(0, "mdstat", new { personality = "raid1" }, new { active = 1L, degraded = 0L, disks_active = 2L });
    var member = M(0, "mdstat", new { name = "sda1" }, new { faulty = 0L });
    new MdstatMetricProcessor().ProcessMetric(raid);
    new MdstatMetricProcessor().ProcessMetric(member);
    // The flags 1 and 0 become true and false, while the count disks_active stays a long.
    Assert.Equal(new object[] { "mdstatraid", true, false, 2L }, new[] { raid.PluginName, raid.Fields["active"], raid.Fields["degraded"], raid.Fields["disks_active"] });
    // A metric without a personality tag becomes the disk group.
    Assert.Equal("mdstatdisk", member.PluginName);

    // data types: fields the group declares as double become double, others stay
    var typed = M(0, "cpu", new { }, new { usage_idle = 97L, usage_user = 3L });
    new DataTypeMetricProcessor().ProcessMetric(typed);
    Assert.Equal(new object[] { 97.0, 3L }, new[] { typed.Fields["usage_idle"], typed.Fields["usage_user"] });
  }

  /// <summary>
  /// Merges the given object into the MetricsStoreInterfaceProvider:PerformanceStore section of a
  /// new store's configuration, so only the store type and its settings change, and starts the
  /// store without certificates. It fails with the host's output if the start fails.
  /// </summary>
  private static MetricsStoreServiceTests.Service StartStore(JObject store)
  {
    var service = new MetricsStoreServiceTests.Service(j => ((JObject)j["MetricsStoreInterfaceProvider"]["PerformanceStore"]).Merge(store), certificates: false);
    Assert.True(service.Start(), service.Host.Output);
    return service;
  }

  /// <summary>9 hours of cpu, mem, net and diskio samples a minute apart, instant metrics, and a metric of another host.</summary>
  private static JObject Batch(long end)
  {
    var metrics = new JArray();
    for (int i = 0; i <= 540; i++) {
      // Sample i sits at end - 9h + 60i, so i = 540 falls exactly on end.
      long t = end - 9 * 3600 + i * 60;
      // Even i send usage_idle as a long and odd i as a double, so both number kinds reach the
      // store.
      metrics.Add(Metric(t, "cpu", new { cpu = "cpu-total", UTC_offset = "+0100" }, new { usage_idle = i % 2 == 0 ? (object)(long)(i % 10) : (double)(i % 10) }));
      metrics.Add(Metric(t, "mem", new { }, new { total = 1000L, available = 100L * (i % 10) }));
      // Counters grow linearly with i, so each per-second rate is constant.
      metrics.Add(Metric(t, "net", new { @interface = "eth0" }, new { bytes_recv = 600L * i, bytes_sent = 60L * i }));
      metrics.Add(Metric(t, "diskio", new { name = "sda", ID_WWN = "0x5000C500A1B2C3D4", ID_SERIAL = "S1" }, new { reads = 120L * i, writes = 60L * i, read_bytes = 1200L * i, write_bytes = 600L * i }));
    }
    // The instant metrics and the foreign host's metric are stamped one minute before end, so the
    // one-hour queries cover them.
    metrics.Add(Metric(end - 60, "procstat", new { pattern = "influxd" }, new { running = 1L }));
    metrics.Add(Metric(end - 60, "smart", new { device = "sda", wwn = "0x5000C500A1B2C3D4", serial_no = " S1 " }, new { temp_c = 30L }));
    metrics.Add(Metric(end - 60, "mdstat", new { personality = "raid1", name = "md0" }, new { active = 1L, degraded = 0L }));
    metrics.Add(Metric(end - 60, "cpu", new { cpu = "cpu-total" }, new { usage_idle = 99.0 }, "elsewhere"));
    return new JObject { ["metrics"] = metrics };
  }

  private static JObject Metric(long t, string plugin, object tags, object fields, string host = null)
  {
    // Adds host, plugin_name and machine_uuid to the given tags, overwriting any tags of the same
    // names, and wraps tags and fields in Telegraf's JSON metric shape.
    var tagsJson = JObject.FromObject(tags);
    tagsJson["host"] = host ?? Host;
    tagsJson["plugin_name"] = plugin;
    tagsJson["machine_uuid"] = Uuid;
    return new JObject { ["name"] = "metric", ["timestamp"] = t, ["tags"] = tagsJson, ["fields"] = JObject.FromObject(fields) };
  }

  /// <summary>
  /// The same JSON deserialized into a TelegrafMetric for the processor, filter and resampler
  /// tests.
  /// </summary>
  private static TelegrafMetric M(long t, string plugin, object tags, object fields, string host = null) => Metric(t, plugin, tags, fields, host).ToObject<TelegrafMetric>();

  /// <summary>
  /// Blocks on the async POST; for a JObject, ToString() yields its JSON text.
  /// </summary>
  private static HttpResponseMessage Post(HttpClient client, string path, object body) => client.PostAsync(path, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;

  /// <summary>
  /// The span ends at end and reaches span seconds back; the host is always localhost.
  /// </summary>
  private static JObject QueryBody(string group, long span, int factor, int range, long end) => new() {
    ["timestampFrom"] = end - span, ["timestampTo"] = end, ["samplingFactor"] = factor, ["samplingRange"] = range, ["resourceGroup"] = group, ["host"] = "localhost"
  };

  private JArray Query(HttpClient client, string group, long span, int factor, int range)
  {
    // Requires a 200 answer and returns its items array.
    var answer = Post(client, "api/v1/metrics/query", QueryBody(group, span, factor, range, _s.End));
    Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
    return (JArray)JObject.Parse(answer.Content.ReadAsStringAsync().Result)["items"];
  }

  /// <summary>
  /// Rounded to 4 decimals so averages such as 35/6 compare equal to the literals.
  /// </summary>
  private static IEnumerable<double> Values(JArray items, string field) => items.Select(i => Math.Round((double)i["fields"][field], 4));

  /// <summary>
  /// Values arrive as CSV text and are parsed culture-independently.
  /// </summary>
  private static IEnumerable<double> Values(List<Dictionary<string, string>> points, string field) => points.Select(p => Math.Round(double.Parse(p[field], CultureInfo.InvariantCulture), 4));

  /// <summary>The points of a measurement that the InfluxDB stand-in holds in a bucket, one row per time and series.</summary>
  private List<Dictionary<string, string>> Points(string bucket, string measurement)
  {
    using var http = new HttpClient();
    http.DefaultRequestHeaders.Add("Authorization", "Token t");
    // pivot turns each field into its own column, giving one row per time and series.
    var flux = $"from(bucket: \"{bucket}\") |> range(start: 0) |> filter(fn: (r) => r._measurement == \"{measurement}\") |> pivot(rowKey:[\"_time\"], columnKey: [\"_field\"], valueColumn: \"_value\")";
    var csv = Post(http, $"http://127.0.0.1:{_s.InfluxPort}/api/v2/query?org=miverel", new JObject { ["query"] = flux }).Content.ReadAsStringAsync().Result;
    var rows = new List<Dictionary<string, string>>();
    string[] header = null;
    // In annotated CSV an empty line ends a table, and the next line is the following table's
    // header.
    foreach (var line in csv.Split("\r\n")) {
      if (line.Length == 0) {
        header = null;
      }
      else if (header == null) {
        header = line.Split(',');
      }
      else {
        // Pairs header names with cells and drops unnamed columns, such as the leading empty one.
        rows.Add(header.Zip(line.Split(',')).Where(c => c.First.Length > 0).ToDictionary(c => c.First, c => c.Second));
      }
    }
    return rows;
  }

  /// <summary>
  /// Table holds the resampler's GroupId, such as live or day.
  /// </summary>
  private sealed class SampleStore : List<(string Table, TelegrafMetric Metric)>, IMetricSampleStore
  {
    public void SaveSample(IMetricResampler resampler, TelegrafMetric metric) => Add((resampler.GroupId, metric));

    /// <summary>
    /// Nothing is buffered, so there is nothing to flush.
    /// </summary>
    public void Flush() { }
  }

  private sealed class Disks : IDiskInfoProvider
  {
    public string GetWwnBySerial(string serial) => serial == "ABC" ? "5000aaa" : null;

    public string GetWwnByName(string devName) => devName.EndsWith("sdb") ? "5000bbb" : null;

    public string GetSerialByWwn(string wwn) => wwn == "5000aaa" ? "ABC" : null;

    public string GetSerialByName(string devName) => devName.EndsWith("sdb") ? "XYZ" : null;
  }
}
