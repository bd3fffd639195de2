/*
 * Imports device CSV exports. ReadCsv splits a file into rows, and GetCsvVersion picks the section
 * row layout for a firmware version. GetFirmwareVersion returns a string, while the other readers
 * need an IFirmwareVersion.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface ICsvService
{
    string GetFirmwareVersion(string[] data);
    string[] GetSettings(string[] data, IFirmwareVersion firmwareVersion);
    string[] GetAlarms(string[] data, IFirmwareVersion firmwareVersion);
    string[] GetTelemetry(string[] data, IFirmwareVersion firmwareVersion);
    /// <summary>
    /// Rows are split on "\n" unless another terminator is passed.
    /// </summary>
    string[] ReadCsv(string file, string CsvRowTerminator = "\n");
    ICsvVersion GetCsvVersion(IFirmwareVersion firmwareVersion);
    IReadOnlyList<ICsvVersion> GetAllCsvVersions();
}
