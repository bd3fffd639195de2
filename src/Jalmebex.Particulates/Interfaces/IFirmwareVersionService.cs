/*
 * Lists the supported firmware versions and builds an IFirmwareVersion from a version string or
 * from three numbers.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface IFirmwareVersionService
{
    List<IFirmwareVersion> GetSupportedVersions();
    IFirmwareVersion Convert(string firmwareVersion);
    IFirmwareVersion Convert(int majorVersion, int minorVersion, int patchVersion);
}
