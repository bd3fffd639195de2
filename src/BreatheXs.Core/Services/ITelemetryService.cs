/*
 * Contract to store telemetry under a serial number, singly or in batches, and read it back for a
 * date range.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Core.Services
{
    public interface ITelemetryService
    {
        Task<Boolean> InsertAsync(String serialNumber, Telemetry telemetry);
        Task<Boolean> InsertAsync(String serialNumber, IReadOnlyList<Telemetry> telemetries);
        Task<List<Telemetry>> GetBetweenDatesAsync(String serialNumber, DateTime startDate, DateTime endDate);
    }
}
