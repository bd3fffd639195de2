/*
 * Record that ties a telemetry file name to a device serial number, the span from its start to end
 * timestamp, and the sensor alarms that go with it; each instance gets a new Guid.
 */
using BreatheXs.Core.Interfaces;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Core.Models;

public partial class TelemetryFile : ITelemetryFile
{
    public TelemetryFile(string serialNumber, string name, DateTime startTimestamp, DateTime endTimestamp,
        string filename, List<ISensorAlarm> sensorAlarms)
    {
        Id = Guid.NewGuid();
        Name = name;
        SerNo = serialNumber;
        Timestamp = startTimestamp;
        EndTimestamp = endTimestamp;
        Filename = filename;
        // The caller's list is stored by reference, so later changes to that list show up here.
        SensorAlarms = sensorAlarms;
        // Inserted is taken in UTC, while the start and end timestamps keep whatever kind of
        // DateTime the caller passed.
        Inserted = DateTime.UtcNow;
    }

    public Guid Id { get; init; }
    public string SerNo { get; set; }
    public string Name { get; set; }
    public DateTime Timestamp { get; set; }
    public DateTime EndTimestamp { get; set; }
    public string Filename { get; set; }
    public List<ISensorAlarm> SensorAlarms { get; set; }
    public DateTime Inserted { get; set; }
    public bool IsSelected { get; set; }
}
