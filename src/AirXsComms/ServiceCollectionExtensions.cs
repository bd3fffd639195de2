/*
 * Registers the Air-Xs implementations as singletons in the container and returns the same
 * collection, so the call can be chained with other registrations.
 */
using AirXsComms.Interfaces;
using AirXsComms.Services;
using Microsoft.Extensions.DependencyInjection;
using Jalmebex.Particulates.Interfaces;

namespace AirXsComms;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddAirXsComms(this IServiceCollection services)
    {
        services.AddSingleton<ICsvService, AirXsCsvService>();
        services.AddSingleton<IAirXsModbusService, AirXsModbusService>();
        services.AddSingleton<IAirXsSensorService, AirXsSensorService>();
        services.AddSingleton<IAirXsSerialNumberService, AirXsSerialNumberService>();
        services.AddSingleton<IAirXsSettingsService, AirXsSettingsService>();
        services.AddSingleton<IAirXsTelemetryService, AirXsTelemetryService>();
        services.AddSingleton<IFirmwareVersionService, AirXsFirmwareVersionService>();
        services.AddSingleton<IAirXsSensorAlarmService, AirXsSensorAlarmService>();
        services.AddSingleton<IAirXsNewSettingsService, AirXsNewSettingsService>();
        // AirXsComms has its ten constructor arguments resolved from the container when first
        // requested. Registration order doesn't matter, but each service it needs must be present,
        // and as a singleton it keeps those instances for the container's lifetime.
        services.AddSingleton<IAirXsComms, AirXsComms>();
        return services;
    }
}
