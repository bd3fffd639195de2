/*
 * Telemetry file contract: Id, name, serial number, selection flag and start timestamp come from
 * shared interfaces, and it adds the filename, alarms, end time and insertion time.
 */
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Core.Interfaces;

public partial interface ITelemetryFile : IId, IName, ISerialNumber, ISelected, ITimestamp
{
    string Filename { get; set; }
    List<ISensorAlarm> SensorAlarms { get; set; }
    DateTime EndTimestamp { get; set; }
    DateTime Inserted { get; set; }
}
