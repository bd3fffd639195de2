/*
 * One alarm occurrence: identity, device serial, names, unit, a timestamp and an end time, plus
 * the setpoint and the reading.
 */
using Jalmebex.Particulates.Enums;

namespace Jalmebex.Particulates.Interfaces;

public interface IAlarm : IId, ISerialNumber, IName, ISensorName, IUnit, ITimestamp
{
    double Setpoint { get; set; }
    double Reading { get; set; }
    DateTime EndTime { get; set; }
}
