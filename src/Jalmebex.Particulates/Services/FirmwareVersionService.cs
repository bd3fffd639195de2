/*
 * Turns firmware version text, or three integers, into an IFirmwareVersion and accepts it only if
 * it is in the list that a derived class returns from GetSupportedVersions. Both Convert overloads
 * build a FirmwareVersion and check it through IsFirmwareVersionSupported. An unlisted version
 * throws NotSupportedException. Every method logs any exception with its class and method name and
 * rethrows it unchanged.
 */
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace Jalmebex.Particulates.Services;

public abstract class FirmwareVersionService : IFirmwareVersionService
{
    /// <summary>
    /// This is the shortest accepted string: "1.2.3" has five characters, so anything shorter is
    /// rejected before splitting.
    /// </summary>
    private const int SemVerLengthString = 5;
    private const int FirmwareVersionExpectedLength = 3;
    private readonly ILogger<FirmwareVersionService> _logger;

    public abstract List<IFirmwareVersion> GetSupportedVersions();

    protected FirmwareVersionService(ILogger<FirmwareVersionService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Converts a string in the format of "major.minor.patch" to a FirmwareVersion object.
    /// </summary>
    /// <exception cref="NotSupportedException"></exception>
    public IFirmwareVersion Convert(string firmwareVersion)
    {
        try
        {
            // A null string throws ArgumentNullException and an empty string throws
            // ArgumentException; both are logged and rethrown.
            ArgumentException.ThrowIfNullOrEmpty(firmwareVersion);

            if (firmwareVersion.Length >= SemVerLengthString && firmwareVersion.Contains('.'))
            {
                var version = firmwareVersion.Split('.');

                if (version.Length < FirmwareVersionExpectedLength)
                {
                    throw new NotSupportedException($"Firmware version {firmwareVersion} is not supported");
                }

                // int.Parse throws FormatException for a non-numeric part such as "1.x.3", and the
                // catch below logs and rethrows it.
                var fwVersion = new FirmwareVersion(int.Parse(version[0]), int.Parse(version[1]), int.Parse(version[2]));

                return !IsFirmwareVersionSupported(fwVersion) ? throw new NotSupportedException($"Firmware version {fwVersion} is not supported") : fwVersion;
            }
            else
            {
                throw new NotSupportedException($"Firmware version {firmwareVersion} is not supported");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(FirmwareVersionService)}.{nameof(Convert)}");
            throw;
        }
    }

    /// <summary>
    /// Converts an int value to a FirmwareVersion object.
    /// </summary>
    /// <exception cref="NotSupportedException"></exception>
    public IFirmwareVersion Convert(int majorVersion, int minorVersion, int patchVersion)
    {
        try
        {
            var fwVersion = new FirmwareVersion(majorVersion, minorVersion, patchVersion);

            return !IsFirmwareVersionSupported(fwVersion) ? throw new NotSupportedException($"Firmware version {fwVersion} is not supported") : fwVersion;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(FirmwareVersionService)}.{nameof(Convert)}");
            throw;
        }
    }

    /// <summary>
    /// Checks if the firmware version is supported.
    /// </summary>
    private bool IsFirmwareVersionSupported(IFirmwareVersion firmwareVersion)
    {
        try
        {
            // GetSupportedVersions is called afresh on every check, and List.Contains matches by
            // the element's Equals.
            return GetSupportedVersions().Contains(firmwareVersion);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(FirmwareVersionService)}.{nameof(IsFirmwareVersionSupported)}");
            throw;
        }
    }
}
