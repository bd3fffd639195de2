/*
 * Immutable record pairing a firmware version with six register ints for IModbusVersion; the
 * parameterless constructor sets every value to zero.
 */
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

public record ModbusVersion(
    int Telemetry,
    int TelemetryCount,
    int InputRegisterSettings,
    int InputRegisterSettingsCount,
    int CoilRegisterSettings,
    int CoilRegisterSettingsCount,
    int MajorVersion,
    int MinorVersion,
    int PatchVersion) : IModbusVersion
{
    public ModbusVersion() : this(0, 0, 0, 0, 0, 0, 0, 0, 0) { }
}
