/*
 * Builds one service provider from the program's own registrations for the whole test collection.
 * It starts the MongoDB stub and writes its address into the app settings kept under a fresh
 * temporary folder. The static constructor runs once, before any member is used, including the
 * static Register that ScreenTests calls. So the data folder, BSON serializers and class maps are
 * all in place before any service is built. Test classes join through the Services collection,
 * which shares this fixture and runs them one after another.
 */
using AirXsComms;
using BreatheXs.Core.Models;
using BreatheXs.Core.Services;
using BreatheXs.Infrastructure;
using Jalmebex.Particulates;
using Jalmebex.Particulates.Models;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;

namespace BreatheXs.Tests.Helpers;

/// <summary>
/// The program's services as Program.cs joins them, over stubs/MongoServer, with the app's data folder
/// (settings.json, Data/) under a temporary folder. One per test run.
/// </summary>
public sealed class ServicesFixture : IDisposable
{
    public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "breathexs-tests-" + Guid.NewGuid().ToString("N"));

    public StubProcess MongoServer { get; }

    public ServiceProvider Services { get; }

    static ServicesFixture()
    {
        // MultiPlatform takes its folders from LocalApplicationData once, on first use.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        Directory.CreateDirectory(DataHome);

        // The driver refuses a second serializer or class map for the same type; the static
        // constructor's single run keeps each registration to once per process.
        BsonSerializer.RegisterSerializer(new GuidSerializer(MongoDB.Bson.GuidRepresentation.CSharpLegacy));
        // Widens the types the object serializer will deserialize from its defaults to include
        // those in the program's own namespaces.
        BsonSerializer.RegisterSerializer(new ObjectSerializer(type =>
            ObjectSerializer.DefaultAllowedTypes(type) ||
            type.FullName!.StartsWith("BreatheXs.Blazor") ||
            type.FullName!.StartsWith("BreatheXs.Core") ||
            type.FullName!.StartsWith("BreatheXs.Infrastructure") ||
            type.FullName!.StartsWith("Jalmebex.Particulates")));
        BsonClassMap.RegisterClassMap<AirXsDevice>();
        BsonClassMap.RegisterClassMap<Telemetry>();
        BsonClassMap.RegisterClassMap<Sensor>();
        BsonClassMap.RegisterClassMap<SmtpSettings>();
        BsonClassMap.RegisterClassMap<SensorAlarm>();
        BsonClassMap.RegisterClassMap<FirmwareVersion>();
    }

    public ServicesFixture()
    {
        // The Mongo stub takes just the port number as its argument.
        MongoServer = new StubProcess("MongoServer", port => port.ToString());
        Services = Register(new ServiceCollection()).BuildServiceProvider();

        var appSettingsService = Services.GetRequiredService<IAppSettingsService>();
        var appSettings = appSettingsService.Get();
        // Points the saved settings.json, under DataHome, at the stub before any test builds
        // services that read it.
        appSettings.ConnectionString = $"mongodb://127.0.0.1:{MongoServer.Port}";
        appSettingsService.Save(appSettings);
    }

    /// <summary>The registrations Program.cs makes for the program's own services.</summary>
    public static IServiceCollection Register(IServiceCollection services)
    {
        // Returns the same collection for chaining; both this fixture and ScreenTests build from
        // it.
        services.AddLogging();
        services.AddJalmebexParticulates();
        services.AddAirXsComms();
        services.AddBreatheXsInfrastructure();
        return services;
    }

    public void Dispose()
    {
        Services.Dispose();
        MongoServer.Dispose();
    }
}

[CollectionDefinition(Name)]
public sealed class ServicesCollection : ICollectionFixture<ServicesFixture>
{
    public const string Name = "Services";
}
