/*
 * Builds sensor alarm lists from CSV lines or Modbus register words; only the Modbus path takes a
 * byte order.
 */
using System.Collections.Generic;

using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;

namespace AirXsComms.Interfaces;

public interface IAirXsSensorAlarmService
{
    List<ISensorAlarm> GetCsvSensorAlarms(IFirmwareVersion firmwareVersion, string[] file, string serialNumber);

    List<ISensorAlarm> GetModbusSensorAlarms(IFirmwareVersion firmwareVersion, ushort[] data, string serialNumber, ByteOrder byteOrder);
}
