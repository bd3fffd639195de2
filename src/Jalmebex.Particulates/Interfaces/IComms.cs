/*
 * Connection details for one device. Protocol picks serial or Ethernet, ComPort, BaudRate and
 * Parity serve serial, IP and Port serve Ethernet, and SlaveId addresses the unit.
 */
using System.IO.Ports;
using Jalmebex.Particulates.Enums;

namespace Jalmebex.Particulates.Interfaces;

public interface IComms
{
    CommsProtocol Protocol { get; set; }
    string ComPort { get; set; }
    int BaudRate { get; set; }
    Parity Parity { get; set; }
    string IP { get; set; }
    int Port { get; set; }
    int SlaveId { get; set; }
}
