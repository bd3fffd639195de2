/*
 * Any model carrying a settable sensor name.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface ISensorName
{
    public string SensorName { get; set; }
}
