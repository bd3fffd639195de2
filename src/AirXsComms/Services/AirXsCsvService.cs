using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;
using Jalmebex.Particulates.Services;


namespace AirXsComms.Services;

internal class AirXsCsvService : CsvService
{
    private readonly ILogger<AirXsCsvService> _logger;
    public AirXsCsvService(ILogger<AirXsCsvService> logger) : base(logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Row of the firmware version
    /// </summary>
    private const int _firmwareVersionRow = 1;

    /// <summary>
    /// Column of the firmware version
    /// </summary>
    private const int _firmwareVersionColumn = 1;

    /// <summary>
    /// Index of the sensor name row in the CSV file.
    /// </summary>
    /// <remarks>Used to locate sensor information when processing CSV data. The value corresponds to the row
    /// position of sensor names, starting from zero.</remarks>
    private const int _sensorNameRow = 5;
    /// <summary>
    /// Index of the column containing sensor identifiers within a data row.
    /// </summary>
    /// <remarks>Use this constant to access the sensor name column when processing or parsing sensor data
    /// arrays.</remarks>
    private const int _sensorNameColIdentifier = 1;
    private const string _firmwareHeader = "Firmware";
    private const string _firmwareEdgeCaseIdentifier = "1.2.1.0";
    private const string _sensorNameIdentifier = "Time";

    /// <summary>
    /// Gets the firmware version recorded in the CSV data.
    /// </summary>
    /// <param name="data">The lines of the CSV, of which the second line should start with Firmware; otherwise 0.0.0.0 is returned</param>
    /// <returns>The firmware version as a full string, 1.0.0.0</returns>
    public override string? GetFirmwareVersion(string[] data)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(data);

            return data.Length > _firmwareVersionRow && data[_firmwareVersionRow].StartsWith(_firmwareHeader) ?
                GetFirmwareVersionWithEdgeCases(data[_firmwareVersionRow].Split(",")[_firmwareVersionColumn], data)
                : "0.0.0.0";
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsCsvService) + "." + nameof(GetFirmwareVersion));
            throw;
        }
    }

    /// <inheritdoc/>
    public override string[]? GetTelemetry(string[] data, IFirmwareVersion firmwareVersion)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(data);
            ArgumentNullException.ThrowIfNull(firmwareVersion);
            ICsvVersion? csvVersion = GetCsvVersion(firmwareVersion);
            if (csvVersion != null)
            {
                int lastRow = 0;
                if (firmwareVersion.MajorVersion == 0 && firmwareVersion.MinorVersion == 0 && firmwareVersion.PatchVersion == 0)
                {
                    if (data.Length >= csvVersion.TelemetryRow + 1)
                    {
                        lastRow = GetTelemetryEndRow(data);
                        string[]? telemetryArray = GetRows(data, csvVersion.TelemetryRow, lastRow);
                        return telemetryArray[0].StartsWith("Date") ? [.. telemetryArray[1..]] : telemetryArray;
                    }
                    else
                    {
                        throw new InvalidDataException("There is not enough data to process, please insert a valid file.");
                    }

                }
                else if (data.Length >= csvVersion.TelemetryRow + 1)
                {
                    return GetRows(data, csvVersion.TelemetryRow, GetTelemetryEndRow(data));
                }
                else
                {
                    throw new InvalidDataException("There is not enough data to process, please insert a valid file.");
                }
            }
            else
            {
                return null;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsCsvService) + "." + nameof(GetTelemetry));
            throw;
        }
    }

    /// <inheritdoc/>
    public override string[]? GetAlarms(string[] data, IFirmwareVersion firmwareVersion)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(data);
            ArgumentNullException.ThrowIfNull(firmwareVersion);
            ICsvVersion? csvVersion = GetCsvVersion(firmwareVersion);
            if (csvVersion != null)
            {
                if (data.Length >= csvVersion.AlarmEndRow + 1)
                {
                    return GetRows(data, csvVersion.AlarmRow, csvVersion.AlarmEndRow);
                }
                else
                {
                    throw new InvalidDataException("There is not enough data to process, please insert a valid file.");
                }
            }
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsCsvService) + "." + nameof(GetAlarms));
            throw;
        }
    }

    /// <inheritdoc/>
    public override string[]? GetSettings(string[] data, IFirmwareVersion firmwareVersion)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(data);
            ArgumentNullException.ThrowIfNull(firmwareVersion);
            ICsvVersion? csvVersion = GetCsvVersion(firmwareVersion);
            if (csvVersion != null)
            {
                if (data.Length >= csvVersion.SettingsEndRow + 1)
                {
                    return GetRows(data, csvVersion.SettingsRow, csvVersion.SettingsEndRow);
                }
                else
                {
                    throw new InvalidDataException("There is not enough data to process, please insert a valid file.");
                }
            }
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsCsvService) + "." + nameof(GetSettings));
            throw;
        }
    }

    public override List<ICsvVersion> GetAllCsvVersions()
    {
        try
        {
            return
            [
                new CsvVersion(1, 2, 3, 7, 6, 4, 4, 2, 2),
                new CsvVersion(1, 2, 2, 7, 6, 4, 4, 2, 2),
                new CsvVersion(1, 2, 1, 7, 6, 4, 4, 2, 2),
                new CsvVersion(1, 2, 0, 7, 6, 4, 4, 2, 2),
                new CsvVersion(1, 1, 3, 7, 6, 4, 4, 2, 2),
                new CsvVersion(1, 1, 2, 7, 6, 4, 4, 2, 2),
                new CsvVersion(1, 1, 1, 7, 6, 4, 4, 2, 2),
                new CsvVersion(1, 1, 0, 7, 6, 4, 4, 2, 2),
                new CsvVersion(1, 0, 1, 7, 6, 4, 4, 2, 2),
                new CsvVersion(1, 0, 0, 7, 6, 4, 4, 2, 2),
                new CsvVersion(0,0,0,3,2,0,0,0,0)
            ];
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsCsvService) + "." + nameof(GetAllCsvVersions));
            throw;
        }
    }

    /// <summary>
    /// Resolves the firmware version; a 1.2.1.0 version is reported as 1.2.2.0 when the sensor name row holds the time column.
    /// </summary>
    /// <param name="firmwareVersion">The firmware version read from the CSV.</param>
    /// <param name="data">The lines of the CSV.</param>
    /// <returns>The resolved firmware version, or 0.0.0.0 when none was read.</returns>
    private static string? GetFirmwareVersionWithEdgeCases(string? firmwareVersion, string[] data) => firmwareVersion switch
    {
        var firmware when firmware == _firmwareEdgeCaseIdentifier && data[_sensorNameRow].Split(",")[_sensorNameColIdentifier] == _sensorNameIdentifier => "1.2.2.0",
        _ => firmwareVersion ?? "0.0.0.0"
    };
}
