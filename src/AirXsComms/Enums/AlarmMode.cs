/*
 * Ushort codes for how an alarm behaves, from DC power and disabled to auto-reset or latching.
 */
using System.ComponentModel.DataAnnotations;

namespace AirXsComms.Enums;

public enum AlarmMode : ushort
{
    [Display(Name = "DC Power")]
    DcPower = 0,

    [Display(Name = "Disabled")]
    Disabled = 1,

    [Display(Name = "Auto Reset")]
    AutoReset = 2,

    [Display(Name = "Latching")]
    Latching = 3,
}
