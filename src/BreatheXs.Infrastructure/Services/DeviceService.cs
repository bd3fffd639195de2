/*
 * Manages device records, keyed by serial number, through the generic repository. It also talks to
 * live devices over Modbus through _airXsComms to read telemetry, settings, alarms, sensors,
 * firmware version and byte order. ImportTelemetryFileAsync ties these together. It parses a CSV
 * export, creates the device if it is new, stores telemetry, derived alarms and a file record,
 * merges in the sensor list, and advances the device's latest telemetry. Lookups match on SerNo,
 * while updates and deletes match on Id. Every method with a try block logs and rethrows, except
 * the import, which reports failure as an Error status.
 */
using AirXsComms;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Models;
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Infrastructure.Services;

public class DeviceService : IDeviceService
{
    private readonly IAirXsComms _airXsComms;
    private readonly IProcessSensorAlarmService _processSensorAlarmService;
    private readonly ITelemetryFileService _telemetryFileService;
    private readonly IAlarmService _alarmService;
    private readonly ITelemetryService _telemetryService;
    private readonly IGenericRepository _genericRepository;
    private readonly IGisService _gisService;
    private readonly ILogger<DeviceService> _logger;

    public DeviceService(IAirXsComms airXsComms,
                         IProcessSensorAlarmService processSensorAlarmService,
                         ITelemetryFileService telemetryFileService,
                         IAlarmService alarmService,
                         ITelemetryService telemetryService,
                         IGenericRepository genericRepository,
                         IGisService gisService,
                         ILogger<DeviceService> logger)
    {
        _airXsComms = airXsComms;
        _processSensorAlarmService = processSensorAlarmService;
        _telemetryFileService = telemetryFileService;
        _telemetryService = telemetryService;
        _alarmService = alarmService;
        _genericRepository = genericRepository;
        _gisService = gisService;
        _logger = logger;
    }

    public async Task<bool> CheckExistsAsync(string serialNumber)
    {
        try
        {
            // A serial number counts as existing when at least one stored device has that SerNo.
            return await _genericRepository.CountAsync<IDevice>(x => x.SerNo == serialNumber) > 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(CheckExistsAsync));
            throw;
        }
    }

    public async Task<long> CountAllAsync()
    {
        try
        {
            return await _genericRepository.CountAllAsync<IDevice>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(CountAllAsync));
            throw;
        }
    }

    public async Task<bool> DeleteAsync(Guid id)
    {
        try
        {
            // Returns true when the repository reports at least one deleted device.
            return await _genericRepository.DeleteAsync<IDevice>(x => x.Id == id) > 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(DeleteAsync));
            throw;
        }
    }

    public async Task<List<IDevice>> GetAllAsync()
    {
        try
        {
            return await _genericRepository.GetAllAsync<IDevice>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetAllAsync));
            throw;
        }
    }

    public async Task<IDevice> GetAsync(string serialNumber)
    {
        try
        {
            return await _genericRepository.GetSingleItemAsync<IDevice>(x => x.SerNo == serialNumber);
        }
        catch(Exception ex)
        {
            _logger.LogError(ex, nameof(GetAsync));
            throw;
        }
    }

    public async Task<bool> SaveAsync(IDevice device)
    {
        try
        {
            // The existence check runs first, and && short-circuits. A duplicate serial therefore
            // returns false without touching the repository, and the stored record is left
            // unchanged.
            return !(await CheckExistsAsync(device.SerNo)) && await _genericRepository.SaveAsync(device);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(SaveAsync));
            throw;
        }
    }

    public async Task<bool> UpdateSensorsAsync(string serialNumber, IReadOnlyList<ISensor> sensors)
    {
        try
        {
            IDevice? device = await _genericRepository.GetSingleItemAsync<IDevice>(x => x.SerNo == serialNumber);
            if (device is not null)
            {
                foreach (ISensor sensor in sensors)
                {
                    // Sensors are merged by SensorName: existing entries are kept and only unseen
                    // names are appended. For example, a device with [A, B] given [B, C] ends with
                    // [A, B, C], still holding its own B. The device is saved even when nothing
                    // was added.
                    if (device.Sensors.FindIndex(f => f.SensorName == sensor.SensorName) == -1)
                    {
                        device.Sensors.Add(sensor);
                    }
                }
                return await UpdateAsync(device);
            }
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(UpdateSensorsAsync));
            throw;
        }
    }

    public async Task<bool> UpdateAsync(IDevice device)
    {
        try
        {
            // The record is matched by Id, so the device passed in must carry the Id of the stored
            // record.
            return await _genericRepository.UpdateAsync(device, x => x.Id == device.Id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(UpdateAsync));
            throw;
        }
    }

    public IDevice Create(string serialNumber, IFirmwareVersion firmwareVersion)
    {
        try
        {
            // A null serial throws, but an empty string is accepted.
            ArgumentNullException.ThrowIfNull(serialNumber);

            // No device connection is used here, so the sensor list comes from the firmware
            // version alone, with big-endian byte order assumed.
            return new AirXsDevice(serialNumber)
            {
                Sensors = [.. _airXsComms.GetModbusSensors(firmwareVersion, ByteOrder.BigEndian)]
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(Create));
            throw;
        }
    }

    public List<ISensor> GetUniqueSensorNames(List<IDevice> devices)
    {
        try
        {
            List<ISensor> list = [];

            // A null or empty list skips the loops, and the method returns an empty list.
            if (devices?.Count > 0)
            {
                foreach (IDevice device in devices)
                {
                    foreach (ISensor sensor in device.Sensors)
                    {
                        // The first sensor seen for each name wins across all devices. For
                        // example, devices [A, B] and [B, C] yield A, B, C, with B taken from the
                        // first device.
                        if (list.FindIndex(f => f.SensorName == sensor.SensorName) == -1)
                        {
                            list.Add(sensor);
                        }
                    }
                }
            }

            // The two per-period sensors are excluded from the result after de-duplication.
            list.RemoveAll(x => x.SensorName == "Particles This Period");
            list.RemoveAll(x => x.SensorName == "Rcs This Period");

            return [.. list.OrderBy(o => o.SensorName)];
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetUniqueSensorNames));
            throw;
        }
    }

    public async Task<bool> UpdateLatestTelemetryAsync(string serialNumber, Telemetry telemetry)
    {
        try
        {
            IDevice? device = await _genericRepository.GetSingleItemAsync<IDevice>(x => x.SerNo == serialNumber);
            if (device is not null)
            {
                // Only telemetry with a strictly later timestamp replaces the stored value, and
                // the map tooltip is regenerated from it. Older or equal telemetry is ignored, but
                // the device is still saved.
                if (device.LatestTelemetry.Timestamp < telemetry.Timestamp)
                {
                    device.LatestTelemetry = telemetry;
                    device.MapTooltip = _gisService.GenerateMapMarkerTooltip(device, device.LatestTelemetry);
                }
                return await UpdateAsync(device);
            }
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(UpdateLatestTelemetryAsync));
            throw;
        }
    }

    public async Task<string> GetDeviceName(string serialNumber)
    {
        try
        {
            // An empty or null serial returns an empty name without querying the repository, and
            // an unknown serial also returns an empty name.
            if (string.IsNullOrEmpty(serialNumber))
                return string.Empty;

            IDevice? device = await _genericRepository.GetSingleItemAsync<IDevice>(x => x.SerNo == serialNumber);
            return device is null ? string.Empty : device.Name;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetDeviceName));
            throw;
        }
    }

    public async Task<IImportStatus> ImportTelemetryFileAsync(string filename, string csvFile)
    {
        try
        {
            ArgumentException.ThrowIfNullOrEmpty(filename);
            ArgumentException.ThrowIfNullOrEmpty(csvFile);

            string serialNumber = _airXsComms.GetCsvSerialNumber(csvFile);
            IFirmwareVersion firmwareVersion = _airXsComms.GetCsvFirmwareVersion(csvFile);

            // Duplicates are detected by the filename and serial pair, and the method returns
            // before anything is stored.
            if (await _telemetryFileService.CheckExistsAsync(filename, serialNumber))
            {
               return new ImportStatus(Status.Duplicate, filename);
            }

            // If the device already exists, SaveAsync returns false and that result is ignored.
            // This step makes sure the device is present before UpdateSensorsAsync and
            // UpdateLatestTelemetryAsync, which return false when no device matches.
            await SaveAsync(Create(serialNumber, firmwareVersion));

            IReadOnlyList<Telemetry> telemetries = _airXsComms.GetCsvTelemetry(csvFile);
            await _telemetryService.InsertAsync(serialNumber, telemetries);

            List<ISensorAlarm> sensorAlarms = _airXsComms.GetCsvAlarms(csvFile);
            // Raw alarms from the CSV are processed against the parsed telemetry before they are
            // saved.
            await _alarmService.SaveAsync(_processSensorAlarmService.ProcessAlarms(telemetries, sensorAlarms));

            IReadOnlyList<ISensor> sensors = _airXsComms.GetCsvSensors(firmwareVersion);
            await UpdateSensorsAsync(serialNumber, sensors);

            // The file record is written only after the telemetry, alarms and sensors steps have
            // completed without throwing.
            await _telemetryFileService.SaveAsync(_telemetryFileService.Create(filename, telemetries, sensorAlarms));

            // Takes the last telemetry row. An empty list makes this index throw, and the catch
            // turns that into an Error status.
            await UpdateLatestTelemetryAsync(serialNumber, telemetries[^1]);

            return new ImportStatus(Status.Success, filename);
        }
        catch (Exception ex)
        {
            // Every exception, including the argument checks above, becomes an Error status
            // instead of propagating.
            _logger.LogError(ex, nameof(ImportTelemetryFileAsync));
            return new ImportStatus(Status.Error, filename);
        }
    }

    public async Task<Telemetry?> GetLiveTelemetryAsync(IDevice device)
    {
        try
        {
            _logger.LogInformation("Connecting to: COM:{ComPort}:{Baud}:{Parity} - TCP: {IP}:{Port}:{Slave}",
                device.ComPort, device.BaudRate, device.Parity,
                device.IP, device.Port, device.SlaveId);

            // Byte order and firmware version are read first because the telemetry read needs
            // both. All three values are written onto the caller's device object.
            device.ByteOrder = await _airXsComms.GetByteOrderAsync(device);

            device.FirmwareVersion = await _airXsComms.GetModbusFirmwareVersionAsync(device);            

            device.LatestTelemetry = await _airXsComms.GetModbusTelemetryAsync(device, device.FirmwareVersion, device.ByteOrder);

            if (device.LatestTelemetry is not null)
            {
                // This reloads the device by serial, so only the newer telemetry is persisted. The
                // byte order and firmware version set above on the passed object are not saved by
                // this call.
                await UpdateLatestTelemetryAsync(device.SerNo, device.LatestTelemetry);
            }

            return device.LatestTelemetry;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetLiveTelemetryAsync));
            throw;
        }
    }

    public async Task<object> GetSettingsAsync(IComms comms)
    {
        try
        {
            _logger.LogInformation("Connecting to: COM:{ComPort}:{Baud}:{Parity} - TCP: {IP}:{Port}:{Slave}",
                comms.ComPort, comms.BaudRate, comms.Parity,
                comms.IP, comms.Port, comms.SlaveId);

            // The firmware version is queried from the device on every call and passed to the
            // settings read.
            IFirmwareVersion firmwareVersion = await _airXsComms.GetModbusFirmwareVersionAsync(comms);
            return await _airXsComms.GetModbusSettingsAsync(comms, firmwareVersion);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetSettingsAsync));
            throw;
        }
    }

    public async Task<bool> UploadSettingsAsync(IComms comms, object settings)
    {
        try
        {
            // The firmware version is queried fresh before writing; the settings object is passed
            // through untyped.
            IFirmwareVersion firmwareVersion = await _airXsComms.GetModbusFirmwareVersionAsync(comms);
            return await _airXsComms.SaveModbusSettingsAsync(comms, firmwareVersion, settings);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(UploadSettingsAsync));
            throw;
        }
    }

    public async Task<List<ISensorAlarm>> GetAlarmsAsync(IDevice device)
    {
        try
        {
            // Byte order and firmware version are queried from the device on each call, rather
            // than taken from the values stored on the device object.
            ByteOrder byteOrder = await _airXsComms.GetByteOrderAsync(device);
            IFirmwareVersion firmwareVersion = await _airXsComms.GetModbusFirmwareVersionAsync(device);
            return await _airXsComms.GetModbusAlarmsAsync(device, firmwareVersion, device.SerNo, byteOrder);
        }
        catch(Exception ex)
        {
            _logger.LogError(ex, nameof(GetAlarmsAsync));
            throw;
        }
    }

    public async Task<IReadOnlyList<ISensor>> GetSensorsAsync(IComms comms)
    {
        try
        {
            ByteOrder byteOrder = await _airXsComms.GetByteOrderAsync(comms);
            IFirmwareVersion firmwareVersion = await _airXsComms.GetModbusFirmwareVersionAsync(comms);
            // Unlike Create, which assumes big-endian, the byte order here is read from the
            // connected device.
            return _airXsComms.GetModbusSensors(firmwareVersion, byteOrder);
        }
        catch(Exception ex)
        {
            _logger.LogError(ex, nameof(GetSensorsAsync));
            throw;
        }
    }

    public async Task<IFirmwareVersion> GetFirmwareVersionAsync(IComms comms)
    {
        try
        {
            return await _airXsComms.GetModbusFirmwareVersionAsync(comms);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetFirmwareVersionAsync));
            throw;
        }
    }

    public async Task<ByteOrder?> GetByteOrderAsync(IComms comms)
    {
        try
        {
            return await _airXsComms.GetByteOrderAsync(comms);
        }
        catch(Exception ex)
        {
            _logger.LogError(ex, nameof(GetByteOrderAsync));
            throw;
        }
    }
}
