/*
 * Implements the contents part of ITelemetryFile, with format version, telemetry count, and alarm
 * and telemetry lists as plain auto-properties.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Core.Models
{
    public partial class TelemetryFile
    {
        public Double FormatVersion { get; set; }
        public UInt32 TelemetryCount { get; set; }
        public List<Alarm> Alarms { get; set; }
        public List<Telemetry> Telemetries { get; set; }
    }
}
