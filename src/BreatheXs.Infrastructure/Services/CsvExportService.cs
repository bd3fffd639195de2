using System.Diagnostics;
using System.Text;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Models;
using BreatheXs.Core.Services;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Infrastructure.Services;

/// <seealso cref="BreatheXs.Core.Services.ICsvExportService" />
public class CsvExportService : ICsvExportService
{
    #region Private

    /// <summary>
    /// The logger
    /// </summary>
    private readonly ILogger<CsvExportService> _logger;

    #endregion Private

    /// <summary>
    /// Initializes a new instance of the <see cref="CsvExportService"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    public CsvExportService(ILogger<CsvExportService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Export CSV File.
    /// </summary>
    /// <param name="device">The device.</param>
    /// <param name="sensors">The sensors.</param>
    /// <param name="telemetries">The telemetries.</param>
    /// <exception cref="System.Exception"></exception>
    public bool Export(IDevice device, List<ISensor> sensors, List<ITelemetry> telemetries)
    {
        try
        {
            // Failsafe
            if (device == null || telemetries == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var csvFileName = $"{MultiPlatform.DataFilePath}{device.Name} - {DateTime.Now:yyyy-MM-dd HH-mm-ss}.csv";

            // Clean
            DeleteFile(csvFileName);
            WriteCSVHeader(csvFileName, GenerateCsvHeaderText(sensors));
 
            foreach (var telemetry in telemetries)
            {
                WriteCSVData(csvFileName, GenerateCsvText(telemetry, sensors));
            }

            OpenFile(csvFileName);
            return true;

        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(Export));
            throw;
        }
    }

    /// <summary>
    /// Deletes the file.
    /// </summary>
    /// <param name="file">The file.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    private bool DeleteFile(string file)
    {
        try
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }

            return true;

        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(DeleteFile));
            throw;
        }
    }

    /// <summary>
    /// Generates the header text.
    /// </summary>
    /// <param name="sensors">The sensors.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    private string GenerateCsvHeaderText(List<ISensor> sensors)
    {
        try
        {
            var sb = new StringBuilder();

            // Timestamp is the first value
            sb.Append("Timestamp");

            foreach (var sensor in sensors)
            {
                sb.Append(';');
                sb.Append(sensor.SensorName);
            }

            // End of the line!
            sb.Append(Environment.NewLine);

            return sb.ToString();
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(GenerateCsvHeaderText));
            throw;
        }
    }

    /// <summary>
    /// Generate the CSV text.
    /// </summary>
    /// <param name="telemetry">The telemetry.</param>
    /// <param name="sensors">The sensors.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    private string GenerateCsvText(ITelemetry telemetry, List<ISensor> sensors)
    {
        try
        {
            var sb = new StringBuilder();

            if (telemetry is not null)
            {
                sb.Append(telemetry.Timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));

                foreach (var sensor in sensors)
                {
                    if (telemetry.SensorReadings.ContainsKey(sensor.SensorName))
                    {
                        sb.Append(';');
                        sb.Append(telemetry.SensorReadings[sensor.SensorName]);
                    }
                    else
                    {
                        sb.Append(';');
                        sb.Append("No reading found");
                    }
                }

                // End of the line!
                sb.Append(Environment.NewLine);
            }

            return sb.ToString();
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(GenerateCsvText));
            throw;
        }
    }

    /// <summary>
    /// Writes the CSV data.
    /// </summary>
    /// <param name="filename">The filename.</param>
    /// <param name="csvText">The csv text.</param>
    /// <exception cref="System.Exception"></exception>
    private void WriteCSVData(string filename, string csvText)
    {
        try
        {
            File.AppendAllText(filename, csvText);
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(WriteCSVData));
            throw;
        }
    }

    /// <summary>
    /// Writes the CSV header.
    /// </summary>
    /// <param name="filename">The filename.</param>
    /// <param name="headerText">The header text.</param>
    /// <exception cref="System.Exception"></exception>
    private void WriteCSVHeader(string filename, string headerText)
    {
        try
        {
            File.WriteAllText(filename, headerText);
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(WriteCSVHeader));
            throw;
        }
    }

    /// <summary>
    /// Opens the file.
    /// </summary>
    /// <param name="filename">The filename.</param>
    /// <exception cref="System.Exception"></exception>
    private void OpenFile(string filename)
    {
        try
        {
            using var p = new System.Diagnostics.Process
            {
                StartInfo = new ProcessStartInfo(filename)
                {
                    UseShellExecute = true
                }
            };
            p.Start();
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(OpenFile));
            throw;
        }
    }
}
