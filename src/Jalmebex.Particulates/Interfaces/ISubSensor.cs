/*
 * Contract for one part of a composite sensor, with its own address and a settable reading.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface ISubSensor
{
    string Name { get; }
    object Address { get; }
    /// <summary>
    /// Storage for reading of this subsensor
    /// </summary>
    object Reading { get; set; }
}
