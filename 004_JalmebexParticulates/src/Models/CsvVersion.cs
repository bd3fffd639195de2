using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

/// <summary>
///     CSV version class
/// </summary>
public class CsvVersion : ICsvVersion
{
    /// <summary>
    ///     Version Major
    /// </summary>
    public int MajorVersion { get; }

    /// <summary>
    ///     Version Minor 
    /// </summary>
    public int MinorVersion { get; }

    /// <summary>
    ///     Version Patch
    /// </summary>
    public int PatchVersion { get; }

    /// <summary>
    ///     Telemetry start row
    /// </summary>
    public int TelemetryRow { get; set; }

    /// <summary>
    ///     Alarm start row
    /// </summary>
    public int AlarmRow { get; set; }

    /// <summary>
    ///     Alarm end row
    /// </summary>
    public int AlarmEndRow { get; set; }

    /// <summary>
    ///     Settings start row
    /// </summary>
    public int SettingsRow { get; set; }

    /// <summary>
    ///     Settings end row
    /// </summary>
    public int SettingsEndRow { get; set; }

    /// <summary>
    ///     Minimum rows
    /// </summary>
    public int MinimumRows { get; set; }
}
