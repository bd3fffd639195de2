/*
 * Supplies the current UTC time behind an interface so the clock can be swapped out.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface IDateTimeService
{
    public DateTime GetUtcTime();
}
