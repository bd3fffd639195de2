/*
 * Kinds of data that can be downloaded: telemetry, alarms or events.
 */
namespace BreatheXs.Core.Enums;

public enum DownloadOptions
{
    Telemetry,
    Alarms,
    Events
}
