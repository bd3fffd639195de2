/*
 * The error a Modbus slave reports by answering with the function code plus 0x80 and one exception
 * code byte. ModbusClient throws it for such replies; its message names the function and the code.
 */
namespace JalmebexModbus;

/// <summary>
///     Modbus exception reply from a slave
/// </summary>
public class ModbusException : Exception
{
    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="functionCode">function code of the request</param>
    /// <param name="exceptionCode">exception code returned by the slave</param>
    public ModbusException(byte functionCode, byte exceptionCode)
        : base($"Modbus exception {exceptionCode} ({Describe(exceptionCode)}) returned for function code {functionCode}.")
    {
    }

    /// <summary>
    ///     Name of a Modbus exception code
    /// </summary>
    /// <param name="code">exception code</param>
    /// <returns>name of the code</returns>
    public static string Describe(byte code) => code switch
    {
        1 => "Illegal function",
        2 => "Illegal data address",
        3 => "Illegal data value",
        4 => "Slave device failure",
        5 => "Acknowledge",
        6 => "Slave device busy",
        8 => "Memory parity error",
        10 => "Gateway path unavailable",
        11 => "Gateway target device failed to respond",
        _ => "Unknown exception code"
    };
}
