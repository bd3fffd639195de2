/*
 * Progress and outcome states used by IImportStatus. Values are explicit, 0 to 5, so reordering
 * the members does not change their numbers.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalmebex.Particulates.Enums;

public enum Status : int
{
    [Display(Name = "In Progress")]
    InProgress = 0,
    [Display(Name = "Ok")]
    Ok = 1,
    [Display(Name = "No More Data")]
    NoMoreData = 2,
    [Display(Name = "Error")]
    Error = 3,
    [Display(Name = "Duplicate")]
    Duplicate = 4,
    [Display(Name = "Success")]
    Success = 5
}
