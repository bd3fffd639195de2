/*
 * Device contract with two sides: stored records (create, check, count, get, save, update, delete,
 * sensor updates, names and telemetry file import) and live queries over an IComms connection for
 * telemetry, firmware, byte order, settings, alarms and sensors.
 */
using BreatheXs.Core.Interfaces;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Core.Services;

public interface IDeviceService
{
    IDevice Create(string serialNumber, IFirmwareVersion firmwareVersion);
    Task<bool> CheckExistsAsync(string serialNumber);
    Task<long> CountAllAsync();
    Task<bool> DeleteAsync(Guid id);
    Task<IDevice> GetAsync(string serialNumber);
    Task<List<IDevice>> GetAllAsync();
    Task<bool> SaveAsync(IDevice device);
    Task<bool> UpdateAsync(IDevice device);
    Task<bool> UpdateSensorsAsync(string serialNumber, IReadOnlyList<ISensor> sensors);
    List<ISensor> GetUniqueSensorNames(List<IDevice> devices);
    Task<string> GetDeviceName(string serialNumber);
    Task<IImportStatus> ImportTelemetryFileAsync(string filename, string csvFile);
    Task<Telemetry> GetLiveTelemetryAsync(IDevice device);
    Task<IFirmwareVersion> GetFirmwareVersionAsync(IComms comms);
    /// <summary>
    /// The result is nullable, so callers must handle a null byte order.
    /// </summary>
    Task<ByteOrder?> GetByteOrderAsync(IComms comms);
    /// <summary>
    /// Settings are passed as object, so the caller must keep the concrete instance and pass it
    /// back to UploadSettingsAsync.
    /// </summary>
    Task<object> GetSettingsAsync(IComms comms);
    Task<bool> UploadSettingsAsync(IComms comms, object settings);
    Task<List<ISensorAlarm>> GetAlarmsAsync(IDevice device);
    Task<IReadOnlyList<ISensor>> GetSensorsAsync(IComms comms);
}
