/*
 * Declares a service that has no state and an empty constructor.
 */
namespace BreatheXs.Blazor.Services;

public class ChartBuilderService
{
    public ChartBuilderService()
    {
    }
}
