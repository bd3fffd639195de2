/*
 * Contract for a per-sensor alarm setpoint, with addresses for its enable flag, reading and
 * setpoint, plus its formula and state.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface ISensorAlarm : IFirmwareVersion, ISerialNumber, ISensorName, IUnit
{
    bool Enabled { get; set; }
    object EnabledAddress { get; set; }
    object SensorAddress { get; set; }
    object SetpointAddress { get; set; }
    string Formula { get; set; }
    double Setpoint { get; set; }
    bool Triggered { get; set; }
}
