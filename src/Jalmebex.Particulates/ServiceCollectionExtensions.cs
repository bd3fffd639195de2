/*
 * Registers the library's services with a dependency injection container in one call and returns
 * the same collection so that registrations can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Services;

namespace Jalmebex.Particulates;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddJalmebexParticulates(this IServiceCollection services)
    {
        services.AddTransient<ICommsUtilitiesService, CommsUtilitiesService>();
        services.AddTransient<IProcessSensorAlarmService, ProcessSensorAlarmService>();
        services.AddTransient<IProcessSensorAlarmService, ProcessSensorAlarmService>();
        services.AddTransient<IDateTimeService, DateTimeService>();
        // The Modbus and formula services are singletons, so one instance is shared by every
        // consumer; the others are transient, with a new instance per resolution.
        services.AddSingleton<IModbusService, ModbusService>();
        services.AddSingleton<IFormulaService, FormulaService>();
        return services;
    }
}
