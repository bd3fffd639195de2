/*
 * Row layout of one firmware version's CSV export: a minimum row count and the row positions of
 * each section.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface ICsvVersion : IFirmwareVersion
{
    int MinimumRows { get; set; }
    int TelemetryRow { get; set; }
    int AlarmRow { get; set; }
    int AlarmEndRow { get; set; }
    int SettingsRow { get; set; }
    int SettingsEndRow { get; set; }
}
