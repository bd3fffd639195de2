using BreatheXs.Core.Enums;
using BreatheXs.Core.Interfaces;
using BreatheXs.Infrastructure.Interfaces;
using Easy.MessageHub;
using Microsoft.Extensions.Logging;
using Plotly.Blazor;
using Plotly.Blazor.LayoutLib;
using Plotly.Blazor.LayoutLib.YAxisLib;
using Plotly.Blazor.Traces;
using Plotly.Blazor.Traces.ScatterLib;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Extensions;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Infrastructure.Services;

/// <seealso cref="BreatheXs.Infrastructure.Interfaces.IChartService" />
public sealed class ChartService : IChartService
{
    #region Read only data fields

    /// <summary>
    /// The logging interval
    /// </summary>
    private const int LoggingInterval = 10;

    /// <summary>
    /// The history time
    /// </summary>
    private const int HistoryTime = 5;

    /// <summary>
    /// The chart history duration
    /// </summary>
    private const int ChartHistoryDuration = 30;

    /// <summary>
    /// The logger
    /// </summary>
    private readonly ILogger<ChartService> _logger;

    /// <summary>
    /// The message hub
    /// </summary>
    private readonly IMessageHub _messageHub;

    #endregion

    /// <summary>
    /// The measured average
    /// </summary>
    private double _measuredAverage;

    /// <summary>
    /// Gets the live chart series.
    /// </summary>
    public List<Scatter> LiveChartSeries { get; private set; } = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="ChartService"/> class.
    /// </summary>
    /// <param name="messageHub">The message hub.</param>
    /// <param name="logger">The logger.</param>
    public ChartService(IMessageHub messageHub, ILogger<ChartService> logger)
    {
        _messageHub = messageHub;
        _logger = logger;
        
        _messageHub.Subscribe<Tuple<List<IDevice>, List<ISensor>>>(p =>
        {
            UpdateLiveChart(p.Item1, p.Item2);
        });
    }
    
    /// <summary>
    /// Creates the sensor series.
    /// </summary>
    /// <param name="readings">The readings.</param>
    /// <param name="device">The device.</param>
    /// <param name="sensor">The sensor.</param>
    /// <param name="dualAxisChart">if set to <c>true</c> [dual axis chart].</param>
    /// <param name="chartType">Type of the chart.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception">
    /// </exception>
    public ITrace CreateSensorSeries(List<ITelemetry> readings, IDevice device, ISensor sensor, bool dualAxisChart, ChartType chartType)
    {
        try
        {
            var xAxis = new List<object>();
            var yAxis = new List<object>();
            Scatter series;

            foreach (var telemetry in readings)
            {
                if (telemetry.SensorReadings is not null)
                {
                    foreach (var reading in telemetry.SensorReadings)
                    {
                        if (reading.Key == sensor.SensorName)
                        {
                            xAxis.Add(telemetry.Timestamp.ToLocalTime());
                            yAxis.Add(reading.Value);
                            break;
                        }
                    }
                }
            }

            series = new Scatter
            {
                X = xAxis,
                Y = yAxis,
                Name = device.Name + " " + sensor.SensorName,
                ConnectGaps = false,
                Mode = GetModeFlag(chartType),
                HoverText = string.Empty,
                HoverTemplate = $"<i>Device</i>: {device.Name}<br><i>TWA</i>: {sensor.SensorName}<br><i>Reading</i>: %{{y:.2f}}{Units.ug.GetDisplayName()}<br><i>Timestamp</i>: %{{x}}<extra></extra>",
            };

            // If we need to swap Axis
            if (dualAxisChart && sensor.SensorName.Contains("RCS"))
            {
                series.YAxis = "y2";
            }

            return series;
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(CreateSensorSeries));
            throw;
        }
    }

    /// <summary>
    /// Generates the measured average scatter.
    /// </summary>
    /// <param name="readings">The readings.</param>
    /// <param name="device">The device.</param>
    /// <param name="chartType">Type of the chart.</param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public ITrace GenerateMeasuredAverageScatter(List<ITelemetry> readings, IDevice device, ChartType chartType)
    {
        try
        {
            // Call it solid
            const string lineMode = "solid";

            // Make it a fat line to differentiate it from the others
            const int width = 2;

            var xAxis = new List<object>();
            var yAxis = new List<object>();
            _measuredAverage = 0;
            var count = 1;

            foreach (var telemetry in readings)
            {
                if (telemetry.SensorReadings is not null)
                {
                    foreach (var reading in telemetry.SensorReadings)
                    {
                        if (reading.Key == "RCS (1min)")
                        {
                            xAxis.Add(telemetry.Timestamp.ToLocalTime());
                            yAxis.Add(CalculateMeasuredAverage(reading.Value, count));
                            count++;
                            break;
                        }
                    }
                }
            }

            return new Scatter
            {
                X = xAxis,
                Y = yAxis,
                Line = new Line
                {
                    Dash = lineMode,
                    Width = width,
                },
                ConnectGaps=false,
                Mode = GetModeFlag(chartType),
                Name = $"{device.Name} Measured Average",
                HoverText = $"{device.Name} Measured Average",
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(ChartService)}.{nameof(GenerateMeasuredAverageScatter)}");
            throw;
        }
    }

    /// <summary>
    /// Creates the chart alarm annotations.
    /// </summary>
    /// <param name="alarms">The alarms.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    public List<Annotation> CreateAlarmAnnotations(List<IAlarm> alarms)
    {
        try
        {
            var annotations = new List<Annotation>();

            foreach (var alarm in alarms)
            {
                var annotation = new Annotation
                {
                    X = alarm.Timestamp.ToLocalTime(),
                    Y = alarm.Reading,
                    Text = "Alarm",
                    ShowArrow = true,
                    Arrowhead = 1,
                    Ax = 0,
                    Ay = -40,
                    XRef = "X",
                    YRef = "y",
                };
                annotations.Add(annotation);
            }

            return annotations;
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(CreateAlarmAnnotations));
            throw;
        }
    }

    /// <summary>
    /// Gets the mode flag.
    /// </summary>
    /// <param name="chartType">Type of the chart.</param>
    /// <returns></returns>
    private static ModeFlag GetModeFlag(ChartType chartType)
    {
        var mode = ModeFlag.Lines | ModeFlag.Markers;
        if (chartType == ChartType.Scatter)
        {
            mode = ModeFlag.Markers;
        }
        return mode;
    }

    /// <summary>
    /// Creates the chart annotation.
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="text">The text.</param>
    /// <param name="xOffset">The x offset.</param>
    /// <param name="yOffset">The y offset.</param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentNullException">text</exception>
    /// <exception cref="System.Exception"></exception>
    public Annotation CreateChartAnnotation(DateTime date, string text, int xOffset = 0, int yOffset = -40)
    {
        try
        {
            Annotation annotation;
            if (!string.IsNullOrEmpty(text))
            {
                annotation = new Annotation
                {
                    X = date,
                    Y = 0,
                    Text = text,
                    ShowArrow = true,
                    Arrowhead = 117,
                    Ax = xOffset,
                    Ay = yOffset,
                    XRef = "X",
                    YRef = "y"
                };
            }
            else
            {
                throw new ArgumentNullException(nameof(text));
            }

            return annotation;
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(CreateChartAnnotation));
            throw;
        }
    }

    /// <summary>
    /// Creates the chart configuration.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    public Config CreateChartConfig()
    {
        try
        {
            return new Config
            {
                Responsive = true,
                DisplayModeBar = Plotly.Blazor.ConfigLib.DisplayModeBarEnum.True,
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(CreateChartConfig));
            throw;
        }
    }

    /// <summary>
    /// Creates the chart layout.
    /// </summary>
    /// <param name="height">The height.</param>
    /// <param name="YAxisLabel">The y axis text.</param>
    /// <param name="XAxisLabel">The x axis label.</param>
    /// <param name="showLegend">if set to <c>true</c> shows the legend.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    public Layout CreateChartLayout(decimal height = 600, string YAxisLabel = "", string XAxisLabel = "", bool showLegend = true)
    {
        try
        {
            return new Layout
            {
                Height = height,
                YAxis = new List<YAxis>{
                    new() {
                        Title = new Plotly.Blazor.LayoutLib.YAxisLib.Title
                        {
                            Text = YAxisLabel,
                        },
                    }
                },
                XAxis = new List<XAxis>
                {
                    new()
                    {
                        Title = new Plotly.Blazor.LayoutLib.XAxisLib.Title
                        {
                            Text = XAxisLabel
                        }
                    }
                },
                ShowLegend = showLegend,
                Legend = new List<Legend>
                {
                    new() {
                        Orientation = Plotly.Blazor.LayoutLib.LegendLib.OrientationEnum.H
                    }
                },
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(CreateChartLayout));
            throw;
        }
    }

    /// <summary>
    /// Creates the dual axis chart layout.
    /// </summary>
    /// <param name="height">The height.</param>
    /// <param name="showLegend">if set to <c>true</c> shows the legend.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    public Layout CreateDualAxisChartLayout(decimal height = 600, bool showLegend = true)
    {
        try
        {
            return new Layout
            {
                Height = height,
                YAxis = new List<YAxis>{
                    new() {
                        Title = new Plotly.Blazor.LayoutLib.YAxisLib.Title
                        {
                            Text = Units.particlesPerLitre.GetDisplayName(),
                        },
                    },
                    new() {
                        Title = new Plotly.Blazor.LayoutLib.YAxisLib.Title
                        {
                            Text = Units.ug.GetDisplayName(),
                        },
                        Overlaying = "y",
                        Side = SideEnum.Right
                    }
                },
                XAxis = new List<XAxis>
                {
                    new()
                    {
                        Title = new Plotly.Blazor.LayoutLib.XAxisLib.Title
                        {
                            Text = ""
                        }
                    }
                },
                ShowLegend = showLegend,
                Legend = new List<Legend>
                {
                    new()
                    {
                        Orientation = Plotly.Blazor.LayoutLib.LegendLib.OrientationEnum.H
                    }
                },
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(CreateDualAxisChartLayout));
            throw;
        }
    }

    /// <summary>
    /// Updates the live chart.
    /// </summary>
    /// <param name="devices">The devices.</param>
    /// <param name="sensors">The sensors.</param>
    /// <exception cref="Exception"></exception>
    private void UpdateLiveChart(List<IDevice>? devices, List<ISensor>? sensors)
    {
        try
        {
            if ((devices != null) && (sensors != null))
            {
                foreach (var series in LiveChartSeries)
                {
                    foreach (var device in devices)
                    {
                        foreach (var sensor in sensors)
                        {
                            // A reading missing from the device's latest telemetry leaves its series as it is.
                            if (series.Name == device.Name + " " + sensor.SensorName
                                && device.LatestTelemetry!.SensorReadings.TryGetValue(sensor.SensorName, out double reading))
                            {
                                series.X.Add(device.LatestTelemetry.Timestamp.ToLocalTime());
                                series.Y.Add(reading);
                            }
                        }
                    }
                }

                // Remove if more than 30 seconds worth of data
                RemoveExpiredLiveData(ChartHistoryDuration);
            }

            // Notify the live chart that new data has been added
            _messageHub.Publish(Publish.LiveData);
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(UpdateLiveChart));
            throw;
        }
    }

    /// <summary>
    /// Removes the expired live data.
    /// </summary>
    /// <param name="duration">The duration.</param>
    /// <exception cref="Exception"></exception>
    private void RemoveExpiredLiveData(int duration = ChartHistoryDuration)
    {
        try
        {
            foreach (var series in LiveChartSeries)
            {
                if (series.X.Count > duration)
                {
                    series.X.RemoveAt(0);
                    series.Y.RemoveAt(0);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(RemoveExpiredLiveData));
            throw;
        }
    }

    /// <summary>
    /// Generates the live chart.
    /// </summary>
    /// <param name="devices">The devices.</param>
    /// <param name="sensors">The sensors.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    public bool GenerateLiveChart(List<IDevice> devices, List<ISensor> sensors)
    {
        try
        {
            LiveChartSeries = [];

            foreach (var device in devices)
            {
                foreach (var sensor in sensors)
                {
                    LiveChartSeries.Add(GenerateLiveScatter(device, sensor, ChartHistoryDuration));
                }
            }

            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(GenerateLiveChart));
            throw;
        }
    }
    
    /// <summary>
    /// Generates the live scatter.
    /// </summary>
    /// <param name="device">The device.</param>
    /// <param name="sensor">The sensor.</param>
    /// <param name="duration">The duration.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    private Scatter GenerateLiveScatter(IDevice device, ISensor sensor, int duration = ChartHistoryDuration)
    {
        // Call it solid
        const string lineMode = "solid";

        // Make it a fat line to differentiate it from the others
        const int width = 2;

        try
        {
            return new Scatter
            {
                Line = new Line
                {
                    Dash = lineMode,
                    Width = width,
                },
                X = GenerateFakeXAxisData(duration),
                Y = GenerateFakeYAxisData(0, duration),
                HoverText = "Live",
                Name = device.Name + " " + sensor.SensorName
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(GenerateLiveScatter));
            throw;
        }
    }

    /// <summary>
    /// Generates the fake x axis data.
    /// </summary>
    /// <param name="duration">The duration.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    private List<object> GenerateFakeXAxisData(int duration = ChartHistoryDuration)
    {
        try
        {
            var timestampList = new List<object>();

            for (var i = duration; i > 1; i--)
            {
                timestampList.Add(DateTime.Now.AddSeconds(-i * LoggingInterval));
            }

            return timestampList;
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(GenerateFakeXAxisData));
            throw;
        }
    }

    /// <summary>
    /// Generates the fake y axis data.
    /// </summary>
    /// <param name="initialValue">The initial value.</param>
    /// <param name="duration">The duration.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception"></exception>
    private List<object> GenerateFakeYAxisData(double initialValue, int duration = ChartHistoryDuration)
    {
        try
        {
            var dataList = new List<object>();

            for (var i = duration; i > 1; i--)
            {
                dataList.Add(initialValue);
            }

            return dataList;
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(GenerateFakeYAxisData));
            throw;
        }
    }

    /// <summary>
    /// Calculates the measured average.
    /// </summary>
    /// <param name="reading">The reading.</param>
    /// <param name="count">The count.</param>
    /// <returns></returns>
    private double CalculateMeasuredAverage(double reading, int count)
    {
        _measuredAverage += reading;

        return Math.Round((_measuredAverage / count), 4);
    }
}
