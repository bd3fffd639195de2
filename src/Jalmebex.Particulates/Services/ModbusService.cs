/*
 * Carries out single Modbus register and coil requests for a device described by an IComms, over
 * either a serial line or TCP. Every public method follows the same sequence. Connect configures
 * the one shared client from the comms settings and opens it. The request then runs and is
 * followed by a 100 ms delay. Finally, Disconnect closes the link and Reset clears the address and
 * port fields. Connect turns setup or connection failures into a false result, so the caller gets
 * null or false, while an exception from the request itself is logged, the link is closed, and the
 * exception is rethrown. Sent and received frames reach the logger through two client events wired
 * in the constructor.
 */
using System.ComponentModel.DataAnnotations;
using System.IO.Ports;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using JalmebexModbus;

namespace Jalmebex.Particulates.Services;

/// <summary>
///     Modbus service
/// </summary>
public class ModbusService : IModbusService
{
    /// <summary>
    ///     Logger
    /// </summary>
    private readonly ILogger<ModbusService> _logger;

    /// <summary>
    ///     Modbus client
    /// </summary>
    private readonly ModbusClient _modbusClient;

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="logger">logger</param>
    public ModbusService(ILogger<ModbusService> logger)
    {
        _logger = logger;
        // One client instance serves every call. Each Connect overwrites its connection settings
        // and each Disconnect partly clears them, so it holds only one device's settings at a
        // time.
        _modbusClient = new ModbusClient();
        // Subscribing once here means every transmitted and received frame of every request is
        // logged for as long as the service lives.
        _modbusClient.ModbusDataSent += ModbusSent;
        _modbusClient.ModbusDataReceived += ModbusReceived;
    }

    /// <summary>
    ///     Read input registers
    /// </summary>
    /// <param name="comms">device communication</param>
    /// <param name="startRegister">start register</param>
    /// <param name="registerCount">no of registers</param>
    /// <returns>registers or null</returns>
    public async Task<ushort[]?> ReadInputRegistersAsync(IComms comms, int startRegister, int registerCount)
    {
        try
        {
            // A null comms throws here and, being inside the try, is logged and rethrown like any
            // other error.
            ArgumentNullException.ThrowIfNull(comms);

            // Only the success flag of Connect is used and its message is dropped. An offline
            // protocol, an unknown protocol or a failed connection all end in the null return
            // below without an exception.
            if (Connect(comms).Item1)
            {
                // Reads registerCount input registers starting at startRegister as 16-bit values.
                ushort[]? results = _modbusClient.ReadInputRegisters(startRegister, registerCount);
                // Waits 100 ms after the request before closing the link; every request method
                // here keeps this same pause.
                await Task.Delay(100);
                // Disconnect also runs Reset, so the next call starts from cleared address, port
                // and serial port settings.
                Disconnect();
                return results;
            }
            return null;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error getting the Modbus firmware version.");
            Disconnect();
            throw;
        }
    }

    /// <summary>
    ///     Read holding registers
    /// </summary>
    /// <param name="comms">device communication</param>
    /// <param name="startRegister">start register</param>
    /// <param name="registerCount">no of registers</param>
    /// <returns>registers or null</returns>
    public async Task<ushort[]?> ReadHoldingRegistersAsync(IComms comms, int startRegister, int registerCount)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);

            // Same sequence as the input register read, but for holding registers; a failed
            // connection gives null rather than an exception.
            if (Connect(comms).Item1)
            {
                ushort[]? results = _modbusClient.ReadHoldingRegisters(startRegister, registerCount);
                await Task.Delay(100);
                Disconnect();
                return results;
            }
            return null;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error getting the Modbus firmware version.");
            Disconnect();
            throw;
        }
    }

    /// <summary>
    ///     Write multiple registers
    /// </summary>
    /// <param name="comms">device communication</param>
    /// <param name="data">data</param>
    /// <param name="startRegister">start register</param>
    /// <returns>yes or no</returns>
    public async Task<bool> WriteMultipleRegistersAsync(IComms comms, ushort[] data, int startRegister)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);

            // Returns true once the write returns without throwing; false means only that no
            // connection was made.
            if (Connect(comms).Item1)
            {
                // Writes the whole data array starting at startRegister.
                _modbusClient.WriteMultipleRegisters(startRegister, data);
                await Task.Delay(100);
                Disconnect();
                return true;
            }
            return false;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error getting the Modbus firmware version.");
            Disconnect();
            throw;
        }
    }

    /// <summary>
    ///     Read coils
    /// </summary>
    /// <param name="comms">device communication</param>
    /// <param name="startRegister">start register</param>
    /// <param name="registerCount">no of registers</param>
    /// <returns>coils or null</returns>
    public async Task<bool[]?> ReadCoilsAsync(IComms comms, int startRegister, int registerCount)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);

            if (Connect(comms).Item1)
            {
                // Coil values come back as bools rather than 16-bit registers.
                bool[]? results = _modbusClient.ReadCoils(startRegister, registerCount);
                await Task.Delay(100);
                Disconnect();
                return results;
            }
            return null;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error getting the Modbus firmware version.");
            Disconnect();
            throw;
        }
    }

    /// <summary>
    ///     Write multiple coils
    /// </summary>
    /// <param name="comms">device communication</param>
    /// <param name="data">data</param>
    /// <param name="startRegister">start register</param>
    /// <returns>yes or no</returns>
    public async Task<bool> WriteMultipleCoilsAsync(IComms comms, bool[] data, int startRegister)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);

            if (Connect(comms).Item1)
            {
                // Writes the whole bool array starting at startRegister.
                _modbusClient.WriteMultipleCoils(startRegister, data);
                await Task.Delay(100);
                Disconnect();
                return true;
            }
            return false;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error getting the Modbus firmware version.");
            Disconnect();
            throw;
        }
    }

    /// <summary>
    ///     Write single register
    /// </summary>
    /// <param name="comms">device communication</param>
    /// <param name="data">data</param>
    /// <param name="startRegister">start register</param>
    /// <returns>yes or no</returns>
    public async Task<bool> WriteSingleRegisterAsync(IComms comms, ushort data, int startRegister)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);

            if (Connect(comms).Item1)
            {
                // Writes one 16-bit value to the register at startRegister.
                _modbusClient.WriteSingleRegister(startRegister, data);
                await Task.Delay(100);
                Disconnect();
                return true;
            }
            return false;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error getting the Modbus firmware version.");
            Disconnect();
            throw;
        }
    }

    /// <summary>
    ///     Write single coil
    /// </summary>
    /// <param name="comms">device communication</param>
    /// <param name="data">data</param>
    /// <param name="startRegister">start register</param>
    /// <returns>yes or no</returns>
    public async Task<bool> WriteSingleCoilAsync(IComms comms, bool data, int startRegister)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(comms);

            if (Connect(comms).Item1)
            {
                // Writes one coil at startRegister.
                _modbusClient.WriteSingleCoil(startRegister, data);
                await Task.Delay(100);
                Disconnect();
                return true;
            }
            return false;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error getting the Modbus firmware version.");
            Disconnect();
            throw;
        }
    }

    /// <summary>
    ///     Create device comms connection
    /// </summary>
    /// <param name="comms">device communication</param>
    private Tuple<bool, string> Connect(IComms comms)
    {
        try
        {
            // Offline and unknown protocol values return false before the client is touched, so
            // nothing is opened and nothing needs closing.
            switch (comms.Protocol)
            {
                case CommsProtocol.Serial:
                    CreateSerialConnection(comms);
                    break;
                case CommsProtocol.Ethernet:
                    CreateEthernetConnection(comms);
                    break;
                case CommsProtocol.Offline:
                    return new Tuple<bool, string>(false, "Cannot connect to an offline device.");
                default:
                    return new Tuple<bool, string>(false, "Unknown comms protocol");
            }

            // Opens the link with the settings the chosen Create method has just written.
            _modbusClient.Connect();
            return new Tuple<bool, string>(true, "Successful connection to the Modbus device.");
        }
        catch (Exception e)
        {
            // Any failure, including an OverflowException from a slave id outside 0 to 255, is
            // logged and returned as false with the exception message rather than thrown.
            _logger.LogError(e, "Error connecting to the Modbus device");
            return new Tuple<bool, string>(false, e.Message);
        }
    }

    /// <summary>
    ///     Disconnect device comms
    /// </summary>
    private bool Disconnect()
    {
        try
        {
            // Closes the link before Reset clears the address fields; this method returns true or
            // throws, never false.
            _modbusClient.Disconnect();
            Reset();
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error disconnecting from the Modbus device.");
            throw;
        }
    }

    /// <summary>
    ///     Create Serial device comms connection
    /// </summary>
    /// <param name="deviceComms">device comms</param>
    private bool CreateSerialConnection(IComms deviceComms)
    {
        try
        {
            _modbusClient.SerialPort = deviceComms.ComPort;
            _modbusClient.Parity = deviceComms.Parity;
            // Stop bits are fixed at one; only port, parity, baud rate and slave id come from the
            // comms settings.
            _modbusClient.StopBits = StopBits.One;
            // The timeout of 3000 and the three retries are the same for serial and Ethernet
            // connections.
            _modbusClient.ConnectionTimeout = 3000;
            // Convert.ToByte throws OverflowException for a slave id below 0 or above 255, such as
            // 300. The exception is logged here, rethrown, and then caught in Connect.
            _modbusClient.UnitIdentifier = Convert.ToByte(deviceComms.SlaveId);
            _modbusClient.BaudRate = deviceComms.BaudRate;
            _modbusClient.NumberOfRetries = 3;
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error creating the Modbus serial connection.");
            throw;
        }
    }

    /// <summary>
    ///     Create Ethernet device comms connection
    /// </summary>
    /// <param name="deviceComms">device comms</param>
    private bool CreateEthernetConnection(IComms deviceComms)
    {
        try
        {
            // Only the address, port, unit id, timeout and retries are set here; serial-only
            // fields are not touched.
            _modbusClient.IPAddress = deviceComms.IP;
            _modbusClient.Port = deviceComms.Port;
            _modbusClient.UnitIdentifier = Convert.ToByte(deviceComms.SlaveId);
            _modbusClient.ConnectionTimeout = 3000;
            _modbusClient.NumberOfRetries = 3;
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error creating the Modbus TCP/IP connection.");
            throw;
        }
    }

    /// <summary>
    ///     Reset
    /// </summary>
    private void Reset()
    {
        try
        {
            // Clears the address, port and serial port so the next Connect cannot reuse them. Baud
            // rate, parity, unit id, timeout and retries stay set until the next Create call
            // overwrites them.
            _modbusClient.IPAddress = null;
            _modbusClient.Port = 0;
            _modbusClient.SerialPort = null;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error resetting the Modbus connection.");
            throw;
        }
    }

    /// <summary>
    ///     Modbus sent
    /// </summary>
    /// <param name="sender">object</param>
    /// <param name="data">data array</param>
    private void ModbusSent(object? sender, byte[]? data)
    {
        try
        {
            if (data != null)
            {
                // BitConverter.ToString writes each byte as two hex digits joined by hyphens, so
                // bytes 1, 3, 0, 16 log as TX: 01-03-00-10.
                _logger.LogInformation("TX: {Data}", BitConverter.ToString(data));
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "ModbusService.ModbusSent");
            throw;
        }
    }

    /// <summary>
    ///     Modbus received
    /// </summary>
    /// <param name="sender">object</param>
    /// <param name="data">data array</param>
    private void ModbusReceived(object? sender, byte[]? data)
    {
        try
        {
            // Null payloads are skipped without logging.
            if (data != null)
            {
                _logger.LogInformation("RX: {Data}", BitConverter.ToString(data));
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "ModbusService.ModbusReceived");
            throw;
        }
    }
}
