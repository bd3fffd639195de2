/*
 * Extends a firmware version with register values for telemetry, input-register settings and coil
 * settings, each paired with a Count.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface IModbusVersion : IFirmwareVersion
{
    int Telemetry { get; }
    int TelemetryCount { get; }
    int InputRegisterSettings { get; }
    int InputRegisterSettingsCount { get; }
    int CoilRegisterSettings { get; }
    int CoilRegisterSettingsCount { get; }
}
