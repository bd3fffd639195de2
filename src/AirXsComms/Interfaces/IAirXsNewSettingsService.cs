/*
 * Converts settings registers to an untyped model per firmware version, and back.
 */
using Jalmebex.Particulates.Interfaces;

namespace AirXsComms.Interfaces;

public interface IAirXsNewSettingsService
{
    object GetModbusSettings(IFirmwareVersion firmwareVersion, ushort[] data);

    ushort[] ConvertToModbus(object model, IFirmwareVersion firmwareVersion);
}
