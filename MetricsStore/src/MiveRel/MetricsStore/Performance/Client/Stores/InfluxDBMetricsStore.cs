/*
 * Reads and writes performance metrics in InfluxDB through the InfluxDB .NET client. The
 * constructor sets up the client's trace logging and builds a client that authenticates with a
 * configured token, or with one fetched by username and retried. It then probes the server with a
 * query, also retried. GetMetrics picks a bucket from the resource group and time span, builds a
 * Flux query and maps the rows to DTOs. SaveMetrics turns DTOs into points and writes them to the
 * requested bucket. If a read or write fails, the client is rebuilt once without retries and the
 * operation is repeated once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using MetricsStore.Utils.Influx;
using DraroVia.Common.Log;
using MiveRel.MetricsStore.Performance.Client.DTO;
using MiveRel.MetricsStore.Performance.Client.Options;
using MiveRel.MetricsStore.Performance.Client.Utils;
using DraroVia.PerformanceManagement;
using InfluxDB.Client;
using InfluxDB.Client.Core.Exceptions;
using InfluxDB.Client.Writes;
using NLog;
using DraroVia.Utils;

namespace MiveRel.MetricsStore.Performance.Client.Stores
{

    internal class InfluxDBMetricsStore : IMetricsStore
    {
        /// <summary>
        /// Shared by all instances and incremented atomically in GetLoggerName, so each store gets
        /// its own logger name.
        /// </summary>
        private static int s_clientNumber;

        private readonly InfluxDBMetricsStoreOptions _options;
        private readonly MetricsStoreSamplingOptions _samplingOptions;
        /// <summary>
        /// Upper bound applied to query.TimestampTo in GetMetrics before it goes into the Flux
        /// range.
        /// </summary>
        private const long MaxTimestamp = 9023372036854775807L;
        /// <summary>
        /// Not readonly because GetMetrics and SaveMetrics replace it with a new client after a
        /// failed call.
        /// </summary>
        private InfluxDBClient _client;
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger(GetLoggerName());
        private readonly InfluxDBMetricMapper _mapper = new();
        /// <summary>
        /// Bucket used by GetTableName for current-value queries, whatever tables are configured.
        /// </summary>
        private const string LiveTableName = "live";
        private const string InfluxClientTraceListenerName = "InfluxClientTraceListener";
        private const string InfluxClientTraceLogFile = "/var/log/miverel/miverel-metrics-store/influx_client.log";

        /// <summary>
        /// Blocks the calling thread with Thread.Sleep between attempts. It throws if the token or
        /// the connection check still fails after the configured number of attempts.
        /// </summary>
        public InfluxDBMetricsStore(InfluxDBMetricsStoreOptions options, MetricsStoreSamplingOptions samplingOptions)
        {
            _logger.Info("Initialization started [{@0}]", new { options = MaskForLogging(options), samplingOptions });
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _samplingOptions = samplingOptions ?? throw new ArgumentNullException(nameof(samplingOptions));
            ConfigureTraceListener(_options);
            _client = CreateInfluxDbClient(options.MaxConnectionRetriesOnInit, options.ConnectionRetryDelayOnInit);
            EnsureConnection(_client, _options.Organization, options.MaxConnectionRetriesOnInit, options.ConnectionRetryDelayOnInit);

            _logger.Info($"{nameof(InfluxDBMetricsStore)} was initialized successfully!");
        }

        /// <summary>
        /// The retries value counts total attempts, because the catch filter decrements it before
        /// testing. With retries = 5, failures 1 to 4 leave 4, 3, 2, 1 and are caught; the fifth
        /// failure leaves 0 and propagates. With the default 0, the first failure propagates at
        /// once.
        /// </summary>
        private InfluxDBClient CreateInfluxDbClient(int retries = 0, TimeSpan? retryDelay = null)
        {
            var builder = InfluxDBClientOptions.Builder.CreateNew().Url(_options.Url).TimeOut(_options.Timeout);
            // When a token is configured, the fetch loop is skipped entirely and no retry applies.
            if (!string.IsNullOrEmpty(_options.Token))
            {
                builder = builder.AuthenticateToken(_options.Token);
            }
            else
            {
                while (true)
                {
                    try
                    {
                        var token = InfluxAuthHelper.GetInfluxAPIToken(_options.Username);
                        builder = builder.AuthenticateToken(token);
                        break;
                    }
                    catch (Exception e) when ((retries -= 1) > 0)
                    {
                        // With no delay given, attempts follow each other without a pause.
                        var delay = retryDelay ?? default(TimeSpan);
                        _logger.Error(e, "Failed to establish a connection to the InfluxDB [attemptsLeft: '{0}', nextAttemptIn: '{1}']", retries, delay.ToPrettyString());
                        Thread.Sleep(delay);
                    }
                }

            }

            return InfluxDBClientFactory.Create(builder.Build());
        }

        /// <summary>
        /// Trace.Listeners is process-wide, so this affects every Trace user in the process. When
        /// logging is enabled, the check by name stops a second store instance from clearing and
        /// re-adding the listener. Setup errors are only logged. When logging is disabled, all
        /// listeners are removed.
        /// </summary>
        private void ConfigureTraceListener(InfluxDBMetricsStoreOptions options)
        {
            if (options.EnableInfluxDbClientInternalLog)
            {
                if (System.Diagnostics.Trace.Listeners[InfluxClientTraceListenerName] == null)
                {
                    try
                    {
                        System.Diagnostics.Trace.Listeners.Clear();
                        var fileTraceListener = new FileTraceListener(InfluxClientTraceLogFile, InfluxClientTraceListenerName);
                        fileTraceListener.TraceOutputOptions = TraceOptions.DateTime;
                        System.Diagnostics.Trace.Listeners.Add(fileTraceListener);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Failed to configure trace listener for InfluxDB Client!");
                    }
                }
            }
            else
            {
                System.Diagnostics.Trace.Listeners.Clear();
            }
        }

        /// <summary>
        /// Disposes whichever client is current, which may be one rebuilt after a failure.
        /// </summary>
        public void Dispose() => _client.Dispose();

        public List<T> GetMetrics<T>(DtoMetricsQuery query) where T : DtoMetricBase
        {
            _logger.DebugContext("Begin getting metrics").BindAsJson("Query", query).Log();

            var resourceGroup = ResourceGroups.GetResourceGroup(typeof(T));
            // Instant resource groups are always read from the instant table, regardless of the
            // query's range or sampling.
            var isInstant = _samplingOptions.InstantResourceGroups.Contains(resourceGroup);
            string tableName;
            if (isInstant)
            {
                tableName = _samplingOptions.InstantTableName;
            }
            else
            {
                tableName = GetTableName(query);
            }

            long to, from;
            // Current values are taken over the whole span from the Unix epoch to now, and the
            // last() step below keeps only the newest row.
            if (query.OnlyCurrentValues)
            {
                to = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
                from = new DateTimeOffset(DateTime.UnixEpoch).ToUnixTimeSeconds();
            }
            else
            {
                to = Math.Min(query.TimestampTo, MaxTimestamp);
                from = query.TimestampFrom;
            }

            var builder = new StringBuilder();
            builder.Append($"from(bucket: \"{tableName}\") ");
            builder.Append($"|> range(start: {@from}, stop: {to}) ");

            // last(column: "_time") keeps the final record of each series, which gives the latest
            // value.
            if (isInstant || query.OnlyCurrentValues)
            {
                builder.Append("|>last(column: \"_time\") ");
            }
            builder.Append($"|> filter(fn: (r) =>  r._measurement == \"{resourceGroup}\") ");

            // Downsampling applies only to historical, sampled queries. For example, SamplingRange
            // Hour with SamplingFactor 2 gives a step of 7200, which becomes "every: 7200s" with
            // mean values and no empty windows.
            if (!isInstant && !query.OnlyCurrentValues && query.SamplingRange != EDataSamplingRange.Instant)
            {
                var samplingStep = GetSamplingStepInSeconds(query.SamplingRange, query.SamplingFactor);
                builder.Append($"|> aggregateWindow(every: {samplingStep}s, fn: mean, createEmpty: false) ");
            }

            // Pivot turns the per-field rows into one row per timestamp, with a column for each
            // field.
            builder.Append($"|> pivot(rowKey:[\"_time\"], columnKey: [\"_field\"], valueColumn: \"_value\") ");

            var fluxString = builder.ToString();
            _logger.Debug("Raw influx query:{0}{1}", Environment.NewLine, fluxString);

            var sw = Stopwatch.StartNew();
            List<T> result;
            try
            {
                result = _client
                    .GetQueryApi(_mapper)
                    .QueryAsync<T>(fluxString, _options.Organization)
                    .Result;
                
                sw.Stop();
            }
            catch
            {
                _client.Dispose();
                _client = CreateInfluxDbClient();
                EnsureConnection(_client, _options.Organization);
                sw.Restart();
                result = _client
                    .GetQueryApi(_mapper)
                    .QueryAsync<T>(fluxString, _options.Organization)
                    .Result;
                sw.Stop();
            }

            _logger.Debug("End getting metrics. Number of metrics: {0}. [executionTime: '{1}ms']", result.Count, sw.ElapsedMilliseconds);
            _logger.Trace("End getting metrics. Metrics: {@0}", result);

            return result;
        }

        /// <summary>
        /// SaveToInstant overwrites the request's TableName. The name is validated before the empty
        /// check, so an invalid name throws even when there are no metrics.
        /// </summary>
        public void SaveMetrics(DtoSaveMetricsRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if (request.SaveToInstant)
                request.TableName = _samplingOptions.InstantTableName;
            EnsureTableName(request.TableName);

            if (!request.Metrics.Any())
                return; // there is nothing to insert

            _logger.DebugContext("Begin saving {0} metrics to bucket '{1}'", request.Metrics.Count(), request.TableName)
                .BindAsJson("metricsToBeSaved", request.Metrics).Log();
            
            try
            {
                var metrics = new List<PointData>();
                foreach (var metric in request.Metrics)
                {
                    // The measurement name comes from the tag keyed by MeasurementTagName,
                    // "plugin_name" by default. Every other tag is copied as an InfluxDB tag.
                    var pointData = PointData.Measurement(metric.Tags[_options.MeasurementTagName]);
                    foreach (var tag in metric.Tags)
                    {
                        if (!tag.Key.Equals(_options.MeasurementTagName))
                            pointData = pointData.Tag(tag.Key, tag.Value); //it requires unique values for each metric
                    }

                    foreach (var field in metric.Fields)
                    {
                        pointData = pointData.AddFieldByType(field);
                    }

                    // Metric timestamps are written with seconds precision.
                    pointData = pointData.Timestamp(metric.TimeStamp, InfluxDB.Client.Api.Domain.WritePrecision.S);
                    metrics.Add(pointData);
                }

                try
                {
                    using (var writeApi = _client.GetWriteApi())
                    {
                        writeApi.WritePoints(metrics, request.TableName, _options.Organization);
                    }
                }
                catch
                {
                    _client.Dispose();
                    _client = CreateInfluxDbClient();
                    EnsureConnection(_client, _options.Organization);
                    using (var writeApi = _client.GetWriteApi())
                    {
                        writeApi.WritePoints(metrics, request.TableName, _options.Organization);
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Debug(exc, "Error occurred while saving performance metrics to InfluxDB!");
                throw;
            }
            
            _logger.Debug("End saving {0} metrics to bucket '{1}'", request.Metrics.Count(), request.TableName);
        }

        /// <summary>
        /// Sends a small query to the "_tasks" bucket to prove the server answers. Only failures
        /// whose base exception is not an InfluxException are retried, with the same attempt
        /// counting as CreateInfluxDbClient. An InfluxException, or a failure once attempts run
        /// out, falls to the second catch, which logs and rethrows.
        /// </summary>
        private void EnsureConnection(InfluxDBClient client, string organization, int retries = 0, TimeSpan? retryDelay = null)
        {
            var bucket = "_tasks";
            // In flux query you need to get/query some data from bucket, otherwise you'll get an error that bucket cannot be found.
            // Here we try to query the bucket that should exist already.
            var dummyQuery = $"from(bucket: \"{bucket}\") |> range(start: -1h)";
            while (true)
            {
                try
                {
                    var _ = client.GetQueryApi().QueryAsync(dummyQuery, organization).Result;
                }
                catch (Exception e) when (e.GetBaseException() is not InfluxException && (retries -= 1) > 0)
                {
                    // catch an exception which is not derived from InfluxException, as currently the QueryAsync returns an error when the bucket does not exist
                    var delay = retryDelay ?? default(TimeSpan);
                    _logger.Error(e, "Failed to establish a connection to the InfluxDB [attemptsLeft: '{0}', nextAttemptIn: '{1}']", retries, delay.ToPrettyString());
                    Thread.Sleep(delay);
                    continue;
                }
                catch
                {
                    _logger.Error("Failed to initialize InfluxDB store: could not connect to InfluxDB!");
                    // It's a protection if InfluxDB failed in a way the exception is not derived from InfluxException.
                    throw;
                }

                break; //if we were able to send request - exit the wait-loop 
            }
        }

        /// <summary>
        /// A valid name is non-empty, at most 32 characters long, and accepted by
        /// DtoSaveMetricsRequest.ValidateTableName.
        /// </summary>
        private static void EnsureTableName(string tableName)
        {
            if (string.IsNullOrEmpty(tableName) || tableName.Length > 32 || !DtoSaveMetricsRequest.ValidateTableName(tableName))
            {
                throw new ArgumentException($"Table name is invalid: {tableName}.", nameof(tableName));
            }
        }

        private string GetTableName(DtoMetricsQuery query)
        {
            if (query.OnlyCurrentValues)
            {
                return LiveTableName;
            }

            var timeDiff = query.TimestampTo - query.TimestampFrom;
            // Takes the first table whose TTL covers the queried span, which assumes Tables is
            // ordered by rising TTL. With the defaults, a 3-hour span (10800 s) skips "live" (TTL
            // 7200 s) and selects "day" (TTL 90000 s). Spans longer than every TTL fall back to
            // the last table.
            var table = _samplingOptions.Tables.FirstOrDefault(i => i.Ttl.InSeconds >= timeDiff) ?? _samplingOptions.Tables.Last();
            int samplingStep = GetSamplingStepInSeconds(query.SamplingRange, query.SamplingFactor);
            // The sampling step may not be finer than the table's flush interval. For "day" (flush
            // 300 s), Minute with factor 1 (60 s) throws, while factor 5 (300 s) is accepted.
            if (query.SamplingRange != EDataSamplingRange.Instant && table.FlushInterval.InSeconds > samplingStep)
            {
                throw new ArgumentException("Sampling range or/and sampling factor is invalid. Upsampling not supported.");
            }

            return table.Name;
        }

        /// <summary>
        /// Counts a month as 30 days. Instant and any other unlisted range give 0.
        /// </summary>
        private static int GetSamplingStepInSeconds(EDataSamplingRange samplingRange, int samplingFactor) => samplingRange switch
        {
            EDataSamplingRange.Minute => samplingFactor * 60,
            EDataSamplingRange.Hour => samplingFactor * 60 * 60,
            EDataSamplingRange.Day => samplingFactor * 60 * 60 * 24,
            EDataSamplingRange.Month => samplingFactor * 60 * 60 * 24 * 30,
            EDataSamplingRange.Second => samplingFactor,
            _ => 0
        };

        /// <summary>
        /// When sensitive data is hidden, a deep copy gets the placeholders, so the live options
        /// keep their real credentials.
        /// </summary>
        private static InfluxDBMetricsStoreOptions MaskForLogging(InfluxDBMetricsStoreOptions options)
        {
            if (PlatformLogManager.ShowSensitiveData)
                return options;

            options = global::MetricsStore.Utils.JsonHelper.DeepClone(options);
            options.Username = PlatformLogManager.SensitiveDataPlaceholder;
            options.Password = PlatformLogManager.SensitiveDataPlaceholder;
            options.Token = PlatformLogManager.SensitiveDataPlaceholder;
            return options;
        }
        
        /// <summary>
        /// Builds a name from the type name, the first 8 characters of a new GUID and the instance
        /// counter, in the form "InfluxDBMetricsStore:xxxxxxxx_3".
        /// </summary>
        private static string GetLoggerName()
        {
            var clientNumber = Interlocked.Increment(ref s_clientNumber);
            var randomSuffix = Guid.NewGuid().ToString().Substring(0, 8);
            return $"{nameof(InfluxDBMetricsStore)}:{randomSuffix}_{clientNumber}";
        }
    }
}
