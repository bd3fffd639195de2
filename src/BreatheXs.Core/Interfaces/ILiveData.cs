/*
 * Mutable state for one live data run: a running flag, the devices involved, integer ids for its
 * live data, alarm, fault and sensor state tasks, start error text and a debug buffer.
 */
using System;
using System.Collections.Generic;

namespace BreatheXs.Core.Interfaces
{
    public interface ILiveData
    {
        Boolean IsRunning { get; set; }
        List<IDevice> Devices { get; set; }
        //
        // --- Task IDs ---
        Int32 LiveDataTaskId { get; set; }
        Int32 AlarmTaskId { get; set; }
        Int32 FaultTaskId { get; set; }
        Int32 SensorStateTaskId { get; set; }
        //
        // --- Error fields ---
        String StartError { get; set; }
        //
        // --- Debug buffer + log flag ---
        List<String> DebugData { get; set; }
        Boolean LogData { get; set; }
    }
}
