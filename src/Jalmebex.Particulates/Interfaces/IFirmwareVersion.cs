/*
 * Read-only major, minor and patch numbers that key version-specific layouts.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface IFirmwareVersion
{
    int MajorVersion { get; }
    int MinorVersion { get; }
    int PatchVersion { get; }
}
