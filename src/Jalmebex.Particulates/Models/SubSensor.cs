/*
 * Holds one part of a composite sensor: a name, an address and a settable reading.
 */
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

public class SubSensor : ISubSensor
{
    public SubSensor(string name, object address, object reading)
    {
        Name = name;
        Address = address;
        Reading = reading;
    }

    public string Name { get; }
    public object Address { get; }
    public object Reading { get; set; }
}
