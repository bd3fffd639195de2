/*
 * Supported instrument models with display names and fixed values 0, 1 and 2.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalmebex.Particulates.Enums;

public enum Models : int
{
    [Display(Name = "Air XD")]
    AirXD = 0,
    [Display(Name = "XD One")]
    XDOne = 1,
    [Display(Name = "Air XS")]
    AirXS = 2
}
