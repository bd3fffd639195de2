/*
 * Installs the database, with separate download and install steps on Windows and one asynchronous
 * step on macOS.
 */
namespace BreatheXs.Core.Services;

public interface IDatabaseInstallerService
{
    Task<bool> WindowsDownloadDatabaseAsync();
    bool WindowsInstallDatabase();
    Task<bool> MacInstallDatabaseAsync();
}
