/*
 * Keeps records of telemetry files per device serial number in the generic repository. Create
 * builds a record from a file name and its readings. SaveAsync stores a record unless one with the
 * same serial number and file name already exists, and returns false in that case. The other
 * methods count and query the stored records, and all of them log errors and rethrow them.
 */
using System;
using System.Collections.Generic;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Models;
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading.Tasks;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Infrastructure.Services
{
    public class TelemetryFileService : ITelemetryFileService
    {
        #region Private

        private readonly IGenericRepository _genericRepository;
        private readonly ILogger<TelemetryFileService> _logger;

        #endregion

        public TelemetryFileService(IGenericRepository genericRepository, ILogger<TelemetryFileService> logger)
        {
            _genericRepository = genericRepository;
            _logger = logger;
        }

        public async Task<bool> CheckExistsAsync(string filename, string serialNumber)
        {
            try
            {
                // The serial number and file name together identify a file here; SaveAsync relies
                // on this to skip duplicates.
                var result = await _genericRepository.CountAsync<TelemetryFile>(x => x.SerNo == serialNumber && x.Filename == filename);
                return result > 0;
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, nameof(CheckExistsAsync)); throw;
            }
        }

        public async Task<long> CountAllAsync()
        {
            try
            {
                return await _genericRepository.CountAllAsync<TelemetryFile>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(CountAllAsync)); throw;
            }
        }

        public TelemetryFile Create(string filename, System.Collections.Generic.IReadOnlyList<Jalmebex.Particulates.Models.Telemetry> telemetries, List<ISensorAlarm> sensorAlarms)
        {
            try
            {
                // A null list or a null or empty file name throws. An empty list gets past this
                // check and fails when index 0 is read.
                if (telemetries == null || String.IsNullOrEmpty(filename))
                    throw new NullReferenceException();

                // The first reading's serial number is passed for both of the first two arguments.
                // The start and end times come from the first and last readings, so the list is
                // taken to be in time order: readings at t0, t1 and t2 give a span from t0 to t2.
                return new TelemetryFile(telemetries[0].SerNo, telemetries[0].SerNo, telemetries[0].Timestamp, telemetries[telemetries.Count - 1].Timestamp, filename, sensorAlarms);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                throw;
            }
        }

        public async Task<IEnumerable<BreatheXs.Core.Interfaces.ITelemetryFile>> GetAllAsync()
        {
            try
            {
                return await _genericRepository.GetAllAsync<TelemetryFile>();
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, nameof(GetAllAsync));
                throw;
            }
        }

        public async Task<IEnumerable<BreatheXs.Core.Interfaces.ITelemetryFile>> GetAsync(string serialNumber)
        {
            try
            {
                // A null or empty serial number throws before any query runs, with the parameter
                // name as the message.
                if (String.IsNullOrEmpty(serialNumber))
                    throw new NullReferenceException(nameof(serialNumber));

                return await _genericRepository.GetMultipleItemsAsync<TelemetryFile>(x => x.SerNo == serialNumber);
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, nameof(GetAsync));
                throw;
            }
        }

        public async Task<bool> SaveAsync(ITelemetryFile telemetryFile)
        {
            try
            {
                if (telemetryFile == null)
                    throw new ArgumentNullException(nameof(telemetryFile));

                // A duplicate returns false without writing. The check and the save are separate
                // repository calls.
                if (await CheckExistsAsync(telemetryFile.Filename, telemetryFile.SerNo))
                    return false;

                // The cast requires the concrete TelemetryFile type; any other implementation
                // throws InvalidCastException, which is logged and rethrown.
                return await _genericRepository.SaveAsync((TelemetryFile)telemetryFile);
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, nameof(SaveAsync));
                throw;
            }
        }
    }
}
