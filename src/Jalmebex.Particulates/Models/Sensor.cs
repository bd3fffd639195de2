/*
 * Describes one readable quantity on a device: a name, unit, address and formula string, tied to a
 * firmware version, and optionally split into sub-sensors. The constructors fix the version,
 * formula and sub-sensor list, and only SensorName and Unit can change afterwards.
 * ContainsSubSensors depends on which constructor was used, not on what the list holds. Consumers
 * must therefore check the flag before choosing between Formula and SubSensors. ToString joins the
 * name and the unit's display text.
 */
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Extensions;
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

public class Sensor : ISensor
{
    public string SensorName { get; set; }
    /// <summary>
    /// Typed as object, so the address form is left to whoever reads it; nothing here checks it.
    /// </summary>
    public object Address { get; }
    public int MajorVersion { get; }
    public int MinorVersion { get; }
    public int PatchVersion { get; }
    public string Formula { get; }
    public Units Unit { get; set; }
    /// <summary>
    /// If true looks at the subsensor list
    /// Else it uses the calculation on the parent
    /// </summary>
    public bool ContainsSubSensors { get; }
    public List<ISubSensor> SubSensors { get; }

    /// <summary>
    /// Used when all versions share the same calculation
    /// </summary>
    /// <param name="name"></param>
    /// <param name="unit"></param>
    /// <param name="address"></param>
    public Sensor(string name, Units unit, object address)
    {
        SensorName = name;
        Unit = unit;
        Address = address;
        // "x" is the identity formula, which keeps the raw reading, and this form always pins the
        // sensor to version 1.0.0.
        Formula = "x";
        MajorVersion = 1;
        MinorVersion = 0;
        PatchVersion = 0;
        ContainsSubSensors = false;
        SubSensors = new();
    }

    /// <summary>
    /// Used when formula is based on software version
    /// </summary>
    /// <param name="name"></param>
    /// <param name="unit"></param>
    /// <param name="address"></param>
    /// <param name="formula"></param>
    /// <param name="majorVersion"></param>
    /// <param name="minorVersion"></param>
    /// <param name="patchVersion"></param>
    public Sensor(string name, Units unit, object address, string formula, int majorVersion, int minorVersion, int patchVersion)
    {
        SensorName = name;
        Unit = unit;
        Address = address;
        Formula = formula;
        MajorVersion = majorVersion;
        MinorVersion = minorVersion;
        PatchVersion = patchVersion;
        ContainsSubSensors = false;
        SubSensors = new();
    }

    /// <summary>
    /// Used when the sensor contains multiple sensors, such as flow
    /// </summary>
    /// <param name="name"></param>
    /// <param name="unit"></param>
    /// <param name="address"></param>
    /// <param name="majorVersion"></param>
    /// <param name="minorVersion"></param>
    /// <param name="patchVersion"></param>
    /// <param name="subSensors"></param>
    public Sensor(string name, Units unit, object address, string formula, int majorVersion, int minorVersion, int patchVersion, List<ISubSensor> subSensors)
    {
        SensorName = name;
        Unit = unit;
        Address = address;
        Formula = formula;
        MajorVersion = majorVersion;
        MinorVersion = minorVersion;
        PatchVersion = patchVersion;
        // Set to true even when the list passed in is empty. The list is kept by reference, so
        // later changes by the caller appear here too.
        ContainsSubSensors = true;
        SubSensors = subSensors;
    }

    public override string ToString()
    {
        // GetDisplayName needs the unit member to carry a Display attribute with a Name, and every
        // Units member has one.
        return $"{SensorName} {Unit.GetDisplayName()}";
    }
}
