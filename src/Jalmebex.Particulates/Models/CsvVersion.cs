using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

/// <summary>
///     CSV version class
/// </summary>
public class CsvVersion : ICsvVersion
{
    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="majorVersion">Version Major</param>
    /// <param name="minorVersion">Version Minor</param>
    /// <param name="patchVersion">Version Patch</param>
    /// <param name="minimumRows">Minimum rows</param>
    /// <param name="telemetryRow">Telemetry start row</param>
    /// <param name="alarmRow">Alarm start row</param>
    /// <param name="alarmEndRow">Alarm end row</param>
    /// <param name="settingsRow">Settings start row</param>
    /// <param name="settingsEndRow">Settings end row</param>
    public CsvVersion(int majorVersion, int minorVersion, int patchVersion, int minimumRows, int telemetryRow, int alarmRow, int alarmEndRow, int settingsRow, int settingsEndRow)
    {
        MajorVersion = majorVersion;
        MinorVersion = minorVersion;
        PatchVersion = patchVersion;
        MinimumRows = minimumRows;
        TelemetryRow = telemetryRow;
        AlarmRow = alarmRow;
        AlarmEndRow = alarmEndRow;
        SettingsRow = settingsRow;
        SettingsEndRow = settingsEndRow;
    }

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
