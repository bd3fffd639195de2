/*
 * Exposes one facade over nine injected services that reads Air-Xs device data from two sources:
 * CSV files and live Modbus connections through an IComms. The CSV methods read the file into
 * lines split on "\n" and resolve the serial number and firmware version from those lines. The
 * firmware version then chooses which rows the CSV service extracts and how the sensor, telemetry,
 * alarm or settings service parses them. The Modbus methods check their arguments, fetch raw
 * ushort register blocks from the Modbus service and pass them to the matching decoder with the
 * firmware version and, where taken, the byte order. The caller obtains that version and byte
 * order first, for example from GetModbusFirmwareVersionAsync and GetByteOrderAsync on the same
 * IComms. Every public method logs any exception with a "class.method" label and rethrows it
 * unchanged.
 */
using AirXsComms.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace AirXsComms;

/// <summary>
/// Provides functionality for the management and processing of Air-Xs device data, including sensor
/// configuration, library-generated data, firmware versions, and alarms.
/// </summary>
/// <remarks>The AirXsComms class serves as the primary entry point for working with real or library-generated Air-Xs
/// devices within the Air-Xs library. It exposes methods for retrieving device information, telemetry, and
/// configuration details from either real devices via modbus communication, or library-generated data from CSV. All methods
/// are intended to simplify interaction with device telemetry, settings, and alarm states.</remarks>
public sealed class AirXsComms : IAirXsComms
{
    private readonly IAirXsTelemetryService _telemetryService;
    private readonly IAirXsSettingsService _settingsService;
    /// <summary>
    /// The two settings decoders sit side by side: _settingsService backs the obsolete overloads
    /// that work on List&lt;ISetting&gt;, while _newSettingsService backs the overloads that take
    /// and return a plain object.
    /// </summary>
    private readonly IAirXsNewSettingsService _newSettingsService;
    private readonly IAirXsSensorService _sensorService;
    private readonly ICsvService _csvService;
    private readonly IAirXsSerialNumberService _serialNumberService;
    private readonly IFirmwareVersionService _firmwareVersionService;
    private readonly IAirXsModbusService _modbusService;
    private readonly IAirXsSensorAlarmService _sensorAlarmService;

    private readonly ILogger<AirXsComms> _logger;

    public AirXsComms(IAirXsTelemetryService telemetryService, 
        IAirXsSettingsService settingsService, 
        IAirXsNewSettingsService newSettingsService,
        IAirXsSensorService sensorService,
        IAirXsSerialNumberService serialNumberService,
        ICsvService csvService,
        IFirmwareVersionService firmwareVersionService,
        IAirXsModbusService modbusService,
        IAirXsSensorAlarmService sensorAlarmService,
        ILogger<AirXsComms> logger)
    {
        // Every dependency is required, so a null one fails construction at once with
        // ArgumentNullException naming that parameter, instead of failing on first use.
        _telemetryService = telemetryService ?? throw new ArgumentNullException(nameof(telemetryService));
        _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        _newSettingsService = newSettingsService ?? throw new ArgumentNullException(nameof(newSettingsService));
        _sensorService = sensorService ?? throw new ArgumentNullException(nameof(sensorService));
        _csvService = csvService ?? throw new ArgumentNullException(nameof(csvService));
        _serialNumberService = serialNumberService ?? throw new ArgumentNullException(nameof(serialNumberService));
        _firmwareVersionService = firmwareVersionService ?? throw new ArgumentNullException(nameof(firmwareVersionService));
        _modbusService = modbusService ?? throw new ArgumentNullException(nameof(modbusService));
        _sensorAlarmService = sensorAlarmService ?? throw new ArgumentNullException(nameof(sensorAlarmService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }
    
    /// <inheritdoc/>
    public IReadOnlyList<IFirmwareVersion> GetSupportedFirmwareVersions()
    {
        try
        {
            return _firmwareVersionService.GetSupportedVersions();
        }
        catch (Exception ex)
        {
            // The label is built with nameof, so renaming the method keeps it in step, and the
            // bare throw hands the caller the original exception with its stack trace.
            _logger.LogError(ex, nameof(AirXsComms) + "." + nameof(GetSupportedFirmwareVersions));
            throw;
        }
    }

    /// <inheritdoc/>
    public IReadOnlyList<ISensor> GetCsvSensors(IFirmwareVersion firmwareVersion)
    {
        try
        {
            // A null version throws inside the try, so it is logged in the same way as a failure
            // from the sensor service.
            return (firmwareVersion != null ? _sensorService.GetCsvSensors(firmwareVersion) : throw new ArgumentNullException(nameof(firmwareVersion)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + "." + nameof(GetCsvSensors));
            throw;
        }
    }

    /// <inheritdoc/>
    public string GetCsvSerialNumber(string file)
    {
        try
        {
            // An empty string is rejected with ArgumentNullException here, whereas the other CSV
            // methods use ThrowIfNullOrEmpty, which throws ArgumentException for empty input.
            return (!string.IsNullOrEmpty(file) ?
                _serialNumberService.CreateFromCsv(_csvService.ReadCsv(file, "\n")) :
                throw new ArgumentNullException(nameof(file)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + "." + nameof(GetCsvSerialNumber));
            throw;
        }
    }

    /// <inheritdoc/>
    public IFirmwareVersion GetCsvFirmwareVersion(string file)
    {
        try
        {
            ArgumentException.ThrowIfNullOrEmpty(file);
            string? firmwareVersion = _csvService.GetFirmwareVersion(_csvService.ReadCsv(file, "\n"));
            return firmwareVersion != null ? _firmwareVersionService.Convert(firmwareVersion) : new FirmwareVersion(0,0,0);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + "." + nameof(GetCsvFirmwareVersion));
            throw;
        }
    }

    /// <inheritdoc/>
    public IReadOnlyList<Telemetry> GetCsvTelemetry(string file)
    {
        try
        {
            ArgumentException.ThrowIfNullOrEmpty(file);
            // The file is read here and again inside GetCsvFirmwareVersion, so the version comes
            // from a second, separate read of the same file.
            string[]? data = _csvService.ReadCsv(file, "\n");
            string serialNumber = _serialNumberService.CreateFromCsv(data);
            IFirmwareVersion firmwareVersion = GetCsvFirmwareVersion(file);

            if (data == null)
            {
                throw new InvalidDataException("The provided Csv file returned null");
            }
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new InvalidDataException("The provided serial number was null or empty");
            }
            // An all-zero version is looked up with a new FirmwareVersion(0,0,0) instead of the
            // resolved object. For that version, AirXsCsvService.GetTelemetry also drops a first
            // extracted row that starts with "Date" before returning the rows.
            if (firmwareVersion.MajorVersion == 0 && firmwareVersion.MinorVersion == 0 && firmwareVersion.PatchVersion == 0)
            {
                return _telemetryService.CreateFromCsv(serialNumber, _csvService.GetTelemetry(data, new FirmwareVersion(0, 0, 0)!)!, _sensorService.GetCsvSensors(new FirmwareVersion(0, 0, 0)));
            }
            return _telemetryService.CreateFromCsv(serialNumber, _csvService.GetTelemetry(data, firmwareVersion), _sensorService.GetCsvSensors(firmwareVersion));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + "." + nameof(GetCsvTelemetry));
            throw;
        }
    }

    /// <inheritdoc/>
    public List<ISensorAlarm> GetCsvAlarms(string file)
    {
        try
        {
            ArgumentException.ThrowIfNullOrEmpty(file);
            string[]? data = _csvService.ReadCsv(file, "\n");
            string serialNumber = _serialNumberService.CreateFromCsv(data);
            IFirmwareVersion firmwareVersion = GetCsvFirmwareVersion(file);
            // These checks run only after the serial number and version have been resolved, so
            // they raise InvalidDataException only when those earlier calls did not already throw.
            if (data == null)
            {
                throw new InvalidDataException("The provided CSV file returned null");
            }
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new InvalidDataException("The provided serial number was null or empty");
            }
            // A file with no firmware version gives an empty alarm list rather than an error, and
            // GetCsvSettings does the same for settings.
            if (firmwareVersion.MajorVersion == 0 && firmwareVersion.MinorVersion == 0 && firmwareVersion.PatchVersion == 0)
            {
                return [];
            }
            // With AirXsCsvService, the alarm rows come from a fixed row range held for this
            // version. It throws InvalidDataException when the file has fewer lines than the
            // range's end row plus one. It returns null when the version has no layout, and that
            // null is passed on as is.
            string[]? alarmValues = _csvService.GetAlarms(data, firmwareVersion);
            return _sensorAlarmService.GetCsvSensorAlarms(firmwareVersion, alarmValues, serialNumber);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + "." + nameof(GetCsvAlarms));
            throw;
        }
    }

    /// <inheritdoc/>
    public List<ISetting> GetCsvSettings(string file)
    {
        try
        {
            ArgumentException.ThrowIfNullOrEmpty(file);
            string[]? data = _csvService.ReadCsv(file, "\n");
            _csvService.GetFirmwareVersion(data!);
            IFirmwareVersion firmwareVersion = GetCsvFirmwareVersion(file);
            if (data == null)
            {
                throw new InvalidDataException("The provided Csv file returned null");
            }
            if(firmwareVersion.MajorVersion == 0 && firmwareVersion.MinorVersion == 0 && firmwareVersion.PatchVersion == 0)
            {
                return [];
            }
            string[]? settingsValues = _csvService.GetSettings(data, firmwareVersion);
            return _settingsService.GetCsvSettings(firmwareVersion, settingsValues);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + "." + nameof(GetCsvSettings));
            throw;
        }
    }

    /// <inheritdoc/>
    public IReadOnlyList<ISensor> GetModbusSensors(IFirmwareVersion firmwareVersion, ByteOrder byteOrder)
    {
        try
        {
            // Unlike GetCsvSensors, this also passes the device's byte order to the sensor service
            // unchanged.
            return (firmwareVersion != null ? _sensorService.GetModbusSensors(firmwareVersion, byteOrder) : throw new ArgumentNullException(nameof(firmwareVersion)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + "." + nameof(GetModbusSensors));
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<IFirmwareVersion> GetModbusFirmwareVersionAsync(IComms comms)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);
            // A null register read becomes an InvalidDataException whose message is just the
            // variable name. Indexes 0, 1 and 2 are read as major, minor and patch, so {1, 2, 3}
            // reaches Convert as major 1, minor 2, patch 3. An array shorter than three throws
            // IndexOutOfRangeException, which is logged and rethrown.
            ushort[]? rawFirmwareVersion = await _modbusService.GetFirmwareVersionAsync(comms) ?? throw new InvalidDataException(nameof(rawFirmwareVersion));
            return _firmwareVersionService.Convert(majorVersion: rawFirmwareVersion[0], minorVersion: rawFirmwareVersion[1], patchVersion: rawFirmwareVersion[2]);
        }
        catch (Exception ex)
        {
            // The async methods log without the Async suffix. Both GetModbusSettingsAsync
            // overloads share one label, as do both SaveModbusSettingsAsync overloads, so the
            // label alone doesn't tell the overloads apart.
            _logger.LogError(ex, nameof(AirXsComms) + ".GetModbusFirmwareVersion");
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<string> GetModbusSerialNumberAsync(IComms comms)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);
            // Only a null read is rejected here, and any non-null array goes to CreateFromModbus
            // as read.
            ushort[]? rawSerialNumber = await _modbusService.GetSerialNumberAsync(comms) ?? throw new InvalidDataException(nameof(rawSerialNumber));
            return _serialNumberService.CreateFromModbus(rawSerialNumber);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + ".GetModbusSerialNumber");
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<Telemetry> GetModbusTelemetryAsync(IComms comms, IFirmwareVersion firmwareVersion, ByteOrder byteOrder)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);
            ArgumentNullException.ThrowIfNull(firmwareVersion);
            // The register read is keyed by firmware version alone, and byteOrder is used only
            // when building the sensor list. A null read is passed to CreateFromModbus without a
            // check.
            ushort[]? telemetryValues = await _modbusService.GetLiveTelemetryAsync(comms, firmwareVersion);
            return _telemetryService.CreateFromModbus(telemetryValues, _sensorService.GetModbusSensors(firmwareVersion, byteOrder));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + ".GetModbusTelemetry");
            throw;
        }
    }

    /// <inheritdoc/>
    [Obsolete("This method will be removed in the future.")]
    public async Task<List<ISetting>> GetModbusSettingsAsync(IComms comms, IFirmwareVersion firmwareVersion, ByteOrder byteOrder)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);
            ArgumentNullException.ThrowIfNull(firmwareVersion);
            ushort[]? modbusSettings = await _modbusService.GetSettingsAsync(comms, firmwareVersion);
            return _settingsService.GetModbusSettings(firmwareVersion, modbusSettings, byteOrder);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + ".GetModbusSettings");
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<List<ISensorAlarm>> GetModbusAlarmsAsync(IComms comms, IFirmwareVersion firmwareVersion, string serialNumber, ByteOrder byteOrder)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);
            ArgumentNullException.ThrowIfNull(firmwareVersion);
            // Alarms are decoded from the same settings register block that GetModbusSettingsAsync
            // reads, so each call reads that block from the device again. serialNumber is not
            // checked here and reaches the alarm service as given.
            ushort[]? modbusSettings = await _modbusService.GetSettingsAsync(comms, firmwareVersion);
            return _sensorAlarmService.GetModbusSensorAlarms(firmwareVersion, modbusSettings, serialNumber, byteOrder);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + ".GetModbusAlarms");
            throw;
        }
    }

    /// <inheritdoc/>
    [Obsolete("This method will be removed in the future.")]
    public async Task<bool> SaveModbusSettingsAsync(IComms comms, IFirmwareVersion firmwareVersion, List<ISetting> settings)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);
            ArgumentNullException.ThrowIfNull(firmwareVersion);
            ArgumentNullException.ThrowIfNull(settings);
            // The settings are converted to registers before any device I/O, so a conversion
            // failure never reaches SaveSettingsAsync. The bool result comes straight from the
            // Modbus service.
            ushort[]? modbusSettings = _settingsService.ConvertToModbus(settings, firmwareVersion);
            return await _modbusService.SaveSettingsAsync(comms, firmwareVersion, modbusSettings);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + ".SaveModbusSettings");
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<ByteOrder> GetByteOrderAsync(IComms comms)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);
            // The Offline check runs before any Modbus I/O and throws a plain Exception, which is
            // logged and rethrown like the others; every other protocol value goes on to the
            // Modbus service.
            if (comms.Protocol == CommsProtocol.Offline)
            {
                throw new Exception("Cannot get the byte order for an offline device.");
            }
            return await _modbusService.GetByteOrderAsync(comms);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + ".GetByteOrder");
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<object> GetModbusSettingsAsync(IComms comms, IFirmwareVersion firmwareVersion)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);
            ArgumentNullException.ThrowIfNull(firmwareVersion);
            ushort[]? modbusSettings = await _modbusService.GetSettingsAsync(comms, firmwareVersion);
            // The result is typed object, so its concrete type is whatever the new settings
            // service builds for this firmware version.
            return _newSettingsService.GetModbusSettings(firmwareVersion, modbusSettings);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + ".GetModbusSettings");
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<bool> SaveModbusSettingsAsync(IComms comms, IFirmwareVersion firmwareVersion, object settings)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);
            ArgumentNullException.ThrowIfNull(firmwareVersion);
            ArgumentNullException.ThrowIfNull(settings);
            // The object goes to the new settings service's ConvertToModbus, the counterpart of
            // the read above, not to the converter used by the obsolete list overload.
            ushort[]? modbusSettings = _newSettingsService.ConvertToModbus(settings, firmwareVersion);
            return await _modbusService.SaveSettingsAsync(comms, firmwareVersion, modbusSettings);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsComms) + ".SaveModbusSettings");
            throw;
        }
    }
}
