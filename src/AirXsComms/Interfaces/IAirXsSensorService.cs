/*
 * Lists a firmware version's sensors for CSV parsing, or for Modbus under a given byte order.
 */
using System.Collections.Generic;

using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;

namespace AirXsComms.Interfaces;

public interface IAirXsSensorService
{
    IReadOnlyList<ISensor> GetCsvSensors(IFirmwareVersion firmwareVersion);

    IReadOnlyList<ISensor> GetModbusSensors(IFirmwareVersion firmwareVersion, ByteOrder byteOrder);
}
