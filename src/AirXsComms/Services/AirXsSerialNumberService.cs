using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AirXsComms.Interfaces;
using Microsoft.Extensions.Logging;

namespace AirXsComms.Services;

/// <summary>
/// Provides methods to work with AirXs serial numbers.
/// </summary>
/// <remarks>
/// The service contains constants referencing magic numbers used throughout the methods using them.
/// </remarks>
internal class AirXsSerialNumberService : IAirXsSerialNumberService
{
    #region Constants

    /// <summary>
    /// The minimum length of the Modbus data serial number.
    /// </summary>
    private const int ModbusMinimumDataLength = 9;

    /// <summary>
    /// The index of the serial number in the Modbus data.
    /// </summary>
    private const int ModbusSerialNumberStartIndex = 4;

    /// <summary>
    /// The index of the serial number's final character in the Modbus data.
    /// </summary>
    private const int ModbusSerialNumberEndIndex = 9;

    /// <summary>
    /// The index of the row containing the serial number in the CSV file.
    /// </summary>
    private const int CsvSerialNumberRow = 0;

    /// <summary>
    /// The header of the CSV file containing the serial number.
    /// </summary>
    private const string SerialHeader = "Serial";

    /// <summary>
    /// The minimum length of the AirXs serial number. 
    /// </summary>
    /// <remarks>On older sensors</remarks>
    private const int MinimumSerialNumberLength = 7;

    /// <summary>
    /// The maximum length of the AirXs serial number. On newer sensors
    /// </summary>
    /// <remarks>On newer sensors</remarks>
    private const int MaximumSerialNumberLength = 10;

    #endregion

    #region Fields

    /// <summary>
    /// The logger for the service.
    /// </summary>
    private readonly ILogger<AirXsSerialNumberService> _logger;

    #endregion
    /// <summary>
    /// Initializes a new instance of the <see cref="AirXsSerialNumberService"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    public AirXsSerialNumberService(ILogger<AirXsSerialNumberService> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Creates an AirXs sensor serial number from CSV data from an Air X's internal data storage.
    /// </summary>
    /// <param name="data">The data from the CSV file to be parsed.</param>
    /// <returns>The AirXs sensor serial number.</returns>
    /// <exception cref="ArgumentException">Thrown when there is incorrectly formatted data provided.</exception>
    public string CreateFromCsv(string[] data)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));

            string[] serialNumberStrings = data[CsvSerialNumberRow].Split(',');

            if (serialNumberStrings.Length < 2 || !serialNumberStrings[0].StartsWith(SerialHeader))
            {
                throw new ArgumentException("Invalid serial number data.");
            }

            return serialNumberStrings[1].Trim();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsSerialNumberService) + "." + nameof(CreateFromCsv));
            throw;
        }
    }

    /// <summary>
    /// Returns the AirXs sensor serial number from data read from the AirXs sensor device.
    /// </summary>
    /// <param name="modbusData">The raw input registers from the AirXs sensor ModBus.</param>
    /// <returns>The AirXs sensor serial number as a <see cref="string"/>.</returns>
    public string CreateFromModbus(ushort[] modbusData)
    {
        try
        {
            if (modbusData is null || modbusData.Length < ModbusMinimumDataLength)
            {
                throw new ArgumentException($"{nameof(modbusData)} must be at least {ModbusMinimumDataLength} bytes long");
            }

            var serialNumber = new StringBuilder();

            for (int i = ModbusSerialNumberStartIndex; i < ModbusSerialNumberEndIndex; i++)
            {
                var serialRegisterChars = BitConverter.GetBytes(modbusData[i]);

                for (int c = 1; c >= 0; c--)
                {
                    if (serialRegisterChars[c] != 0x00)
                    {
                        _ = serialNumber.Append(Encoding.ASCII.GetString(serialRegisterChars, c, 1));
                    }
                }
            }

            return serialNumber.ToString();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsSerialNumberService) + "." + nameof(CreateFromModbus));
            throw;
        }
    }

    /// <summary>
    /// Converts a serial number to a ModBus format (<see cref="ushort"/>[]) for writing to a sensor.
    /// </summary>
    /// <param name="serialNumber">The serial number to convert.</param>
    /// <returns>The serial number as <see cref="ushort"/>[] ready for ModBus.</returns>
    /// <exception cref="ArgumentException">Thrown when the serial number provided is null or empty.</exception>
    /// <exception cref="ArgumentOutOfRangeException">Thrown when the serial number provided doesn't meet the length constraints.</exception>
    public ushort[] ConvertForModbus(string serialNumber)
    {
        try
        {
            ArgumentException.ThrowIfNullOrEmpty(serialNumber, nameof(serialNumber));

            var serialLength = serialNumber.Length;

            if (serialLength < MinimumSerialNumberLength || serialLength > MaximumSerialNumberLength)
            {
                throw new ArgumentOutOfRangeException(nameof(serialNumber), $"The serial number provided must be between {MinimumSerialNumberLength} and {MaximumSerialNumberLength} characters long.");
            }

            var modbusData = new List<ushort>();
            var serialArray = new char[MaximumSerialNumberLength];

            for (var i = 0; i < serialNumber.Length; i++)
            {
                serialArray[i] = serialNumber[i];
            }

            for (var i = 0; i < serialArray.Length; i += 2)
            {
                modbusData.Add(BitConverter.ToUInt16(
                    [Convert.ToByte(serialArray[i + 1]), Convert.ToByte(serialArray[i])]));
            }

            return [.. modbusData];
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(AirXsSerialNumberService) + "." + nameof(ConvertForModbus));
            throw;
        }
    }
}
