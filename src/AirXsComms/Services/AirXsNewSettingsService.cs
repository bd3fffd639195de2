/*
 * Translates between AirXs settings model objects and raw Modbus register arrays, choosing the
 * settings layout class from the text form of the firmware version. Versions 1.0.0 through 1.2.1
 * use the AirXsSettingsV100 layout, and 1.2.2 and 1.2.3 use AirXsSettingsV122; each layout is
 * given the injected formula service for value conversion. Any other version yields null, and both
 * methods log and rethrow exceptions.
 */
using AirXsComms.Interfaces;
using AirXsComms.Models;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Interfaces;

namespace AirXsComms.Services
{
    /// <summary>
    /// AirXs new settings service implementation
    /// </summary>
    public class AirXsNewSettingsService : IAirXsNewSettingsService
    {
        private readonly IFormulaService _formulaService;
        private readonly ILogger<AirXsNewSettingsService> _logger;

        public AirXsNewSettingsService(IFormulaService formulaService, ILogger<AirXsNewSettingsService> logger)
        {
            _formulaService = formulaService ?? throw new ArgumentNullException(nameof(formulaService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public ushort[] ConvertToModbus(object model, IFirmwareVersion firmwareVersion)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(model);
                ArgumentNullException.ThrowIfNull(firmwareVersion);

                // The match compares exact strings, so it depends on IFirmwareVersion.ToString
                // producing dotted text such as "1.2.2". A model of the wrong type for the version
                // throws InvalidCastException, which is logged and rethrown.
                return firmwareVersion.ToString() switch
                {
                    "1.0.0" or "1.0.1" or "1.1.0" or "1.1.1" or "1.1.2" or "1.1.3" or "1.2.0" or "1.2.1"
                        => new AirXsSettingsV100().ConvertToModbus((AirXsSettingsV100)model, _formulaService),
                    "1.2.2" or "1.2.3"
                        => new AirXsSettingsV122().ConvertToModbus((AirXsSettingsV122)model, _formulaService),
                    _ => null,
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AirXsNewSettingsService.ConvertToModbus");
                throw;
            }
        }

        public object GetModbusSettings(IFirmwareVersion firmwareVersion, ushort[] data)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(data);
                ArgumentNullException.ThrowIfNull(firmwareVersion);

                // The returned object is a V100 or V122 settings model depending on the version,
                // so callers must cast it to match, and null means the version is unsupported.
                return firmwareVersion.ToString() switch
                {
                    "1.0.0" or "1.0.1" or "1.1.0" or "1.1.1" or "1.1.2" or "1.1.3" or "1.2.0" or "1.2.1"
                        => new AirXsSettingsV100().ConvertFromModbus(data, _formulaService),
                    "1.2.2" or "1.2.3"
                        => new AirXsSettingsV122().ConvertFromModbus(data, _formulaService),
                    _ => null,
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AirXsNewSettingsService.GetModbusSettings");
                throw;
            }
        }
    }
}
