/*
 * Builds fixed tables of sensor definitions (name, unit, position or register number, formula) and
 * returns the subset that matches a given firmware version, for two transports: CSV positions and
 * Modbus registers. Callers use GetCsvSensors or GetModbusSensors. On every call these build the
 * complete table through GetAllCsvSensors or GetAllModbusSensors, then keep only entries whose
 * MajorVersion, MinorVersion and PatchVersion all equal those of the supplied version. The Modbus
 * table needs the injected formula service to turn a byte order into formula strings for
 * two-register values, and each such value gets two sub-sensors from CreateSubSensors for its
 * register pair. The four list methods each log a failure under their own name and rethrow it.
 */
using System.Runtime.InteropServices;
using AirXsComms.Interfaces;
using AirXsComms.Enums;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Extensions;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace AirXsComms.Services;

/// <summary>
/// Holds no state apart from its two injected dependencies. No table is cached, so each call
/// rebuilds and reallocates the full list of definitions, and concurrent calls share no fields
/// except these read-only references.
/// </summary>
internal class AirXsSensorService : IAirXsSensorService
{
    /// <summary>
    /// Used only by the Modbus table, where it maps a byte order to the formula strings for 32-bit
    /// unsigned and float values. The CSV table uses literal formulas and never touches it.
    /// </summary>
    private readonly IFormulaService _formulaService;
    /// <summary>
    /// Receives one error entry per failing method. The getters call the table methods inside their
    /// own try blocks, so a single failure while building a table is logged twice: first under the
    /// table method's name, then under the getter's.
    /// </summary>
    private readonly ILogger<AirXsSensorService> _logger;

    /// <summary>
    /// Both dependencies are required. The guards below make a missing one fail at construction
    /// instead of as a NullReferenceException on the first lookup.
    /// </summary>
    public AirXsSensorService(
        IFormulaService formulaService,
        ILogger<AirXsSensorService> logger)
    {
        // The throw expression keeps the check and the assignment in one statement, and nameof
        // keeps the reported parameter name correct if the parameter is renamed.
        _formulaService = formulaService ?? throw new ArgumentNullException(nameof(formulaService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Returns the CSV definitions whose three version numbers all equal those of firmwareVersion,
    /// reading the trailing three constructor arguments of each table entry as major, minor and
    /// patch. A version absent from the table, such as 2.0.0, yields an empty list rather than an
    /// error.
    /// </summary>
    public IReadOnlyList<ISensor> GetCsvSensors(IFirmwareVersion firmwareVersion)
    {
        // The try covers both building the table and running the filter. A null firmwareVersion
        // fails inside the where clause during AddRange, so it is logged here as well before
        // propagating.
        try
        {
            // Working list that receives the filtered entries; it never leaves the method, because
            // the return copies it.
            var sensors = new List<ISensor>();
            // AddRange enumerates the query immediately, so GetAllCsvSensors runs and every entry
            // is compared here. Each comparison is exact equality on all three parts, so there is
            // no fallback to a nearby or older version.
            sensors.AddRange(
                from x in GetAllCsvSensors()
                where x.MajorVersion == firmwareVersion.MajorVersion
                      && x.MinorVersion == firmwareVersion.MinorVersion
                      && x.PatchVersion == firmwareVersion.PatchVersion
                select x);
            // The spread copies the matches in table order into a new collection typed as
            // IReadOnlyList, so the returned list is not the working list.
            return [..sensors];
        }
        catch (Exception ex)
        {
            // The qualified method name is passed as the message itself, with no template
            // placeholders, so the logged exception object carries all detail about the failure.
            _logger.LogError(ex, nameof(AirXsSensorService) + "." + nameof(GetCsvSensors));
            // A bare throw rethrows the same exception with its original stack trace, so callers
            // still see the failure after it has been logged.
            throw;
        }
    }

    /// <summary>
    /// Applies the same exact version filter as the CSV getter, over the Modbus table built for
    /// byteOrder. The table lists nine versions (1.2.3, 1.2.2, 1.2.1, 1.2.0, 1.1.3, 1.1.2, 1.1.1,
    /// 1.0.1 and 1.0.0), each with thirteen entries at register numbers 9 to 27. Versions 0.0.0 and
    /// 1.1.0 appear in the CSV table but give an empty list here.
    /// </summary>
    public IReadOnlyList<ISensor> GetModbusSensors(IFirmwareVersion firmwareVersion, ByteOrder byteOrder)
    {
        // Unlike the CSV getter, the filter below is deferred. It runs only when the spread on the
        // return line enumerates it, which is still inside this try, so filter failures are caught
        // and logged here.
        try
        {
            // GetAllModbusSensors is called as soon as this query is defined, because the source
            // expression is evaluated when the query is created; only the where clause waits for
            // enumeration.
            var sensors = from x in GetAllModbusSensors(byteOrder)
                          where x.MajorVersion == firmwareVersion.MajorVersion
                                && x.MinorVersion == firmwareVersion.MinorVersion
                                && x.PatchVersion == firmwareVersion.PatchVersion
                          select x;
            // Enumerating here runs the where clause once per table entry and copies the matches,
            // in table order, into the returned collection.
            return [..sensors];
        }
        catch (Exception ex)
        {
            // Logged under the getter's name. A failure while building the table has already been
            // logged once under GetAllModbusSensors before reaching this point.
            _logger.LogError(ex, nameof(AirXsSensorService) + "." + nameof(GetModbusSensors));
            throw;
        }
    }

    /// <summary>
    /// Builds every Modbus definition for all listed firmware versions. The byteOrder only affects
    /// the formula strings obtained from the formula service, so calls with different orders differ
    /// only in the formulas of the two-register entries. The service is called once per such entry,
    /// not once per kind: per call that is 9 times for the unsigned 32-bit formula and 45 times for
    /// the float formula.
    /// </summary>
    internal IReadOnlyList<ISensor> GetAllModbusSensors(ByteOrder byteOrder)
    {
        // Any exception from the formula service, a display-name lookup or a constructor aborts
        // the whole table, so no partial list is returned.
        try
        {
            // Each block of thirteen follows one layout. Registers 9 and 10 use formula x and have
            // no sub-sensors. Next come six values at 11 to 21, stepping by two because each spans
            // two registers: the one at 11 takes the unsigned 32-bit formula and the rest take the
            // float formula. Five single registers from 23 to 27 close the block. Temperature and
            // humidity use x/10, so a raw 253 becomes 25.3 when applied as an expression in x. The
            // 1.2.3 and 1.2.2 blocks take names from AlarmConfigV122 and put RcsLive at 21, where
            // older blocks put RcsTwelveHour.
            return
            [
                new Sensor("Live Particles", Units.none, 9, "x", 1, 2, 3),
                new Sensor("Live RCS", Units.none, 10, "x", 1, 2, 3),
                new Sensor("Particles Per Litre", Units.particlesPerLitre, 11, _formulaService.ModbusToUInt32Formula(byteOrder), 1, 2, 3, CreateSubSensors(11)),
                new Sensor(AlarmConfigV122.RcsFifteenMinutes.GetDisplayName(), Units.ug, 13, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 3, CreateSubSensors(13)),
                new Sensor(AlarmConfigV122.RcsOneHour.GetDisplayName(), Units.ug, 15, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 3, CreateSubSensors(15)),
                new Sensor(AlarmConfigV122.RcsFourHour.GetDisplayName(), Units.ug, 17, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 3, CreateSubSensors(17)),
                new Sensor(AlarmConfigV122.RcsEightHour.GetDisplayName(), Units.ug, 19, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 3, CreateSubSensors(19)),
                new Sensor(AlarmConfigV122.RcsLive.GetDisplayName(), Units.ug, 21, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 3, CreateSubSensors(21)),
                new Sensor("Pump 1 Flow Rate", Units.milliLitreMinute, 23, "x", 1, 2, 3),
                new Sensor("Pump 2 Flow Rate", Units.milliLitreMinute, 24, "x", 1, 2, 3),
                new Sensor("Temperature", Units.degreesCentigrade, 25, "x/10", 1, 2, 3),
                new Sensor("Humidity", Units.percentageRh, 26, "x/10", 1, 2, 3),
                new Sensor("Internal Voltage", Units.milliVolt, 27, "x", 1, 2, 3),
                new Sensor("Live Particles", Units.none, 9, "x", 1, 2, 2),
                new Sensor("Live RCS", Units.none, 10, "x", 1, 2, 2),
                new Sensor("Particles Per Litre", Units.particlesPerLitre, 11, _formulaService.ModbusToUInt32Formula(byteOrder), 1, 2, 2, CreateSubSensors(11)),
                new Sensor(AlarmConfigV122.RcsFifteenMinutes.GetDisplayName(), Units.ug, 13, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 2, CreateSubSensors(13)),
                new Sensor(AlarmConfigV122.RcsOneHour.GetDisplayName(), Units.ug, 15, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 2, CreateSubSensors(15)),
                new Sensor(AlarmConfigV122.RcsFourHour.GetDisplayName(), Units.ug, 17, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 2, CreateSubSensors(17)),
                new Sensor(AlarmConfigV122.RcsEightHour.GetDisplayName(), Units.ug, 19, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 2, CreateSubSensors(19)),
                new Sensor(AlarmConfigV122.RcsLive.GetDisplayName(), Units.ug, 21, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 2, CreateSubSensors(21)),
                new Sensor("Pump 1 Flow Rate", Units.milliLitreMinute, 23, "x", 1, 2, 2),
                new Sensor("Pump 2 Flow Rate", Units.milliLitreMinute, 24, "x", 1, 2, 2),
                new Sensor("Temperature", Units.degreesCentigrade, 25, "x/10", 1, 2, 2),
                new Sensor("Humidity", Units.percentageRh, 26, "x/10", 1, 2, 2),
                new Sensor("Internal Voltage", Units.milliVolt, 27, "x", 1, 2, 2),
                new Sensor("Live Particles", Units.none, 9, "x", 1, 2, 1),
                new Sensor("Live RCS", Units.none, 10, "x", 1, 2, 1),
                new Sensor("Particles Per Litre", Units.particlesPerLitre, 11, _formulaService.ModbusToUInt32Formula(byteOrder), 1, 2, 1, CreateSubSensors(11)),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 13, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 1, CreateSubSensors(13)),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 15, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 1, CreateSubSensors(15)),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 17, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 1, CreateSubSensors(17)),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 19, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 1, CreateSubSensors(19)),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 21, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 1, CreateSubSensors(21)),
                new Sensor("Pump 1 Flow Rate", Units.milliLitreMinute, 23, "x", 1, 2, 1),
                new Sensor("Pump 2 Flow Rate", Units.milliLitreMinute, 24, "x", 1, 2, 1),
                new Sensor("Temperature", Units.degreesCentigrade, 25, "x/10", 1, 2, 1),
                new Sensor("Humidity", Units.percentageRh, 26, "x/10", 1, 2, 1),
                new Sensor("Internal Voltage", Units.milliVolt, 27, "x", 1, 2, 1),
                new Sensor("Live Particles", Units.none, 9, "x", 1, 2, 0),
                new Sensor("Live RCS", Units.none, 10, "x", 1, 2, 0),
                new Sensor("Particles Per Litre", Units.particlesPerLitre, 11, _formulaService.ModbusToUInt32Formula(byteOrder), 1, 2, 0, CreateSubSensors(11)),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 13, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 0, CreateSubSensors(13)),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 15, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 0, CreateSubSensors(15)),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 17, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 0, CreateSubSensors(17)),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 19, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 0, CreateSubSensors(19)),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 21, _formulaService.ModbusToFloatFormula(byteOrder), 1, 2, 0, CreateSubSensors(21)),
                new Sensor("Pump 1 Flow Rate", Units.milliLitreMinute, 23, "x", 1, 2, 0),
                new Sensor("Pump 2 Flow Rate", Units.milliLitreMinute, 24, "x", 1, 2, 0),
                new Sensor("Temperature", Units.degreesCentigrade, 25, "x/10", 1, 2, 0),
                new Sensor("Humidity", Units.percentageRh, 26, "x/10", 1, 2, 0),
                new Sensor("Internal Voltage", Units.milliVolt, 27, "x", 1, 2, 0),
                new Sensor("Live Particles", Units.none, 9, "x", 1, 1, 3),
                new Sensor("Live RCS", Units.none, 10, "x", 1, 1, 3),
                new Sensor("Particles Per Litre", Units.particlesPerLitre, 11, _formulaService.ModbusToUInt32Formula(byteOrder), 1, 1, 3, CreateSubSensors(11)),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 13, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 3, CreateSubSensors(13)),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 15, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 3, CreateSubSensors(15)),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 17, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 3, CreateSubSensors(17)),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 19, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 3, CreateSubSensors(19)),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 21, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 3, CreateSubSensors(21)),
                new Sensor("Pump 1 Flow Rate", Units.milliLitreMinute, 23, "x", 1, 1, 3),
                new Sensor("Pump 2 Flow Rate", Units.milliLitreMinute, 24, "x", 1, 1, 3),
                new Sensor("Temperature", Units.degreesCentigrade, 25, "x/10", 1, 1, 3),
                new Sensor("Humidity", Units.percentageRh, 26, "x/10", 1, 1, 3),
                new Sensor("Internal Voltage", Units.milliVolt, 27, "x", 1, 1, 3),
                new Sensor("Live Particles", Units.none, 9, "x", 1, 1, 2),
                new Sensor("Live RCS", Units.none, 10, "x", 1, 1, 2),
                new Sensor("Particles Per Litre", Units.particlesPerLitre, 11, _formulaService.ModbusToUInt32Formula(byteOrder), 1, 1, 2, CreateSubSensors(11)),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 13, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 2, CreateSubSensors(13)),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 15, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 2, CreateSubSensors(15)),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 17, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 2, CreateSubSensors(17)),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 19, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 2, CreateSubSensors(19)),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 21, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 2, CreateSubSensors(21)),
                new Sensor("Pump 1 Flow Rate", Units.milliLitreMinute, 23, "x", 1, 1, 2),
                new Sensor("Pump 2 Flow Rate", Units.milliLitreMinute, 24, "x", 1, 1, 2),
                new Sensor("Temperature", Units.degreesCentigrade, 25, "x/10", 1, 1, 2),
                new Sensor("Humidity", Units.percentageRh, 26, "x/10", 1, 1, 2),
                new Sensor("Internal Voltage", Units.milliVolt, 27, "x", 1, 1, 2),
                new Sensor("Live Particles", Units.none, 9, "x", 1, 1, 1),
                new Sensor("Live RCS", Units.none, 10, "x", 1, 1, 1),
                new Sensor("Particles Per Litre", Units.particlesPerLitre, 11, _formulaService.ModbusToUInt32Formula(byteOrder), 1, 1, 1, CreateSubSensors(11)),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 13, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 1, CreateSubSensors(13)),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 15, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 1, CreateSubSensors(15)),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 17, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 1, CreateSubSensors(17)),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 19, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 1, CreateSubSensors(19)),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 21, _formulaService.ModbusToFloatFormula(byteOrder), 1, 1, 1, CreateSubSensors(21)),
                new Sensor("Pump 1 Flow Rate", Units.milliLitreMinute, 23, "x", 1, 1, 1),
                new Sensor("Pump 2 Flow Rate", Units.milliLitreMinute, 24, "x", 1, 1, 1),
                new Sensor("Temperature", Units.degreesCentigrade, 25, "x/10", 1, 1, 1),
                new Sensor("Humidity", Units.percentageRh, 26, "x/10", 1, 1, 1),
                new Sensor("Internal Voltage", Units.milliVolt, 27, "x", 1, 1, 1),
                new Sensor("Live Particles", Units.none, 9, "x", 1, 0, 1),
                new Sensor("Live RCS", Units.none, 10, "x", 1, 0, 1),
                new Sensor("Particles Per Litre", Units.particlesPerLitre, 11, _formulaService.ModbusToUInt32Formula(byteOrder), 1, 0, 1, CreateSubSensors(11)),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 13, _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, 1, CreateSubSensors(13)),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 15, _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, 1, CreateSubSensors(15)),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 17, _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, 1, CreateSubSensors(17)),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 19, _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, 1, CreateSubSensors(19)),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 21, _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, 1, CreateSubSensors(21)),
                new Sensor("Pump 1 Flow Rate", Units.milliLitreMinute, 23, "x", 1, 0, 1),
                new Sensor("Pump 2 Flow Rate", Units.milliLitreMinute, 24, "x", 1, 0, 1),
                new Sensor("Temperature", Units.degreesCentigrade, 25, "x/10", 1, 0, 1),
                new Sensor("Humidity", Units.percentageRh, 26, "x/10", 1, 0, 1),
                new Sensor("Internal Voltage", Units.milliVolt, 27, "x", 1, 0, 1),
                new Sensor("Live Particles", Units.none, 9, "x", 1, 0, 0),
                new Sensor("Live RCS", Units.none, 10, "x", 1, 0, 0),
                new Sensor("Particles Per Litre", Units.particlesPerLitre, 11, _formulaService.ModbusToUInt32Formula(byteOrder), 1, 0, 0, CreateSubSensors(11)),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 13, _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, 0, CreateSubSensors(13)),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 15, _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, 0, CreateSubSensors(15)),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 17, _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, 0, CreateSubSensors(17)),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 19, _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, 0, CreateSubSensors(19)),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 21, _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, 0, CreateSubSensors(21)),
                new Sensor("Pump 1 Flow Rate", Units.milliLitreMinute, 23, "x", 1, 0, 0),
                new Sensor("Pump 2 Flow Rate", Units.milliLitreMinute, 24, "x", 1, 0, 0),
                new Sensor("Temperature", Units.degreesCentigrade, 25, "x/10", 1, 0, 0),
                new Sensor("Humidity", Units.percentageRh, 26, "x/10", 1, 0, 0),
                new Sensor("Internal Voltage", Units.milliVolt, 27, "x", 1, 0, 0)

            ];
        }
        catch (Exception ex)
        {
            // Logs under this method's name; the Modbus getter logs the same exception again after
            // it propagates.
            _logger.LogError(ex, nameof(AirXsSensorService) + "." + nameof(GetAllModbusSensors));
            throw;
        }
    }

    /// <summary>
    /// Builds every CSV definition for all listed firmware versions with no byte order or formula
    /// service. Every entry uses the formula x, leaving values as read, and no entry has
    /// sub-sensors. Position numbers restart in each version block, so the same number means
    /// different quantities across versions: position 6 carries the RcsEightHour name in 1.2.3 but
    /// the RcsFifteenMinutes name in 1.2.1 and 0.0.0.
    /// </summary>
    internal IReadOnlyList<ISensor> GetAllCsvSensors()
    {
        // A failing display-name lookup or Sensor constructor fails the whole call; nothing
        // partial is returned.
        try
        {
            // Blocks differ in size. 1.2.3 and 1.2.2 have five entries numbered 2 to 6, using V122
            // names that start with RcsLive. The eight blocks 1.2.1, 1.2.0, 1.1.3, 1.1.2, 1.1.1,
            // 1.1.0, 1.0.1 and 1.0.0 have thirteen entries numbered 1 to 13, ending with Device
            // Status. 0.0.0 has thirty entries numbered 1 to 30: "This Second" values at 11 and
            // 12, then flow, voltage, environment, laser and TEC values from 13 onward.
            return
            [
                new Sensor(AlarmConfigV122.RcsLive.GetDisplayName(), Units.ug, 2, "x", 1, 2,3),
                new Sensor(AlarmConfigV122.RcsFifteenMinutes.GetDisplayName(), Units.ug, 3, "x", 1, 2,3),
                new Sensor(AlarmConfigV122.RcsOneHour.GetDisplayName(), Units.ug, 4, "x", 1, 2,3),
                new Sensor(AlarmConfigV122.RcsFourHour.GetDisplayName(), Units.ug, 5, "x", 1, 2,3),
                new Sensor(AlarmConfigV122.RcsEightHour.GetDisplayName(), Units.ug, 6, "x", 1, 2,3),
                new Sensor(AlarmConfigV122.RcsLive.GetDisplayName(), Units.ug, 2, "x", 1, 2,2),
                new Sensor(AlarmConfigV122.RcsFifteenMinutes.GetDisplayName(), Units.ug, 3, "x", 1, 2,2),
                new Sensor(AlarmConfigV122.RcsOneHour.GetDisplayName(), Units.ug, 4, "x", 1, 2,2),
                new Sensor(AlarmConfigV122.RcsFourHour.GetDisplayName(), Units.ug, 5, "x", 1, 2,2),
                new Sensor(AlarmConfigV122.RcsEightHour.GetDisplayName(), Units.ug, 6, "x", 1, 2,2),
                new Sensor("Particles (15min)", Units.particlesPerLitre, 1, "x", 1, 2, 1),
                new Sensor("Particles (1hr)", Units.particlesPerLitre, 2, "x", 1, 2, 1),
                new Sensor("Particles (4hr)", Units.particlesPerLitre, 3, "x", 1, 2, 1),
                new Sensor("Particles (8hr)", Units.particlesPerLitre, 4, "x", 1, 2, 1),
                new Sensor("Particles (12hr)", Units.particlesPerLitre, 5, "x", 1, 2, 1),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 6, "x", 1, 2, 1),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 7, "x", 1, 2, 1),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 8, "x", 1, 2, 1),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 9, "x", 1, 2, 1),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 10, "x", 1, 2, 1),
                new Sensor("Particles This Period", Units.ug, 11, "x", 1, 2, 1),
                new Sensor("Rcs This Period", Units.ug, 12, "x", 1, 2, 1),
                new Sensor("Device Status", Units.none, 13, "x", 1, 2, 1),
                new Sensor("Particles (15min)", Units.particlesPerLitre, 1, "x", 1, 2, 0),
                new Sensor("Particles (1hr)", Units.particlesPerLitre, 2, "x", 1, 2, 0),
                new Sensor("Particles (4hr)", Units.particlesPerLitre, 3, "x", 1, 2, 0),
                new Sensor("Particles (8hr)", Units.particlesPerLitre, 4, "x", 1, 2, 0),
                new Sensor("Particles (12hr)", Units.particlesPerLitre, 5, "x", 1, 2, 0),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 6, "x", 1, 2, 0),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 7, "x", 1, 2, 0),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 8, "x", 1, 2, 0),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 9, "x", 1, 2, 0),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 10, "x", 1, 2, 0),
                new Sensor("Particles This Period", Units.ug, 11, "x", 1, 2, 0),
                new Sensor("Rcs This Period", Units.ug, 12, "x", 1, 2, 0),
                new Sensor("Device Status", Units.none, 13, "x", 1, 2, 0),
                new Sensor("Particles (15min)", Units.particlesPerLitre, 1, "x", 1, 1, 3),
                new Sensor("Particles (1hr)", Units.particlesPerLitre, 2, "x", 1, 1, 3),
                new Sensor("Particles (4hr)", Units.particlesPerLitre, 3, "x", 1, 1, 3),
                new Sensor("Particles (8hr)", Units.particlesPerLitre, 4, "x", 1, 1, 3),
                new Sensor("Particles (12hr)", Units.particlesPerLitre, 5, "x", 1, 1, 3),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 6, "x", 1, 1, 3),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 7, "x", 1, 1, 3),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 8, "x", 1, 1, 3),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 9, "x", 1, 1, 3),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 10, "x", 1, 1, 3),
                new Sensor("Particles This Period", Units.ug, 11, "x", 1, 1, 3),
                new Sensor("Rcs This Period", Units.ug, 12, "x", 1, 1, 3),
                new Sensor("Device Status", Units.none, 13, "x", 1, 1, 3),
                new Sensor("Particles (15min)", Units.particlesPerLitre, 1, "x", 1, 1, 2),
                new Sensor("Particles (1hr)", Units.particlesPerLitre, 2, "x", 1, 1, 2),
                new Sensor("Particles (4hr)", Units.particlesPerLitre, 3, "x", 1, 1, 2),
                new Sensor("Particles (8hr)", Units.particlesPerLitre, 4, "x", 1, 1, 2),
                new Sensor("Particles (12hr)", Units.particlesPerLitre, 5, "x", 1, 1, 2),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 6, "x", 1, 1, 2),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 7, "x", 1, 1, 2),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 8, "x", 1, 1, 2),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 9, "x", 1, 1, 2),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 10, "x", 1, 1, 2),
                new Sensor("Particles This Period", Units.ug, 11, "x", 1, 1, 2),
                new Sensor("Rcs This Period", Units.ug, 12, "x", 1, 1, 2),
                new Sensor("Device Status", Units.none, 13, "x", 1, 1, 2),
                new Sensor("Particles (15min)", Units.particlesPerLitre, 1, "x", 1, 1, 1),
                new Sensor("Particles (1hr)", Units.particlesPerLitre, 2, "x", 1, 1, 1),
                new Sensor("Particles (4hr)", Units.particlesPerLitre, 3, "x", 1, 1, 1),
                new Sensor("Particles (8hr)", Units.particlesPerLitre, 4, "x", 1, 1, 1),
                new Sensor("Particles (12hr)", Units.particlesPerLitre, 5, "x", 1, 1, 1),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 6, "x", 1, 1, 1),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 7, "x", 1, 1, 1),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 8, "x", 1, 1, 1),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 9, "x", 1, 1, 1),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 10, "x", 1, 1, 1),
                new Sensor("Particles This Period", Units.ug, 11, "x", 1, 1, 1),
                new Sensor("Rcs This Period", Units.ug, 12, "x", 1, 1, 1),
                new Sensor("Device Status", Units.none, 13, "x", 1, 1, 1),
                new Sensor("Particles (15min)", Units.particlesPerLitre, 1, "x", 1, 1, 0),
                new Sensor("Particles (1hr)", Units.particlesPerLitre, 2, "x", 1, 1, 0),
                new Sensor("Particles (4hr)", Units.particlesPerLitre, 3, "x", 1, 1, 0),
                new Sensor("Particles (8hr)", Units.particlesPerLitre, 4, "x", 1, 1, 0),
                new Sensor("Particles (12hr)", Units.particlesPerLitre, 5, "x", 1, 1, 0),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 6, "x", 1, 1, 0),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 7, "x", 1, 1, 0),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 8, "x", 1, 1, 0),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 9, "x", 1, 1, 0),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 10, "x", 1, 1, 0),
                new Sensor("Particles This Period", Units.ug, 11, "x", 1, 1, 0),
                new Sensor("Rcs This Period", Units.ug, 12, "x", 1, 1, 0),
                new Sensor("Device Status", Units.none, 13, "x", 1, 1, 0),
                new Sensor("Particles (15min)", Units.particlesPerLitre, 1, "x", 1, 0, 1),
                new Sensor("Particles (1hr)", Units.particlesPerLitre, 2, "x", 1, 0, 1),
                new Sensor("Particles (4hr)", Units.particlesPerLitre, 3, "x", 1, 0, 1),
                new Sensor("Particles (8hr)", Units.particlesPerLitre, 4, "x", 1, 0, 1),
                new Sensor("Particles (12hr)", Units.particlesPerLitre, 5, "x", 1, 0, 1),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 6, "x", 1, 0, 1),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 7, "x", 1, 0, 1),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 8, "x", 1, 0, 1),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 9, "x", 1, 0, 1),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 10, "x", 1, 0, 1),
                new Sensor("Particles This Period", Units.ug, 11, "x", 1, 0, 1),
                new Sensor("Rcs This Period", Units.ug, 12, "x", 1, 0, 1),
                new Sensor("Device Status", Units.none, 13, "x", 1, 0, 1),
                new Sensor("Particles (15min)", Units.particlesPerLitre, 1, "x", 1, 0, 0),
                new Sensor("Particles (1hr)", Units.particlesPerLitre, 2, "x", 1, 0, 0),
                new Sensor("Particles (4hr)", Units.particlesPerLitre, 3, "x", 1, 0, 0),
                new Sensor("Particles (8hr)", Units.particlesPerLitre, 4, "x", 1, 0, 0),
                new Sensor("Particles (12hr)", Units.particlesPerLitre, 5, "x", 1, 0, 0),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 6, "x", 1, 0, 0),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 7, "x", 1, 0, 0),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 8, "x", 1, 0, 0),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 9, "x", 1, 0, 0),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 10, "x", 1, 0, 0),
                new Sensor("Particles This Period", Units.ug, 11, "x", 1, 0, 0),
                new Sensor("Rcs This Period", Units.ug, 12, "x", 1, 0, 0),
                new Sensor("Device Status", Units.none, 13, "x", 1, 0, 0),
                new Sensor("Particles (15min)", Units.particlesPerLitre, 1, "x", 0, 0, 0),
                new Sensor("Particles (1hr)", Units.particlesPerLitre, 2, "x", 0, 0, 0),
                new Sensor("Particles (4hr)", Units.particlesPerLitre, 3, "x", 0, 0, 0),
                new Sensor("Particles (8hr)", Units.particlesPerLitre, 4, "x", 0, 0, 0),
                new Sensor("Particles (12hr)", Units.particlesPerLitre, 5, "x", 0, 0, 0),
                new Sensor(AlarmConfig.RcsFifteenMinutes.GetDisplayName(), Units.ug, 6, "x", 0, 0, 0),
                new Sensor(AlarmConfig.RcsOneHour.GetDisplayName(), Units.ug, 7, "x", 0, 0, 0),
                new Sensor(AlarmConfig.RcsFourHour.GetDisplayName(), Units.ug, 8, "x", 0, 0, 0),
                new Sensor(AlarmConfig.RcsEightHour.GetDisplayName(), Units.ug, 9, "x", 0, 0, 0),
                new Sensor(AlarmConfig.RcsTwelveHour.GetDisplayName(), Units.ug, 10, "x", 0, 0, 0),
                new Sensor("Particles This Second", Units.ug, 11, "x", 0, 0, 0),
                new Sensor("Rcs This Second", Units.ug, 12, "x", 0, 0, 0),
                new Sensor("Flow 1", Units.milliLitreMinute, 13, "x", 0, 0, 0),
                new Sensor("Flow 2", Units.milliLitreMinute, 14, "x", 0, 0, 0),
                new Sensor("Sensor Voltage", Units.milliVolt, 15, "x", 0, 0, 0),
                new Sensor("Humidity", Units.percentageRh, 16, "x", 0, 0, 0),
                new Sensor("Temperature", Units.degreesCentigrade, 17, "x", 0, 0, 0),
                new Sensor("Pressure", Units.mPSI, 18, "x", 0, 0, 0),
                new Sensor("Laser State", Units.none, 19, "x", 0, 0, 0),
                new Sensor("Laser Error Flags", Units.none, 20, "x", 0, 0, 0),
                new Sensor("Laser Digital Temp", Units.degreesCentigrade, 21, "x", 0, 0, 0),
                new Sensor("Laser RTD Temp", Units.degreesCentigrade, 22, "x", 0, 0, 0),
                new Sensor("Laser Current", Units.milliAmp, 23, "x", 0, 0, 0),
                new Sensor("Laser Supply Voltage", Units.milliVolt, 24, "x", 0, 0, 0),
                new Sensor("Laser Monitoring Current", Units.microAmp, 25, "x", 0, 0, 0),
                new Sensor("Laser Monitoring Voltage", Units.milliVolt, 26, "x", 0, 0, 0),
                new Sensor("Laser LDK", Units.milliVolt, 27, "x", 0, 0, 0),
                new Sensor("Laser TEC Flags", Units.none, 28, "x", 0, 0, 0),
                new Sensor("TEC Voltage", Units.milliVolt, 29, "x", 0, 0, 0),
                new Sensor("TEC Current", Units.milliAmp, 30, "x", 0, 0, 0)
            ];
        }
        catch (Exception ex)
        {
            // Logs under this method's name before the CSV getter logs it again.
            _logger.LogError(ex, nameof(AirXsSensorService) + "." + nameof(GetAllCsvSensors));
            throw;
        }
    }

    /// <summary>
    /// Returns a new two-entry list for a value spanning two consecutive registers: "a" at address
    /// and "b" at address + 1, so address 13 gives registers 13 and 14. Every call allocates a
    /// fresh list, so no two Modbus sensors share a sub-sensor list; the third SubSensor argument
    /// is zero for both entries.
    /// </summary>
    private static List<ISubSensor> CreateSubSensors(int address)
    {
        const int capacity = 2;  // exactly two entries: “a” and “b”
        // Presizing lets the SetCount call below reuse this backing array without growing it.
        var list = new List<ISubSensor>(capacity);

        // Allocate the two slots up‑front (fast, no re‑allocations)
        CollectionsMarshal.SetCount(list, capacity);          // List now exposes Count = 2
        // The span stays valid only while the list keeps this backing array. Adding to the list
        // before the writes below would leave the span writing into an array the list no longer
        // uses.
        var span = CollectionsMarshal.AsSpan(list);      // ref‑struct view of the backing array

        // Slots created by SetCount hold null until assigned, so both writes must run before the
        // list is returned. The index walks 0 then 1; writing at 2 would throw, because the span
        // length is 2.
        int index = 0;
        // Sub-sensor "a" covers the first register of the pair, at the sensor's own address.
        span[index] = new SubSensor("a", address, (ushort)0);
        index++;
        // Sub-sensor "b" takes the next register. For address 21 that is 22, just before register
        // 23, which starts the single-register entries in the Modbus table.
        span[index] = new SubSensor("b", address + 1, (ushort)0);

        // The list is returned with Count 2 and both entries set.
        return list;
    }

}
