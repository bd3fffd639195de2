/*
 * Loads and saves the application settings; Save reports success as a flag.
 */
using BreatheXs.Core.Interfaces;

namespace BreatheXs.Core.Services;

public interface IAppSettingsService
{
    IAppSettings Get();
    bool Save(IAppSettings appSettings);
}
