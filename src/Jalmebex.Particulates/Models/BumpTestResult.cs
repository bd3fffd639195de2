/*
 * Records the outcome of one bump test for a device serial number. Each instance gets a new random
 * Id, while Timestamp and Result keep their default values until assigned.
 */
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

/// <summary>
///     Bump test result
/// </summary>
public class BumpTestResult : IBumpTestResult
{
    /// <summary>
    ///     Id
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    ///     Serial number
    /// </summary>
    public string SerNo { get; set; }

    /// <summary>
    ///     Timestamp
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    ///     Result
    /// </summary>
    public BumpResult Result { get; set; }

    /// <summary>
    ///     Default constructor
    /// </summary>
    public BumpTestResult()
    {
        Id = Guid.NewGuid();
        SerNo = string.Empty;
    }

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="serialNumber">serial number</param>
    public BumpTestResult(string serialNumber)
    {
        // The serial number is stored as given, with no check for null or empty.
        Id = Guid.NewGuid();
        SerNo = serialNumber;
    }
}
