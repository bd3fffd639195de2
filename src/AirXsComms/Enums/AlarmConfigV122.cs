/*
 * RCS period codes where one minute takes 0, so each shared period sits one code above
 * AlarmConfig's, e.g. 15min is 1, not 0.
 */
using System.ComponentModel.DataAnnotations;

namespace AirXsComms.Enums;

public enum AlarmConfigV122 : ushort
{
    [Display(Name = "RCS (1min)")]
    RcsLive = 0,

    [Display(Name = "RCS (15min)")]
    RcsFifteenMinutes = 1,

    [Display(Name = "RCS (1hr)")]
    RcsOneHour = 2,

    [Display(Name = "RCS (4hr)")]
    RcsFourHour = 3,

    [Display(Name = "RCS (8hr)")]
    RcsEightHour = 4,
}
