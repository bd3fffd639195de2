/*
 * Async Modbus reads and writes of coils and registers, each call taking the IComms to connect
 * with. Reads can return null, so callers must check before indexing. Writes report their outcome
 * as a bool.
 */
using System.Collections.Immutable;

namespace Jalmebex.Particulates.Interfaces;

public interface IModbusService
{
    Task<bool[]?> ReadCoilsAsync(IComms comms, int startRegister, int registerCount);
    Task<ushort[]?> ReadInputRegistersAsync(IComms comms, int startRegister, int registerCount);
    Task<ushort[]?> ReadHoldingRegistersAsync(IComms comms, int startRegister, int registerCount);
    Task<bool> WriteMultipleCoilsAsync(IComms comms, bool[] data, int startRegister);
    Task<bool> WriteMultipleRegistersAsync(IComms comms, ushort[] data, int startRegister);
    /// <summary>
    /// The single forms write one value at startRegister; the multiple forms write the whole array
    /// starting there.
    /// </summary>
    Task<bool> WriteSingleRegisterAsync(IComms comms, ushort data, int startRegister);
    Task<bool> WriteSingleCoilAsync(IComms comms, bool data, int startRegister);
}
