/*
 * Names device capabilities. It has no Display attributes, so GetDisplayName throws on it.
 */
namespace Jalmebex.Particulates.Enums;

public enum DeviceFeatures : int
{
    LiveReading,
    DownloadSettings,
    DownloadReadings,
    ImportFile,
    Firmware,
    BumpTest
}
