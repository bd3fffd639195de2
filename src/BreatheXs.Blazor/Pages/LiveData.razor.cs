/*
 * Lets a user pick devices and sensors, start or stop a live data service, and watch the results
 * in a Plotly chart, an alarms table and a log list. Starting checks the selection, asks the chart
 * service for the live series, starts the service and, if that succeeds, adds each series to the
 * chart as a trace. The service signals new data through the message hub; the subscription made in
 * OnInitialized copies alarms and debug lines from the service, redraws the chart and re-renders.
 * The markup is built by hand, with each helper wrapped in its own region so its sequence numbers
 * start again at zero. Disposing stops a running service and drops the subscription.
 */
using BlazorTable;
using BreatheXs.Blazor.Shared;
using BreatheXs.Core.Enums;
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using BreatheXs.Infrastructure.Interfaces;
using Blazored.Toast.Services;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Plotly.Blazor;
using Plotly.Blazor.ConfigLib;
using Plotly.Blazor.LayoutLib;
using Plotly.Blazor.LayoutLib.YAxisLib;
using Plotly.Blazor.Traces;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Extensions;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Blazor.Pages
{
    [Route("/livedata")]
    [Layout(typeof(Shared.MainLayout))]
    public sealed class LiveData : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Used for both timestamp columns of the alarms table; it uses a 24-hour clock, so a
        /// quarter past two in the afternoon with nine seconds shows as 14:15:09.
        /// </summary>
        private const string TimestampFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Shown in the badge on the alarms tab and copied from alarms.Count on each LiveData
        /// publish, so it reads 0 until the first update.
        /// </summary>
        private int alarmCount;
        /// <summary>
        /// Bound to the Log Data checkbox and passed to StartAsync; OnInitialized sets it to true,
        /// so the box starts checked.
        /// </summary>
        private bool logData;

        /// <summary>
        /// The reference capture in BuildOptionsCard replaces this instance with the rendered
        /// component; the initial instance only keeps the field non-null until then.
        /// </summary>
        private SelectDevicesAndAveragePeriod selectDevicesAndAveragePeriod = new();

        /// <summary>
        /// Both lists stay null until the first LiveData publish; BuildDebugDataTab checks
        /// debugData for null before looping.
        /// </summary>
        private IReadOnlyList<Alarm> alarms = null!;
        private IReadOnlyList<string> debugData = null!;

        /// <summary>
        /// OnInitialized assigns a new instance, and the reference capture in BuildChartTab later
        /// replaces it with the rendered chart; AddTrace and React act on whichever instance is
        /// current.
        /// </summary>
        private PlotlyChart chart = null!;

        /// <summary>
        /// Passed as the chart's Data parameter; DataChanged writes any list the chart reports back
        /// into this field.
        /// </summary>
        private IList<ITrace> chartData = new List<ITrace> { };

        /// <summary>
        /// Kept so that DisposeAsync can unsubscribe this exact handler.
        /// </summary>
        private Guid messageHubSubscriptionToken;

        // The chart configuration settings
        private Config chartConfig = new()
        {
            Responsive = true,
            DisplayModeBar = DisplayModeBarEnum.True
        };

        // Chart layout settings
        private Layout chartLayout = new()
        {
            Height = 600,
            YAxis = new List<YAxis>
            {
                new()
                {
                    // The y-axis label is the display name of the ug unit, taken from the
                    // Particulates enum extension.
                    Title = new Plotly.Blazor.LayoutLib.YAxisLib.Title
                    {
                        Text = Jalmebex.Particulates.Enums.Units.ug
                        .GetDisplayName()
                    }
                }
            },
            ShowLegend = true
        };

        /// <summary>
        /// The framework sets injected properties before OnInitialized runs; null! only satisfies
        /// nullable analysis.
        /// </summary>
        [Inject]
        private ILogger<LiveData> logger { get; set; } = null!;

        [Inject]
        private IMessageHub messageHub { get; set; } = null!;

        [Inject]
        private IGenericRepository genericRepository { get; set; } = null!;

        [Inject]
        private IAppSettingsService appSettingsService { get; set; } = null!;

        [Inject]
        private IToastService toastService { get; set; } = null!;

        [Inject]
        private IChartService chartService { get; set; } = null!;

        [Inject]
        private IDeviceService deviceService { get; set; } = null!;

        [Inject]
        private ILiveDataService liveDataService { get; set; } = null!;

        /// <summary>
        /// The chart is created and logData set before the subscription, so a publish that arrives
        /// early finds both ready.
        /// </summary>
        protected override void OnInitialized()
        {
            chart = new PlotlyChart();
            logData = true;

            // Every Publish value reaches this handler; UpdateDisplayAsync ignores all values
            // except LiveData.
            messageHubSubscriptionToken = messageHub.Subscribe<Publish>(async p =>
            {
                await UpdateDisplayAsync(p);
            });
        }

        /// <summary>
        /// Bound to the Start button, which is rendered only while the service is not running.
        /// </summary>
        private async Task StartLoggingAsync()
        {
            try
            {
                // Stops with a warning toast when no device is selected. When SelectedSensors is
                // null or empty, a second warning is shown instead, and nothing is started in
                // either case.
                if (selectDevicesAndAveragePeriod.SelectedDevices == null || selectDevicesAndAveragePeriod.SelectedDevices.Count < 1)
                {
                    toastService.ShowWarning("Please select a device.");
                    return;
                }
                else if (selectDevicesAndAveragePeriod.SelectedSensors == null || selectDevicesAndAveragePeriod.SelectedSensors.Count < 1)
                {
                    toastService.ShowWarning("Please select an average period.");
                    return;
                }

                // Builds the series that are read back from LiveChartSeries after the service has
                // started.
                chartService.GenerateLiveChart(selectDevicesAndAveragePeriod.SelectedDevices, selectDevicesAndAveragePeriod.SelectedSensors);

                // Gives the chart a fresh, empty data list, so the next render drops the traces
                // from a previous run.
                chartData = new List<ITrace>();

                var result = await liveDataService
                    .StartAsync(selectDevicesAndAveragePeriod.SelectedDevices, selectDevicesAndAveragePeriod.SelectedSensors, logData);

                // Traces are added only when StartAsync returns true; on false the chart stays
                // empty and an error toast is shown.
                if (result)
                {
                    foreach (var series in chartService.LiveChartSeries)
                        await chart.AddTrace(series);

                    return;
                }

                toastService.ShowError("Could not start the live data service.");
            }
            catch (Exception ex)
            {
                // The method name is used as the log message, and the exception message is also
                // shown to the user.
                logger.LogError(ex, nameof(StartLoggingAsync));
                toastService.ShowError($"An error has occurred: {ex.Message}");
            }
        }

        /// <summary>
        /// Bound to the Stop button. The re-render makes BuildOptionsCard read IsRunning again, so
        /// the Start button comes back.
        /// </summary>
        private async Task StopLoggingAsync()
        {
            try
            {
                await liveDataService.StopAsync();
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, nameof(StopLoggingAsync));
                toastService.ShowError($"An error has occurred: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs from the message hub callback, so it re-renders through InvokeAsync. Errors here
        /// are only logged, and no toast is shown.
        /// </summary>
        private async Task UpdateDisplayAsync(Publish publish)
        {
            try
            {
                if (publish == Publish.LiveData)
                {
                    // Takes the service's current lists as they are, and derives the badge count
                    // from the same list.
                    alarms = liveDataService.Alarms;
                    alarmCount = alarms.Count;
                    debugData = liveDataService.DebugData;

                    // Redraws the captured chart so it shows the updated live data.
                    await chart.React();

                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, nameof(UpdateDisplayAsync));
            }
        }

        /// <summary>
        /// Stops the service only if it is running, then unsubscribes so the hub no longer calls
        /// into this component.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (liveDataService.IsRunning)
                await liveDataService.StopAsync();

            messageHub.Unsubscribe(messageHubSubscriptionToken);
        }

        /// <summary>
        /// Regions 4 and 5 give each helper its own space of sequence numbers, so the helpers can
        /// number from 0 without clashing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CheckDatabaseConnection>(0);
            builder.CloseComponent();

            builder.AddMarkupContent(1, "<div class=\"d-sm-flex align-items-center justify-content-between mb-4\"><h1 class=\"h3 mb-0 text-gray-800\">Live Data</h1></div>");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");

            builder.OpenRegion(4);
            BuildOptionsCard(builder);
            builder.CloseRegion();

            builder.OpenRegion(5);
            BuildDataCard(builder);
            builder.CloseRegion();

            builder.CloseElement();
        }

        private void BuildOptionsCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-xl-3 col-lg-3");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card shadow mb-4");
            builder.AddMarkupContent(4, "<div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">Options</h6></div>");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card-body");

            builder.OpenComponent<SelectDevicesAndAveragePeriod>(7);
            // After render, the field points to the live selector, so StartLoggingAsync reads what
            // the user actually chose.
            builder.AddComponentReferenceCapture(8, component => selectDevicesAndAveragePeriod = (SelectDevicesAndAveragePeriod)component);
            builder.CloseComponent();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "form-group");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "custom-control custom-checkbox small");

            builder.OpenElement(13, "input");
            builder.AddAttribute(14, "type", "checkbox");
            builder.AddAttribute(15, "class", "custom-control-input");
            builder.AddAttribute(16, "id", "customCheck");
            // Two-way binding: the value is formatted for the checked attribute, and the binder
            // writes the parsed value back to logData on change.
            builder.AddAttribute(17, "checked", BindConverter.FormatValue(logData));
            builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, value => logData = value, logData));
            // Tells the renderer that the onchange binding updates the checked attribute, so the
            // checkbox state stays in step during diffing.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();

            builder.AddMarkupContent(19, "<label class=\"custom-control-label\" for=\"customCheck\">Log Data</label>");
            builder.CloseElement();
            builder.CloseElement();

            // The two buttons use different sequence numbers (20 to 23 and 24 to 27), so switching
            // between them replaces the element instead of patching it.
            if (liveDataService.IsRunning)
            {
                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "class", "btn btn-danger");
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StopLoggingAsync));
                builder.AddContent(23, "Stop");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "class", "btn btn-primary");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartLoggingAsync));
                builder.AddContent(27, "Start");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildDataCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-xl-9 col-lg-9");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card");

            builder.OpenRegion(4);
            BuildTabHeader(builder);
            builder.CloseRegion();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card-body");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tab-content");
            builder.AddAttribute(9, "id", "cardTabContent");

            builder.OpenRegion(10);
            BuildChartTab(builder);
            builder.CloseRegion();

            builder.OpenRegion(11);
            BuildAlarmsTab(builder);
            builder.CloseRegion();

            builder.OpenRegion(12);
            BuildDebugDataTab(builder);
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildTabHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card-header border-bottom");

            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", "nav nav-tabs card-header-tabs");
            builder.AddAttribute(4, "id", "cardTab");
            builder.AddAttribute(5, "role", "tablist");

            builder.AddMarkupContent(6, "<li class=\"nav-item\"><a class=\"nav-link active\" id=\"graph-tab\" href=\"#graph\" data-toggle=\"tab\" role=\"tab\" aria-controls=\"graph\" aria-selected=\"true\">Chart</a></li>");

            builder.OpenElement(7, "li");
            builder.AddAttribute(8, "class", "nav-item");
            builder.OpenElement(9, "a");
            builder.AddAttribute(10, "class", "nav-link");
            builder.AddAttribute(11, "id", "alarms-tab");
            builder.AddAttribute(12, "href", "#alarms");
            builder.AddAttribute(13, "data-toggle", "tab");
            builder.AddAttribute(14, "role", "tab");
            builder.AddAttribute(15, "aria-controls", "alarms");
            builder.AddAttribute(16, "aria-selected", "false");
            builder.AddContent(17, "Live Alarms ");
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "badge badge-danger");
            // Shows alarmCount, which updates whenever UpdateDisplayAsync re-renders.
            builder.AddContent(20, alarmCount);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(21, "<li class=\"nav-item\"><a class=\"nav-link\" id=\"debugData-tab\" href=\"#debugData\" data-toggle=\"tab\" role=\"tab\" aria-controls=\"degbugdata\" aria-selected=\"false\">Log Data</a></li>");

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildChartTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab-pane fade show active");
            builder.AddAttribute(2, "id", "graph");
            builder.AddAttribute(3, "role", "tabpanel");
            builder.AddAttribute(4, "aria-labelledby", "graph-tab");

            // Each parameter is paired with a Changed callback that writes the chart's value back
            // into the matching field. The captured reference is the chart that StartLoggingAsync
            // and UpdateDisplayAsync call.
            builder.OpenComponent<PlotlyChart>(5);
            builder.AddAttribute(6, "Id", "LiveChart");
            builder.AddAttribute(7, "Config", chartConfig);
            builder.AddAttribute(8, "ConfigChanged", EventCallback.Factory.Create<Config>(this, value => chartConfig = value));
            builder.AddAttribute(9, "Layout", chartLayout);
            builder.AddAttribute(10, "LayoutChanged", EventCallback.Factory.Create<Layout>(this, value => chartLayout = value));
            builder.AddAttribute(11, "Data", chartData);
            builder.AddAttribute(12, "DataChanged", EventCallback.Factory.Create<IList<ITrace>>(this, value => chartData = value));
            builder.AddComponentReferenceCapture(13, component => chart = (PlotlyChart)component);
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void BuildAlarmsTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab-pane fade");
            builder.AddAttribute(2, "id", "alarms");
            builder.AddAttribute(3, "role", "tabpanel");
            builder.AddAttribute(4, "aria-labelledby", "alarms-tab");

            // Alarms are shown 15 per page, and BuildAlarmColumns supplies the columns as the
            // child content.
            builder.OpenComponent<Table<Alarm>>(5);
            builder.AddAttribute(6, "Items", alarms);
            builder.AddAttribute(7, "PageSize", 15);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildAlarmColumns);
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Static because it only describes columns. Each call to AddAlarmColumn sits in its own
        /// region, because AddAlarmColumn always uses sequence numbers 0 to 5.
        /// </summary>
        private static void BuildAlarmColumns(RenderTreeBuilder builder)
        {
            builder.OpenRegion(0);
            AddAlarmColumn(builder, "Device", x => x.Name);
            builder.CloseRegion();

            builder.OpenRegion(1);
            AddAlarmColumn(builder, "Sensor", x => x.SensorName);
            builder.CloseRegion();

            builder.OpenRegion(2);
            // The template shows the timestamp in local time instead of the table's default
            // rendering of the field.
            AddAlarmColumn(builder, "Start Timestamp", x => x.Timestamp,
                alarm => content => content.AddContent(0, FormatTimestamp(alarm.Timestamp)));
            builder.CloseRegion();

            builder.OpenRegion(3);
            AddAlarmColumn(builder, "Reading", x => x.Reading);
            builder.CloseRegion();

            builder.OpenRegion(4);
            AddAlarmColumn(builder, "End Timestamp", x => x.EndTime,
                alarm => content => content.AddContent(0, FormatTimestamp(alarm.EndTime)));
            builder.CloseRegion();

            // The pager shows the page number and the total count.
            builder.OpenComponent<Pager>(5);
            builder.AddAttribute(6, "ShowPageNumber", true);
            builder.AddAttribute(7, "ShowTotalCount", true);
            builder.CloseComponent();
        }

        /// <summary>
        /// Every column is sortable and filterable. The Template attribute is added only when a
        /// template is given, so columns without one use the table's own rendering of Field.
        /// </summary>
        private static void AddAlarmColumn(RenderTreeBuilder builder, string title, Expression<Func<Alarm, object>> field, RenderFragment<Alarm>? template = null)
        {
            builder.OpenComponent<Column<Alarm>>(0);
            builder.AddAttribute(1, "Title", title);
            builder.AddAttribute(2, "Field", field);
            builder.AddAttribute(3, "Sortable", true);
            builder.AddAttribute(4, "Filterable", true);

            if (template != null)
                builder.AddAttribute(5, "Template", template);

            builder.CloseComponent();
        }

        /// <summary>
        /// ToLocalTime leaves a value whose Kind is Local unchanged and treats Unspecified as UTC.
        /// For example, a UTC value shifts by the process's time zone offset before it is
        /// formatted.
        /// </summary>
        private static string FormatTimestamp(DateTime timestamp)
            => timestamp.ToLocalTime().ToString(TimestampFormat);

        private void BuildDebugDataTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab-pane fade");
            builder.AddAttribute(2, "id", "debugData");
            builder.AddAttribute(3, "role", "tabpanel");
            builder.AddAttribute(4, "aria-labelledby", "debugData-tab");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "table-responsive");
            builder.OpenElement(7, "table");
            builder.AddAttribute(8, "class", "table table-bordered");
            builder.OpenElement(9, "tbody");

            // Null until the first LiveData publish, in which case the table body renders empty.
            if (debugData != null)
            {
                // Each line becomes a single-cell row. Every iteration reuses sequence numbers 10
                // to 12, so rows are matched by position when diffing.
                foreach (var line in debugData)
                {
                    builder.OpenElement(10, "tr");
                    builder.OpenElement(11, "td");
                    builder.AddContent(12, line);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
