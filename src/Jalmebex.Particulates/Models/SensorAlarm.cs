/*
 * Holds one alarm setpoint for a sensor: the addresses of its enable flag, reading and setpoint, a
 * comparison formula, and its Enabled and Triggered state. Both constructors start with an empty
 * serial number and name, a zero setpoint and Triggered false. They differ only in whether the
 * formula is supplied or defaults.
 */
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

public class SensorAlarm : ISensorAlarm
{
    public int MajorVersion { get; }
    public int MinorVersion { get; }
    public int PatchVersion { get; }
    public string SensorName { get; set; }
    public object EnabledAddress { get; set; }
    public object SensorAddress { get; set; }
    public object SetpointAddress { get; set; }
    public string SerNo { get; set; }
    public string Formula { get; set; }
    public double Setpoint { get; set; }
    public Units Unit { get; set; }
    public bool Triggered { get; set; }
    public bool Enabled { get; set; }

    public SensorAlarm(int majorVersion, int minorVersion, int patchVersion, object enabledAddress, object sensorAddress, object setPointAddress, Units unit)
    {
        MajorVersion = majorVersion;
        MinorVersion = minorVersion;
        PatchVersion = patchVersion;
        EnabledAddress = enabledAddress;
        SensorAddress = sensorAddress;
        SetpointAddress = setPointAddress;
        // Default rule text. With a setpoint of 5.0, a reading of 5.0 or higher satisfies it.
        // Neither constructor sets Enabled, so it starts false.
        Formula = "x >= setpoint";
        SerNo = string.Empty;
        SensorName = string.Empty;
        Setpoint = 0.0;
        Unit = unit;
        Triggered = false;
    }

    public SensorAlarm(int majorVersion, int minorVersion, int patchVersion, object enabledAddress, object sensorAddress, object setPointAddress, string formula, Units unit)
    {
        MajorVersion = majorVersion;
        MinorVersion = minorVersion;
        PatchVersion = patchVersion;
        EnabledAddress = enabledAddress;
        SensorAddress = sensorAddress;
        SetpointAddress = setPointAddress;
        Formula = formula;
        SerNo = string.Empty;
        SensorName = string.Empty;
        Setpoint = 0.0;
        Unit = unit;
        Triggered = false;
    }
}
