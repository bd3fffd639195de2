using System.Threading.Tasks;

using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace AirXsComms;

public interface IAirXsComms
{
    /// <summary>
    /// Gets all supported firmware versions for this device.
    /// </summary>
    IReadOnlyList<IFirmwareVersion> GetSupportedFirmwareVersions();

    /// <summary>
    /// Gets all available sensors from a CSV based on the firmware version.
    /// </summary>
    IReadOnlyList<ISensor> GetCsvSensors(IFirmwareVersion firmwareVersion);

    /// <summary>
    /// Retrieves firmware information from a CSV file.
    /// </summary>
    IFirmwareVersion GetCsvFirmwareVersion(string file);

    /// <summary>
    /// Gets the serial number from a CSV file.
    /// </summary>
    string GetCsvSerialNumber(string file);

    /// <summary>
    /// Gets all available alarms from a CSV file.
    /// </summary>
    List<ISensorAlarm> GetCsvAlarms(string file);

    /// <summary>
    /// Gets all available settings from a CSV file.
    /// </summary>
    List<ISetting> GetCsvSettings(string file);

    /// <summary>
    /// Gets all telemetry from a CSV file.
    /// </summary>
    IReadOnlyList<Telemetry> GetCsvTelemetry(string file);

    /// <summary>
    /// Gets the byte order from the device.
    /// </summary>
    Task<ByteOrder> GetByteOrderAsync(IComms comms);

    /// <summary>
    /// Gets the serial number from the device.
    /// </summary>
    Task<string> GetModbusSerialNumberAsync(IComms comms);

    /// <summary>
    /// Gets the firmware version from the device.
    /// </summary>
    Task<IFirmwareVersion> GetModbusFirmwareVersionAsync(IComms comms);

    /// <summary>
    /// Gets the sensors from Modbus based on the firmware version.
    /// </summary>
    IReadOnlyList<ISensor> GetModbusSensors(IFirmwareVersion firmwareVersion, ByteOrder byteOrder);

    /// <summary>
    /// Gets the telemetry from the devices Modbus registers.
    /// </summary>
    Task<Telemetry?> GetModbusTelemetryAsync(IComms comms, IFirmwareVersion firmwareVersion, ByteOrder byteOrder);

    /// <summary>
    /// Gets the alarms from the device's Modbus registers.
    /// </summary>
    Task<List<ISensorAlarm>?> GetModbusAlarmsAsync(IComms comms, IFirmwareVersion firmwareVersion, string serialNumber, ByteOrder byteOrder);

    /// <summary>
    /// Gets the settings from the device's Modbus registers.
    /// </summary>
    [Obsolete("This method will be removed in the future.")]
    Task<List<ISetting>?> GetModbusSettingsAsync(IComms comms, IFirmwareVersion firmwareVersion, ByteOrder byteOrder);

    /// <summary>
    /// Sets the settings to the device's Modbus registers.
    /// </summary>
    [Obsolete("This method will be removed in the future.")]
    Task<bool> SaveModbusSettingsAsync(IComms comms, IFirmwareVersion firmwareVersion, List<ISetting> settings);

    /// <summary>
    /// Gets the settings from the device's Modbus registers.
    /// </summary>
    Task<object?> GetModbusSettingsAsync(IComms comms, IFirmwareVersion firmwareVersion);

    /// <summary>
    /// Sets the settings to the device's Modbus registers.
    /// </summary>
    Task<bool> SaveModbusSettingsAsync(IComms comms, IFirmwareVersion firmwareVersion, object settings);
}
