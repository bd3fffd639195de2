/*
 * Checks sensor readings against alarm setpoints using each alarm's formula and turns the matches
 * into Alarm records. ProcessAlarms scans a series of telemetry records and yields one Alarm per
 * continuous run of matching readings. ProcessLiveAlarms checks a single record.
 * ProcessExistingAlarms merges a fresh set of live alarms with the currently open ones and ends
 * those no longer present. All three rely on ProcessAlarm, which evaluates a formula with x bound
 * to the reading and setpoint bound to the alarm's setpoint. ProcessAlarms writes the Triggered
 * flag on the caller's alarms, and ProcessExistingAlarms changes the caller's list and EndTime
 * values.
 */
using Microsoft.Extensions.Logging;
using Jalmebex.Mee;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace Jalmebex.Particulates.Services;

/// <summary>
///     Process alarm service
/// </summary>
public class ProcessSensorAlarmService : IProcessSensorAlarmService
{
    /// <summary>
    ///     Date time service
    /// </summary>
    private readonly IDateTimeService _dateTimeService;

    /// <summary>
    ///     Logger
    /// </summary>
    private readonly ILogger<ProcessSensorAlarmService> _logger;

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="dateTimeService">date time service</param>
    /// <param name="logger">logger</param>
    public ProcessSensorAlarmService(IDateTimeService dateTimeService, ILogger<ProcessSensorAlarmService> logger)
    {
        _dateTimeService = dateTimeService;
        _logger = logger;
    }

    /// <summary>
    ///     Process the alarms
    /// </summary>
    /// <param name="telemetries">telemetry</param>
    /// <param name="sensorAlarms">sensor alarms</param>
    public IReadOnlyList<Alarm>? ProcessAlarms(IReadOnlyList<Telemetry> telemetries, List<ISensorAlarm> sensorAlarms)
    {
        try
        {
            // A null list gives null rather than an empty result; empty lists give an empty
            // result.
            if (telemetries == null || sensorAlarms == null)
            {
                return null;
            }

            List<Alarm> result = [];

            // lastEndTimestamp follows the latest telemetry record seen, whether or not it held
            // the sensor, and closes a run still open at the end. alarm holds the run currently
            // being built.
            var lastEndTimestamp = new DateTime();
            var alarm = new Alarm();
            foreach (ISensorAlarm sensorAlarm in sensorAlarms)
            {
                // Process alarm if it is enabled
                if (sensorAlarm.Enabled)
                {
                    // Triggered is reset for each sensor alarm so no run carries over from an
                    // earlier call. The flag is written back to the caller's object and stays true
                    // afterwards only if the last reading was still in alarm.
                    sensorAlarm.Triggered = false;
                    foreach (Telemetry telemetry in telemetries)
                    {
                        // Records without this sensor neither start nor end a run.
                        if (telemetry.SensorReadings.ContainsKey(sensorAlarm.SensorName))
                        {
                            double reading = telemetry.SensorReadings[sensorAlarm.SensorName];
                            if (ProcessAlarm(sensorAlarm, reading))
                            {
                                // Only the first matching reading of a run creates the Alarm, so
                                // its Reading and start time come from that reading; later
                                // matching readings leave it unchanged.
                                if (!sensorAlarm.Triggered)
                                {
                                    sensorAlarm.Triggered = true;
                                    alarm = new Alarm(sensorAlarm, telemetry.Timestamp, telemetry.Timestamp, reading);
                                }
                            }
                            else
                            {
                                if (sensorAlarm.Triggered)
                                {
                                    // A run ends at the first non-matching reading, which supplies
                                    // its EndTime. For example, with setpoint 50 and a formula
                                    // true above it, readings 40, 60, 70, 30 at t1 to t4 give one
                                    // alarm with start t2, reading 60 and end t4.
                                    alarm.EndTime = DateTime.SpecifyKind(telemetry.Timestamp, DateTimeKind.Utc);
                                    result.Add(alarm);
                                    sensorAlarm.Triggered = false;
                                }
                            }
                        }

                        lastEndTimestamp = DateTime.SpecifyKind(telemetry.Timestamp, DateTimeKind.Utc);
                    }

                    // A run still open after the last record ends at that record's timestamp, so
                    // readings 40, 60, 70 at t1 to t3 give start t2 and end t3.
                    if (sensorAlarm.Triggered)
                    {
                        alarm.EndTime = DateTime.SpecifyKind(lastEndTimestamp, DateTimeKind.Utc);
                        result.Add(alarm);
                    }
                }
            }

            return result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "ProcessSensorAlarmService.ProcessAlarms");
            throw;
        }
    }

    /// <summary>
    ///     Process the live alarms
    /// </summary>
    /// <param name="telemetry">telemetry</param>
    /// <param name="sensorAlarms">sensor alarms</param>
    public IReadOnlyList<Alarm>? ProcessLiveAlarms(in ITelemetry telemetry, List<ISensorAlarm> sensorAlarms)
    {
        try
        {
            if (telemetry == null || sensorAlarms == null)
            {
                return null;
            }

            List<Alarm> result = [];
            foreach (ISensorAlarm sensorAlarm in sensorAlarms)
            {
                // Process alarm if it is enabled
                if (sensorAlarm.Enabled)
                {
                    // Each enabled alarm whose sensor is present and whose formula holds yields a
                    // new Alarm with start and end both at this record's timestamp. Triggered is
                    // neither read nor changed here, so a condition that persists produces a fresh
                    // Alarm, with a new Id, on every call.
                    if (telemetry.SensorReadings.ContainsKey(sensorAlarm.SensorName))
                    {
                        double reading = telemetry.SensorReadings[sensorAlarm.SensorName];
                        if (ProcessAlarm(sensorAlarm, reading))
                        {
                            result.Add(new Alarm(sensorAlarm, telemetry.Timestamp, telemetry.Timestamp, reading));
                        }
                    }
                }
            }

            return result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "ProcessSensorAlarmService.ProcessLiveAlarms");
            throw;
        }
    }

    /// <summary>
    ///     Process existing alarms in telemetry
    /// </summary>
    /// <param name="existingAlarms">existing alarms</param>
    /// <param name="newTelemetryAlarms">new telemetry alarms</param>
    public Tuple<List<Alarm>, List<Alarm>, List<Alarm>>? ProcessExistingAlarms(List<Alarm> existingAlarms, List<Alarm> newTelemetryAlarms)
    {
        try
        {
            if (existingAlarms == null || newTelemetryAlarms == null)
            {
                return null;
            }

            List<Alarm> newAlarms = [];
            List<Alarm> expiredAlarms = [];
            // With no live alarms, every open alarm ends now. Item1 and Item2 are new empty lists,
            // and the caller's existingAlarms list is left unchanged.
            if (newTelemetryAlarms.Count < 1)
            {
                foreach (Alarm alarm in existingAlarms)
                {
                    alarm.EndTime = _dateTimeService.GetUtcTime();
                    expiredAlarms.Add(alarm);
                }

                return new Tuple<List<Alarm>, List<Alarm>, List<Alarm>>([], [], expiredAlarms);
            }

            if (newTelemetryAlarms.Count > 0)
            {
                // search for new alarms in the telemetry
                foreach (Alarm alarm in newTelemetryAlarms)
                {
                    var alarmFound = false;

                    // Alarms match on SensorName and SerNo only. The first match keeps its Id,
                    // start time and reading, and only its EndTime moves to the current UTC time.
                    var result = existingAlarms.Where(x => x.SensorName == alarm.SensorName && x.SerNo == alarm.SerNo).FirstOrDefault();
                    if (result != null)
                    {
                        alarmFound = true;
                        result.EndTime = _dateTimeService.GetUtcTime();
                    }

                    // Unmatched live alarms are reported as new and appended to existingAlarms, so
                    // the removal pass below finds them in the live set and keeps them.
                    if (!alarmFound)
                    {
                        newAlarms.Add(alarm);
                        existingAlarms.Add(alarm);
                    }
                }
            }

            // Remove expired alarms
            List<int> removeIndex = [];
            foreach (Alarm alarm in existingAlarms)
            {
                // An open alarm with no live alarm of the same sensor and serial number ends now
                // and moves to the expired list.
                Alarm? result = newTelemetryAlarms.Where(x => x.SensorName == alarm.SensorName && x.SerNo == alarm.SerNo).FirstOrDefault();
                if (result == null)
                {
                    alarm.EndTime = _dateTimeService.GetUtcTime();
                    expiredAlarms.Add(alarm);
                    // Indexes are collected instead of removing inside the foreach, because
                    // changing a List while enumerating it throws InvalidOperationException.
                    removeIndex.Add(existingAlarms.IndexOf(alarm));
                }
            }

            if (removeIndex.Count > 0)
            {
                // Removing from the highest index down keeps the lower collected indexes pointing
                // at the same items; indexes 1 and 3 are removed as 3, then 1.
                foreach (int index in removeIndex.OrderByDescending(i => i))
                {
                    existingAlarms.RemoveAt(index);
                }
            }

            // Item2 is the caller's own existingAlarms list, now holding the open alarms. Item1
            // lists newly started alarms and Item3 the ended ones. For example, existing A and B
            // with live B and C give new C, open B and C, and expired A.
            return new Tuple<List<Alarm>, List<Alarm>, List<Alarm>>(newAlarms, existingAlarms, expiredAlarms);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "ProcessSensorAlarmService.ProcessExistingAlarms");
            throw;
        }
    }

    /// <summary>
    ///     Process the alarm setpoint
    /// </summary>
    /// <param name="sensorAlarm">alarm</param>
    /// <param name="reading">reading</param>
    internal bool ProcessAlarm(ISensorAlarm sensorAlarm, double reading)
    {
        try
        {
            // A null or disabled alarm never counts as in alarm.
            if (sensorAlarm != null && sensorAlarm.Enabled)
            {
                // Process the alarm setpoint
                var formulaParser = new Expression(sensorAlarm.Formula);
                formulaParser.Bind("x", reading);
                formulaParser.Bind("setpoint", sensorAlarm.Setpoint);
                return formulaParser.Eval<bool>();
            }

            return false;
        }
        catch (Exception e)
        {
            // Errors from parsing or evaluating the formula are logged and rethrown, which also
            // ends the calling Process method.
            _logger.LogError(e, "ProcessSensorAlarmService.ProcessAlarm");
            throw;
        }
    }
}
