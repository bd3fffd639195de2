/*
 * Ushort off/on switch for alarm inversion, with display labels.
 */
using System.ComponentModel.DataAnnotations;

namespace AirXsComms.Enums;

public enum AlarmInvert : ushort
{
    [Display(Name = "Off")]
    Off = 0,

    [Display(Name = "On")]
    On = 1,
}
