/*
 * Renders the dashboard page at the application root and keeps it filled with device and alarm
 * data. After the first render, SetupDisplayAsync loads the device list, then the recent alarms,
 * then the two counters, and re-renders through InvokeAsync. The same load runs again whenever the
 * message hub publishes Status.Success. The loaders share the alarms and devices lists, the
 * counters and one CancellationTokenSource; Dispose cancels that source and drops the hub
 * subscription. BuildRenderTree draws a date-range header, three stat cards, the ImportFiles
 * component, a list of alarms and a Telerik map with one marker per device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Models;
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using BreatheXs.Infrastructure.Interfaces;
using BreatheXs.Infrastructure.Services;
using Blazored.Toast.Services;
using Jalmebex.Particulates.Extensions;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using Telerik.Blazor;
using Telerik.Blazor.Components;
            
using ILogger = Microsoft.Extensions.Logging.ILogger;
using IAlarm = Jalmebex.Particulates.Interfaces.IAlarm;

namespace BreatheXs.Blazor.Pages;

/// <summary>
/// Served at "/" inside MainLayout. Blazor calls Dispose when the page leaves the render tree.
/// </summary>
[Route("/")]
[Layout(typeof(Shared.MainLayout))]
public sealed class Index : ComponentBase, IDisposable
{
    /// <summary>
    /// Every [Inject] property here is set by the Blazor dependency injection container before
    /// OnInitialized runs.
    /// </summary>
    [Inject]
    private NavigationManager uriHelper { get; set; }

    [Inject]
    private ILogger<Index> logger { get; set; }

    [Inject]
    private IMessageHub messageHub { get; set; }

    [Inject]
    private IChartService chartService { get; set; }
    
    [Inject]
    private IDeviceService deviceService { get; set; }
    
    [Inject]
    private IAlarmService alarmService { get; set; }
    
    [Inject]
    private IGenericRepository genericRepository { get; set; }
    
    [Inject]
    private ITelemetryFileService telemetryFileService { get; set; }
    
    [Inject]
    private IToastService toastService { get; set; }
    
    /// <summary>
    /// Replaced as a whole by DisplayAlarmsAsync. BuildRenderTree lists it in the Alarms Overview
    /// card, and DisplayStatsAsync takes TotalAlarms from its Count.
    /// </summary>
    private List<IAlarm> alarms = new();
    /// <summary>
    /// Replaced by GetDevicesAsync and passed as Data to the map's marker layer. It starts empty,
    /// so the first render shows a map without markers.
    /// </summary>
    private List<IDevice> devices = new();
    /// <summary>
    /// Set once in OnInitialized and shown only as the start of the header's date range.
    /// </summary>
    private DateTime StartDate;
    /// <summary>
    /// Filled from deviceService.CountAllAsync, which is a separate call from the one that loads
    /// the devices list.
    /// </summary>
    private long TotalDevices;
    private long TotalAlarms;
    /// <summary>
    /// Handle returned by messageHub.Subscribe. Dispose needs it to unsubscribe.
    /// </summary>
    private Guid messageHubSubscription;

    /// <summary>
    /// Read by every load step. OnInitialized replaces it, and Dispose cancels it, so any load that
    /// starts afterwards returns at its first check.
    /// </summary>
    private CancellationTokenSource cts = new();

    /// <summary>
    /// Values used for the "#= subdomain #" placeholder in UrlTemplate, which lets the tile layer
    /// spread tile requests across these hosts.
    /// </summary>
    private readonly string[] Subdomains = { "a", "b", "c" };
    /// <summary>
    /// For each tile, the map fills the subdomain, zoom, x and y template expressions to build the
    /// image URL.
    /// </summary>
    private readonly string UrlTemplate = "https://#= subdomain #.tile.openstreetmap.org/#= zoom #/#= x #/#= y #.png";
    /// <summary>
    /// HTML credit line that the tile layer shows on the map.
    /// </summary>
    private readonly string Attribution = "&copy; <a href='https://osm.org/copyright'>OpenStreetMap contributors</a>";

    /// <summary>
    /// Two-element coordinate pair passed as the map's Center. Both values stay 0 unless something
    /// assigns them.
    /// </summary>
    public double[] Center { get; set; } = new double[2];
    
    protected override void OnInitialized()
    {
        try
        {
            cts = new();
            // Every Status published on the hub is routed to FileImportedAsync. The handler can
            // run outside the renderer's synchronization context, so SetupDisplayAsync re-renders
            // through InvokeAsync and not by calling StateHasChanged directly.
            messageHubSubscription = messageHub.Subscribe<Status>(async (p) =>
            {
                await FileImportedAsync(p);
            });
            // Computed once per component instance, so the header's start date stays fixed while
            // the end date is read again on each render.
            StartDate = DateTime.Now.AddDays(-30);
        }
        catch (Exception ex)
        {
            // The method name is the log message, so log entries show which lifecycle step failed.
            logger.LogError(ex, nameof(OnInitialized));
        }
    }
    
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            // Data loads only after the first render. That render shows empty lists and zero
            // counters, and later renders do not reload; new data arrives only through the hub
            // handler.
            if (firstRender)
            {
                await SetupDisplayAsync();
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(OnAfterRenderAsync));
        }
    }
    
    /// <summary>
    /// Method to init UI. Moved this because it is called in several different methods (OnAfterRenderAsync, FileImportedAsync)
    /// </summary>
    private async Task SetupDisplayAsync()
    {
        try
        {
            // The order matters: DisplayStatsAsync reads alarms.Count, so alarms must be loaded
            // before the stats. Each loader catches its own exceptions, so a failed step keeps its
            // previous value and the next step still runs.
            await GetDevicesAsync(cts.Token);
            await DisplayAlarmsAsync(cts.Token);
            await DisplayStatsAsync(cts.Token);
        
            // Marshals the re-render onto the renderer's context, because this method is also
            // reached from the hub callback.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(SetupDisplayAsync));
        }
    }
    
    /// <summary>
    /// Gets the devices from the database
    /// </summary>
    private async Task GetDevicesAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The token is checked only before the service call. A cancel that happens during the
            // await does not stop the assignment that follows.
            if (cancellationToken.IsCancellationRequested) return;
            
            var collection = await deviceService.GetAllAsync();
            // Copies the result into a new list and swaps the field reference, so the render tree
            // and the map see a fresh collection.
            devices = new(collection);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(GetDevicesAsync));
            // Shows the raw exception message to the user as a toast, in addition to logging it.
            toastService.ShowError($"An error has occurred: {ex.Message}");
        }
    }
    
    private async Task DisplayStatsAsync(CancellationToken cancellationToken)
    {
        try
        {
            if (cancellationToken.IsCancellationRequested) return;
            
            TotalDevices = await deviceService.CountAllAsync();
            // Counts only the alarms already loaded, not every stored alarm. For example, if
            // GetMostRecentAsync returned 12 items, the Alarms card shows 12.
            TotalAlarms = alarms.Count;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(DisplayStatsAsync));
            toastService.ShowError($"An error has occurred: {ex.Message}");
        }
    }
    
    private async Task DisplayAlarmsAsync(CancellationToken cancellationToken)
    {
        try
        {
            if (cancellationToken.IsCancellationRequested) return;
            
            // Passes 30 to the alarm service, and the returned items become the alarms list in the
            // order the service gives them.
            var result = await alarmService.GetMostRecentAsync(30);
            alarms = new (result);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(DisplayAlarmsAsync));
            toastService.ShowError($"An error has occurred: {ex.Message}");
        }
    }

    private async Task FileImportedAsync(Status status)
    {
        try
        {
            // Any other status is ignored, so the dashboard reloads only after a successful import
            // notification.
            if (status == Status.Success)
            {
                await SetupDisplayAsync();
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(FileImportedAsync));
            toastService.ShowError($"An error has occurred: {ex.Message}");
        }
    }

    public void Dispose()
    {
        // Cancelling first makes any later load step return at its token check. Unsubscribing
        // stops new hub messages from starting SetupDisplayAsync on a disposed page.
        cts.Cancel();
        messageHub.Unsubscribe(messageHubSubscription);
    }

    /// <summary>
    /// Builds the page by hand with RenderTreeBuilder. Each sequence number marks a fixed position
    /// in the code, which Blazor's diff uses to match frames between renders. When editing, keep
    /// the numbers constant and give each position its own number, and close every OpenElement or
    /// OpenComponent in order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Database connection check component, rendered with no parameters ahead of the dashboard.
        builder.OpenComponent<Shared.CheckDatabaseConnection>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\r\n");

        // Header with date range
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex align-items-sm-center flex-column flex-sm-row mb-4");
        builder.AddMarkupContent(4, "<div class=\"mr-4 mb-3 mb-sm-0\"><h1 class=\"h3 mb-0 text-gray-800\">Dashboard</h1></div>\r\n    ");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "dropdown");
        builder.AddMarkupContent(7, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" class=\"feather feather-calendar text-primary mr-2\"><rect x=\"3\" y=\"4\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\"></rect><line x1=\"16\" y1=\"2\" x2=\"16\" y2=\"6\"></line><line x1=\"8\" y1=\"2\" x2=\"8\" y2=\"6\"></line><line x1=\"3\" y1=\"10\" x2=\"21\" y2=\"10\"></line></svg>");
        // The start shows day and abbreviated month only. The end is taken from DateTime.Now at
        // each render and also shows the year.
        builder.AddContent(8, StartDate.ToString("dd MMM"));
        builder.AddContent(9, " - ");
        builder.AddContent(10, DateTime.Now.ToString("dd MMM yyyy"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n");

        // Stat cards
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "row");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "col-xl-4 col-md-6 mb-4");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "card border-left-primary shadow h-100 py-2");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "card-body");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "row no-gutters align-items-center");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "col mr-2");
        builder.AddMarkupContent(24, "<div class=\"text-xs font-weight-bold text-blue text-uppercase mb-1\">Total Devices</div>\r\n                        ");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "h5 mb-0 font-weight-bold text-gray-800");
        // Shows 0 until DisplayStatsAsync has run.
        builder.AddContent(27, TotalDevices);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(28, "\r\n                    ");
        builder.AddMarkupContent(29, "<div class=\"col-auto\"><i class=\"fas fa-window-restore fa-2x text-gray-300\"></i></div>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n    ");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "col-xl-4 col-md-6 mb-4");
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "card border-left-danger shadow h-100 py-2");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "card-body");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "row no-gutters align-items-center");
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "col mr-2");
        builder.AddMarkupContent(41, "<div class=\"text-xs font-weight-bold text-danger text-uppercase mb-1\">Alarms</div>\r\n                        ");
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "row no-gutters align-items-center");
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "col-auto");
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "h5 mb-0 mr-3 font-weight-bold text-gray-800");
        // Shows the number of loaded alarms, which DisplayStatsAsync copied from the alarms list.
        builder.AddContent(48, TotalAlarms);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(49, "\r\n                    ");
        builder.AddMarkupContent(50, "<div class=\"col-auto\"><i class=\"fas fa-exclamation-triangle fa-2x text-gray-300\"></i></div>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(51, "\r\n    ");

        // Static markup: the Version card shows the literal text 1.0.0 and reads no data.
        builder.AddMarkupContent(52, "<div class=\"col-xl-4 col-md-6 mb-4\"><div class=\"card border-left-warning shadow h-100 py-2\"><div class=\"card-body\"><div class=\"row no-gutters align-items-center\"><div class=\"col mr-2\"><div class=\"text-xs font-weight-bold text-warning text-uppercase mb-1\">Version</div>\r\n                        <div class=\"h5 mb-0 font-weight-bold text-gray-800\">1.0.0</div></div>\r\n                    <div class=\"col-auto\"><i class=\"fas fa-info-circle fa-2x text-gray-300\"></i></div></div></div></div></div>");
        builder.CloseElement();
        builder.AddMarkupContent(53, "\r\n");

        // Import files and alarms overview
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "row");

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "col-xl-8 col-lg-8");
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "card shadow mb-4");
        builder.AddMarkupContent(60, "<div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">Import Files</h6></div>\r\n            ");
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "card-body-dashboard");
        // Hosts the ImportFiles component with no parameters inside the Import Files card.
        builder.OpenComponent<Shared.ImportFiles>(63);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(64, "\r\n            ");
        builder.AddMarkupContent(65, "<div class=\"card-footer\"><a class=\"text-xs d-flex align-items-center justify-content-between\" href=\"/dataanalysis\">View More</a></div>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(66, "\r\n    ");

        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", "col-xl-4 col-lg-4");
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "card shadow mb-4");
        builder.AddMarkupContent(71, "<div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">Alarms Overview</h6></div>\r\n            ");
        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "card-body-dashboard-overflow");
        // The loop reuses sequence numbers 74 to 90 for every alarm, which Blazor permits. With no
        // key, rows are matched by position when the list changes.
        if (alarms != null)
        {
            foreach (var alarm in alarms)
            {
                builder.OpenElement(74, "a");
                builder.AddAttribute(75, "class", "dropdown-item d-flex align-items-center");
                builder.AddAttribute(76, "href", "#");
                builder.AddMarkupContent(77, "<div class=\"mr-3\"><div class=\"icon-circle bg-danger\"><i class=\"fas fa-exclamation-triangle text-white\"></i></div></div>\r\n                            ");
                builder.OpenElement(78, "div");
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "small text-gray-500");
                // Converted with ToLocalTime, then formatted as full month name, two-digit day,
                // four-digit year, a middle dot and 24-hour time.
                builder.AddContent(81, alarm.Timestamp.ToLocalTime().ToString("MMMM dd, yyyy · HH:mm"));
                builder.CloseElement();
                builder.AddMarkupContent(82, "\r\n                                ");
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "small");
                builder.AddContent(85, alarm.Name);
                builder.AddContent(86, " ");
                builder.AddContent(87, alarm.SensorName);
                // Name and SensorName sit on the first line. The reading and the unit's display
                // name follow on the next line with no space between them, so a reading of 35 with
                // a unit shown as X renders as 35X.
                builder.AddMarkupContent(88, " <br> ");
                builder.AddContent(89, alarm.Reading);
                builder.AddContent(90, alarm.Unit.GetDisplayName());
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.AddMarkupContent(91, "\r\n            ");
        builder.AddMarkupContent(92, "<div class=\"card-footer\"><a class=\"text-xs d-flex align-items-center justify-content-between\" href=\"/alarms\">View More</a></div>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(93, "\r\n\r\n");

        // Location map
        builder.OpenElement(94, "div");
        builder.AddAttribute(95, "class", "row");
        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", "col-xl-12 col-lg-12");
        builder.OpenElement(98, "div");
        builder.AddAttribute(99, "class", "card shadow mb-4");
        builder.AddMarkupContent(100, "<div class=\"card-header py-3 d-flex flex-row align-items-center justify-content-between\"><h6 class=\"m-0 font-weight-bold text-primary\">Location Overview</h6></div>\r\n            ");
        builder.OpenElement(101, "div");
        builder.AddAttribute(102, "class", "card-body");
        // Fixed view: zoom 1, with zooming and panning turned off. The parameters are cast to
        // nullable types to match the component's parameter types.
        builder.OpenComponent<TelerikMap>(103);
        builder.AddComponentParameter(104, "Center", Center);
        builder.AddComponentParameter(105, "MinZoom", (double?)1);
        builder.AddComponentParameter(106, "Zoom", (double?)1);
        builder.AddComponentParameter(107, "Zoomable", (bool?)false);
        builder.AddComponentParameter(108, "Pannable", (bool?)false);
        // Nested ChildContent fragments build MapLayers, then a tile layer and a marker layer,
        // then marker settings with a tooltip template.
        builder.AddAttribute(109, "ChildContent", (RenderFragment)(layersBuilder =>
        {
            layersBuilder.OpenComponent<MapLayers>(110);
            layersBuilder.AddAttribute(111, "ChildContent", (RenderFragment)(layerBuilder =>
            {
                layerBuilder.OpenComponent<MapLayer>(112);
                layerBuilder.AddComponentParameter(113, "Type", (MapLayersType?)MapLayersType.Tile);
                layerBuilder.AddComponentParameter(114, "Attribution", Attribution);
                layerBuilder.AddComponentParameter(115, "Subdomains", Subdomains);
                layerBuilder.AddComponentParameter(116, "UrlTemplate", UrlTemplate);
                layerBuilder.CloseComponent();
                layerBuilder.AddMarkupContent(117, "\r\n                        ");
                layerBuilder.OpenComponent<MapLayer>(118);
                layerBuilder.AddComponentParameter(119, "Type", (MapLayersType?)MapLayersType.Marker);
                // Binds the devices list. LocationField and TitleField name the properties read
                // from each item for the marker position and title.
                layerBuilder.AddComponentParameter(120, "Data", devices);
                layerBuilder.AddComponentParameter(121, "LocationField", "LatLng");
                layerBuilder.AddComponentParameter(122, "TitleField", "MapTooltip");
                layerBuilder.AddAttribute(123, "ChildContent", (RenderFragment)(markerBuilder =>
                {
                    markerBuilder.OpenComponent<MapLayerMarkerSettings>(124);
                    markerBuilder.AddAttribute(125, "ChildContent", (RenderFragment)(settingsBuilder =>
                    {
                        settingsBuilder.OpenComponent<MapLayerMarkerSettingsTooltip>(126);
                        settingsBuilder.AddAttribute(127, "Template", (RenderFragment<MapMarkerTooltipTemplateContext>)(context => tooltipBuilder =>
                        {
                            // Casts each marker's DataItem back to Device and shows its MapTooltip
                            // text inside a div.
                            var device = context.DataItem as Device;
                            tooltipBuilder.OpenElement(128, "div");
                            tooltipBuilder.AddContent(129, device.MapTooltip);
                            tooltipBuilder.CloseElement();
                        }));
                        settingsBuilder.CloseComponent();
                    }));
                    markerBuilder.CloseComponent();
                }));
                layerBuilder.CloseComponent();
            }));
            layersBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(130, "\r\n            ");
        // Static footer link, the same as the Import Files card's footer.
        builder.AddMarkupContent(131, "<div class=\"card-footer\"><a class=\"text-xs d-flex align-items-center justify-content-between\" href=\"/dataanalysis\">View More</a></div>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
