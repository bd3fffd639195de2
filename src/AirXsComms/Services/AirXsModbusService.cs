/*
 * Reads and writes AirXs device registers over Modbus by passing each operation to the injected
 * IModbusService with fixed or firmware-specific register addresses. Byte order, firmware version
 * and serial number use fixed start registers and counts. Telemetry and settings first look up a
 * register layout whose major, minor and patch numbers match the device firmware. When no layout
 * matches, telemetry and settings reads return null and a save returns false without touching the
 * device. Each public method logs any exception under its own name and rethrows it.
 */
using AirXsComms.Interfaces;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace AirXsComms.Services
{
    /// <summary>
    /// AirXs Modbus service implementation
    /// </summary>
    /// <remarks>
    /// Handles all Modbus communication with AirXs devices including:
    /// - Live telemetry readings
    /// - Device settings configuration
    /// </remarks>
    internal class AirXsModbusService : IAirXsModbusService
    {
        private readonly IModbusService _modbusService;
        private readonly ILogger<AirXsModbusService> _logger;


        /// <summary>
        /// Byte order and serial number both start at address 0, but byte order is read from the
        /// holding registers and serial number from the input registers.
        /// </summary>
        private const int ByteOrderStartRegister = 0;
        private const int ByteOrderRegisterCount = 1;
        /// <summary>
        /// Firmware version is three input registers starting at address 1, so registers 1, 2 and 3
        /// are read.
        /// </summary>
        private const int FirmwareVersionStartRegister = 1;
        private const int FirmwareVersionRegisterCount = 3;
        private const int SerialNumberStartRegister = 0;
        private const int SerialNumberRegisterCount = 9;

        public AirXsModbusService(IModbusService modbusService, ILogger<AirXsModbusService> logger)
        {
            _modbusService = modbusService ?? throw new ArgumentNullException(nameof(modbusService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<ushort[]> GetFirmwareVersionAsync(IComms deviceComms)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(deviceComms);

                return await _modbusService.ReadInputRegistersAsync(deviceComms, FirmwareVersionStartRegister, FirmwareVersionRegisterCount);
            }
            catch (Exception ex)
            {
                // The catch also covers the ArgumentNullException thrown above, so a null argument
                // is logged before it propagates; throw; keeps the original stack trace.
                _logger.LogError(ex, "AirXsModbusService.GetFirmwareVersion");
                throw;
            }
        }

        public async Task<ByteOrder> GetByteOrderAsync(IComms deviceComms)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(deviceComms);

                ushort[] data = await _modbusService.ReadHoldingRegistersAsync(deviceComms, ByteOrderStartRegister, ByteOrderRegisterCount);

                // Only the first register is used, and its raw value is cast to ByteOrder without
                // checking that it is a defined member; an empty result would raise
                // IndexOutOfRangeException, which the catch logs and rethrows.
                return (ByteOrder)data[0];
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AirXsModbusService.GetByteOrder");
                throw;
            }
        }

        public async Task<ushort[]> GetSerialNumberAsync(IComms deviceComms)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(deviceComms);

                return await _modbusService.ReadInputRegistersAsync(deviceComms, SerialNumberStartRegister, SerialNumberRegisterCount);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AirXsModbusService.GetSerialNumber");
                throw;
            }
        }

        public async Task<ushort[]> GetLiveTelemetryAsync(IComms deviceComms, IFirmwareVersion firmwareVersion)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(deviceComms);
                ArgumentNullException.ThrowIfNull(firmwareVersion);

                // The layout supplies both the start register and the register count, so the read
                // length depends on the firmware version.
                var modbusVersion = GetModbusVersion(firmwareVersion);

                if (modbusVersion is null)
                {
                    // Null here signals an unsupported firmware version rather than an exception,
                    // so callers must check for it.
                    return null;
                }

                return await _modbusService.ReadInputRegistersAsync(deviceComms, modbusVersion.Telemetry, modbusVersion.TelemetryCount);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AirXsModbusService.GetLiveTelemetry");
                throw;
            }
        }

        public async Task<ushort[]> GetSettingsAsync(IComms deviceComms, IFirmwareVersion firmwareVersion)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(deviceComms);
                ArgumentNullException.ThrowIfNull(firmwareVersion);

                var modbusVersion = GetModbusVersion(firmwareVersion);

                if (modbusVersion is null)
                {
                    return null;
                }

                // Settings are read from the holding registers starting at the layout's
                // InputRegisterSettings address, which is the same address SaveSettingsAsync
                // writes to.
                return await _modbusService.ReadHoldingRegistersAsync(deviceComms, modbusVersion.InputRegisterSettings, modbusVersion.InputRegisterSettingsCount);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AirXsModbusService.GetSettings");
                throw;
            }
        }

        public async Task<bool> SaveSettingsAsync(IComms deviceComms, IFirmwareVersion firmwareVersion, ushort[] settings)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(deviceComms);
                ArgumentNullException.ThrowIfNull(firmwareVersion);
                ArgumentNullException.ThrowIfNull(settings);

                var modbusVersion = GetModbusVersion(firmwareVersion);

                // The && short-circuits, so with an unknown firmware version no write is attempted
                // and false is returned; otherwise the result is whatever the write reports.
                return
                modbusVersion != null &&
                await _modbusService.WriteMultipleRegistersAsync(deviceComms, settings, modbusVersion.InputRegisterSettings);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AirXsModbusService.SaveSettings");
                throw;
            }
        }

        /// <summary>
        /// Major, minor and patch must all be equal; FirstOrDefault returns the earliest match in
        /// table order, or null when there is none. The null check here guards direct calls that
        /// skip the callers' own checks.
        /// </summary>
        private static IModbusVersion GetModbusVersion(IFirmwareVersion firmwareVersion)
        {
            if (firmwareVersion is null)
            {
                throw new ArgumentNullException(nameof(firmwareVersion));
            }

            return PopulateModbusVersions()
                .FirstOrDefault(x => x.MajorVersion == firmwareVersion.MajorVersion
                                     && x.MinorVersion == firmwareVersion.MinorVersion
                                     && x.PatchVersion == firmwareVersion.PatchVersion);
        }

        /// <summary>
        /// A new list is built on every call, so each lookup allocates and a caller that changes
        /// the returned list does not affect later lookups.
        /// </summary>
        internal static List<IModbusVersion> PopulateModbusVersions()
        {
            ReadOnlySpan<IModbusVersion> versions =
            [
                new ModbusVersion(0, 30, 0, 19, 0, 5, 1, 0, 0),
                new ModbusVersion(0, 30, 0, 19, 0, 5, 1, 0, 1),
                new ModbusVersion(0, 30, 0, 19, 0, 5, 1, 1, 0),
                new ModbusVersion(0, 30, 0, 19, 0, 5, 1, 1, 1),
                new ModbusVersion(0, 30, 0, 19, 0, 5, 1, 1, 2),
                new ModbusVersion(0, 30, 0, 19, 0, 5, 1, 1, 3),
                new ModbusVersion(0, 30, 0, 19, 0, 5, 1, 2, 0),
                new ModbusVersion(0, 30, 0, 19, 0, 5, 1, 2, 1),
                new ModbusVersion(0, 30, 0, 19, 0, 4, 1, 2, 2),
                new ModbusVersion(0, 30, 0, 19, 0, 4, 1, 2, 3),
            ];

            // The spread copies the ten span entries into a List<IModbusVersion>.
            return [.. versions];
        }
    }
}
