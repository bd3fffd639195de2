/*
 * Decodes telemetry against a sensor list: CSV lines give a list of records, Modbus words give
 * one.
 */
using System.Collections.Generic;

using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace AirXsComms.Interfaces;

public interface IAirXsTelemetryService
{
    List<Telemetry> CreateFromCsv(string serialNumber, string[] data, IReadOnlyList<ISensor> sensors);

    Telemetry CreateFromModbus(ushort[] data, IReadOnlyList<ISensor> sensors);
}
