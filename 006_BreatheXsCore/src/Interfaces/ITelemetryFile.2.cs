using System;
using System.Collections.Generic;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Core.Interfaces
{
    public interface ITelemetryFile
    {
        public String Id { get; set; }
        public Double FormatVersion { get; set; }
        public String Filename { get; set; }
        public DateTime FirstTelemetry { get; set; }
        public DateTime LastTelemetry { get; set; }
        public UInt32 TelemetryCount { get; set; }
        public AlarmDefinition AlarmDefinition { get; set; }
        public List<Alarm> Alarms { get; set; }
        public List<Telemetry> Telemetries { get; set; }
    }
}
