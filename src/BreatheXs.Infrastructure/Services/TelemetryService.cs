/*
 * Passes telemetry for a device serial number to the telemetry repository: it stores one reading
 * or a batch, and it reads back the readings that fall between two dates. Each result is returned
 * unchanged, and each failure is logged under the method's name and then rethrown.
 */
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using Jalmebex.Particulates.Models;
using Microsoft.Extensions.Logging;
using BreatheXs.Core.Models;

namespace BreatheXs.Infrastructure.Services
{
    public class TelemetryService : ITelemetryService
    {
        #region Private

        private readonly ITelemetryRepository _telemetryRepository;
        private readonly ILogger<TelemetryService> _logger;

        #endregion

        public TelemetryService(ITelemetryRepository telemetryRepository, ILogger<TelemetryService> logger)
        {
            _telemetryRepository = telemetryRepository;
            _logger = logger;
        }

        public async Task<bool> InsertAsync(string serialNumber, Telemetry telemetry)
        {
            try
            {
                return await _telemetryRepository.SaveReadingAsync(serialNumber, telemetry);
                
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(InsertAsync));
                throw;
            }
        }

        /// <summary>
        /// Both overloads log under the same name, so a logged failure does not show whether a
        /// single or a batch insert failed.
        /// </summary>
        public async Task<bool> InsertAsync(string serialNumber, IReadOnlyList<Telemetry> telemetries)
        {
            try
            {
                return await _telemetryRepository.SaveMultipleReadingsAsync(serialNumber, telemetries);
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, nameof(InsertAsync));
                throw;
            }
        }

        public async Task<List<Telemetry>> GetBetweenDatesAsync(string serialNumber, DateTime startDate, DateTime endDate)
        {
            try
            {
                // Whether the start and end dates are themselves included is decided by the
                // repository query.
                return await _telemetryRepository.GetReadingsForDeviceBetweenDatesAsync(serialNumber, startDate, endDate);
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, nameof(GetBetweenDatesAsync));
                throw;
            }
        }
    }
}
