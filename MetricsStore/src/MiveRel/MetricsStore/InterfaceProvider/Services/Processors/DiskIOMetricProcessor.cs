/*
 * Normalises disk identity tags on diskio metrics; metrics from other plugins return unchanged.
 * The wwn tag is filled first from ID_WWN. If that is missing, it is looked up through
 * IDiskInfoProvider by serial, then by device name. As a last resort it falls back to the serial
 * itself. The serial is cleaned with DiskHelper.FixDiskId, and ID_SERIAL_SHORT or ID_SERIAL
 * replace it when it is empty or "unknown". The raw ID_* tags are removed at the end, so
 * downstream code, such as the diskio plugin options keyed on "wwn", sees only the normalised
 * tags.
 */
using DraroVia.Utils.Linux.IO;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using System;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Processors
{
    internal sealed class DiskIOMetricProcessor : IMetricProcessor
    {
        /// <summary>
        /// A serial equal to this value is treated the same as a missing serial.
        /// </summary>
        private const string UnknownSerial = "unknown";

        private readonly IDiskInfoProvider _diskProvider;
        private readonly NLog.ILogger _logger = DraroVia.Common.Log.PlatformLogManager.GetDefaultLogger();

        public DiskIOMetricProcessor(IDiskInfoProvider diskProvider)
        {
            _diskProvider = diskProvider ?? throw new ArgumentNullException(nameof(diskProvider));
        }

        public void ProcessMetric(TelegrafMetric metric)
        {
            if (metric.Plugin != PluginType.DiskIO)
            {
                return;
            }

            // Get WWN ID of the disk drive
            string oldWwn = null;
            // oldWwn keeps the raw ID_WWN value for the change log at the end. The tag itself
            // receives the FixDiskId result.
            if (metric.TryGetTag("ID_WWN", out var idWwn))
            {
                oldWwn = idWwn;
                metric.Tags["wwn"] = DiskHelper.FixDiskId(idWwn);
            }

            // Get SERIAL of the disk drive
            string oldSerial = null;
            // The raw serial is kept in oldSerial, and the serial tag is overwritten with the
            // fixed value.
            if (metric.TryGetTag("serial", out var idSerial))
            {
                oldSerial = idSerial;
                idSerial = DiskHelper.FixDiskId(idSerial);
                metric.Tags["serial"] = idSerial;
            }

            // Some disks (spare) have no serial number but they provide short serial in the properties.
            if (string.IsNullOrEmpty(idSerial) || idSerial == UnknownSerial)
            {
                metric.RemoveTag("serial");
                
                // The || short-circuits: ID_SERIAL_SHORT is preferred, and ID_SERIAL is read only
                // when the short form is absent.
                if ((metric.TryGetTag("ID_SERIAL_SHORT", out idSerial) || metric.TryGetTag("ID_SERIAL", out idSerial)) )                {
                    metric.Tags["serial"] = DiskHelper.FixDiskId(idSerial);
                }
            }

            // Look up wwn by serial or by name if it is missing
            if (!metric.TagExists("wwn")  && metric.TryGetTag("serial", out idSerial))                
            {
                idWwn = _diskProvider.GetWwnBySerial(idSerial);
                if (!string.IsNullOrEmpty(idWwn))
                {
                    metric.Tags["wwn"] = idWwn;
                }
            }
            // The lookup by device name runs only when the lookup by serial found nothing.
            if (!metric.TagExists("wwn") && metric.TryGetTag("name", out var name))
            {
                idWwn = _diskProvider.GetWwnByName(name);
                if (!string.IsNullOrEmpty(idWwn))
                {
                    metric.Tags["wwn"] = idWwn;
                }
            }

            // Fallback to (short) serial if wwn is null or empty
            if (!metric.TagExists("wwn") && !string.IsNullOrEmpty(idSerial))
            {
                idWwn = idSerial;
                metric.Tags["wwn"] = idWwn;
                _logger.Debug("Tag 'wwn' doesn`t provided, falling back its value to serial '" + idSerial + "'");
            }

            // The raw tags are dropped only after every step above has had a chance to read them.
            metric.RemoveTag("ID_WWN");
            metric.RemoveTag("ID_SERIAL");
            metric.RemoveTag("ID_SERIAL_SHORT");

            // Logging
            if (oldWwn != idWwn)
            {
                _logger.Debug("Tag 'wwn' fixed [old: '{0}', new: '{1}']", oldWwn, idWwn);
            }
            else if (string.IsNullOrEmpty(idWwn))
            {
                // This is reached when nothing changed and no WWN value exists, meaning no source
                // produced one.
                _logger.Warn("Disk WWN not found [{@0}]", metric);
            }

            // The same comparison is made for the serial: the raw tag value against the last value
            // idSerial took.
            if (oldSerial != idSerial)
            {
                _logger.Debug("Tag 'serial_no' fixed [old: '{0}', new: '{1}']", oldSerial, idSerial);
            }
            else if (string.IsNullOrEmpty(idSerial))
            {
                _logger.Warn("Disk Serial not found [{@0}]", metric);
            }
        }
    }
}
