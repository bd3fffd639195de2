using AirXsComms;
using Jalmebex.Particulates;
using Microsoft.Extensions.DependencyInjection;

namespace BreatheXs.Tests.Particulates;

/// <summary>The device services as Program.cs registers them, without the database.</summary>
internal static class DeviceServices
{
    public static ServiceProvider Build()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddJalmebexParticulates();
        services.AddAirXsComms();
        return services.BuildServiceProvider();
    }
}
