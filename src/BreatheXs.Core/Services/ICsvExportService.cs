/*
 * Exports a device's telemetry for the chosen sensors to CSV and reports success.
 */
using BreatheXs.Core.Interfaces;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Core.Services;

public interface ICsvExportService
{
    bool Export(IDevice device, List<ISensor> sensors, List<ITelemetry> telemetries);
}
