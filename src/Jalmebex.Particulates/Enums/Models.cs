/*
 * Supported instrument models with display names and fixed values 0, 1 and 2, and Unknown (3)
 * for a device whose model is not yet known.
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
    AirXS = 2,
    [Display(Name = "Unknown")]
    Unknown = 3
}
