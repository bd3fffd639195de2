/*
 * Adds the file format version, the telemetry count, and the alarm and telemetry lists to the
 * telemetry file contract.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Core.Interfaces
{
    public partial interface ITelemetryFile
    {
        public Double FormatVersion { get; set; }
        public UInt32 TelemetryCount { get; set; }
        public List<Alarm> Alarms { get; set; }
        public List<Telemetry> Telemetries { get; set; }
    }
}
