/*
 * Declares the contract for building Plotly charts from device and sensor telemetry. It covers
 * chart config, single- or dual-axis layouts, one trace per sensor or per measured average, and
 * annotations marking alarms or dated events. A live chart is built from lists of devices and
 * sensors and is exposed through LiveChartSeries.
 */
using BreatheXs.Core.Enums;
using BreatheXs.Core.Interfaces;
using Plotly.Blazor;
using Plotly.Blazor.LayoutLib;
using Plotly.Blazor.Traces;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Infrastructure.Interfaces;

public interface IChartService
{
    List<Scatter> LiveChartSeries { get; }
    bool GenerateLiveChart(List<IDevice> devices, List<ISensor> sensors);
    Config CreateChartConfig();
    /// <summary>
    /// Every parameter has a default, so callers can call it with no arguments.
    /// </summary>
    Layout CreateChartLayout(decimal height = 600, string YAxisLabel = "", string XAxisLabel = "",
        bool showLegend = true);

    Layout CreateDualAxisChartLayout(decimal height = 600, bool showLegend = true);

    ITrace CreateSensorSeries(List<ITelemetry> readings, IDevice device, ISensor sensor, bool dualAxisChart,
        ChartType chartType);

    List<Annotation> CreateAlarmAnnotations(List<IAlarm> alarms);
    Annotation CreateChartAnnotation(DateTime date, string text, int xOffset = 0, int yOffset = -40);
    ITrace GenerateMeasuredAverageScatter(List<ITelemetry> readings, IDevice device, ChartType chartType);
}
