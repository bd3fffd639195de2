using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Services;

public abstract class CsvService : ICsvService
{
    private readonly ILogger<CsvService> _logger;

    public abstract IReadOnlyList<ICsvVersion> GetAllCsvVersions();
    public abstract string[]? GetAlarms(string[] data, IFirmwareVersion firmwareVersion);
    public abstract string? GetFirmwareVersion(string[] data);
    public abstract string[]? GetSettings(string[] data, IFirmwareVersion firmwareVersion);
    public abstract string[]? GetTelemetry(string[] data, IFirmwareVersion firmwareVersion);

    protected CsvService(ILogger<CsvService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Gets the CSV version that matches the given firmware version.
    /// </summary>
    public ICsvVersion? GetCsvVersion(IFirmwareVersion firmwareVersion)
    {
        try
        {
            return GetAllCsvVersions().FirstOrDefault(x => x.MajorVersion == firmwareVersion.MajorVersion &&
                                                                 x.MinorVersion == firmwareVersion.MinorVersion &&
                                                                 x.PatchVersion == firmwareVersion.PatchVersion);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(CsvService)}.{nameof(GetCsvVersion)}");
            throw;
        }
    }


    /// <summary>
    /// Reads the CSV file and returns the data in a string array.
    /// </summary>
    public string[] ReadCsv(string file, string CsvRowTerminator = "\n")
    {
        try
        {
            return !string.IsNullOrEmpty(file) ? file.Split(CsvRowTerminator) : throw new ArgumentNullException(nameof(file));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(CsvService)}.{nameof(ReadCsv)}");
            throw;
        }
    }

    /// <summary>
    /// Gets the rows from the data array between the start and end rows.
    /// </summary>
    protected internal string[] GetRows(string[] data, int startRow, int endRow)
    {
        try
        {
            endRow += 1;
            return data is not null && data.Length >= endRow ? data[startRow..endRow] : throw new IndexOutOfRangeException("The provided file is to small for the given end row.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(CsvService)}.{nameof(GetRows)}");
            throw;
        }
    }

    /// <summary>
    /// Gets the end row for telemetry data.
    /// This is required for 4-14 wheel versions as they can have a carriage return on the end of their datastream.
    /// </summary>
    protected internal int GetTelemetryEndRow(string[] data)
    {
        try
        {
            return data[^1].Contains(',') ? data.Length - 1 : data.Length - 2;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(CsvService)}.{nameof(GetTelemetryEndRow)}");
            throw;
        }
    }
}
