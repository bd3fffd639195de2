/*
 * Starts the application. It sets up Serilog file logging, registers the Blazor Server, UI
 * component, device comms and infrastructure services, and configures MongoDB serialization before
 * building the host. The pipeline maps the Blazor hub and falls back to the _Host page. Inside
 * Electron the host starts in the background and a window is opened on it, and closing that window
 * flushes the log and quits; otherwise the host runs until shutdown. Any startup exception is
 * logged and gives exit code 1.
 */
using System.Runtime.InteropServices;
using AirXsComms;
using BreatheXs.Core.Models;
using BreatheXs.Infrastructure;
using Blazored.Modal;
using Blazored.Toast;
using BlazorTable;
using ElectronNET.API;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using Serilog;
using Serilog.Events;
using Jalmebex.Particulates;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Blazor;

public class Program
{
    private static async Task<int> Main(string[] args)
    {
        try
        {
            // The log folder has to exist before the file sink below writes into it.
            Directory.CreateDirectory(MultiPlatform.FolderPath);
            // Microsoft framework messages are kept only from Warning up, while the file takes
            // Information and above. Each file is capped at 1073741824 bytes (1 GiB), a new file
            // starts each day, and only the 3 newest are kept.
            Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
            .Enrich.FromLogContext()
            .WriteTo.Async(a => a.File(MultiPlatform.LogFilePath, restrictedToMinimumLevel: LogEventLevel.Information, outputTemplate: "{Timestamp:HH:mm:ss} {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes: 1073741824, rollingInterval: RollingInterval.Day, retainedFileCountLimit: 3))
            .CreateLogger();

            var builder = WebApplication.CreateBuilder(args);

            builder.WebHost.UseElectron(args); // Added by Electron

            builder.Services.AddElectron(); // Added by Electron

            // Add services to the container.
            builder.Services.AddRazorPages();
            builder.Services.AddServerSideBlazor();
            builder.Services.AddBlazoredToast();
            builder.Services.AddBlazoredModal();
            builder.Services.AddBlazorTable();
            builder.Services.AddTelerikBlazor();
            builder.Services.AddJalmebexParticulates();
            builder.Services.AddAirXsComms();
            builder.Services.AddBreatheXsInfrastructure();

            // Serializer registrations are global and must happen before the first document is
            // read or written; Guids use the legacy C# binary layout, so stored Ids read back
            // correctly only with this same setting.
            BsonSerializer.RegisterSerializer(new GuidSerializer(MongoDB.Bson.GuidRepresentation.CSharpLegacy));
            // For values typed as object, MongoDB deserializes only the driver's default allowed
            // types plus any type whose full name starts with one of these namespaces.
            var objectSerializer = new ObjectSerializer(type =>
                ObjectSerializer.DefaultAllowedTypes(type) ||
                type.FullName!.StartsWith("BreatheXs.Blazor") ||
                type.FullName!.StartsWith("BreatheXs.Core") ||
                type.FullName!.StartsWith("BreatheXs.Infrastructure") ||
                type.FullName!.StartsWith("Jalmebex.Particulates"));
            BsonSerializer.RegisterSerializer(objectSerializer);

            BsonClassMap.RegisterClassMap<AirXsDevice>();
            BsonClassMap.RegisterClassMap<Telemetry>();
            BsonClassMap.RegisterClassMap<Sensor>();
            BsonClassMap.RegisterClassMap<SmtpSettings>();
            BsonClassMap.RegisterClassMap<SensorAlarm>();
            BsonClassMap.RegisterClassMap<FirmwareVersion>();

            builder.Logging.AddSerilog();

            var app = builder.Build();

            // Configure the HTTP request pipeline.
            if (!app.Environment.IsDevelopment())
            {
                app.UseExceptionHandler("/Error");
                app.UseHsts();
            }

            app.UseHttpsRedirection();

            app.UseStaticFiles();

            app.UseRouting();

            app.MapBlazorHub();
            app.MapFallbackToPage("/_Host");

            Log.Logger.Information("App Type: Electron");
            Log.Logger.Information("App Version: 1.0.0");
            Log.Logger.Information("OS: {OperatingSystem}", RuntimeInformation.OSDescription);
            Log.Logger.Information("Architecture: {Arch}", RuntimeInformation.ProcessArchitecture);

            // Under Electron the host starts without blocking so the window can be created, and
            // WaitForShutdown then holds Main until the host stops.
            if (HybridSupport.IsElectronActive)
            {
                await app.StartAsync();

                var window = await Electron.WindowManager.CreateWindowAsync("http://localhost");
                window.SetTitle("Jalmebex BreatheXS");

                window.OnClosed += (() =>
                {
                    Log.CloseAndFlush();
                    Electron.App.Quit();
                });

                app.WaitForShutdown();
            }
            else
            {
                app.Run();
            }

            await Log.CloseAndFlushAsync();

            return 0;
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, "Program.cs");
            await Log.CloseAndFlushAsync();
            return 1;
        }
    }
}
