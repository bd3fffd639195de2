/*
 * Result of one bump test for a device serial at a timestamp, with its own identity.
 */
using Jalmebex.Particulates.Enums;

namespace Jalmebex.Particulates.Interfaces;

public interface IBumpTestResult : IId, ISerialNumber, ITimestamp
{
    BumpResult Result { get; set; }
}
