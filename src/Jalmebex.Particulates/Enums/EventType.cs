/*
 * Kinds of logged device event, numbered from 0 in declaration order. BumpTest and
 * AverageWindowFilled show display text that differs from their member names. The labels users see
 * therefore do not match those two names.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalmebex.Particulates.Enums;

public enum EventType : int
{
    [Display(Name = "STEL Alarm")]
    StelAlarm,
    [Display(Name = "TWA Alarm")]
    TwaAlarm,
    [Display(Name = "Audit")]
    Audit,
    [Display(Name = "Device Self Test")]
    DeviceSelfTest,
    [Display(Name = "User Self Test")]
    UserSelfTest,
    [Display(Name = "Compliance Audit Check")]
    BumpTest,
    [Display(Name = "Alarm Acknowledged")]
    AlarmAcknowledged,
    [Display(Name = "Sampling Period Complete")]
    AverageWindowFilled,
    [Display(Name = "Alarm Cleared")]
    AlarmCleared
}
