/*
 * Runs the AirXs Modbus client against two monitor stub processes, started once for the whole
 * class, and checks byte order, firmware version, serial number, telemetry, settings and alarms.
 * Every test resolves IAirXsComms from the fixture's provider and passes it connections the
 * fixture builds on demand. Reading settings needs the firmware version first, and reading
 * telemetry and alarms also needs the byte order. So each test reads those values from the same
 * device before asking for anything else.
 */
using AirXsComms;
using AirXsComms.Enums;
using AirXsComms.Models;
using BreatheXs.Tests.Helpers;
using BreatheXs.Tests.Particulates;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;
using Microsoft.Extensions.DependencyInjection;

namespace BreatheXs.Tests.AirXsComms;

/// <summary>Two monitor stand-ins: firmware 1.2.2 in CDAB byte order and firmware 1.2.1 in ABCD.</summary>
public sealed class AirXsDevicesFixture : IDisposable
{
    private readonly StubProcess _v122, _v100;

    public ServiceProvider Services { get; } = DeviceServices.Build();
    /// <summary>
    /// Each property access builds a new Comms over the stub's port, so tests never share a
    /// connection object.
    /// </summary>
    public IComms V122 => new Comms("127.0.0.1", _v122.Port, 1);
    public IComms V100 => new Comms("127.0.0.1", _v100.Port, 1);
    /// <summary>
    /// Built through the initializer rather than the three-argument constructor; the first test
    /// expects any read through it to fail.
    /// </summary>
    public IComms Offline => new Comms { IP = "127.0.0.1", Port = _v122.Port };

    public AirXsDevicesFixture()
    {
        // The telemetry and threshold arguments are the exact values the tests below expect to
        // read back, so a change here must be mirrored in their expected dictionaries and
        // settings.
        _v122 = new StubProcess("AirXsDevice", port => $"--port {port} --serial AX12345 --firmware 1.2.2 --byteorder 3 --alarm-a 0.5 --alarm-b 1.25 " +
            "--particles 1500 --live-rcs 42 --particles-per-litre 123456 --rcs15 0.5 --rcs1h 0.25 --rcs4h 0.125 --rcs8h 1.5 --rcs1m 2.5 " +
            "--flow1 1000 --flow2 950 --temperature 23.4 --humidity 56.7 --voltage 3300");
        try
        {
            // This stub gets --rcs12h and no --rcs1m, which is why its expected telemetry has an
            // RCS (12hr) reading where the other has RCS (1min).
            _v100 = new StubProcess("AirXsDevice", port => $"--port {port} --serial AXS2000101 --firmware 1.2.1 --byteorder 0 --alarm-a 0.75 --alarm-b 1.25 " +
                "--particles 800 --live-rcs 7 --particles-per-litre 11259375 --rcs15 0.75 --rcs1h 0.375 --rcs4h 3.5 --rcs8h 0.0625 --rcs12h 4.25 " +
                "--flow1 1020 --flow2 990 --temperature 19.8 --humidity 38.2 --voltage 3280");
        }
        catch
        {
            // A constructor that throws leaves no instance to call Dispose on, so without this the
            // first stub process would keep running.
            _v122.Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        Services.Dispose();
        _v122.Dispose();
        _v100.Dispose();
    }
}

public class AirXsModbusTests(AirXsDevicesFixture fixture) : IClassFixture<AirXsDevicesFixture>
{
    /// <summary>
    /// xUnit builds a new class instance per test, so this is resolved once per test from the
    /// single provider the fixture holds for the class.
    /// </summary>
    private readonly IAirXsComms _airXs = fixture.Services.GetRequiredService<IAirXsComms>();

    [Fact]
    public async Task ReadsByteOrderFirmwareVersionAndSerialNumberButNotOfAnOfflineDevice()
    {
        Assert.Equal(ByteOrder.LittleEndianBytesSwapped, await _airXs.GetByteOrderAsync(fixture.V122));
        Assert.Equal(ByteOrder.BigEndian, await _airXs.GetByteOrderAsync(fixture.V100));
        Assert.Equal<IFirmwareVersion>(new FirmwareVersion(1, 2, 2), await _airXs.GetModbusFirmwareVersionAsync(fixture.V122));
        Assert.Equal<IFirmwareVersion>(new FirmwareVersion(1, 2, 1), await _airXs.GetModbusFirmwareVersionAsync(fixture.V100));
        Assert.Equal("AX12345", await _airXs.GetModbusSerialNumberAsync(fixture.V122));
        // Assert.ThrowsAsync matches the exact type, so the read must fail with a plain Exception,
        // not a subclass of it.
        await Assert.ThrowsAsync<Exception>(() => _airXs.GetByteOrderAsync(fixture.Offline));
    }

    [Fact]
    public async Task ReadsTelemetryInTheDevicesByteOrder()
    {
        var v122 = new Dictionary<string, double>
        {
            ["Live Particles"] = 1500, ["Live RCS"] = 42, ["Particles Per Litre"] = 123456,
            ["RCS (15min)"] = 0.5, ["RCS (1hr)"] = 0.25, ["RCS (4hr)"] = 0.125, ["RCS (8hr)"] = 1.5, ["RCS (1min)"] = 2.5,
            ["Pump 1 Flow Rate"] = 1000, ["Pump 2 Flow Rate"] = 950, ["Temperature"] = 23.4, ["Humidity"] = 56.7, ["Internal Voltage"] = 3300,
        };
        var v100 = new Dictionary<string, double>
        {
            ["Live Particles"] = 800, ["Live RCS"] = 7, ["Particles Per Litre"] = 11259375,
            ["RCS (15min)"] = 0.75, ["RCS (1hr)"] = 0.375, ["RCS (4hr)"] = 3.5, ["RCS (8hr)"] = 0.0625, ["RCS (12hr)"] = 4.25,
            ["Pump 1 Flow Rate"] = 1020, ["Pump 2 Flow Rate"] = 990, ["Temperature"] = 19.8, ["Humidity"] = 38.2, ["Internal Voltage"] = 3280,
        };
        // The same three reads run on both firmware versions, each device in its own byte order.
        foreach (var (comms, serial, readings) in new[] { (fixture.V122, "AX12345", v122), (fixture.V100, "AXS2000101", v100) })
        {
            ByteOrder byteOrder = await _airXs.GetByteOrderAsync(comms);
            Telemetry? telemetry = await _airXs.GetModbusTelemetryAsync(comms, await _airXs.GetModbusFirmwareVersionAsync(comms), byteOrder);
            Assert.Equal(serial, telemetry!.SerNo);
            // Keys and values must both match, so a missing, extra or differently named reading
            // fails as surely as a wrong value.
            Assert.Equal(readings, telemetry.SensorReadings);
        }
    }

    [Fact]
    public async Task SettingsChangedAndWrittenBackAreReadAgainAndSetTheAlarms()
    {
        // Strict equivalence with a fresh object that sets only the thresholds means every other
        // setting must read back at its default.
        var v122 = Assert.IsType<AirXsSettingsV122>(await ReadSettings(fixture.V122));
        Assert.Equivalent(new AirXsSettingsV122 { AlarmAThreshold = 0.5f, AlarmBThreshold = 1.25f }, v122, strict: true);
        (v122.ParticleDensity, v122.AlarmAThreshold, v122.AlarmAChannel, v122.AlarmAMode, v122.AlarmAInvert, v122.AlarmBMode) =
            (2.25f, 2.5f, AlarmConfigV122.RcsLive, AlarmMode.AutoReset, AlarmInvert.On, AlarmMode.Disabled);
        // The stubs are shared by the class's tests and this is the only test that writes to them.
        // On 1.2.2 the RcsLive channel is expected to put alarm A on RCS (1min).
        await WriteBackAndCheck(fixture.V122, v122, "RCS (1min)");

        var v100 = Assert.IsType<AirXsSettingsV100>(await ReadSettings(fixture.V100));
        Assert.Equivalent(new AirXsSettingsV100 { ByteOrder = ByteOrder.BigEndian, AlarmAThreshold = 0.75f, AlarmBThreshold = 1.25f }, v100, strict: true);
        (v100.ParticleDensity, v100.AlarmAThreshold, v100.AlarmAChannel, v100.AlarmAMode, v100.AlarmAInvert, v100.AlarmBMode) =
            (2.25f, 2.5f, AlarmConfig.RcsTwelveHour, AlarmMode.AutoReset, AlarmInvert.On, AlarmMode.Disabled);
        // On 1.2.1 the RcsTwelveHour channel is expected to put alarm A on RCS (12hr).
        await WriteBackAndCheck(fixture.V100, v100, "RCS (12hr)");
    }

    private async Task<object?> ReadSettings(IComms comms) =>
        await _airXs.GetModbusSettingsAsync(comms, await _airXs.GetModbusFirmwareVersionAsync(comms));

    /// <summary>Writes the settings, reads them again and reads the alarm set points they give.</summary>
    private async Task WriteBackAndCheck(IComms comms, object settings, string alarmASensor)
    {
        IFirmwareVersion firmware = await _airXs.GetModbusFirmwareVersionAsync(comms);
        // Saving must report success, and a fresh read must equal exactly what was written.
        Assert.True(await _airXs.SaveModbusSettingsAsync(comms, firmware, settings));
        Assert.Equivalent(settings, await ReadSettings(comms), strict: true);

        List<ISensorAlarm>? alarms = await _airXs.GetModbusAlarmsAsync(comms, firmware, "AX1", await _airXs.GetByteOrderAsync(comms));
        // Order matters: alarm A comes first. Only A is expected Enabled, since its mode was set
        // to AutoReset and B's to Disabled. A carries the 2.5 just written; B keeps the stub's
        // 1.25 and its untouched channel, read as RCS (15min).
        Assert.Equal(new[] { (true, alarmASensor, 2.5), (false, "RCS (15min)", 1.25) }, alarms!.Select(a => (a.Enabled, a.SensorName, a.Setpoint)));
    }
}
