/*
 * A two-way byte order choice, big or little endian, with display text.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalmebex.Particulates.Enums;

public enum Endian : int
{
    [Display(Name = "Big Endian")]
    Big,
    [Display(Name = "Little Endian")]
    Little,
};
