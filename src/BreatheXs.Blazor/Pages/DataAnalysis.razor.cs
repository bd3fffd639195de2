/*
 * Code-behind for the /dataanalysis page, which plots telemetry for the selected devices and
 * sensors in a Plotly chart and can overlay alarm annotations. DisplayChartAsync drives the flow:
 * it rebuilds the layout and clears the chart through ResetChartAsync. It then adds traces and
 * collects alarms into the shared alarms list for each device and sensor pair, and can turn those
 * alarms into layout annotations. Users can also add an annotation through a modal or remove the
 * newest one, and each change is followed by a React refresh. Every method catches its own
 * exceptions, logs them and shows an error toast, so failures never reach the caller.
 */
using BlazorTable;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using BreatheXs.Blazor.Shared;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using BreatheXs.Infrastructure.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Plotly.Blazor;
using Plotly.Blazor.LayoutLib;
using Plotly.Blazor.Traces;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Extensions;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;
using Alarm = Jalmebex.Particulates.Models.Alarm;

namespace BreatheXs.Blazor.Pages;

[Layout(typeof(MainLayout))]
[Route("/dataanalysis")]
public partial class DataAnalysis
{
    #region Services

    [Inject]
    private ILogger<DataAnalysis> logger { get; set; }

    [Inject]
    private IGenericRepository genericRepository { get; set; }

    [Inject]
    private IAlarmService alarmService { get; set; }

    [Inject]
    private IChartService chartService { get; set; }

    [Inject]
    private IToastService toastService { get; set; }

    [Inject]
    private ITelemetryService telemetryService { get; set; }

    [Inject]
    private IDeviceService deviceService { get; set; }

    [Inject]
    private IModalService Modal { get; set; }

    #endregion Services

    #region Properties

    /// <summary>
    /// Drawing methods call into this reference directly, so it must be assigned before
    /// ResetChartAsync or AddSensorSeriesAsync runs.
    /// </summary>
    private PlotlyChart chart;

    private IList<ITrace> chartData = new List<ITrace>();
    private Config chartConfig = new();
    private Layout chartLayout = new();

    /// <summary>
    /// Mirrors alarms.Count and is updated after each alarm query; DisplayAlarmAnnotations checks
    /// this value rather than the list itself.
    /// </summary>
    private int alarmCount;

    /// <summary>
    /// Accumulates alarms across every device and sensor pair of one draw and is emptied only by
    /// ResetChartAsync.
    /// </summary>
    private List<IAlarm> alarms = [];

    private readonly Loading loading = new();

    /// <summary>
    /// When true, DisplayChartAsync turns the collected alarms into annotations once all traces are
    /// added.
    /// </summary>
    private bool showAlarmAnnotations;

    private SelectDevicesAndAveragePeriod selectDevicesAndAveragePeriod = new();
    private SelectChartType selectChartType = new();
    private SelectDates selectDates = new();

    #endregion Properties

    #region Events

    protected override void OnInitialized()
    {
        try
        {
            // Create initial chart.
            this.chartConfig = this.chartService.CreateChartConfig();
            // DisplayChartAsync later replaces this layout with one that also carries the
            // degrees-centigrade unit label.
            this.chartLayout = this.chartService.CreateChartLayout(600);
        }
        catch (Exception exception)
        {
            this.logger.LogError(exception, nameof(OnInitialized));
            this.toastService.ShowError($"An error has occurred: {exception.Message}");
        }
    }

    #endregion Events

    #region Methods

    private async Task ResetChartAsync()
    {
        try
        {
            // Clearing first stops alarms from an earlier draw from being counted or annotated
            // again.
            this.alarms = [];
            await this.chart.Clear();
            this.chartData = new List<ITrace>();
            // Set to an empty list rather than null so that AddChartAnnotation and
            // RemoveLastChartAnnotationAsync have a list to work on after a reset.
            this.chartLayout.Annotations = new List<Annotation>();
            await this.chart.Relayout();
        }
        catch (Exception exception)
        {
            this.logger.LogError(exception, nameof(ResetChartAsync));
            this.toastService.ShowError($"An error has occurred: {exception.Message}");
        }
    }

    private async Task DisplayChartAsync()
    {
        try
        {
            this.loading.Show();
            // The layout is rebuilt before the reset, so the reset's empty annotation list lands
            // on this new layout.
            this.chartLayout = this.chartService.CreateChartLayout(600, Units.degreesCentigrade.GetDisplayName());
            await this.ResetChartAsync();
            await this.AddSensorSeriesAsync();
            this.alarmCount = this.alarms.Count;
            if (this.showAlarmAnnotations)
            {
                this.DisplayAlarmAnnotations();
                // React is called only in this branch so that annotations set after the traces
                // were added get drawn.
                await this.RefreshChartAsync();
            }

            this.loading.Close();
        }
        catch (Exception exception)
        {
            this.logger.LogError(exception, nameof(DisplayChartAsync));
            this.toastService.ShowError($"An error has occurred: {exception.Message}");
        }
    }

    private async Task AddSensorSeriesAsync(bool dualAxisChart = false)
    {
        try
        {
            // Only the device selection is checked; the sensor loop below assumes SelectedSensors
            // is set.
            if (this.selectDevicesAndAveragePeriod.SelectedDevices == null)
            {
                this.toastService.ShowInfo("Please select a device and sensor to be displayed.");
                return;
            }

            // Telemetry is fetched once per device and reused for all of its sensors; for example,
            // 2 devices with 3 sensors give 2 telemetry queries, 12 traces and 6 alarm queries.
            foreach (IDevice device in this.selectDevicesAndAveragePeriod.SelectedDevices)
            {
                // Sensor series.
                List<Telemetry> telemetry = await this.telemetryService.GetBetweenDatesAsync(device.SerNo, this.selectDates.StartDate, this.selectDates.EndDate);
                List<ITelemetry> telemetries = new(telemetry);
                foreach (ISensor sensor in this.selectDevicesAndAveragePeriod.SelectedSensors)
                {
                    // dualAxisChart is passed straight through; DisplayChartAsync uses the default
                    // false.
                    await this.chart.AddTrace(this.chartService.CreateSensorSeries(telemetries, device, sensor, dualAxisChart, this.selectChartType.SelectedChartType));

                    // Measured series.
                    await this.chart.AddTrace(this.chartService.GenerateMeasuredAverageScatter(telemetries, device, this.selectChartType.SelectedChartType));

                    // Alarms for this pair are appended to the shared list, so the total covers
                    // every pair drawn.
                    await this.DisplaySensorAlarmsAsync(device, sensor, this.selectDates.StartDate, this.selectDates.EndDate);
                }
            }
        }
        catch (Exception exception)
        {
            this.logger.LogError(exception, nameof(AddSensorSeriesAsync));
            this.toastService.ShowError($"An error has occurred: {exception.Message}");
        }
    }

    private async Task DisplaySensorAlarmsAsync(IDevice device, ISensor sensor, DateTime startDate, DateTime endDate)
    {
        try
        {
            this.alarms.AddRange(await this.alarmService.GetAsync(device.SerNo, sensor.SensorName, startDate, endDate));
            // Kept in step after each append so the count stays right even if a later query fails.
            this.alarmCount = this.alarms.Count;
        }
        catch (Exception exception)
        {
            this.logger.LogError(exception, nameof(DisplaySensorAlarmsAsync));
            this.toastService.ShowError($"An error has occurred: {exception.Message}");
        }
    }

    private void DisplayAlarmAnnotations()
    {
        try
        {
            // With no alarms, the annotations keep the empty list set by ResetChartAsync.
            if (this.alarmCount > 0)
            {
                // Replaces the whole annotation list, so any annotation added before this point is
                // dropped.
                this.chartLayout.Annotations = new List<Annotation>(this.chartService.CreateAlarmAnnotations(this.alarms));
            }
        }
        catch (Exception exception)
        {
            this.logger.LogError(exception, nameof(DisplayAlarmAnnotations));
            this.toastService.ShowError($"An error has occurred: {exception.Message}");
        }
    }

    /// <summary>
    /// The layout is changed here, but the chart is not redrawn; callers follow with
    /// RefreshChartAsync.
    /// </summary>
    private void AddChartAnnotation(Annotation annotation)
    {
        try
        {
            // Add the chart annotation to the existing chart annotations.
            this.chartLayout.Annotations?.Add(annotation);
        }
        catch (Exception exception)
        {
            this.logger.LogError(exception, nameof(AddChartAnnotation));
            this.toastService.ShowError($"An error has occurred: {exception.Message}");
        }
    }

    private async Task RemoveLastChartAnnotationAsync()
    {
        try
        {
            // A null list makes the comparison false, so nothing is removed.
            if (this.chartLayout.Annotations?.Count > 0)
            {
                // Remove the last chart annotation.
                this.chartLayout.Annotations.RemoveAt(this.chartLayout.Annotations.Count - 1);
                await this.RefreshChartAsync();
            }
        }
        catch (Exception exception)
        {
            this.logger.LogError(exception, nameof(RemoveLastChartAnnotationAsync));
            this.toastService.ShowError($"An error has occurred: {exception.Message}");
        }
    }

    private async Task ShowAddChartAnnotationModalAsync()
    {
        try
        {
            // Launch the add chart annotation modal.
            IModalReference modalReference = this.Modal.Show<AddChartAnnotation>("Add Chart Annotation");
            // Waits until the modal is closed or cancelled.
            ModalResult result = await modalReference.Result;
            if (!result.Cancelled)
            {
                // The cast expects the modal to return an Annotation; any other data throws and
                // lands in the catch below.
                this.AddChartAnnotation((Annotation)result.Data);
                await this.RefreshChartAsync();
            }
        }
        catch (Exception exception)
        {
            this.logger.LogError(exception, nameof(ShowAddChartAnnotationModalAsync));
            this.toastService.ShowError($"An error has occurred: {exception.Message}");
        }
    }

    private async Task RefreshChartAsync()
    {
        try
        {
            // Redraws the chart from its current traces and layout, including annotation changes.
            await this.chart.React();
        }
        catch (Exception exception)
        {
            this.logger.LogError(exception, nameof(RefreshChartAsync));
            this.toastService.ShowError($"An error has occurred: {exception.Message}");
        }
    }

    #endregion Methods
}
