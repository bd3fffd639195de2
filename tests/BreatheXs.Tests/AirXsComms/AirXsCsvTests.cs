/*
 * Checks the CSV readers of the IAirXsComms service from DeviceServices.Build() against three
 * fixture files whose names start with the device serial number. Each test reads a fixture as text
 * and passes that string in, sometimes after editing or cutting it to reach other branches. The
 * cases cover serial and firmware parsing, per-sensor telemetry, alarm set points and the
 * InvalidDataException for files with too few lines.
 */
using AirXsComms;
using BreatheXs.Tests.Helpers;
using BreatheXs.Tests.Particulates;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;
using Microsoft.Extensions.DependencyInjection;

namespace BreatheXs.Tests.AirXsComms;

public class AirXsCsvTests
{
    private readonly ServiceProvider _services = DeviceServices.Build();
    private IAirXsComms AirXs => _services.GetRequiredService<IAirXsComms>();

    /// <summary>
    /// Paths are built from StubProcess.RepositoryRoot, so the fixtures are found whatever the
    /// working directory of the test run is.
    /// </summary>
    private static string Read(string name) => File.ReadAllText(Path.Combine(StubProcess.RepositoryRoot, "tests/BreatheXs.Tests/Data", name));

    private static DateTime Utc(int day, int hour, int minute) => new(2024, 3, day, hour, minute, 0, DateTimeKind.Utc);

    [Fact]
    public void ReadsSerialNumberAndFirmwareVersion()
    {
        // The file without firmware information is expected to report 0.0.0 rather than throw.
        foreach (var (file, serial, firmware) in new[]
        {
            ("AX10001_1.2.2.axs", "AX10001", new FirmwareVersion(1, 2, 2)),
            ("AX10002_1.2.1.axs", "AX10002", new FirmwareVersion(1, 2, 2)), // 1.2.1 with a Time column
            ("AX10003_nofirmware.axs", "AX10003", new FirmwareVersion(0, 0, 0)),
        })
        {
            Assert.Equal(serial, AirXs.GetCsvSerialNumber(Read(file)));
            Assert.Equal<IFirmwareVersion>(firmware, AirXs.GetCsvFirmwareVersion(Read(file)));
        }
        // With the Time header renamed, the file has no Time column and 1.2.1 is read back, so the
        // 1.2.2 expected above depends on that column.
        string noTimeColumn = Read("AX10002_1.2.1.axs").Replace("Date,Time,", "Date,Clock,");
        Assert.Equal<IFirmwareVersion>(new FirmwareVersion(1, 2, 1), AirXs.GetCsvFirmwareVersion(noTimeColumn));
    }

    [Fact]
    public void ReadsTelemetryPerSensorWithNyaAsZero()
    {
        IReadOnlyList<Telemetry> rows = AirXs.GetCsvTelemetry(Read("AX10001_1.2.2.axs"));
        // Five rows 15 minutes apart are expected, and rows[1] is the 10:15 one; its RCS (8hr)
        // entry must read 0.
        Assert.Equal(new[] { Utc(5, 10, 0), Utc(5, 10, 15), Utc(5, 10, 30), Utc(5, 10, 45), Utc(5, 11, 0) }, rows.Select(r => r.Timestamp));
        Assert.All(rows, r => Assert.Equal("AX10001", r.SerNo));
        Assert.Equal(new Dictionary<string, double> { ["RCS (1min)"] = 0.11, ["RCS (15min)"] = 0.08, ["RCS (1hr)"] = 0.06, ["RCS (4hr)"] = 0.05, ["RCS (8hr)"] = 0 },
            rows[1].SensorReadings);

        // A 1.2.1 file with a Time column has the 1.2.2 columns.
        Assert.Equal(new Dictionary<string, double> { ["RCS (1min)"] = 0.09, ["RCS (15min)"] = 0.05, ["RCS (1hr)"] = 0, ["RCS (4hr)"] = 0, ["RCS (8hr)"] = 0 },
            AirXs.GetCsvTelemetry(Read("AX10002_1.2.1.axs"))[1].SensorReadings);

        // The old file: its header row is skipped and all 30 columns are read.
        IReadOnlyList<Telemetry> old = AirXs.GetCsvTelemetry(Read("AX10003_nofirmware.axs"));
        Assert.Equal(3, old.Count);
        Dictionary<string, double> first = old[0].SensorReadings;
        // One tuple holds the reading count and five readings, so a failure shows them all
        // together.
        Assert.Equal((30, 1520, 0, 0.05, 22.3, 310), (first.Count, first["Particles (15min)"], first["RCS (4hr)"], first["RCS (15min)"], first["Temperature"], first["TEC Current"]));
    }

    [Fact]
    public void ReadsAlarmSetPoints()
    {
        foreach (var (file, setPoints) in new[]
        {
            ("AX10001_1.2.2.axs", new[] { (true, "RCS (15min)", 0.1), (false, "RCS (1hr)", 0.05) }),
            ("AX10002_1.2.1.axs", new[] { (true, "RCS (1min)", 0.08), (true, "RCS (15min)", 0.2) }),
        })
        {
            string text = Read(file);
            List<ISensorAlarm> sensorAlarms = AirXs.GetCsvAlarms(text);
            Assert.Equal(setPoints, sensorAlarms.Select(a => (a.Enabled, a.SensorName, a.Setpoint)));
            // SerNo must equal the first seven characters of the file name, such as AX10001.
            Assert.All(sensorAlarms, a => Assert.Equal(file[..7], a.SerNo));
        }
        Assert.Empty(AirXs.GetCsvAlarms(Read("AX10003_nofirmware.axs")));
    }

    [Fact]
    public void ReadsNoSettingsAndRejectsAFileWithTooFewRows()
    {
        string[] rows = Read("AX10001_1.2.2.axs").Split('\n');
        Assert.Empty(AirXs.GetCsvSettings(string.Join('\n', rows))); // no CSV settings are defined for any firmware
        // Each reader gets a prefix too short for it, two lines for settings, four for alarms and
        // six for telemetry; these lengths are shown to fail, but they are not each reader's exact
        // minimum.
        Assert.Throws<InvalidDataException>(() => AirXs.GetCsvSettings(string.Join('\n', rows[..2])));
        Assert.Throws<InvalidDataException>(() => AirXs.GetCsvAlarms(string.Join('\n', rows[..4])));
        Assert.Throws<InvalidDataException>(() => AirXs.GetCsvTelemetry(string.Join('\n', rows[..6])));
    }
}
