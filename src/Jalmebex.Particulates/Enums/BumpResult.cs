/*
 * Outcome of a bump test, with display text for each value. Values count from 0 in declaration
 * order, except InvalidSessionToken, which is fixed at 255.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalmebex.Particulates.Enums;

public enum BumpResult : int
{
    [Display(Name = "Not Running")]
    NotRunning,
    [Display(Name = "In Progress")]
    InProgress,
    [Display(Name = "Pass")]
    Pass,
    [Display(Name = "Failed")]
    Failed,
    [Display(Name = "Aborted By Device")]
    AbortedByDevice,
    [Display(Name = "Aborted By User")]
    AbortedByUser,
    [Display(Name = "Invalid Session Token")]
    InvalidSessionToken = 255
}
