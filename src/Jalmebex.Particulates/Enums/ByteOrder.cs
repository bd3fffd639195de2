/*
 * The four byte arrangements IFormulaService chooses between when packing or unpacking register
 * values, stored as ushort and numbered 0 to 3.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalmebex.Particulates.Enums;

public enum ByteOrder : ushort
{
    [Display(Name = "Big Endian")]
    BigEndian,
    [Display(Name = "Big Endian - Bytes Swapped")]
    BigEndianBytesSwapped,
    [Display(Name = "Little Endian")]
    LittleEndian,
    [Display(Name = "Little Endian - Bytes Swapped")]
    LittleEndianBytesSwapped,
}
