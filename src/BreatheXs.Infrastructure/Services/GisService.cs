/*
 * Builds a plain-text map-marker tooltip from one telemetry record: the device name, the record's
 * timestamp in local time, then one line per sensor reading with its unit. Units are found by
 * matching each reading's key against the device's sensor names. Any error is logged and rethrown.
 */
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Text;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Extensions;

namespace BreatheXs.Infrastructure.Services
{
    public class GisService : IGisService
    {
        private readonly ILogger<GisService> _logger;

        public GisService(ILogger<GisService> logger)
        {
            _logger = logger;
        }

        public string GenerateMapMarkerTooltip(IDevice device, ITelemetry telemetry)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                // If either argument is null, the result is an empty string rather than an
                // exception.
                if (device != null && telemetry != null)
                {
                    builder.Append($"{device.Name}:");
                    builder.Append($"\nTime - {telemetry.Timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")}");
                    foreach (var sensorReading in telemetry.SensorReadings)
                    {
                        // For example, key "Temp" with value 21.5 gives "\nTemp - 21.5", then the
                        // unit's display name with no space before it.
                        builder.Append($"\n{sensorReading.Key} - {sensorReading.Value}{GetUnits(sensorReading.Key, device.Sensors)}");
                    }
                }
                return builder.ToString();
            }
            catch (Exception e)
            {
                _logger.LogError(e, nameof(GenerateMapMarkerTooltip));
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Linear search where the first sensor whose name equals the key (case-sensitive) wins,
        /// and an unmatched key yields no unit.
        /// </summary>
        private static string GetUnits(string sensorName, List<ISensor> sensors)
        {
            foreach (var sensor in sensors)
            {
                if (sensor.SensorName == sensorName)
                {
                    return sensor.Unit.GetDisplayName();
                }
            }

            return string.Empty;
        }
    }
}
