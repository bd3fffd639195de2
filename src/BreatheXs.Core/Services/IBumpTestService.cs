/*
 * Stores bump test results and returns them for a serial number, either all of them or only those
 * within a date range.
 */
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Core.Services;

public interface IBumpTestService
{
    Task<bool> InsertAsync(IBumpTestResult bumpTestResult);
    Task<List<IBumpTestResult>> GetAsync(string serialNumber, DateTime startDate, DateTime endDate);
    Task<List<IBumpTestResult>> GetAsync(string serialNumber);
}
