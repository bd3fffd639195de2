/*
 * Any model carrying a settable DateTime timestamp.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface ITimestamp
{
    DateTime Timestamp { get; set; }
}
