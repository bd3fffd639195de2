/*
 * Exercises the device, alarm, telemetry, telemetry file and repository services through the
 * fixture's single provider, against the MongoDB stub shared by the Services collection. Tests
 * keep apart by using fresh serial numbers. The test that clears the database does not disturb the
 * others, because none of them expects rows it did not write itself. Two sample files feed the
 * imports, with their serials replaced so each run imports them as new monitors.
 */
using BreatheXs.Core.Models;
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using BreatheXs.Tests.Helpers;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Models;
using Microsoft.Extensions.DependencyInjection;

namespace BreatheXs.Tests.Infrastructure;

/// <summary>The device, alarm, telemetry and file services over the shared database; each test uses its own serial numbers.</summary>
[Collection(ServicesCollection.Name)]
public class DatabaseServicesTests(ServicesFixture fixture)
{
    private T Get<T>() where T : notnull => fixture.Services.GetRequiredService<T>();

    /// <summary>A serial number no other test uses (10 ASCII characters at most, as the monitor holds).</summary>
    internal static string NewSerial(string prefix) => prefix + Random.Shared.Next(10_000_000, 99_999_999);

    private static string Sample(string name) => File.ReadAllText(Path.Combine(StubProcess.RepositoryRoot, "tests/BreatheXs.Tests/Data", name));

    private static Alarm NewAlarm(string serial, DateTime start) => new()
    {
        SerNo = serial, Name = serial, SensorName = "RCS (15min)", Setpoint = 1.0, Reading = 2.5,
        Timestamp = start, EndTime = start.AddMinutes(5),
    };

    [Fact]
    public async Task ImportTelemetryFile_StoresDeviceTelemetryAlarmsAndFile_ThenDuplicate_AndErrorWhenBroken()
    {
        var devices = Get<IDeviceService>();
        string serial = NewSerial("IM"), filename = $"{serial}_1.2.2.axs";
        // Every occurrence of the sample serial is replaced, unlike ScreenTests' Sample, which
        // rewrites only the serial field.
        string text = Sample("AX10001_1.2.2.axs").Replace("AX10001", serial);
        DateTime first = new(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc), last = first.AddHours(1);

        Assert.Equal(Status.Success, (await devices.ImportTelemetryFileAsync(filename, text)).Status);

        var device = await devices.GetAsync(serial);
        Assert.Contains(device.Sensors, s => s.SensorName == "RCS (1min)");
        // The latest telemetry is the 11:00 row, whose RCS (15min) reading is 0.07.
        Assert.Equal((last, 0.07), (device.LatestTelemetry.Timestamp, device.LatestTelemetry.SensorReadings["RCS (15min)"]));
        var telemetry = await Get<ITelemetryService>().GetBetweenDatesAsync(serial, first, last);
        // All five rows from 10:00 to 11:00 come back in time order, with both ends included.
        Assert.Equal([0.05, 0.08, 0.12, 0.14, 0.07], telemetry.Select(t => t.SensorReadings["RCS (15min)"]));
        Assert.Single(await Get<IAlarmService>().GetAsync(serial)); // the file's RCS (15min) readings pass alarm A
        var file = Assert.Single(await Get<ITelemetryFileService>().GetAsync(serial));
        Assert.Equal((filename, first, last), (file.Filename, file.Timestamp, file.EndTimestamp));

        // Importing the same name and content again reports Duplicate and adds no rows; the count
        // stays five.
        Assert.Equal(Status.Duplicate, (await devices.ImportTelemetryFileAsync(filename, text)).Status);
        Assert.Equal(5, (await Get<ITelemetryService>().GetBetweenDatesAsync(serial, first, last)).Count);

        // The same file name from another monitor is not a duplicate.
        string other = NewSerial("IM");
        string otherText = Sample("AX10002_1.2.1.axs").Replace("AX10002", other);
        Assert.Equal(Status.Success, (await devices.ImportTelemetryFileAsync(filename, otherText)).Status);
        Assert.Single(await Get<ITelemetryFileService>().GetAsync(other));
        Assert.Single(await Get<ITelemetryFileService>().GetAsync(serial));

        // Only the file's first four lines are kept; importing them must report Error.
        string broken = string.Join("\n", text.Split('\n').Take(4));
        Assert.Equal(Status.Error, (await devices.ImportTelemetryFileAsync($"{serial}_broken.axs", broken)).Status);
    }

    [Fact]
    public async Task Device_IsSavedOncePerSerial_ReadBack_Updated_AndDeleted()
    {
        var devices = Get<IDeviceService>();
        string serial = NewSerial("DV");
        var device = devices.Create(serial, new FirmwareVersion(1, 2, 2));

        Assert.True(await devices.SaveAsync(device));
        // A second device with the same serial is refused.
        Assert.False(await devices.SaveAsync(devices.Create(serial, new FirmwareVersion(1, 2, 2))));

        var stored = await devices.GetAsync(serial);
        Assert.IsType<AirXsDevice>(stored);
        Assert.Equal(device.Id, stored.Id);
        Assert.NotEmpty(stored.Sensors);
        // Sensor names must match, and in the same order.
        Assert.Equal(device.Sensors.Select(s => s.SensorName), stored.Sensors.Select(s => s.SensorName));
        Assert.Single(await devices.GetAllAsync(), d => d.SerNo == serial);

        stored.Name = "Quarry gate";
        Assert.True(await devices.UpdateAsync(stored));
        Assert.Equal("Quarry gate", await devices.GetDeviceName(serial));

        Assert.True(await devices.DeleteAsync(stored.Id));
        Assert.Null(await devices.GetAsync(serial));
        Assert.False(await devices.CheckExistsAsync(serial));
    }

    [Fact]
    public async Task Alarms_AreFoundBySerialAndDateRange_AndByRecentDays()
    {
        var alarms = Get<IAlarmService>();
        string serial = NewSerial("AL");
        DateTime now = DateTime.UtcNow;
        Alarm recent = NewAlarm(serial, now.AddHours(-2));
        Alarm old = NewAlarm(serial, now.AddDays(-10));
        Alarm otherDevice = NewAlarm(NewSerial("AO"), now.AddHours(-2));
        Assert.True(await alarms.SaveAsync([recent, old, otherDevice]));

        // A one-day window holds only the alarm from two hours ago. An eleven-day window also
        // takes the ten-day-old one. The other device's alarm counts in neither.
        Assert.Equal([recent.Id], (await alarms.GetAsync(serial, now.AddDays(-1), now)).Select(a => a.Id));
        Assert.Equal(2, (await alarms.GetAsync(serial, now.AddDays(-11), now)).Count);

        // The recent-days query spans all devices, so the other device's alarm is included and the
        // ten-day-old one is not.
        var lastThreeDays = (await alarms.GetMostRecentAsync(3)).Select(a => a.Id).ToList();
        Assert.Contains(recent.Id, lastThreeDays);
        Assert.Contains(otherDevice.Id, lastThreeDays);
        Assert.DoesNotContain(old.Id, lastThreeDays);
    }

    [Fact]
    public async Task Telemetry_BetweenDates_ComesBackInTimeOrder()
    {
        var telemetry = Get<ITelemetryService>();
        string serial = NewSerial("TM");
        DateTime t0 = DateTime.UtcNow.Date.AddDays(-1);
        // Rows are inserted out of time order, at minutes 3, 0, 4, 2 and 1.
        List<Telemetry> readings = [.. new[] { 3, 0, 4, 2, 1 }.Select(i => new Telemetry
        {
            SerNo = serial, Timestamp = t0.AddMinutes(i), SensorReadings = new() { ["RCS (15min)"] = i },
        })];
        Assert.True(await telemetry.InsertAsync(serial, readings));

        var between = await telemetry.GetBetweenDatesAsync(serial, t0.AddMinutes(1), t0.AddMinutes(3));

        // Minutes 1 and 3 are both included, and the rows come back sorted by time.
        Assert.Equal([1.0, 2.0, 3.0], between.Select(t => t.SensorReadings["RCS (15min)"]));
        Assert.Equal([t0.AddMinutes(1), t0.AddMinutes(2), t0.AddMinutes(3)], between.Select(t => t.Timestamp));
    }

    [Fact]
    public async Task ClearDatabase_LeavesNoDevicesAlarmsFilesOrTelemetry()
    {
        var devices = Get<IDeviceService>();
        var alarms = Get<IAlarmService>();
        var files = Get<ITelemetryFileService>();
        var telemetry = Get<ITelemetryService>();
        string serial = NewSerial("CL");
        List<Telemetry> readings = [new() { SerNo = serial, Timestamp = DateTime.UtcNow, SensorReadings = new() { ["RCS (15min)"] = 2.5 } }];
        Assert.True(await devices.SaveAsync(devices.Create(serial, new FirmwareVersion(1, 2, 2))));
        Assert.True(await telemetry.InsertAsync(serial, readings));
        Assert.True(await alarms.SaveAsync(NewAlarm(serial, DateTime.UtcNow)));
        Assert.True(await files.SaveAsync(files.Create($"{serial}.axs", readings, [])));

        // This empties the whole shared database, not just this test's serial.
        Assert.True(await Get<IGenericRepository>().ClearDatabaseAsync());

        Assert.Equal(0, await devices.CountAllAsync());
        Assert.Equal(0, await alarms.CountAllAsync());
        Assert.Equal(0, await files.CountAllAsync());
        // Telemetry has no count call here, so an empty query over a two-day window around now
        // stands in for one.
        Assert.Empty(await telemetry.GetBetweenDatesAsync(serial, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1)));
    }
}
