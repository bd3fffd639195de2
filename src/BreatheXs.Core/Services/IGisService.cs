/*
 * Builds the map marker tooltip string from a device and one telemetry reading.
 */
using BreatheXs.Core.Interfaces;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Core.Services;

public interface IGisService
{
    string GenerateMapMarkerTooltip(IDevice device, ITelemetry telemetry);
}
