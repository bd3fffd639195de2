/*
 * Holds a three-part firmware version. As a record, two instances with equal parts compare equal.
 */
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

/// <summary>
///     Firmware version
/// </summary>
public record FirmwareVersion : IFirmwareVersion
{
    /// <summary>
    ///     Constructor
    /// </summary>
    public FirmwareVersion()
    {
        // With no arguments the version is 1.0.0.
        MajorVersion = 1;
        MinorVersion = 0;
        PatchVersion = 0;
    }

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="majorVersion">Version Major</param>
    /// <param name="minorVersion">Version Minor</param>
    /// <param name="patchVersion">Version Patch</param>
    public FirmwareVersion(int majorVersion, int minorVersion, int patchVersion)
    {
        MajorVersion = majorVersion;
        MinorVersion = minorVersion;
        PatchVersion = patchVersion;
    }

    /// <summary>
    ///     Version Major
    /// </summary>
    public int MajorVersion { get; }

    /// <summary>
    ///     Version Minor
    /// </summary>
    public int MinorVersion { get; }

    /// <summary>
    ///     Version Patch
    /// </summary>
    public int PatchVersion { get; }

    /// <summary>
    ///     ToString method
    /// </summary>
    /// <returns>formatted string</returns>
    public override string ToString()
    {
        return $"{MajorVersion}.{MinorVersion}.{PatchVersion}";
    }

    /// <summary>
    ///     Convert to number
    /// </summary>
    /// <returns></returns>
    public int ToNumber()
    {
        // Builds the number by dropping the dots from the dotted string without padding the parts,
        // so 1.2.3 gives 123 and 1.12.0 gives 1120. A negative minor or patch part leaves a minus
        // sign inside the digits, and Convert.ToInt32 then throws FormatException.
        return Convert.ToInt32(ToString().Replace(".", string.Empty));
    }
}
