/*
 * Contract for a readable sensor tied to a firmware version, combining name, unit and version with
 * an address, formula and sub-sensor list.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface ISensor : ISensorName, IUnit, IFirmwareVersion
{
    object Address { get; }
    string Formula { get; }
    /// <summary>
    /// If true looks at the subsensor list
    /// Else it used the calculation on the parent
    /// </summary>
    bool ContainsSubSensors { get; }
    List<ISubSensor> SubSensors { get; }
}
