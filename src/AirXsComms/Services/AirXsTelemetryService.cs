using AirXsComms.Interfaces;
using Microsoft.Extensions.Logging;
using System.Globalization;
using Jalmebex.Mee;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace AirXsComms.Services;

internal class AirXsTelemetryService : IAirXsTelemetryService
{
    private const int TimestampColumn = 0;

    private readonly IAirXsSerialNumberService _airXsSerialNumberService;
    private readonly ILogger<AirXsTelemetryService> _logger;

    public AirXsTelemetryService(IAirXsSerialNumberService airXsSerialNumberService, ILogger<AirXsTelemetryService> logger)
    {
        _airXsSerialNumberService = airXsSerialNumberService ?? throw new ArgumentNullException(nameof(airXsSerialNumberService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Creates a list of telemetry objects from a CSV string array.
    /// </summary>
    /// <param name="serialNumber"></param>
    /// <param name="data">String array containing CSV records.</param>
    /// <param name="sensors">List of sensors on the incoming board.</param>
    /// <returns>List of telemetry objects.</returns>
    public List<Telemetry> CreateFromCsv(string serialNumber, string[] data, IReadOnlyList<ISensor> sensors)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(serialNumber, nameof(serialNumber));
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            ArgumentNullException.ThrowIfNull(sensors, nameof(sensors));

            List<Telemetry> telemetries = [];

            foreach (string row in data)
            {
                telemetries.Add(CreateCsvTelemetry(serialNumber, sensors, row.Split(',')));
            }

            return telemetries;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(AirXsTelemetryService)}.{nameof(CreateFromCsv)}");
            throw;
        }
    }

    /// <summary>
    /// Creates a telemetry object from a Modbus array.
    /// </summary>
    /// <param name="data">Modbus array containing telemetry data.</param>
    /// <param name="sensors">List of sensors on the incoming board.</param>
    /// <returns>Telemetry object.</returns>
    public Telemetry CreateFromModbus(ushort[] data, IReadOnlyList<ISensor> sensors)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            ArgumentNullException.ThrowIfNull(sensors, nameof(sensors));

            // Use serial number service to read the serial number from the input array.
            string serialNumber = _airXsSerialNumberService.CreateFromModbus(data);

            // Create the telemetry object base on received telemetry.
            Telemetry telemetry = new()
            {
                SerNo = serialNumber,
                Timestamp = DateTime.UtcNow,
                SensorReadings = CreateModbusSensorTelemetry(data, sensors)
            };

            return telemetry;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(AirXsTelemetryService)}.{nameof(CreateFromModbus)}");
            throw;
        }
    }

    /// <summary>
    /// Creates a telemetry object from an AirXs CSV row.
    /// </summary>
    /// <param name="serialNumber"></param>
    /// <param name="sensors"></param>
    /// <param name="rowData"></param>
    private Telemetry CreateCsvTelemetry(string serialNumber, IReadOnlyList<ISensor> sensors, string[] rowData)
    {
        try
        {
            return new()
            {
                SerNo = serialNumber,
                Timestamp = DateTimeOffset.Parse(rowData[TimestampColumn]).UtcDateTime,
                SensorReadings = CreateCsvSensorTelemetry(rowData, sensors)
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(AirXsTelemetryService)}.{nameof(CreateCsvTelemetry)}");
            throw;
        }
    }

    /// <summary>
    /// Returns a dictionary of sensor readings based on the sensors configured on the board.
    /// </summary>
    /// <param name="data">CSV row containing sensor data.</param>
    /// <param name="sensors">List of sensors on the incoming board.</param>
    /// <returns></returns>
    private Dictionary<string, double> CreateCsvSensorTelemetry(string[] data, IReadOnlyList<ISensor> sensors)
    {
        try
        {
            Dictionary<string, double> sensorReadings = [];

            // Find the sensor being referenced.
            foreach (var sensor in sensors)
            {
                // If there's sub sensors, handle their retrieval and calculation.
                if (sensor.ContainsSubSensors)
                {
                    sensorReadings.Add(sensor.SensorName, GenerateReadingFromSubSensors(sensor, data));
                }
                else
                {
                    int column = (int)sensor.Address;

                    // As long as there's data and it's not empty, add the sensor reading.
                    if (data.Length > column && data[column] != string.Empty)
                    {
                        // If NYA, add a default reading of 0.
                        if (data[column] == "NYA")
                        {
                            sensorReadings.Add(sensor.SensorName, GenerateReading(reading: 0, sensor));
                        }
                        else
                        {
                            // Generate reading, change to 4dp, then double.
                            sensorReadings.Add(sensor.SensorName, GenerateReading(
                                Convert.ToSingle(data[column], new CultureInfo("en-US")), sensor));
                        }
                    }
                }
            }

            return sensorReadings;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(AirXsTelemetryService)}.{nameof(CreateCsvSensorTelemetry)}");
            throw;
        }
    }

    /// <summary>
    /// Returns a dictionary of sensor readings based on the sensors configured on the board.
    /// </summary>
    /// <param name="data">Modbus array containing sensor data.</param>
    /// <param name="sensors">List of sensors on the incoming board.</param>
    /// <returns></returns>
    private Dictionary<string, double> CreateModbusSensorTelemetry(ushort[] data, IReadOnlyList<ISensor> sensors)
    {
        try
        {
            Dictionary<string, double> sensorReadings = [];

            // Find the sensor being referenced.
            foreach (var sensor in sensors)
            {
                // If there's sub sensors, handle their retrieval and calculation.
                if (sensor.ContainsSubSensors)
                {
                    sensorReadings.Add(sensor.SensorName, GenerateReadingFromSubSensors(sensor, data));
                }
                else
                {
                    int column = (int)sensor.Address;

                    // As long as there's data, add the sensor reading.
                    if (data.Length > column)
                    {
                        sensorReadings.Add(sensor.SensorName, GenerateReading(
                            Convert.ToDouble(data[column]), sensor));
                    }
                }
            }

            return sensorReadings;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(AirXsTelemetryService)}.{nameof(CreateModbusSensorTelemetry)}");
            throw;
        }
    }

    /// <summary>
    /// Generates a reading based on the sensor formula.
    /// </summary>
    /// <param name="reading"></param>
    /// <param name="sensor"></param>
    /// <returns></returns>
    private double GenerateReading(double reading, ISensor sensor)
    {
        try
        {
            // Perform calculation
            Expression expression = new(sensor.Formula);
            expression.Bind("x", reading);

            // Return 4dp reading.
            return Math.Round(expression.Eval<double>(), 4);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(AirXsTelemetryService)}.{nameof(GenerateReading)}");
            throw;
        }
    }

    /// <summary>
    /// Generates a reading based on a formula with sub sensor variables.
    /// Used for CSV sensor data gathering.
    /// </summary>
    /// <param name="sensor"></param>
    /// <param name="csvData"></param>
    /// <returns></returns>
    private double GenerateReadingFromSubSensors(ISensor sensor, string[] csvData)
    {
        try
        {
            // Create the sensor evaluation.
            Expression expression = new(sensor.Formula);

            // Gather the required info from the sub sensor generation, bind and check for missing readings.
            foreach (ISubSensor subSensor in sensor.SubSensors)
            {
                int column = (int)subSensor.Address;

                // Bind the reading (NYA as 0, as for a plain sensor), otherwise throw.
                if (csvData.Length > column && csvData[column] != string.Empty)
                {
                    expression.Bind(subSensor.Name, csvData[column] == "NYA" ? 0f : Convert.ToSingle(csvData[column], new CultureInfo("en-US")));
                }
                else
                {
                    throw new InvalidDataException("The sensor " + subSensor.Name + " is missing data.");
                }
            }

            return expression.Eval<double>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(AirXsTelemetryService)}.{nameof(GenerateReadingFromSubSensors)}");
            throw;
        }
    }

    /// <summary>
    /// Generates a reading based on a formula with sub sensor variables.
    /// Used for Modbus sensor data gathering.
    /// </summary>
    /// <param name="sensor"></param>
    /// <param name="modbusData"></param>
    /// <returns></returns>
    private float GenerateReadingFromSubSensors(ISensor sensor, ushort[] modbusData)
    {
        try
        {
            // Create the sensor evaluation.
            CodingSeb.ExpressionEvaluator.ExpressionEvaluator expression = new()
            {
                Variables = new Dictionary<string, object>(),
            };

            // Gather the required info from the sub sensor generation, bind and check for missing readings.
            foreach (var subSensor in sensor.SubSensors)
            {
                int column = (int)subSensor.Address;

                // Bind the reading, otherwise throw.
                if (modbusData.Length > column)
                {
                    expression.Variables.Add(subSensor.Name, modbusData[column]);
                }
                else
                {
                    throw new InvalidDataException("The sensor " + subSensor.Name + " is missing data.");
                }
            }

            return expression.Evaluate<float>(sensor.Formula);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(AirXsTelemetryService)}.{nameof(GenerateReadingFromSubSensors)}");
            throw;
        }
    }
}
