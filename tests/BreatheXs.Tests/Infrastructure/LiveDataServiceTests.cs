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

    [Fact]
    public async Task StartStop_WithLogData_StoresTelemetry_SavesOneAlarmEndedOnStop_AndFeedsTheChart()
    {
        string serial = DatabaseServicesTests.NewSerial("LV");
        // Alarm A (holding registers 3-4) is on RCS 15 min, enabled; alarm B is set well above the reading.
        using var monitor = new StubProcess("AirXsDevice", port =>
            $"--port {port} --serial {serial} --firmware 1.2.2 --alarm-a 1.0 --alarm-b 100 --rcs15 2.5");
        var appSettings = Get<IAppSettingsService>();
        var settings = appSettings.Get();
        int interval = settings.LoggingInterval;
        settings.LoggingInterval = 1;
        appSettings.Save(settings);
        var live = Get<ILiveDataService>();
        var hub = Get<IMessageHub>();
        int updates = 0;
        Guid token = hub.Subscribe<Publish>(p => Interlocked.Increment(ref updates));
        try
        {
            IDevice device = Get<IDeviceService>().Create(serial, new FirmwareVersion(1, 2, 2));
            device.Protocol = CommsProtocol.Ethernet;
            device.IP = "127.0.0.1";
            device.Port = monitor.Port;
            List<IDevice> devices = [device];
            List<ISensor> sensors = device.Sensors.FindAll(s => s.SensorName.Contains("RCS (15min)"));
            var chart = Get<IChartService>();
            chart.GenerateLiveChart(devices, sensors);
            DateTime started = DateTime.UtcNow.AddSeconds(-1);

            Assert.True(await live.StartAsync(devices, sensors, logData: true));
            for (int i = 0; i < 100 && Volatile.Read(ref updates) < 3; i++)
                await Task.Delay(100);
            DateTime stopping = DateTime.UtcNow.AddMilliseconds(-1);
            Assert.True(await live.StopAsync());

            Assert.True(updates >= 3, $"{updates} chart updates");
            var logged = await Get<ITelemetryService>().GetBetweenDatesAsync(serial, started, DateTime.UtcNow.AddSeconds(5));
            Assert.True(logged.Count >= 3, $"{logged.Count} readings logged");
            Assert.All(logged, t => Assert.Equal(2.5, t.SensorReadings["RCS (15min)"]));
            Assert.Equal(2.5, Convert.ToDouble(chart.LiveChartSeries.Single().Y[^1]));

            var alarm = Assert.Single(await Get<IAlarmService>().GetAsync(serial));
            Assert.Equal(("RCS (15min)", 1.0, 2.5), (alarm.SensorName, alarm.Setpoint, alarm.Reading));
            Assert.True(alarm.EndTime >= stopping, $"alarm ended {alarm.EndTime:O}, stop at {stopping:O}");
        }
        finally
        {
            if (live.IsRunning)
                await live.StopAsync();
            hub.Unsubscribe(token);
            settings = appSettings.Get();
            settings.LoggingInterval = interval;
            appSettings.Save(settings);
        }
    }
}
