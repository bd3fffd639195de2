/*
 * Builds the alarm settings for one device serial number, from either a comma-separated settings
 * file or an array of Modbus holding registers. Each public entry point first takes the hardcoded
 * alarm templates whose major, minor and patch numbers match the firmware. It then fills each
 * template from the source at the addresses that template carries: an enabled flag from the alarm
 * mode, a sensor name from a firmware-specific enum, and a numeric setpoint. Every method that has
 * a try block logs a failure under its own name and rethrows it, so callers still receive the
 * original exception.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using AirXsComms.Enums;
using AirXsComms.Interfaces;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Extensions;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace AirXsComms.Services;

/// <summary>
/// Service responsible for parsing and generating sensor alarm configurations
/// from both Modbus and CSV data sources.
/// </summary>
/// <param name="formulaService">Service used to convert Modbus registers to numeric values.</param>
/// <param name="logger">The logger instance used for structured diagnostic logging.</param>
public class AirXsSensorAlarmService(IFormulaService formulaService, ILogger<AirXsSensorAlarmService> logger) : IAirXsSensorAlarmService
{
    /// <summary>
    /// This field is not null-checked, unlike the logger. Only the Modbus path uses it, to turn the
    /// setpoint registers into a double with the caller's byte order.
    /// </summary>
    private readonly IFormulaService _formulaService = formulaService;
    /// <summary>
    /// A null logger fails at construction with ArgumentNullException, rather than at the first
    /// logged error.
    /// </summary>
    private readonly ILogger<AirXsSensorAlarmService> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    /// <summary>
    /// Retrieves and translates sensor alarm configurations from a parsed CSV settings file
    /// based on the given firmware version and serial number.
    /// </summary>
    /// <param name="firmwareVersion">The firmware version identifier used to filter applicable alarm configurations.</param>
    /// <param name="file">A string array representing the parsed CSV settings file.</param>
    /// <param name="serialNumber">The unique serial number identifying the sensor being updated.</param>
    /// <returns>A populated list of sensor alarm configurations extracted from the CSV file.</returns>
    public List<ISensorAlarm>? GetCsvSensorAlarms(IFirmwareVersion firmwareVersion, string[] file, string serialNumber)
    {
        try
        {
            // The argument checks run inside the try block, so a null file, a null firmware
            // version or an empty serial number is logged here before the exception is rethrown.
            ArgumentNullException.ThrowIfNull(file);
            ArgumentNullException.ThrowIfNull(firmwareVersion);
            ArgumentException.ThrowIfNullOrEmpty(serialNumber);

            // FindAll returns an empty list when no template matches the firmware, so the loop is
            // skipped and the caller gets an empty list back.
            List<ISensorAlarm>? sensorAlarms = GenerateCsvAlarms(firmwareVersion);

            // Only the first line of the file is read, and its fields are addressed by position.
            // An empty file array throws IndexOutOfRangeException, which is logged and rethrown.
            string[] snetStevensSettings = file[0].Split(",");

            if (sensorAlarms != null && sensorAlarms.Count > 0)
            {
                foreach (var sensorAlarm in sensorAlarms)
                {
                    sensorAlarm.SerNo = serialNumber;
                    // The template address is a zero-based field index. For example, with
                    // EnabledAddress 3 and the row "a,b,c,2", the field "2" is parsed as a ushort
                    // and mapped through AlarmMode. An empty field throws FormatException, and a
                    // value above 65535 throws OverflowException.
                    sensorAlarm.Enabled = GetAlarmEnabled(Convert.ToUInt16(snetStevensSettings[(int)sensorAlarm.EnabledAddress], new CultureInfo("en-US")));
                    sensorAlarm.SensorName = GetSensorName(Convert.ToUInt16(snetStevensSettings[(int)sensorAlarm.SensorAddress], new CultureInfo("en-US")), firmwareVersion);
                    // The en-US culture makes a period the decimal separator whatever the
                    // machine's culture, so "12.5" parses as 12.5. An address beyond the last
                    // field throws IndexOutOfRangeException.
                    sensorAlarm.Setpoint = Convert.ToDouble(snetStevensSettings[(int)sensorAlarm.SetpointAddress], new CultureInfo("en-US"));
                }
            }

            return sensorAlarms;
        }
        catch (Exception ex)
        {
            // The bare throw keeps the original stack trace after the log entry records the class
            // and method name.
            _logger.LogError(ex, $"{nameof(AirXsSensorAlarmService)}.{nameof(GetCsvSensorAlarms)}");

            throw;
        }
    }

    /// <summary>
    /// Retrieves and translates sensor alarm configurations from raw Modbus holding registers
    /// based on the given firmware version, byte order, and serial number.
    /// </summary>
    /// <param name="firmwareVersion">The firmware version identifier used to filter applicable alarm configurations.</param>
    /// <param name="data">An array of raw 16-bit Modbus register values.</param>
    /// <param name="serialNumber">The unique serial number identifying the sensor being updated.</param>
    /// <param name="byteOrder">The endianness configuration used when reading multi-byte Modbus registers.</param>
    /// <returns>A populated list of sensor alarm configurations extracted from the Modbus registers.</returns>
    public List<ISensorAlarm>? GetModbusSensorAlarms(IFirmwareVersion firmwareVersion, ushort[] data, string serialNumber, ByteOrder byteOrder)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(data);
            ArgumentNullException.ThrowIfNull(firmwareVersion);
            ArgumentException.ThrowIfNullOrEmpty(serialNumber);

            List<ISensorAlarm>? sensorAlarms = GenerateModbusAlarms(firmwareVersion);

            if (sensorAlarms != null && sensorAlarms.Count > 0)
            {
                foreach (ISensorAlarm sensorAlarm in sensorAlarms)
                {
                    sensorAlarm.SerNo = serialNumber;
                    // Here the address indexes the register array directly, so address 5 reads
                    // data[5]. An array shorter than the highest template address throws and is
                    // rethrown after logging.
                    sensorAlarm.Enabled = GetAlarmEnabled(data[(int)sensorAlarm.EnabledAddress]);
                    sensorAlarm.SensorName = GetSensorName(data[(int)sensorAlarm.SensorAddress], firmwareVersion);
                    // The formula service receives the whole array, the starting address and the
                    // byte order, and decides for itself how many registers make up the setpoint.
                    sensorAlarm.Setpoint = _formulaService.ConvertModbusToDouble(data, (int)sensorAlarm.SetpointAddress, byteOrder);
                }
            }

            return sensorAlarms;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(AirXsSensorAlarmService)}.{nameof(GetModbusSensorAlarms)}");

            throw;
        }
    }

    private List<ISensorAlarm>? GenerateModbusAlarms(IFirmwareVersion firmwareVersion)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(firmwareVersion);

            // All three version parts must be equal for a template to be kept. FindAll returns a
            // new list and never null.
            return PopulateAllModbusSensorAlarms().FindAll(x => x.MajorVersion == firmwareVersion.MajorVersion && x.MinorVersion == firmwareVersion.MinorVersion && x.PatchVersion == firmwareVersion.PatchVersion);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(AirXsSensorAlarmService)}.{nameof(GenerateModbusAlarms)}");

            throw;
        }
    }

    private List<ISensorAlarm>? GenerateCsvAlarms(IFirmwareVersion firmwareVersion)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(firmwareVersion);

            // This is the same filter as the Modbus one, applied to the CSV table. Its addresses
            // differ, because CSV fields and registers are numbered differently.
            return PopulateAllCsvSensorAlarms().FindAll(x => x.MajorVersion == firmwareVersion.MajorVersion && x.MinorVersion == firmwareVersion.MinorVersion && x.PatchVersion == firmwareVersion.PatchVersion);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(AirXsSensorAlarmService)}.{nameof(GenerateCsvAlarms)}");

            throw;
        }
    }

    /// <summary>
    /// Populates a complete, hardcoded list of <see cref="ISensorAlarm"/> models for
    /// CSV file mapping across all supported firmware versions.
    /// </summary>
    /// <returns>A list containing all defined alarm configurations mapped to CSV addresses.</returns>
    internal List<ISensorAlarm> PopulateAllCsvSensorAlarms()
    {
        try
        {
                // The length must equal the number of assignments below. An extra entry without
                // raising it throws IndexOutOfRangeException, and a missing one leaves a null slot
                // in the list.
                int length = 20;
                List<ISensorAlarm> list = new(length);
                // SetCount raises Count to 20 with null slots, so the span below can fill them by
                // index without Add calls.
                CollectionsMarshal.SetCount(list, length);
                Span<ISensorAlarm> span = CollectionsMarshal.AsSpan(list);
                int index = 0;
                // Entries come in pairs that share their first three arguments and differ only in
                // the next three: 0, 1, 2 versus 3, 4, 5.
                span[index] = new SensorAlarm(1, 0, 0, 0, 1, 2, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 0, 0, 3, 4, 5, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 0, 1, 0, 1, 2, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 0, 1, 3, 4, 5, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 1, 0, 0, 1, 2, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 1, 0, 3, 4, 5, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 1, 1, 0, 1, 2, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 1, 1, 3, 4, 5, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 1, 2, 0, 1, 2, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 1, 2, 3, 4, 5, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 1, 3, 0, 1, 2, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 1, 3, 3, 4, 5, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 2, 0, 0, 1, 2, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 2, 0, 3, 4, 5, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 2, 1, 0, 1, 2, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 2, 1, 3, 4, 5, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 2, 2, 0, 1, 2, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 2, 2, 3, 4, 5, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 2, 3, 0, 1, 2, Units.ug);
                index++;
                span[index] = new SensorAlarm(1, 2, 3, 3, 4, 5, Units.ug);

                // Every call creates new SensorAlarm objects, so the serial number, name and
                // setpoint that callers write on the results never leak into later calls.
                return list;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(AirXsSensorAlarmService)}.{nameof(PopulateAllCsvSensorAlarms)}");

            throw;
        }
    }

    /// <summary>
    /// Populates a complete, hardcoded list of <see cref="ISensorAlarm"/> models for
    /// Modbus register mapping across all supported firmware versions.
    /// </summary>
    /// <returns>A list containing all defined alarm configurations mapped to Modbus addresses.</returns>
    internal List<ISensorAlarm> PopulateAllModbusSensorAlarms()
    {
        try
        {
            // This is the same fixed-size fill as the CSV table, so the length must track the
            // number of assignments in the same way.
            int length = 20;
            List<ISensorAlarm> list = new(length);
            CollectionsMarshal.SetCount(list, length);
            Span<ISensorAlarm> span = CollectionsMarshal.AsSpan(list);
            int index = 0;
            // The pairs here differ in the register triples 6, 5, 3 and 11, 10, 8, which take the
            // place of the CSV field positions.
            span[index] = new SensorAlarm(1, 0, 0, 6, 5, 3,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 0, 0, 11, 10, 8,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 0, 1, 6, 5, 3,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 0, 1, 11, 10, 8,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 1, 0, 6, 5, 3,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 1, 0, 11, 10, 8,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 1, 1, 6, 5, 3,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 1, 1, 11, 10, 8,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 1, 2, 6, 5, 3,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 1, 2, 11, 10, 8, Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 1, 3, 6, 5, 3, Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 1, 3, 11, 10, 8,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 2, 0, 6, 5, 3,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 2, 0, 11, 10, 8,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 2, 1, 6, 5, 3, Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 2, 1, 11, 10, 8, Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 2, 2, 6, 5, 3,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 2, 2, 11, 10, 8,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 2, 3, 6, 5, 3,Units.ug);
            index++;
            span[index] = new SensorAlarm(1, 2, 3, 11, 10, 8,Units.ug);

            return list;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(AirXsSensorAlarmService)}.{nameof(PopulateAllModbusSensorAlarms)}");

            throw;
        }
    }

    private static bool GetAlarmEnabled(ushort data)
    {
        // Any ushort can be cast to AlarmMode. Only AutoReset and Latching enable the alarm;
        // DcPower, Disabled and every undefined value yield false.
        return (AlarmMode)data switch
        {
            AlarmMode.DcPower => false,
            AlarmMode.Disabled => false,
            AlarmMode.AutoReset => true,
            AlarmMode.Latching => true,
            _ => false,
        };
    }

    private static string GetSensorName(ushort data, IFirmwareVersion firmwareVersion)
    {
        string sensorName = string.Empty;

        // The match is on the version's ToString text, not on its number fields, so it depends on
        // ToString producing the dotted form such as "1.1.0".
        if (firmwareVersion.ToString() == "0.0.0")
        {
            sensorName = ((AlarmConfig)data).GetDisplayName();
        }
        else if (firmwareVersion.ToString() == "1.0.0")
        {
            sensorName = ((AlarmConfig)data).GetDisplayName();
        }
        else if (firmwareVersion.ToString() == "1.0.1")
        {
            sensorName = ((AlarmConfig)data).GetDisplayName();
        }
        else if (firmwareVersion.ToString() == "1.1.0")
        {
            sensorName = ((AlarmConfig)data).GetDisplayName();
        }
        else if (firmwareVersion.ToString() == "1.1.1")
        {
            sensorName = ((AlarmConfig)data).GetDisplayName();
        }
        else if (firmwareVersion.ToString() == "1.1.2")
        {
            sensorName = ((AlarmConfig)data).GetDisplayName();
        }
        else if (firmwareVersion.ToString() == "1.1.3")
        {
            sensorName = ((AlarmConfig)data).GetDisplayName();
        }
        else if (firmwareVersion.ToString() == "1.2.0")
        {
            sensorName = ((AlarmConfig)data).GetDisplayName();
        }
        else if (firmwareVersion.ToString() == "1.2.1")
        {
            sensorName = ((AlarmConfig)data).GetDisplayName();
        }
        else if (firmwareVersion.ToString() == "1.2.2")
        {
            // Versions 1.2.2 and 1.2.3 decode the sensor code with AlarmConfigV122, so the same
            // number can give a different display name than the AlarmConfig branches above.
            sensorName = ((AlarmConfigV122)data).GetDisplayName();
        }
        else if (firmwareVersion.ToString() == "1.2.3")
        {
            sensorName = ((AlarmConfigV122)data).GetDisplayName();
        }

        // A version that matches no branch returns an empty string rather than throwing.
        return sensorName;
    }

}
