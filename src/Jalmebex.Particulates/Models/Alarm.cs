/*
 * Holds one alarm event: the device and sensor, the unit and setpoint in force, the triggering
 * reading, and start and end times. Every constructor assigns a new random Id. The two filled-in
 * constructors mark both times as UTC, and ToString joins the fields with spaces for display.
 */
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Extensions;
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

/// <summary>
///     Alarm class
/// </summary>
public sealed class Alarm : IAlarm
{
    /// <summary>
    ///     Default constructor
    /// </summary>
    public Alarm()
    {
        // Strings start empty, while times stay at the DateTime default and numbers at zero until
        // assigned.
        Id = Guid.NewGuid();
        Name = string.Empty;
        SerNo = string.Empty;
        SensorName = string.Empty;
    }

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="sensorAlarm">alarm</param>
    /// <param name="startTime">start timestamp</param>
    /// <param name="endTime">end timestamp</param>
    /// <param name="reading">sensor reading</param>
    public Alarm(ISensorAlarm sensorAlarm, DateTime startTime, DateTime endTime, double reading)
    {
        Id = Guid.NewGuid();
        SerNo = sensorAlarm.SerNo;
        // In this constructor, Name is set to the serial number.
        Name = SerNo;
        SensorName = sensorAlarm.SensorName;
        // SpecifyKind only relabels the value as UTC without shifting the clock time, so a local
        // time passed in keeps its hour and is then labelled UTC.
        Timestamp = DateTime.SpecifyKind(startTime, DateTimeKind.Utc);
        EndTime = DateTime.SpecifyKind(endTime, DateTimeKind.Utc);
        Reading = reading;
        Unit = sensorAlarm.Unit;
        // Setpoint and unit are copied when the alarm is created, so later changes to the sensor
        // alarm do not alter this record.
        Setpoint = sensorAlarm.Setpoint;
    }

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="serNo">serial number</param>
    /// <param name="name">name</param>
    /// <param name="sensor">sensor</param>
    /// <param name="startTime">start timestamp</param>
    /// <param name="endTime">end timestamp</param>
    /// <param name="reading">sensor reading</param>
    /// <param name="setPoint">sensor set point</param>
    public Alarm(string serNo, string name, ISensor sensor, DateTime startTime, DateTime endTime, double reading, double setPoint)
    {
        Id = Guid.NewGuid();
        SerNo = serNo;
        Name = name;
        SensorName = sensor.SensorName;
        Timestamp = DateTime.SpecifyKind(startTime, DateTimeKind.Utc);
        EndTime = DateTime.SpecifyKind(endTime, DateTimeKind.Utc);
        Reading = reading;
        Unit = sensor.Unit;
        // Here the setpoint is passed in separately, while the unit and sensor name come from the
        // sensor.
        Setpoint = setPoint;
    }

    /// <summary>
    ///     Id
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    ///     Serial number
    /// </summary>
    public string SerNo { get; set; }

    /// <summary>
    ///     Name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    ///     Sensor name
    /// </summary>
    public string SensorName { get; set; }

    /// <summary>
    ///     Unit
    /// </summary>
    public Units Unit { get; set; }

    /// <summary>
    ///     Setpoint
    /// </summary>
    public double Setpoint { get; set; }

    /// <summary>
    ///     Sensor reading
    /// </summary>
    public double Reading { get; set; }

    /// <summary>
    ///     Date timestamp
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    ///     End date timestamp
    /// </summary>
    public DateTime EndTime { get; set; }

    /// <summary>
    ///     ToString method
    /// </summary>
    /// <returns>Formatted string</returns>
    public override string ToString()
    {
        // Unit appears by its display name, and both timestamps use the current culture's default
        // DateTime format.
        return $"{SerNo} {Name} {SensorName} {Unit.GetDisplayName()} {Setpoint} {Reading} {Timestamp} {EndTime}";
    }
}
