/*
 * Lets the user pick devices from a filterable multi-select and then one averaging-period sensor
 * name from a dropdown. Every device is loaded from the device service on initialisation. When the
 * device selection changes, DeviceSelectionChanged maps the chosen serial numbers back to device
 * objects, and GetSensors rebuilds the dropdown options from sensor names that contain one of a
 * fixed set of period display names, with the first option as the default. Parents read
 * SelectedDevices and SelectedSensors, and each failure is logged and shown as an error toast
 * instead of being thrown.
 */
using System.Linq.Expressions;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Telerik.Blazor.Components;

namespace BreatheXs.Blazor.Shared;

public class SelectDevicesAndAveragePeriod : ComponentBase
{
    #region Private Properties
    [Inject]
    private ILogger<SelectDevicesAndAveragePeriod> logger { get; set; }

    [Inject]
    private IToastService toastService { get; set; }

    [Inject]
    private IDeviceService deviceService { get; set; }
    #endregion

    #region Public Properties
    /// <summary>
    /// Only DeviceSelectionChanged fills this list, and it clears and refills it in place, so the
    /// instance stays the same after initialisation.
    /// </summary>
    public List<IDevice> SelectedDevices { get; private set; } = new List<IDevice>();
    /// <summary>
    /// Holds the option value chosen in the dropdown, which is a full sensor name.
    /// GetSelectedSensors uses it as a substring to match each device's sensors, and an empty value
    /// matches nothing.
    /// </summary>
    public string SelectedSensor { get; set; } = string.Empty;
    /// <summary>
    /// Computed on every read, so it reflects the current device and period selection but builds a
    /// new list each time.
    /// </summary>
    public List<Jalmebex.Particulates.Interfaces.ISensor> SelectedSensors => GetSelectedSensors();
    #endregion

    #region Private Members
    private List<IDevice> _allDevices = new List<IDevice>();
    /// <summary>
    /// Serial numbers bound to the device multi-select; ValueChanged replaces this list on each
    /// change.
    /// </summary>
    private List<string> _selectedDevices = new List<string>();
    /// <summary>
    /// Distinct sensor names shown as dropdown options, in the order GetSensors found them.
    /// </summary>
    private List<string> _allSensors = new List<string>();
    #endregion

    #region ComponentBase Methods
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-group");
        builder.AddMarkupContent(2, "<label for=\"devices\">Devices</label>\r\n    ");
        // The multi-select shows each device's Name but binds its SerNo, so the selection arrives
        // as serial-number strings rather than device objects.
        builder.OpenComponent<TelerikMultiSelect<IDevice, string>>(3);
        builder.AddAttribute(4, "Class", "form-control");
        builder.AddAttribute(5, "Data", _allDevices);
        builder.AddAttribute(6, "Placeholder", "Select devices...");
        builder.AddAttribute(7, "TextField", "Name");
        builder.AddAttribute(8, "ValueField", "SerNo");
        builder.AddAttribute(9, "Filterable", true);
        // OnChange triggers the remapping to devices and the rebuild of the period options;
        // ValueChanged alone only stores the serial numbers.
        builder.AddAttribute(10, "OnChange", EventCallback.Factory.Create<object>(this, DeviceSelectionChanged));
        builder.AddAttribute(11, "Width", "200");
        builder.AddAttribute(12, "Value", _selectedDevices);
        builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<List<string>>(this, value => { _selectedDevices = value; }));
        builder.AddAttribute(14, "ValueExpression", (Expression<Func<List<string>>>)(() => _selectedDevices));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(15, "\r\n");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "form-group");
        builder.AddMarkupContent(18, "<label for=\"sensors\">Average Period</label>\r\n\r\n    ");
        builder.OpenElement(19, "select");
        builder.AddAttribute(20, "class", "form-control");
        builder.AddAttribute(21, "Width", "250");
        // The value attribute and the onchange binder form a two-way binding on SelectedSensor,
        // and SetUpdatesAttributeName tells the renderer that this event updates value.
        builder.AddAttribute(22, "value", BindConverter.FormatValue(SelectedSensor));
        builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, value => { SelectedSensor = value; }, SelectedSensor));
        builder.SetUpdatesAttributeName("value");
        if (_allSensors != null)
        {
            // Every option reuses sequence numbers 24 to 26, because the renderer diffs repeated
            // frames by these fixed numbers; keep them constant.
            foreach (var sensorName in _allSensors)
            {
                builder.OpenElement(24, "option");
                builder.AddAttribute(25, "value", sensorName);
                builder.AddContent(26, sensorName);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            SelectedDevices = new List<IDevice>();
            // Device-service errors are caught and reported inside GetAllDevicesAsync, so
            // _allDevices stays an empty list and the form still renders.
            await GetAllDevicesAsync();
        }
        catch (Exception e)
        {
            logger.LogError(e, null);
            toastService.ShowError($"An error has occurred: {e.Message}");
        }
    }
    #endregion

    #region Private Methods
    private async Task GetAllDevicesAsync()
    {
        try
        {
            _allDevices = await deviceService.GetAllAsync();
        }
        catch (Exception e)
        {
            logger.LogError(e, null);
            toastService.ShowError($"An error has occurred: {e.Message}");
        }
    }

    private void DeviceSelectionChanged()
    {
        try
        {
            // Rebuilt in the order the serial numbers were selected. A number with no matching
            // device is skipped, and the break keeps only the first device with that number.
            SelectedDevices.Clear();
            if(_selectedDevices?.Count > 0)
            {
                foreach (var deviceSerNo in _selectedDevices)
                {
                    foreach (var device in _allDevices)
                    {
                        if (device.SerNo == deviceSerNo)
                        {
                            SelectedDevices.Add(device);
                            break;
                        }
                    }
                }
            }

            // Must run after SelectedDevices is rebuilt, because GetSensors reads it.
            GetSensors();
        }
        catch (Exception e)
        {
            logger.LogError(e, null);
            toastService.ShowError($"An error has occurred: {e.Message}");
        }
    }

    private void GetSensors()
    {
        try
        {
            _allSensors.Clear();
            List<Jalmebex.Particulates.Interfaces.ISensor> allSensors = new List<Jalmebex.Particulates.Interfaces.ISensor>();
            // For each device, this collects every sensor whose name contains one of the listed
            // period display names. A sensor that matches several periods is added more than once,
            // and the order of these calls sets the order of the dropdown options.
            foreach (var device in SelectedDevices)
            {
                allSensors.AddRange(
                    device.Sensors.FindAll(x => x.SensorName.Contains(
                        Jalmebex.Particulates.Extensions.EnumExtensions.GetDisplayName(
                            AirXsComms.Enums.AlarmConfig.RcsFifteenMinutes))));
                allSensors.AddRange(
                    device.Sensors.FindAll(x => x.SensorName.Contains(
                        Jalmebex.Particulates.Extensions.EnumExtensions.GetDisplayName(
                            AirXsComms.Enums.AlarmConfig.RcsOneHour))));
                allSensors.AddRange(
                    device.Sensors.FindAll(x => x.SensorName.Contains(
                        Jalmebex.Particulates.Extensions.EnumExtensions.GetDisplayName(
                            AirXsComms.Enums.AlarmConfig.RcsFourHour))));
                allSensors.AddRange(
                    device.Sensors.FindAll(x => x.SensorName.Contains(
                        Jalmebex.Particulates.Extensions.EnumExtensions.GetDisplayName(
                            AirXsComms.Enums.AlarmConfig.RcsEightHour))));
                allSensors.AddRange(
                    device.Sensors.FindAll(x => x.SensorName.Contains(
                        Jalmebex.Particulates.Extensions.EnumExtensions.GetDisplayName(
                            AirXsComms.Enums.AlarmConfig.RcsTwelveHour))));

                allSensors.AddRange(
                    device.Sensors.FindAll(x => x.SensorName.Contains(
                        Jalmebex.Particulates.Extensions.EnumExtensions.GetDisplayName(
                            AirXsComms.Enums.AlarmConfigV122.RcsLive))));
                allSensors.AddRange(
                    device.Sensors.FindAll(x => x.SensorName.Contains(
                        Jalmebex.Particulates.Extensions.EnumExtensions.GetDisplayName(
                            AirXsComms.Enums.AlarmConfigV122.RcsFifteenMinutes))));
                allSensors.AddRange(
                    device.Sensors.FindAll(x => x.SensorName.Contains(
                        Jalmebex.Particulates.Extensions.EnumExtensions.GetDisplayName(
                            AirXsComms.Enums.AlarmConfigV122.RcsOneHour))));
                allSensors.AddRange(
                    device.Sensors.FindAll(x => x.SensorName.Contains(
                        Jalmebex.Particulates.Extensions.EnumExtensions.GetDisplayName(
                            AirXsComms.Enums.AlarmConfigV122.RcsFourHour))));
                allSensors.AddRange(
                    device.Sensors.FindAll(x => x.SensorName.Contains(
                        Jalmebex.Particulates.Extensions.EnumExtensions.GetDisplayName(
                            AirXsComms.Enums.AlarmConfigV122.RcsEightHour))));
            }

            // The first Distinct removes repeated sensor objects using the sensor type's own
            // equality. The second collapses equal names from different devices; for example, two
            // devices that each have a sensor named N give [N, N] and then [N].
            _allSensors = allSensors.Distinct().Select(x => x.SensorName).ToList();
            _allSensors = _allSensors.Distinct().ToList();

            // Choosing the first option keeps SelectedSensor in step with what the dropdown shows.
            // With no matches it falls back to empty, which makes SelectedSensors empty.
            if (_allSensors != null && _allSensors.Count > 0)
            {
                SelectedSensor = _allSensors[0];
            }
            else
            {
                SelectedSensor = string.Empty;
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, null);
            toastService.ShowError($"An error has occurred: {e.Message}");
        }
    }

    /// <summary>
    /// Get the selected sensors based on the selected sensor prefix from combined collection
    /// of all devices selected.
    /// </summary>
    private List<Jalmebex.Particulates.Interfaces.ISensor> GetSelectedSensors()
    {
        var result = new List<Jalmebex.Particulates.Interfaces.ISensor>();
        // With no period name or no device there is nothing to match.
        if (string.IsNullOrWhiteSpace(SelectedSensor) || SelectedDevices.Count == 0)
        {
            return result;
        }

        // Names are compared ignoring case, so when several devices have a sensor with the same
        // name, only the first selected device's sensor is kept. For example, devices A and B that
        // both have N give [A's N].
        var seenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var device in SelectedDevices)
        {
            // Contains is an ordinal, case-sensitive substring test, so any name that includes
            // SelectedSensor matches, not only an exact name.
            var matches = device.Sensors.FindAll(x => x.SensorName.Contains(SelectedSensor));
            foreach (var sensor in matches)
            {
                if (seenNames.Add(sensor.SensorName))
                {
                    result.Add(sensor);
                }
            }
        }

        return result;
    }
    #endregion
}
