/*
 * Tests live polling end to end against AirXsDevice processes on local ports, with the logging
 * interval cut to one second so that several polls fit in a short test. The helper saves the
 * interval, counts the hub's Publish messages, and afterwards stops the service and restores the
 * interval. The tests start the service, wait until enough chart updates have arrived, and stop
 * it. Then they check what the polling left behind: stored telemetry, alarms, sent mail and the
 * chart, or, in the second test, that no further updates come after the stop.
 */
using BreatheXs.Core.Enums;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Services;
using BreatheXs.Infrastructure.Interfaces;
using BreatheXs.Tests.Helpers;
using Easy.MessageHub;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;
using Microsoft.Extensions.DependencyInjection;

namespace BreatheXs.Tests.Infrastructure;

/// <summary>LiveDataService against the AirXsDevice stand-in, called as the Live Data page calls it.</summary>
[Collection(ServicesCollection.Name)]
public class LiveDataServiceTests(ServicesFixture fixture)
{
    private T Get<T>() where T : notnull => fixture.Services.GetRequiredService<T>();

    /// <summary>Runs <paramref name="test"/> with a one-second logging interval and a count of the hub's Publish messages; then stops the service and puts the interval back.</summary>
    private async Task WithOneSecondIntervalAsync(Func<ILiveDataService, Func<int>, Task> test)
    {
        // The interval is changed through the settings service, so the live service must read it
        // from there when it starts; the old value is kept so that the finally block can put it
        // back.
        var appSettings = Get<IAppSettingsService>();
        var settings = appSettings.Get();
        int interval = settings.LoggingInterval;
        settings.LoggingInterval = 1;
        appSettings.Save(settings);
        var live = Get<ILiveDataService>();
        var hub = Get<IMessageHub>();
        int updates = 0;
        // The handler may run on the polling thread, so the count is kept with Interlocked and
        // read back with Volatile.Read.
        Guid token = hub.Subscribe<Publish>(p => Interlocked.Increment(ref updates));
        try
        {
            await test(live, () => Volatile.Read(ref updates));
        }
        finally
        {
            // Stopping comes before unsubscribing, so no late poll can reach a handler that has
            // already gone.
            if (live.IsRunning)
                await live.StopAsync();
            hub.Unsubscribe(token);
            // The settings are fetched again before the interval is restored, so any other setting
            // changed during the test is kept as it now stands.
            settings = appSettings.Get();
            settings.LoggingInterval = interval;
            appSettings.Save(settings);
        }
    }

    [Fact]
    public async Task StartStop_WithLogData_StoresTelemetry_SavesOneAlarmEndedOnStop_MailsTheTickedDevice_AndFeedsTheChart()
    {
        // Each monitor gets a fresh serial number, so the alarm and telemetry queries below see
        // only this run's records.
        string serial = DatabaseServicesTests.NewSerial("LV"), unticked = DatabaseServicesTests.NewSerial("LU");
        // Alarm A (holding registers 3-4) is on RCS 15 min, enabled; alarm B is set well above the reading.
        using var monitor = new StubProcess("AirXsDevice", port =>
            $"--port {port} --serial {serial} --firmware 1.2.2 --alarm-a 1.0 --alarm-b 100 --rcs15 2.5");
        using var secondMonitor = new StubProcess("AirXsDevice", port =>
            $"--port {port} --serial {unticked} --firmware 1.2.2 --alarm-a 1.0 --alarm-b 100 --rcs15 2.5");
        // The SMTP record is pointed at the local sink, without authentication or SSL, so the
        // alert mail can be read from sink.Messages.
        using var sink = new SmtpSink();
        var smtp = Get<ISmtpService>();
        var smtpSettings = await smtp.GetAsync();
        (smtpSettings.SmtpServer, smtpSettings.Port, smtpSettings.SendEmailAddress, smtpSettings.RequiresAuth, smtpSettings.UseSsl) =
            ("127.0.0.1", sink.Port, "monitor@example.org", false, false);
        await smtp.SaveAsync(smtpSettings);
        await WithOneSecondIntervalAsync(async (live, updates) =>
        {
            // Only this device has email alerts on; the second device leaves them off, so any mail
            // for it would fail the single-message check.
            IDevice device = Get<IDeviceService>().Create(serial, new FirmwareVersion(1, 2, 2));
            device.Protocol = CommsProtocol.Ethernet;
            device.IP = "127.0.0.1";
            device.Port = monitor.Port;
            (device.EmailAlerts, device.EmailAddress) = (true, "site@example.org");
            IDevice second = Get<IDeviceService>().Create(unticked, new FirmwareVersion(1, 2, 2));
            (second.Protocol, second.IP, second.Port) = (CommsProtocol.Ethernet, "127.0.0.1", secondMonitor.Port);
            List<IDevice> devices = [device, second];
            // The sensor list comes from the first device only, yet it is passed with both
            // devices.
            List<ISensor> sensors = device.Sensors.FindAll(s => s.SensorName.Contains("RCS (15min)"));
            var chart = Get<IChartService>();
            // The chart is built before the start, so LiveChartSeries already holds the series
            // that the polls fill.
            chart.GenerateLiveChart(devices, sensors);
            // One second is taken off the start time, so the first reading falls inside the
            // telemetry query range even if its timestamp is slightly earlier.
            DateTime started = DateTime.UtcNow.AddSeconds(-1);

            Assert.True(await live.StartAsync(devices, sensors, logData: true));
            // Waits at most 100 × 100 ms = 10 s for three chart updates, and leaves the loop as
            // soon as they have come.
            for (int i = 0; i < 100 && updates() < 3; i++)
                await Task.Delay(100);
            // Taking off one millisecond means an alarm end time stamped during StopAsync compares
            // as equal or later.
            DateTime stopping = DateTime.UtcNow.AddMilliseconds(-1);
            Assert.True(await live.StopAsync());

            Assert.True(updates() >= 3, $"{updates()} chart updates");
            var logged = await Get<ITelemetryService>().GetBetweenDatesAsync(serial, started, DateTime.UtcNow.AddSeconds(5));
            Assert.True(logged.Count >= 3, $"{logged.Count} readings logged");
            // Every stored reading must be the monitor's fixed 2.5, and the chart's last point
            // must match it.
            Assert.All(logged, t => Assert.Equal(2.5, t.SensorReadings["RCS (15min)"]));
            Assert.Equal(2.5, Convert.ToDouble(chart.LiveChartSeries.First().Y[^1]));

            // A single alarm, and not one per poll, shows that the run of readings over the
            // setpoint was kept as one open alarm and was ended by the stop.
            var alarm = Assert.Single(await Get<IAlarmService>().GetAsync(serial));
            Assert.Equal(("RCS (15min)", 1.0, 2.5), (alarm.SensorName, alarm.Setpoint, alarm.Reading));
            Assert.True(alarm.EndTime >= stopping, $"alarm ended {alarm.EndTime:O}, stop at {stopping:O}");
            // Each device raised one alarm; only the one with Send Email Alerts ticked mailed it.
            Assert.Single(await Get<IAlarmService>().GetAsync(unticked));
            var mail = Assert.Single(sink.Messages);
            Assert.Equal(["site@example.org"], mail.To);
            Assert.Contains(serial, mail.Data);
            // The mail body holds the setpoint and the reading in a table, with 1.0 written as 1.
            Assert.Contains("<td>Setpoint</td><td>1</td></tr><tr><td>Reading</td><td>2.5</td>", mail.Data);
        });
    }

    [Fact]
    public async Task StartedTwice_WithASensorTheMonitorDoesNotRead_FeedsTheChart_AndStopEndsThePolling()
    {
        // This monitor is started without alarm arguments; the test looks only at chart updates.
        string serial = DatabaseServicesTests.NewSerial("LT");
        using var monitor = new StubProcess("AirXsDevice", port => $"--port {port} --serial {serial} --firmware 1.2.2 --rcs15 2.5");
        await WithOneSecondIntervalAsync(async (live, updates) =>
        {
            IDevice device = Get<IDeviceService>().Create(serial, new FirmwareVersion(1, 2, 2));
            (device.Protocol, device.IP, device.Port) = (CommsProtocol.Ethernet, "127.0.0.1", monitor.Port);
            // RCS (12hr) is read by monitors before firmware 1.2.2 only, as when such a monitor is selected too.
            List<ISensor> sensors = [.. device.Sensors.FindAll(s => s.SensorName == "RCS (15min)"),
                .. Get<IDeviceService>().Create(serial, new FirmwareVersion(1, 2, 1)).Sensors.FindAll(s => s.SensorName == "RCS (12hr)")];
            // The list mixes this device's RCS (15min) sensor with an RCS (12hr) sensor taken from
            // a firmware 1.2.1 device; the monitor does not read the latter, and polling must
            // still publish.
            Get<IChartService>().GenerateLiveChart([device], sensors);

            Assert.True(await live.StartAsync([device], sensors, logData: false));
            // A second StartAsync while the service is running must also succeed.
            Assert.True(await live.StartAsync([device], sensors, logData: false));
            // Waits at most 50 × 100 ms = 5 s for two updates.
            for (int i = 0; i < 50 && updates() < 2; i++)
                await Task.Delay(100);
            Assert.True(await live.StopAsync());
            Assert.True(updates() >= 2, $"{updates()} chart updates");

            int stopped = updates();
            // 2.5 s is longer than two one-second intervals, so a polling loop still alive after
            // the stop, including one left by the second start, would change the count.
            await Task.Delay(2500);
            Assert.Equal(stopped, updates());
        });
    }
}
