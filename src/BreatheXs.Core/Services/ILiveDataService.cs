/*
 * Contract for starting and stopping a live data run over caller-supplied devices and sensors.
 * Running state, alarms, devices, sensors and debug lines are exposed only as read-only views.
 */
using BreatheXs.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Core.Services
{
    public interface ILiveDataService
    {
        public Boolean IsRunning { get; }
        public IReadOnlyList<Alarm> Alarms { get; }
        //
        // --- Controlled Interface ---
        public IReadOnlyList<IDevice> Devices { get; }
        public IReadOnlyList<ISensor> Sensors { get; }
        /// <summary>
        /// Read-only here, unlike the settable DebugData list on ILiveData.
        /// </summary>
        public IReadOnlyList<String> DebugData { get; }
        //
        // --- Methods ---
        public Task<Boolean> StartAsync(List<IDevice> devices, List<ISensor> sensors, Boolean logData);
        public Task<Boolean> StopAsync();
    }
}
