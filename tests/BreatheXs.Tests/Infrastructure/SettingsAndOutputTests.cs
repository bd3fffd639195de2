/*
 * Checks settings storage and CSV export through the services that the shared fixture resolves.
 * SMTP settings and the settings file's connection string are saved twice, read raw to show that
 * the plain values are not stored, and then read back plain through the service. The settings file
 * is copied before the test and written back in a finally block, because the test deletes it to
 * check that default values are made again. The CSV test exports two readings and compares the
 * exact lines of the one file it finds.
 */
using BreatheXs.Core.Models;
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using BreatheXs.Tests.Helpers;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;
using Microsoft.Extensions.DependencyInjection;

namespace BreatheXs.Tests.Infrastructure;

/// <summary>Settings (settings.json and the SMTP record) and CSV export.</summary>
[Collection(ServicesCollection.Name)]
public class SettingsAndOutputTests(ServicesFixture fixture)
{
    private T Get<T>() where T : notnull => fixture.Services.GetRequiredService<T>();

    [Fact]
    public async Task SmtpSettings_AreStoredEncrypted_AndReadBackPlain()
    {
        var smtp = Get<ISmtpService>();
        var settings = await smtp.GetAsync();
        // A server name made unique by a Guid means that a matching stored value can only come
        // from this save.
        string server = $"smtp-{Guid.NewGuid():N}.example.org";
        settings.SmtpServer = server;
        settings.Username = "monitor";
        settings.Password = "s3cret!";
        settings.SendEmailAddress = "monitor@example.org";
        settings.Port = 2525;
        Assert.True(await smtp.SaveAsync(settings));
        Assert.True(await smtp.SaveAsync(settings)); // the same settings saved again, unchanged

        // Reading the raw record through the repository bypasses the service's decryption, so the
        // stored server and password must differ from the plain text.
        var stored = await Get<IGenericRepository>().GetSingleItemAsync<SmtpSettings>(x => x.Id == settings.Id);
        Assert.NotEqual(server, stored.SmtpServer);
        Assert.NotEqual("s3cret!", stored.Password);

        var read = await smtp.GetAsync();
        Assert.Equal((server, "monitor", "s3cret!", "monitor@example.org", 2525),
            (read.SmtpServer, read.Username, read.Password, read.SendEmailAddress, read.Port));
    }

    [Fact]
    public void AppSettings_FileHoldsConnectionStringEncrypted_AndDefaultsAreMadeWhenMissing()
    {
        var service = Get<IAppSettingsService>();
        string path = MultiPlatform.SettingsPath;
        // The file's text is read before any change and written back in finally, even if an
        // assertion fails or the file has been deleted.
        string original = File.ReadAllText(path);
        try
        {
            var settings = service.Get();
            // The unique appName makes the connection string new to this run; the host part is
            // what the test then looks for in the file's raw text.
            string connection = $"mongodb://10.9.8.7:27017/?appName={Guid.NewGuid():N}";
            settings.ConnectionString = connection;
            Assert.True(service.Save(settings));
            Assert.True(service.Save(settings)); // the same settings saved again

            Assert.DoesNotContain("10.9.8.7", File.ReadAllText(path));
            Assert.Equal(connection, service.Get().ConnectionString);

            // Once the file is gone, Get must create it again with defaults: an interval of 10,
            // which is also one of the offered choices.
            File.Delete(path);
            var defaults = service.Get();
            Assert.True(File.Exists(path));
            Assert.Equal("mongodb://127.0.0.1:27017", defaults.ConnectionString);
            Assert.Equal(10, defaults.LoggingInterval);
            Assert.Contains(10, defaults.LoggingIntervals.Values);
        }
        finally
        {
            File.WriteAllText(path, original);
        }
    }

    [Fact]
    public void CsvExport_WritesSemicolonSeparatedFileIntoDataFolder()
    {
        string serial = DatabaseServicesTests.NewSerial("EX");
        var device = Get<IDeviceService>().Create(serial, new FirmwareVersion(1, 2, 2));
        // The header follows the sensor list's order, and each row gives one column per sensor.
        List<ISensor> sensors = [.. device.Sensors.Where(s => s.SensorName is "RCS (15min)" or "Temperature")];
        DateTime t0 = new(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        List<ITelemetry> telemetries =
        [
            new Telemetry { SerNo = serial, Timestamp = t0, SensorReadings = new() { ["RCS (15min)"] = 2.5, ["Temperature"] = 21.5 } },
            new Telemetry { SerNo = serial, Timestamp = t0.AddMinutes(1), SensorReadings = new() { ["RCS (15min)"] = 0.5 } },
        ];

        Assert.True(Get<ICsvExportService>().Export(device, sensors, telemetries));

        string file = Assert.Single(Directory.GetFiles(MultiPlatform.DataFilePath, $"{device.Name} - *.csv"));
        // The timestamps are expected in local time, and the numbers are interpolated with the
        // current culture's decimal separator, so the export must format numbers the same way.
        Assert.Equal(
        [
            "Timestamp;RCS (15min);Temperature",
            $"{t0.ToLocalTime():yyyy-MM-dd HH:mm:ss};{2.5};{21.5}",
            $"{t0.AddMinutes(1).ToLocalTime():yyyy-MM-dd HH:mm:ss};{0.5};No reading found",
        ], File.ReadAllLines(file));
        // The file is deleted, so the next run's single-file search under the same device name
        // does not also find this one.
        File.Delete(file);
    }
}
