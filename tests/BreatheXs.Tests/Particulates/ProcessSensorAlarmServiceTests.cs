/*
 * Checks how the alarm service turns readings into alarms and how it reconciles open alarms with
 * the ones raised now. ProcessAlarms walks a time-ordered series of readings against setpoints,
 * and the second method sorts alarms into those started, still open and ended.
 */
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;
using Microsoft.Extensions.DependencyInjection;

namespace BreatheXs.Tests.Particulates;

public class ProcessSensorAlarmServiceTests
{
    private const string Rcs15 = "RCS (15min)", Rcs1h = "RCS (1hr)";
    private static readonly DateTime T0 = new(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc);
    private readonly IProcessSensorAlarmService _service = DeviceServices.Build().GetRequiredService<IProcessSensorAlarmService>();

    private static Telemetry At(int minute, params (string Sensor, double Reading)[] readings) =>
        new() { SerNo = "AX1", Timestamp = T0.AddMinutes(minute), SensorReadings = readings.ToDictionary(r => r.Sensor, r => r.Reading) };

    private static Alarm Open(string serNo, string sensor) => new() { SerNo = serNo, SensorName = sensor, Timestamp = T0 };

    [Fact]
    public void ProcessAlarmsGivesOneAlarmARunAndIgnoresDisabledAlarms()
    {
        // With a setpoint of 0.1, a run starts at minute 1 (0.12) and lasts through minute 3,
        // since minute 2 has no reading. Minute 4 (0.08) ends it. A second run starts at minute 5
        // and ends at minute 6, the last record. Each alarm keeps the reading that started its
        // run, so the first is 0.12, not 0.14.
        Telemetry[] series =
        [
            At(0, (Rcs15, 0.05), (Rcs1h, 0.9)),
            At(1, (Rcs15, 0.12), (Rcs1h, 0.9)),
            At(2, (Rcs1h, 0.9)),                 // no reading of the sensor: the run goes on
            At(3, (Rcs15, 0.14), (Rcs1h, 0.9)),
            At(4, (Rcs15, 0.08), (Rcs1h, 0.9)),  // ends the run
            At(5, (Rcs15, 0.2), (Rcs1h, 0.9)),
            At(6, (Rcs1h, 0.9)),                 // last record: ends the run still open
        ];
        var rcs15 = new SensorAlarm(1, 2, 2, 6, 5, 3, Units.ug) { SerNo = "AX1", SensorName = Rcs15, Setpoint = 0.1, Enabled = true };
        // Enabled is left unset, so this alarm raises nothing even though every 0.9 reading is
        // over its setpoint of 0.5.
        var disabled = new SensorAlarm(1, 2, 2, 11, 10, 8, Units.ug) { SerNo = "AX1", SensorName = Rcs1h, Setpoint = 0.5 };

        IReadOnlyList<Alarm> alarms = _service.ProcessAlarms(series, [rcs15, disabled]);

        Assert.Equal(
            new[] { (0.12, T0.AddMinutes(1), T0.AddMinutes(4)), (0.2, T0.AddMinutes(5), T0.AddMinutes(6)) },
            alarms.Select(a => (a.Reading, a.Timestamp, a.EndTime)));
        // Each alarm takes its serial number, sensor, setpoint and unit from the SensorAlarm that
        // raised it.
        Assert.All(alarms, a => Assert.Equal(("AX1", Rcs15, 0.1, Units.ug), (a.SerNo, a.SensorName, a.Setpoint, a.Unit)));
        Assert.True(rcs15.Triggered);
    }

    [Fact]
    public void ProcessExistingAlarmsKeepsMatchesStartsNewAlarmsAndEndsTheRest()
    {
        DateTime before = DateTime.UtcNow;
        Alarm a = Open("AX1", Rcs15), b = Open("AX1", Rcs1h), c = Open("AX2", Rcs15);

        // b is kept because the current list has a separate alarm with the same serial number,
        // sensor and timestamp; the existing instance is the one returned. c is new, and a has no
        // match, so it ends.
        var (started, open, ended) = _service.ProcessExistingAlarms([a, b], [Open("AX1", Rcs1h), c]);

        Assert.Equal(new[] { c }, started);
        Assert.Equal(new[] { b, c }, open);
        Assert.Equal(new[] { a }, ended);
        // The call sets EndTime on both the ended alarm and the kept one.
        Assert.All(new[] { a, b }, x => Assert.InRange(x.EndTime, before, DateTime.UtcNow));

        (started, open, ended) = _service.ProcessExistingAlarms([b, c], []);
        Assert.Empty(started);
        Assert.Empty(open);
        Assert.Equal(new[] { b, c }, ended);
    }
}
