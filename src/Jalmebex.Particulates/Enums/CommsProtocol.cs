/*
 * How a device is reached: offline, serial or Ethernet, with fixed values 0, 1 and 2.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalmebex.Particulates.Enums;

public enum CommsProtocol : int
{
    [Display(Name = "Offline")]
    Offline = 0,
    [Display(Name = "Serial")]
    Serial = 1,
    [Display(Name = "Ethernet")]
    Ethernet = 2
}
