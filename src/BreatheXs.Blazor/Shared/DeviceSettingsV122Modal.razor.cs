/*
 * Lets the user upload a V122 settings object to a device from inside a Blazored modal. The parent
 * passes in Device and Settings. OnInitialized shows an error toast for each one that is missing,
 * but the component still renders. UploadAsync sends both through the device service and turns its
 * boolean result into a success or error toast. Any exception, including the ones it raises itself
 * for missing parameters, is caught and shown as a toast rather than propagated.
 */
using AirXsComms.Enums;
using AirXsComms.Models;
using Blazored.Modal;
using Blazored.Toast.Services;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Services;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Blazor.Shared
{
    public partial class DeviceSettingsV122Modal : ComponentBase
    {
        /// <summary>
        /// Cascaded by Blazored Modal when this component is shown as a modal; Cancel closes the
        /// dialog through it.
        /// </summary>
        [CascadingParameter] BlazoredModalInstance? BlazoredModal { get; set; }
        [Parameter] public IDevice? Device { get; set; }
        [Parameter] public AirXsSettingsV122? Settings { get; set; }
        [Inject] private IToastService toastService { get; set; } = default!;
        [Inject] private IDeviceService deviceService { get; set; } = default!;
        /// <summary>
        /// Each list holds every declared value of its enum. Enum.GetValues runs once per instance,
        /// but Cast is lazy, so the casting is redone on each enumeration.
        /// </summary>
        private IEnumerable<ByteOrder> byteOrders = Enum.GetValues(typeof(ByteOrder)).Cast<ByteOrder>();
        private IEnumerable<AlarmConfigV122> alarmConfigs = Enum.GetValues(typeof(AlarmConfigV122)).Cast<AlarmConfigV122>();
        private IEnumerable<AlarmMode> alarmModes = Enum.GetValues(typeof(AlarmMode)).Cast<AlarmMode>();
        private IEnumerable<AlarmInvert> alarmInverts = Enum.GetValues(typeof(AlarmInvert)).Cast<AlarmInvert>();

        protected override void OnInitialized()
        {
            // The two checks are independent, so if both parameters are missing the user sees two
            // identical toasts.
            if (Device is null)
            {
                toastService.ShowError("There was an error downloading the settings, please try again.");
            }

            if (Settings is null)
            {
                toastService.ShowError("There was an error downloading the settings, please try again.");
            }
        }

        private async Task UploadAsync()
        {
            try
            {
                if (Settings is null)
                {
                    throw new Exception("Ther was an error uploading the device settings, please check the settings have been entered correctly.");
                }

                if (Device is null)
                {
                    throw new Exception("Ther was an error uploading the device settings, please check the settings have been entered correctly.");
                }

                // A true result means the service reported success. Any false result gets the
                // generic retry message.
                var response = await deviceService.UploadSettingsAsync(Device, Settings);

                if (response)
                {
                    toastService.ShowSuccess("The device settings have been sucessfully updated.");
                }
                else
                {
                    toastService.ShowError("There was an error whilst trying to set the device settings, please try again.");
                }
            }
            catch (Exception ex)
            {
                // The exception text is shown to the user as it is, including the messages thrown
                // above for missing parameters.
                toastService.ShowError($"An error has occurred: {ex.Message}");
            }
        }

        private void Cancel()
        {
            // Closes the modal as cancelled, so nothing is uploaded.
            BlazoredModal.CancelAsync();
        }
    }
}
