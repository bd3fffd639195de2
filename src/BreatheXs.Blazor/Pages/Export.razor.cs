/*
 * Page for exporting sensor telemetry to CSV. ExportDataToCsvAsync walks the devices picked in the
 * selector component and loads each device's telemetry between the chosen start and end dates. It
 * narrows the selected sensor names to the sensors that device has, then passes all three to the
 * CSV export service. A success or error toast is shown per device, and the loading indicator is
 * shown for the whole run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BreatheXs.Blazor.Shared;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Blazor.Pages
{
    [Route("/export")]
    [Layout(typeof(MainLayout))]
    public partial class Export : ComponentBase
    {
        [Inject] private ILogger<Export> logger { get; set; }
        [Inject] private IGenericRepository genericRepository { get; set; }
        [Inject] private IToastService toastService { get; set; }
        [Inject] private ITelemetryService telemetryService { get; set; }
        [Inject] private ICsvExportService exportCsvService { get; set; }
        [Inject] private IDeviceService deviceService { get; set; }

        private readonly Loading loading = new Loading();
        private SelectDevicesAndSensors selectDevicesAndSensors = new SelectDevicesAndSensors();
        private SelectDates selectDates = new SelectDates();

        private async Task ExportDataToCsvAsync()
        {
            try
            {
                // Only a null device list is stopped here; an empty list skips the loop, so the
                // loading indicator opens and closes with no toast.
                if (selectDevicesAndSensors.SelectedDevices == null)
                {
                    toastService.ShowInfo("Please select a device and sensor to be displayed.");
                    return;
                }

                loading.Show();

                foreach (var device in selectDevicesAndSensors.SelectedDevices)
                {
                    // Telemetry is fetched per device by serial number, so each device costs one
                    // query.
                    var dbTelemetry = await telemetryService.GetBetweenDatesAsync(device.SerNo, selectDates.StartDate, selectDates.EndDate);
                    var telemetry = new List<ITelemetry>(dbTelemetry);
                    // A false result from the export service gives an error toast for this device,
                    // and the loop goes on to the next device.
                    if (exportCsvService.Export(device, GetDeviceSensorsFromSelectedSensors(selectDevicesAndSensors.SelectedSensors, device), telemetry))
                    {
                        toastService.ShowSuccess($"Data successfully exported for {device.Name}.");
                    }
                    else
                    {
                        toastService.ShowError($"Data was not exported for {device.Name}, please try again.");
                    }
                }

                loading.Close();
            }
            catch (Exception e)
            {
                logger.LogError(e, nameof(ExportDataToCsvAsync));
                toastService.ShowError($"An error has occurred: {e.Message}");
                // The indicator is closed here too, so a failure part-way through does not leave
                // it showing.
                loading.Close();
            }
        }

        /// <summary>
        /// Selected names missing from this device are skipped. For example, selecting "PM2.5" and
        /// "Temp" for a device with only PM2.5 returns that one sensor.
        /// </summary>
        private List<ISensor> GetDeviceSensorsFromSelectedSensors(List<string> selectedSensors, IDevice device)
        {
            try
            {
                var deviceSensors = new List<ISensor>();

                foreach (var sensor in selectedSensors)
                {
                    var sensorIndex = device.Sensors.FindIndex(f => f.SensorName == sensor);
                    if (sensorIndex >= 0)
                    {
                        deviceSensors.Add(device.Sensors[sensorIndex]);
                    }
                }

                return deviceSensors;
            }
            catch (Exception e)
            {
                logger.LogError(e, nameof(GetDeviceSensorsFromSelectedSensors));
                toastService.ShowError($"An error has occurred: {e.Message}");
                loading.Close();

                // On failure the caller still exports, but with an empty sensor list.
                return new List<ISensor>();
            }
        }
    }
}
