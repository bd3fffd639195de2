/*
 * Lets the user pick devices and then sensors from two filterable multi-selects. Devices are
 * loaded once on initialisation. When the device selection changes, the chosen serial numbers are
 * mapped back to device objects, and the device service supplies the sensors offered in the second
 * list. Both lists bind by string: serial numbers for devices and sensor names for sensors.
 * Parents read SelectedDevices, SelectedSensors and DualAxisChart, and failures are logged and
 * shown as error toasts.
 */
using System.Linq.Expressions;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using Telerik.Blazor.Components;

namespace BreatheXs.Blazor.Shared;

public class SelectDevicesAndSensors : ComponentBase
{
    #region Private Properties
    [Inject]
    private ILogger<SelectDevicesAndSensors> logger { get; set; }

    [Inject]
    private IToastService toastService { get; set; }

    [Inject]
    private IDeviceService deviceService { get; set; }
    #endregion

    #region Public Properties
    public List<IDevice> SelectedDevices { get; private set; } = new List<IDevice>();
    /// <summary>
    /// Returns the current list instance. ValueChanged replaces it on each change, so read this
    /// property again rather than keeping an earlier reference.
    /// </summary>
    public List<string> SelectedSensors => _selectedSensors;
    /// <summary>
    /// Recomputed on every read from the selected sensor names.
    /// </summary>
    public bool DualAxisChart => CheckForDualAxisChart();
    #endregion

    #region Private Members
    private List<IDevice> _allDevices = new List<IDevice>();
    private List<string> _selectedDevices = new List<string>();
    /// <summary>
    /// Replaced rather than modified when devices change, so the sensors multi-select gets a new
    /// Data reference on the next render.
    /// </summary>
    private ObservableCollection<Jalmebex.Particulates.Interfaces.ISensor> _sensors = new ObservableCollection<Jalmebex.Particulates.Interfaces.ISensor>();
    private List<string> _selectedSensors = new List<string>();
    #endregion

    #region ComponentBase Methods
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-group");
        builder.AddMarkupContent(2, "<label for=\"devices\">Devices</label>\r\n    ");
        builder.OpenComponent<TelerikMultiSelect<IDevice, string>>(3);
        builder.AddAttribute(4, "Class", "form-control");
        builder.AddAttribute(5, "Data", _allDevices);
        builder.AddAttribute(6, "Placeholder", "Select devices...");
        builder.AddAttribute(7, "TextField", "Name");
        builder.AddAttribute(8, "ValueField", "SerNo");
        builder.AddAttribute(9, "Filterable", true);
        // OnChange drives the device remapping and the refresh of the sensor list; ValueChanged
        // only stores the serial numbers.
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
        builder.AddMarkupContent(18, "<label for=\"sensors\">Sensors</label>\r\n    ");
        // SensorName serves as both text and value, so _selectedSensors holds names rather than
        // sensor objects.
        builder.OpenComponent<TelerikMultiSelect<Jalmebex.Particulates.Interfaces.ISensor, string>>(19);
        builder.AddAttribute(20, "Data", _sensors);
        builder.AddAttribute(21, "TextField", "SensorName");
        builder.AddAttribute(22, "ValueField", "SensorName");
        builder.AddAttribute(23, "Placeholder", "Select sensors...");
        builder.AddAttribute(24, "Filterable", true);
        builder.AddAttribute(25, "Class", "form-control");
        builder.AddAttribute(26, "Width", "200");
        builder.AddAttribute(27, "Value", _selectedSensors);
        builder.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<List<string>>(this, value => { _selectedSensors = value; }));
        builder.AddAttribute(29, "ValueExpression", (Expression<Func<List<string>>>)(() => _selectedSensors));
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            SelectedDevices = new List<IDevice>();
            // Device-service errors are reported inside GetAllDevicesAsync, leaving _allDevices as
            // an empty list.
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
            // Rebuilt in selection order. Unknown serial numbers are skipped, and the break keeps
            // only the first device with a given number.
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
            // Also runs with an empty SelectedDevices when every device has been deselected.
            _sensors = new ObservableCollection<Jalmebex.Particulates.Interfaces.ISensor>(deviceService.GetUniqueSensorNames(SelectedDevices));
        }
        catch (Exception e)
        {
            logger.LogError(e, null);
            toastService.ShowError($"An error has occurred: {e.Message}");
        }
    }

    private bool CheckForDualAxisChart()
    {
        try
        {
            // True only when the selection mixes at least one name containing RCS with one
            // containing Particles, compared case-sensitively. For example, [RCS 1h, Particles
            // PM10] gives true and [RCS 1h] gives false.
            var rcsSensorNames = _selectedSensors.FindAll(s => s.Contains("RCS"));
            var particleSensorNames = _selectedSensors.FindAll(s => s.Contains("Particles"));

            return rcsSensorNames.Count > 0 && particleSensorNames.Count > 0;
        }
        catch (Exception e)
        {
            logger.LogError(e, null);
            toastService.ShowError($"An error has occurred: {e.Message}");
            // Returning false here means reading DualAxisChart does not throw.
            return false;
        }
    }
    #endregion
}
