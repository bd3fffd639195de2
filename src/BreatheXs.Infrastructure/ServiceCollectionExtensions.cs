/*
 * Registers the BreatheXs infrastructure services and repositories with the dependency-injection
 * container, each as a singleton, so every consumer shares one instance for the application's
 * lifetime. The caller runs it once at startup and can chain further registrations on the returned
 * collection.
 */
using AirXsComms;
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using BreatheXs.Infrastructure.Interfaces;
using BreatheXs.Infrastructure.Repositories;
using BreatheXs.Infrastructure.Services;
using Easy.MessageHub;
using Microsoft.Extensions.DependencyInjection;

namespace BreatheXs.Infrastructure;

/// <summary>
/// Extension methods for dependency injection registration.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Adds all BreatheXs infrastructure services to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection for method chaining.</returns>
    public static IServiceCollection AddBreatheXsInfrastructure(this IServiceCollection services)
    {
        // Singletons are built when first resolved, so these registrations need not be listed in
        // the order of their constructor dependencies.
        services.AddAirXsComms();

        // Services
        services.AddSingleton<IAppSettingsService, AppSettingsService>();
        services.AddSingleton<ICsvExportService, CsvExportService>();
        services.AddSingleton<IDeviceService, DeviceService>();
        services.AddSingleton<ITelemetryService, TelemetryService>();

        // Repositories
        services.AddSingleton<IGenericRepository, MongoDbRepository>();
        // Each AddSingleton call creates its own instance, so IGenericRepository and
        // ITelemetryRepository resolve to two separate MongoDbRepository objects.
        services.AddSingleton<ITelemetryRepository, MongoDbRepository>();

        // Services
        services.AddSingleton<IEmailService, EmailService>();
        services.AddSingleton<ISmtpService, SmtpService>();
        services.AddSingleton<IAlarmService, AlarmService>();
        services.AddSingleton<IGisService, GisService>();
        services.AddSingleton<ILiveDataService, LiveDataService>();
        // One hub is shared by every service, so a Publish from AppNotificationService reaches
        // subscribers held by any other singleton.
        services.AddSingleton<IMessageHub, MessageHub>();
        services.AddSingleton<IAppNotificationService, AppNotificationService>();
        services.AddSingleton<ITelemetryFileService, TelemetryFileService>();
        services.AddSingleton<IChartService, ChartService>();
        services.AddSingleton<IDatabaseInstallerService, DatabaseInstallerService>();

        return services;
    }
}
