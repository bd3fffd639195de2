/*
 * Averaging windows from 15 minutes to 12 hours; each member's Display attribute gives its label,
 * for example "1 Hour".
 */
using System.ComponentModel.DataAnnotations;

namespace BreatheXs.Core.Enums;

public enum AveragePeriod
{
    [Display(Name = "15 Min")]
    FifteenMinutes,
    [Display(Name = "1 Hour")]
    OneHour,
    [Display(Name = "4 Hour")]
    FourHour,
    [Display(Name = "8 Hour")]
    EightHour,
    [Display(Name = "12 Hour")]
    TwelveHour,
}
