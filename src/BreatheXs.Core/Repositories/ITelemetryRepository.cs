/*
 * Stores telemetry readings under a device serial number, one at a time or in batches, and returns
 * a device's readings between two dates.
 */
using Jalmebex.Particulates.Models;

namespace BreatheXs.Core.Repositories;

public interface ITelemetryRepository
{
    Task<bool> SaveReadingAsync(string serialNumber, Telemetry item);
    Task<bool> SaveMultipleReadingsAsync(string serialNumber, IReadOnlyList<Telemetry> items);

    Task<List<Telemetry>>
        GetReadingsForDeviceBetweenDatesAsync(string serialNumber, DateTime startDate, DateTime endDate);
}
