/*
 * Units a device offers. The supported list and the default are fixed at creation; the selection
 * can change.
 */
using Jalmebex.Particulates.Enums;

namespace Jalmebex.Particulates.Interfaces;

public interface IDeviceUnits
{
    List<Units> SupportedUnits { get; init; }
    Units DefaultUnit { get; init; }
    Units SelectedUnit { get; set; }
}
