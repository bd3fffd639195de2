/*
 * One timestamped set of readings from a device, keyed by sensor name.
 */
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

public class Telemetry : ITelemetry
{
    public Guid Id { get; init; }
    public string SerNo { get; set; }
    public DateTime Timestamp { get; set; }
    /// <summary>
    /// Dictionary of sensor names and readings
    /// </summary>
    public Dictionary<string, double> SensorReadings { get; set; }
    public Telemetry()
    {
        // Each instance gets a fresh Guid, which an object initializer can still replace.
        // Timestamp is left at its default.
        Id = Guid.NewGuid();
        SerNo = string.Empty;
        SensorReadings = new();
    }
}
