/*
 * An identified, timestamped set of readings for one device serial.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface ITelemetry : IId, ISerialNumber, ITimestamp
{
    /// <summary>
    /// Dictionary of sensor names and readings
    /// </summary>
    Dictionary<string, double> SensorReadings { get; set; }
}
