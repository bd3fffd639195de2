/*
 * Contract for counting, saving and querying telemetry files, and for building a TelemetryFile
 * from telemetry readings and sensor alarms. Create is synchronous and returns the concrete model.
 */
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Core.Services
{
    public interface ITelemetryFileService
    {
        Task<Int64> CountAllAsync();
        /// <summary>
        /// Existence is keyed by filename together with serial number.
        /// </summary>
        Task<Boolean> CheckExistsAsync(String filename, String serialNumber);
        Task<Boolean> SaveAsync(Interfaces.ITelemetryFile file);
        Task<IEnumerable<ITelemetryFile>> GetAllAsync();
        Task<IEnumerable<ITelemetryFile>> GetAsync(String serialNumber);
        //
        // --- File Processing ---
        TelemetryFile Create(String fileTitle, IReadOnlyList<Telemetry> telemetries, List<ISensorAlarm> sensorAlarms);
    }
}
