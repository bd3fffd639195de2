/*
 * Shows a modal form for registering a device by serial number and firmware version. On
 * initialization it loads the firmware versions the comms layer supports into a drop-down and
 * preselects the last one. Add checks the serial number and builds a device through the device
 * service, using the selected version after the firmware version service converts it. It then
 * saves the device and closes the modal with Ok(true) only when saving succeeds. Failures keep the
 * dialog open and show a toast.
 */
using AirXsComms;
using BreatheXs.Core.Services;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using BreatheXs.Core.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using DeviceModel = Jalmebex.Particulates.Enums.Models;
using FirmwareVersion = Jalmebex.Particulates.Models.FirmwareVersion;

namespace BreatheXs.Blazor.Shared;

public class AddNewDevice : ComponentBase
{
    /// <summary>
    /// Serial number length bounds. The input carries both as minlength and maxlength hints, while
    /// AddAsync itself checks only the minimum.
    /// </summary>
    private const int MinimumSerialNumberLength = 7;
    private const int MaximumSerialNumberLength = 10;

    [CascadingParameter]
    BlazoredModalInstance BlazoredModal { get; set; } = default!;

    [Inject]
    private IFirmwareVersionService firmwareVersionService { get; set; } = default!;

    [Inject]
    private IAirXsComms airXsComms { get; set; } = default!;

    [Inject]
    private IToastService toastService { get; set; } = default!;

    [Inject]
    private IDeviceService deviceService { get; set; } = default!;

    private string serialNumber = string.Empty;
    /// <summary>
    /// Filled with every value of the device model enum in OnInitialized.
    /// </summary>
    private IEnumerable<DeviceModel>? deviceModels;

    /// <summary>
    /// Versions offered in the drop-down; rendering skips the options when this is null.
    /// </summary>
    private List<IFirmwareVersion>? _allFirmwareVersions = [];
    /// <summary>
    /// Holds the chosen version in its string form, matching the option values, and is converted
    /// back when the device is created.
    /// </summary>
    private string? _selectedFirmwareVersion;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "form-group");
        builder.AddMarkupContent(3, "<label for=\"graphChoice\">Please enter the serial number of the new device.</label>\r\n        ");
        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "type", "text");
        builder.AddAttribute(6, "class", "form-control");
        builder.AddAttribute(7, "minlength", MinimumSerialNumberLength);
        builder.AddAttribute(8, "maxlength", MaximumSerialNumberLength);
        builder.AddAttribute(9, "value", BindConverter.FormatValue(serialNumber));
        // The serial number binds on change, so the field updates when the input is committed
        // rather than on each keystroke.
        builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, value => serialNumber = value, serialNumber));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n    ");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "form-group");
        builder.AddMarkupContent(14, "<label for=\"sensors\">Firmware Version</label>\r\n    ");
        builder.OpenElement(15, "select");
        builder.AddAttribute(16, "class", "form-control");
        builder.AddAttribute(17, "Width", "200");
        builder.AddAttribute(18, "value", BindConverter.FormatValue(_selectedFirmwareVersion));
        builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, value => _selectedFirmwareVersion = value, _selectedFirmwareVersion));
        builder.SetUpdatesAttributeName("value");
        if (_allFirmwareVersions != null)
        {
            foreach (var firmwareVersion in _allFirmwareVersions)
            {
                // Each option reuses the same sequence numbers inside the loop, which is how the
                // renderer expects repeated content. Both the value and the displayed text are the
                // version's string form, so the selected string can be matched back to a version.
                builder.OpenElement(20, "option");
                builder.AddAttribute(21, "value", firmwareVersion.ToString());
                builder.AddContent(22, firmwareVersion.ToString());
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(23, "\r\n    ");

        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAsync));
        builder.AddAttribute(26, "class", "btn btn-primary");
        builder.AddContent(27, "Add");
        builder.CloseElement();
        builder.AddMarkupContent(28, "\r\n    ");

        builder.OpenElement(29, "button");
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(31, "class", "btn btn-secondary");
        builder.AddContent(32, "Cancel");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        deviceModels = Enumerable.Cast<DeviceModel>(Enum.GetValues(typeof(DeviceModel)));

        // OnInitialized runs before the first render, so the drop-down is populated when it is
        // first shown.
        _allFirmwareVersions = airXsComms.GetSupportedFirmwareVersions().ToList();
        if ((_allFirmwareVersions != null) && (_allFirmwareVersions.Count > 0))
        {
            // The last supported version is preselected; with three versions, index 2 is chosen.
            // With an empty list nothing is preselected and the selection stays null.
            _selectedFirmwareVersion = ((FirmwareVersion)_allFirmwareVersions[_allFirmwareVersions.Count - 1]).ToString();
        }
    }

    private async Task AddAsync()
    {
        if (string.IsNullOrEmpty(serialNumber))
        {
            toastService.ShowError("Please enter a valid serial number.");
            return;
        }

        // A serial number is accepted once it has at least seven characters. For example,
        // "1234567" passes, while "123456" gets the invalid serial number warning.
        if (serialNumber.Length >= MinimumSerialNumberLength)
        {
            // Creating and saving are separate steps, and only the saved result decides whether
            // the modal closes.
            var newDevice = deviceService.Create(serialNumber, firmwareVersionService.Convert(_selectedFirmwareVersion));
            var success = await deviceService.SaveAsync(newDevice);

            if (success)
            {
                toastService.ShowSuccess($"{serialNumber} has been successfully added.");
                await BlazoredModal.CloseAsync(ModalResult.Ok(true));
            }
            else
            {
                // On a failed save the modal stays open, so the user can retry with the same
                // input.
                toastService.ShowWarning($"{serialNumber} has not been saved, please try again.");
            }
        }
        else
        {
            toastService.ShowWarning("Invalid Serial Number.");
        }
    }

    private void Cancel()
    {
        // Cancelling closes the dialog without creating a device.
        BlazoredModal.CancelAsync();
    }
}
