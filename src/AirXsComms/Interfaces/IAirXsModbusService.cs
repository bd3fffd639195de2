/*
 * Reads raw register words from a device over an IComms link and writes settings back, handing
 * ushort arrays to the decoding services.
 */
using System.Threading.Tasks;

using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;

namespace AirXsComms.Interfaces;

public interface IAirXsModbusService
{
    Task<ByteOrder> GetByteOrderAsync(IComms deviceComms);

    Task<ushort[]> GetSerialNumberAsync(IComms deviceComms);

    Task<ushort[]> GetFirmwareVersionAsync(IComms deviceComms);

    /// <summary>
    /// Telemetry and settings reads take the firmware version, unlike the identity reads above.
    /// </summary>
    Task<ushort[]> GetLiveTelemetryAsync(IComms deviceComms, IFirmwareVersion firmwareVersion);

    Task<ushort[]> GetSettingsAsync(IComms deviceComms, IFirmwareVersion firmwareVersion);

    /// <summary>
    /// Reports success as a bool.
    /// </summary>
    Task<bool> SaveSettingsAsync(IComms deviceComms, IFirmwareVersion firmwareVersion, ushort[] settings);
}
