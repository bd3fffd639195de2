/*
 * Turns telemetry and sensor alarm setpoints into Alarm records, either for a stored batch or for
 * one live reading. It also reconciles existing alarms with new ones into three lists.
 */
using Jalmebex.Particulates.Models;

namespace Jalmebex.Particulates.Interfaces;

public interface IProcessSensorAlarmService
{
    IReadOnlyList<Alarm> ProcessAlarms(IReadOnlyList<Telemetry> telemetries, List<ISensorAlarm> sensorAlarms);
    /// <summary>
    /// in passes the reference read-only; the telemetry object itself can still be changed.
    /// </summary>
    IReadOnlyList<Alarm> ProcessLiveAlarms(in ITelemetry telemetry, List<ISensorAlarm> sensorAlarms);
    Tuple<List<Alarm>, List<Alarm>, List<Alarm>> ProcessExistingAlarms(List<Alarm> existingAlarms, List<Alarm> newTelemetryAlarms);
}
