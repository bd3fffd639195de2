/*
 * Alarm storage contract. The GetAsync overloads narrow results by Guid, serial number, sensor and
 * date range, and GetMostRecentAsync takes a number of days.
 */
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;
using BreatheXs.Core.Interfaces;

namespace BreatheXs.Core.Services;

public interface IAlarmService
{
    Task<long> CountAllAsync();
    Task<IReadOnlyList<Alarm>> GetAllAsync();
    Task<IReadOnlyList<Alarm>> GetAsync(string serialNumber);
    Task<Alarm> GetAsync(Guid id);
    Task<IReadOnlyList<Alarm>> GetAsync(string serialNumber, DateTime startDate, DateTime endDate);
    Task<IReadOnlyList<Alarm>> GetAsync(string serialNumber, string sensor, DateTime startDate, DateTime endDate);
    Task<IReadOnlyList<Alarm>> GetMostRecentAsync(int days);
    Task<bool> SaveAsync(Alarm alarm);
    Task<bool> SaveAsync(IReadOnlyList<Alarm> alarms);
    Task<bool> UpdateAsync(Alarm alarm);
    /// <summary>
    /// Unlike the other updates, this returns a count rather than a success flag.
    /// </summary>
    Task<long> UpdateAlarmsDeviceNameAsync(IDevice device);
}
