/*
 * Renders the app's Blazor pages and dialogs with bUnit over the program's real services and the
 * shared MongoDB stub. Each test drives them as a user would, then checks both the markup and what
 * the services stored. Every test gets its own BunitContext and service provider, built from
 * ServicesFixture's registrations plus the toast, modal, table and Telerik UI services. The
 * database is shared with the rest of the collection, so tests work on fresh serial numbers or
 * unique values and compare only against values read within the test. Page work runs
 * asynchronously, so assertions wait with WaitForAssertion, WaitForState or polling, mostly for up
 * to ten seconds.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast;
using Blazored.Toast.Services;
using BlazorTable;
using BreatheXs.Blazor.Pages;
using BreatheXs.Blazor.Shared;
using BreatheXs.Core.Services;
using BreatheXs.Tests.Helpers;
using BreatheXs.Tests.Infrastructure;
using Bunit;
using Jalmebex.Particulates.Enums;
using Microsoft.Extensions.DependencyInjection;
using Plotly.Blazor;
using IndexPage = BreatheXs.Blazor.Pages.Index;

namespace BreatheXs.Tests.Blazor;

/// <summary>The app's screens rendered with bUnit over the services as Program.cs joins them.</summary>
[Collection(ServicesCollection.Name)]
public sealed class ScreenTests : IDisposable
{
    private readonly BunitContext ctx = new();

    // The fixture is taken so that settings.json already points at the MongoDB stand-in.
    public ScreenTests(ServicesFixture fixture)
    {
        _ = fixture;
        // These registrations go into bUnit's own collection, so the instances are separate from
        // fixture.Services. They share with it only the database and the data folder.
        ServicesFixture.Register(ctx.Services);
        ctx.Services.AddBlazoredToast();
        ctx.Services.AddBlazoredModal();
        ctx.Services.AddBlazorTable();
        ctx.Services.AddTelerikBlazor();
        // In loose mode, JS interop calls nobody planned return default values instead of failing
        // the render. The calls are still recorded, which the chart test reads back.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
    }

    public void Dispose() => ctx.Dispose();

    private T Get<T>() where T : notnull => ctx.Services.GetRequiredService<T>();

    /// <summary>
    /// Only the serial field is rewritten. For "AX10001_1.2.2.axs", name[..7] is "AX10001", so
    /// "Serial,AX10001" becomes "Serial," plus the new serial. The name must therefore start with
    /// the seven-character serial the file holds.
    /// </summary>
    private static string Sample(string name, string serial)
    {
        string text = File.ReadAllText(Path.Combine(StubProcess.RepositoryRoot, "tests/BreatheXs.Tests/Data", name));
        return text.Replace("Serial," + name[..7], "Serial," + serial);
    }

    /// <summary>
    /// Find returns the first match, so the count is the first .h5 inside a .border-left-primary
    /// card.
    /// </summary>
    private static string DeviceCount(IRenderedComponent<IndexPage> cut) =>
        cut.Find(".border-left-primary .h5").TextContent.Trim();

    [Fact]
    public async Task Dashboard_FileDroppedOnImportZone_IsImported_AndDeviceCountGoesUp()
    {
        string serial = DatabaseServicesTests.NewSerial("UI");
        long before = await Get<IDeviceService>().CountAllAsync();
        var cut = ctx.Render<IndexPage>();
        // The page must first show the count read before the upload. Tests in one collection do
        // not run in parallel, so the later rise by one comes from this file alone.
        cut.WaitForAssertion(() => Assert.Equal(before.ToString(), DeviceCount(cut)));

        cut.FindComponent<Microsoft.AspNetCore.Components.Forms.InputFile>()
            .UploadFiles(InputFileContent.CreateFromText(Sample("AX10001_1.2.2.axs", serial), $"{serial}_1.2.2.axs"));

        cut.WaitForAssertion(() => Assert.Equal((before + 1).ToString(), DeviceCount(cut)), TimeSpan.FromSeconds(10));
        Assert.True(await Get<IDeviceService>().CheckExistsAsync(serial));
        // The drop zone is expected to be back in its idle state after the import.
        Assert.Contains("Drop files here", cut.Find(".drag-drop-zone").TextContent);
    }

    [Fact]
    public async Task Alarms_ListsAStoredAlarm_WithItsDevice()
    {
        string serial = DatabaseServicesTests.NewSerial("AL");
        // Other tests store alarms from the sample file's day or from the present, so this earlier
        // start makes it the first row after sorting.
        var start = new DateTime(1990, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        Assert.True(await Get<IAlarmService>().SaveAsync(new Jalmebex.Particulates.Models.Alarm
        {
            SerNo = serial, SensorName = "RCS 15 Min", Reading = 2.5, Unit = Units.ug, Timestamp = start, EndTime = start.AddMinutes(15),
        }));
        var cut = ctx.Render<Alarms>();
        // The oldest alarm comes first once the Start Timestamp column is sorted.
        cut.WaitForState(() => cut.FindAll("tbody tr").Count > 0, TimeSpan.FromSeconds(10));
        cut.FindAll("th").Single(th => th.TextContent.Contains("Start Timestamp")).Click();

        var cells = cut.Find("tbody tr").QuerySelectorAll("td").Select(td => td.TextContent.Trim()).ToArray();
        // The start is compared in local time in this format, so the check holds whatever the
        // machine's time zone.
        Assert.Equal(new[] { serial, "RCS 15 Min", "2.5", "ug", start.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") }, cells[..5]);
    }

    [Fact]
    public async Task AddNewDevice_RefusesShortSerial_ThenSavesAValidOne_AndCloses()
    {
        // For example AD12345678 gives the too-short AD1234.
        string valid = DatabaseServicesTests.NewSerial("AD"), tooShort = valid[..6];
        // The cascading modal host must be rendered for Show to have somewhere to draw the dialog.
        var host = ctx.Render<CascadingBlazoredModal>();
        var reference = Get<IModalService>().Show<AddNewDevice>("Add New Device");
        var input = host.WaitForElement(".modal-body input[type=text]");

        input.Change(tooShort);
        host.Find(".modal-body button.btn-primary").Click();

        // A still-pending Result shows the dialog refused the short serial and stayed open.
        Assert.False(reference.Result.IsCompleted);

        host.Find(".modal-body input[type=text]").Change(valid);
        host.Find(".modal-body button.btn-primary").Click();

        var result = await reference.Result.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.False(result.Cancelled);
        Assert.True(await Get<IDeviceService>().CheckExistsAsync(valid));
        Assert.False(await Get<IDeviceService>().CheckExistsAsync(tooShort));
        host.WaitForAssertion(() => Assert.Empty(host.FindAll(".modal")));
    }

    [Fact]
    public async Task Settings_SavedSmtpFields_ComeBackFromTheSmtpService()
    {
        // The server name is unique per run. The "before-" value lets the test tell when the page
        // has loaded the stored record, as opposed to the edit made below.
        string server = $"smtp-{Guid.NewGuid():N}.example.org", shown = "before-" + server;
        var smtp = Get<ISmtpService>();
        var stored = await smtp.GetAsync();
        stored.SmtpServer = shown;
        Assert.True(await smtp.SaveAsync(stored));
        var cut = ctx.Render<Settings>();
        // The page loads the SMTP record asynchronously; edit only once it is shown.
        cut.WaitForAssertion(() => Assert.Equal(shown, cut.Find("#smtpServer").GetAttribute("value")), TimeSpan.FromSeconds(10));

        cut.Find("#emailAddress").Change("alerts@example.org");
        cut.Find("#smtpServer").Change(server);
        // The text must parse to the integer port 587 that is read back below.
        cut.Find("#port").Change("587");
        cut.Find("#username").Change("alerts");
        cut.Find("#password").Change("pa55word");
        cut.FindAll("a.dropdown-item").Single(a => a.TextContent.Contains("Save Settings")).Click();

        // Save runs asynchronously behind the click.
        var read = await smtp.GetAsync();
        // Polls up to 100 times at 100 ms, about ten seconds, and stops as soon as the new server
        // name is stored.
        for (int i = 0; i < 100 && read.SmtpServer != server; i++)
        {
            await Task.Delay(100);
            read = await smtp.GetAsync();
        }
        Assert.Equal(("alerts@example.org", server, 587, "alerts", "pa55word"),
            (read.SendEmailAddress, read.SmtpServer, read.Port, read.Username, read.Password));
    }

    [Fact]
    public void SettingsDialog_UploadWhenTheSettingsDidNotDownload_ShowsAnError()
    {
        var shown = new List<ToastLevel>();
        // Records the level of every toast shown from here on.
        Get<IToastService>().OnShow += (level, _, _) => shown.Add(level);
        var cut = ctx.Render<DeviceSettingsV122Modal>();
        shown.Clear(); // the dialog tells of the failed download as it opens

        cut.Find("button.btn-primary").Click();

        // Exactly one toast, an error, must follow the upload click.
        Assert.Equal([ToastLevel.Error], shown);
    }

    [Fact]
    public async Task DataAnalysis_ViewChart_ForSelectedDevice_AddsTracesAndCountsAlarms()
    {
        string serial = DatabaseServicesTests.NewSerial("DA");
        // The 10:15 row has no RCS (1min) reading.
        Assert.Equal(Status.Success, (await Get<IDeviceService>()
            .ImportTelemetryFileAsync($"{serial}_1.2.2.axs", Sample("AX10001_1.2.2.axs", serial).Replace("10:15:00,0.11,", "10:15:00,,"))).Status);
        var cut = ctx.Render<DataAnalysis>();

        var devices = cut.WaitForElement(".telerik-multiselect");
        devices.QuerySelector("button[aria-label='Toggle list']")!.Click();
        cut.WaitForState(() => cut.FindAll(".telerik-multiselect label").Any(l => l.TextContent.Contains(serial)), TimeSpan.FromSeconds(10));
        var label = cut.FindAll(".telerik-multiselect label").First(l => l.TextContent.Contains(serial));
        // The checkbox is reached through its label's for attribute, because only the label
        // carries the serial text.
        cut.Find($"#{label.GetAttribute("for")}").Change(true);
        // The range spans the whole day the sample file's rows fall on.
        cut.Find("#startDate").Change("2024-03-05T00:00:00");
        cut.Find("#endDate").Change("2024-03-06T00:00:00");
        // With alarms shown, the alarms tab badge counts them.
        cut.Find("#showAlarms").Change(true);
        cut.FindAll("a.dropdown-item").Single(a => a.TextContent.Contains("View Chart")).Click();

        cut.WaitForAssertion(() =>
        {
            Assert.Equal(2, cut.FindComponent<PlotlyChart>().Instance.Data.Count);
            // One alarm, the same single alarm the database import test finds in this file.
            Assert.Equal("1", cut.Find("#alarms-tab .badge").TextContent.Trim());
        }, TimeSpan.FromSeconds(10));
        Assert.Contains(cut.FindComponent<PlotlyChart>().Instance.Data, t => t is Plotly.Blazor.Traces.Scatter s && s.Name!.Contains(serial));
        // The measured average counts only the rows with an RCS (1min) reading.
        var measured = cut.FindComponent<PlotlyChart>().Instance.Data.OfType<Plotly.Blazor.Traces.Scatter>().Single(s => s.Name!.EndsWith("Measured Average"));
        // Compared element by element and in order, as boxed doubles.
        Assert.Equal(new object[] { 0.04, 0.1, 0.11, 0.09 }, measured.Y);
        // The alarm annotation reaches the drawn chart.
        cut.WaitForAssertion(() => Assert.Contains(ctx.JSInterop.Invocations["react"],
            react => System.Text.Json.JsonSerializer.Serialize(react.Arguments[2]).Contains("\"Alarm\"")), TimeSpan.FromSeconds(10));
    }
}
