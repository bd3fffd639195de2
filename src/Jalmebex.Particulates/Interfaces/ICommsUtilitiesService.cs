/*
 * Supplies the choices for serial settings: port names, Modbus baud rates and parities.
 */
using System.IO.Ports;

namespace Jalmebex.Particulates.Interfaces;

public interface ICommsUtilitiesService
{
    List<string> GetComPorts();
    List<int> GetModbusBaudRates();
    List<Parity> GetParities();
}
