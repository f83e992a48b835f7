/*
 * Repairs disk identity tags on SmartRaw metrics and ignores other plugins. A missing wwn or
 * serial_no is looked up through IDiskInfoProvider, a present one is rewritten with
 * DiskHelper.FixDiskId, and the outcome is logged.
 */
using NLog;
using DraroVia.Common.Log;
using DraroVia.Utils.Linux.IO;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using System;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Processors
{
    internal sealed class SmartMetricProcessor : IMetricProcessor
    {
        private readonly IDiskInfoProvider _diskProvider;
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public SmartMetricProcessor(IDiskInfoProvider diskProvider)
        {
            _diskProvider = diskProvider ?? throw new ArgumentNullException(nameof(diskProvider));
        }

        public void ProcessMetric(TelegrafMetric metric)
        {
            if (metric.Plugin != PluginType.SmartRaw)
            {
                return;
            }

            bool hasWwn = metric.TryGetTag("wwn", out string wwn) && !string.IsNullOrEmpty(wwn);
            bool hasSerial = metric.TryGetTag("serial_no", out string serial) && !string.IsNullOrEmpty(serial);
            bool hasDevice = metric.TryGetTag("device", out string device) && !string.IsNullOrEmpty(device);

            string oldWwn = wwn;
            string oldSerial = serial;

            // The wwn is settled first so that a wwn found by lookup can feed the serial lookup
            // below; the lookup tries the serial, then the device name. For example, tags
            // serial_no 'S1' and device 'sda' without a wwn try GetWwnBySerial('S1') and, if that
            // yields nothing, GetWwnByName('sda').
            if (!hasWwn)
            {
                if (hasSerial)
                {
                    wwn = _diskProvider.GetWwnBySerial(serial);
                    hasWwn = !string.IsNullOrEmpty(wwn);
                }

                if (!hasWwn && hasDevice)
                {
                    wwn = _diskProvider.GetWwnByName(device);
                    hasWwn = !string.IsNullOrEmpty(wwn);
                }

                if (hasWwn)
                {
                    metric.Tags["wwn"] = wwn;
                }
            }
            else
            {
                // Only the tag gets the fixed form. The local wwn keeps the raw value, which a
                // later GetSerialByWwn call and the log comparison use.
                metric.Tags["wwn"] = DiskHelper.FixDiskId(wwn);
            }

            // The serial lookup tries the wwn first, then the device name. The tag is written only
            // when a non-empty serial was found.
            if (!hasSerial)
            {
                if (hasWwn)
                {
                    serial = _diskProvider.GetSerialByWwn(wwn);
                    hasSerial = !string.IsNullOrEmpty(serial);
                }

                if (!hasSerial && hasDevice)
                {
                    serial = _diskProvider.GetSerialByName(device);
                    hasSerial = !string.IsNullOrEmpty(serial);
                }

                if (hasSerial)
                {
                    metric.Tags["serial_no"] = serial;
                }
            }
            else
            {
                metric.Tags["serial_no"] = DiskHelper.FixDiskId(serial);
            }

            // Only lookups change the local values, so a FixDiskId rewrite is not reported here. A
            // warning means the value is still empty after the lookups.
            if (oldWwn != wwn)
            {
                _logger.Debug("Tag 'wwn' fixed [old: '{0}', new: '{1}']", oldWwn, wwn);
            }
            else if (string.IsNullOrEmpty(wwn))
            {
                _logger.Warn("Disk WWN not found [{@0}]", metric);
            }

            if (oldSerial != serial)
            {
                _logger.Debug("Tag 'serial_no' fixed [old: '{0}', new: '{1}']", oldSerial, serial);
            }
            else if (string.IsNullOrEmpty(serial))
            {
                _logger.Warn("Disk Serial not found [{@0}]", metric);
            }
        }
    }
}
