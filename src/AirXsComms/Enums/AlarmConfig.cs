/*
 * Ushort codes, with display labels, for an alarm's RCS period.
 */
using System.ComponentModel.DataAnnotations;

namespace AirXsComms.Enums;

public enum AlarmConfig : ushort
{
    [Display(Name = "RCS (15min)")]
    RcsFifteenMinutes = 0,

    [Display(Name = "RCS (1hr)")]
    RcsOneHour = 1,

    [Display(Name = "RCS (4hr)")]
    RcsFourHour = 2,

    [Display(Name = "RCS (8hr)")]
    RcsEightHour = 3,

    /// <summary>
    /// Twelve hours (4) has no counterpart in AlarmConfigV122.
    /// </summary>
    [Display(Name = "RCS (12hr)")]
    RcsTwelveHour = 4,
}
