/*
 * Reads settings from CSV lines or Modbus words into ISetting lists, and writes them back to
 * words, per firmware version.
 */
using System;
using System.Collections.Generic;

using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;

namespace AirXsComms.Interfaces;

public interface IAirXsSettingsService
{
    List<ISetting> GetCsvSettings(IFirmwareVersion firmwareVersion, string[] file);

    /// <summary>
    /// Only this Modbus read takes a byte order.
    /// </summary>
    [Obsolete("This method will be removed in the future.")]
    List<ISetting> GetModbusSettings(IFirmwareVersion firmwareVersion, ushort[] data, ByteOrder byteOrder);

    [Obsolete("This method will be removed in the future.")]
    ushort[] ConvertToModbus(List<ISetting> settings, IFirmwareVersion firmwareVersion);
}
