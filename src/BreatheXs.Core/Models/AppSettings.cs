/*
 * Settings holder whose string and dictionary start empty instead of null, while LoggingInterval
 * starts at zero.
 */
using BreatheXs.Core.Interfaces;

namespace BreatheXs.Core.Models;

public class AppSettings : IAppSettings
{
    public int LoggingInterval { get; set; }
    public string ConnectionString { get; set; } = string.Empty;
    public Dictionary<string, int> LoggingIntervals { get; set; } = new();
}
