/*
 * Holds the connection settings for one device: protocol, serial fields, network fields and the
 * Modbus slave id. ModbusService passes the slave id through Convert.ToByte, so it must be 0 to
 * 255 or connecting fails. The convenience constructors fill every field, giving the fields that
 * don't belong to the chosen protocol fixed defaults.
 */
using System.IO.Ports;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

/// <summary>
///     Comms class
/// </summary>
public class Comms : IComms
{
    /// <summary>
    ///     Protocol
    /// </summary>
    public CommsProtocol Protocol { get; set; }

    /// <summary>
    ///     Com port
    /// </summary>
    public string ComPort { get; set; }

    /// <summary>
    ///     Baud rate
    /// </summary>
    public int BaudRate { get; set; }

    /// <summary>
    ///     Parity info
    /// </summary>
    public Parity Parity { get; set; }

    /// <summary>
    ///     IP address
    /// </summary>
    public string IP { get; set; }

    /// <summary>
    ///     Port number
    /// </summary>
    public int Port { get; set; }

    /// <summary>
    ///     Slave Id
    /// </summary>
    public int SlaveId { get; set; }

    /// <summary>
    ///     Construction
    /// </summary>
    public Comms()
    {
        // The default protocol is Offline, which ModbusService refuses to connect to. It comes
        // with 9600 baud, no parity, slave 1, a fixed default IP address and port 80.
        Protocol = CommsProtocol.Offline;
        ComPort = string.Empty;
        Parity = Parity.None;
        BaudRate = 9600;
        IP = "192.168.0.1";
        Port = 80;
        SlaveId = 1;
    }

    /// <summary>
    ///     Construction
    /// </summary>
    /// <param name="ip">IP address</param>
    /// <param name="port">port number</param>
    /// <param name="slaveId">slave id</param>
    public Comms(string ip, int port, int slaveId = 1)
    {
        // Ethernet settings; the serial fields take the same defaults as the parameterless
        // constructor.
        Protocol = CommsProtocol.Ethernet;
        IP = ip;
        Port = port;
        ComPort = string.Empty;
        Parity = Parity.None;
        BaudRate = 9600;
        SlaveId = slaveId;
    }

    /// <summary>
    ///     Construction
    /// </summary>
    /// <param name="comPort">COM port</param>
    /// <param name="baudRate">baud rate</param>
    /// <param name="parity">parity</param>
    /// <param name="slaveId">slave id</param>
    public Comms(string comPort, int baudRate, Parity parity = Parity.None, int slaveId = 1)
    {
        // Serial settings; the network fields take the same defaults as the parameterless
        // constructor.
        Protocol = CommsProtocol.Serial;
        ComPort = comPort;
        Parity = parity;
        BaudRate = baudRate;
        IP = "192.168.0.1";
        Port = 80;
        SlaveId = slaveId;
    }

    /// <summary>
    ///     Construction
    /// </summary>
    /// <param name="protocol">protocol</param>
    /// <param name="comPort">COM port</param>
    /// <param name="baudRate">baud rate</param>
    /// <param name="parity">parity</param>
    /// <param name="ip">IP address</param>
    /// <param name="port">port number</param>
    /// <param name="slaveId">slave id</param>
    public Comms(CommsProtocol protocol, string comPort, int baudRate, Parity parity, string ip, int port, int slaveId)
    {
        // Sets every field exactly as given; the protocol is not checked against which fields were
        // filled.
        Protocol = protocol;
        ComPort = comPort;
        BaudRate = baudRate;
        Parity = parity;
        IP = ip;
        SlaveId = slaveId;
        Port = port;
    }
}
