/*
 * Supplies the fixed list of firmware versions this library accepts, overriding the shared base
 * service and handing it the same logger.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;
using Jalmebex.Particulates.Services;


namespace AirXsComms.Services;

internal class AirXsFirmwareVersionService : FirmwareVersionService
{
    private readonly ILogger<AirXsFirmwareVersionService> _logger;
    public AirXsFirmwareVersionService(ILogger<AirXsFirmwareVersionService> logger) : base(logger)
    {
        _logger = logger;
    }
    public override List<IFirmwareVersion> GetSupportedVersions()
    {
        try
        {
            // A new list is built on every call, so a caller that changes it doesn't affect later
            // calls. 0.0.0 is the version AirXsComms falls back to when a CSV yields no firmware
            // string.
            return
            [
                new FirmwareVersion(0, 0, 0),
                new FirmwareVersion(1, 0, 0),
                new FirmwareVersion(1, 0, 1),
                new FirmwareVersion(1, 1, 0),
                new FirmwareVersion(1, 1, 1),
                new FirmwareVersion(1, 1, 2),
                new FirmwareVersion(1, 1, 3),
                new FirmwareVersion(1, 2, 0),
                new FirmwareVersion(1, 2, 1),
                new FirmwareVersion(1, 2, 2),
                new FirmwareVersion(1, 2, 3)
            ];
        }
        catch (Exception)
        {

            // The exception isn't passed to the logger, so the entry holds only this message, and
            // the bare throw keeps the original stack trace.
            _logger.LogError("Failed to get supported firmware versions");
            throw;
        }
    }
}
