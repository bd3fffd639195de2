/*
 * Settings contract holding a connection string, one logging interval and a keyed set of
 * intervals.
 */
namespace BreatheXs.Core.Interfaces;

public interface IAppSettings
{
    string ConnectionString { get; set; }
    int LoggingInterval { get; set; }
    Dictionary<string, int> LoggingIntervals { get; set; }
}
