/*
 * Empty marker interface with no members, so any class can implement it.
 */
namespace BreatheXs.Core.Interfaces
{
    public interface ITelemetrySource
    {
    }
}
