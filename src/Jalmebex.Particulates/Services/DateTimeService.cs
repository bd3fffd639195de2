/*
 * Supplies the current UTC time, marked with DateTimeKind.Utc, through the IDateTimeService
 * interface.
 */
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Services;
public sealed class DateTimeService : IDateTimeService
{
    public DateTime GetUtcTime()
    {
        return DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc);
    }
}
