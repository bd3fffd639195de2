/*
 * Converts between pairs of 16-bit Modbus registers and 32-bit values under four word and byte
 * orders, and also produces the same conversions as C# expression strings over two variables a and
 * b. The Convert methods take two registers starting at index, arrange their four bytes in the
 * order set by ByteOrder and let BitConverter read them; the reverse methods split a value's four
 * bytes back into two registers. The string methods spell out the same byte arrangements as source
 * text, with a placed where the Convert methods put data[index] and b where they put data[index +
 * 1]. Every method logs any exception under its class and method name and rethrows it. The byte
 * positions assume a little-endian host, where BitConverter.GetBytes of a ushort gives the low
 * byte and then the high byte.
 */
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Services;

public class FormulaService : IFormulaService
{
    private readonly ILogger<FormulaService> _logger;

    public FormulaService(ILogger<FormulaService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Returns a BitConverter.ToSingle expression whose byte layout matches ConvertModbusToFloat
    /// for the same order. Any order outside the four named ones falls back to the LittleEndian
    /// text.
    /// </summary>
    public string ModbusToFloatFormula(ByteOrder byteOrder)
    {
        try
        {
            // For BigEndian the array is b low, b high, a low, a high, so a becomes the high word:
            // a = 0x4120 and b = 0x0000 give the bits 0x41200000, which is 10.0.
            return byteOrder switch
            {
                ByteOrder.BigEndian => "BitConverter.ToSingle(new byte[] { BitConverter.GetBytes(b)[0], BitConverter.GetBytes(b)[1], BitConverter.GetBytes(a)[0], BitConverter.GetBytes(a)[1] }, 0)",
                ByteOrder.BigEndianBytesSwapped => "BitConverter.ToSingle(new byte[] { BitConverter.GetBytes(b)[1], BitConverter.GetBytes(b)[0], BitConverter.GetBytes(a)[1], BitConverter.GetBytes(a)[0] }, 0)",
                ByteOrder.LittleEndian => "BitConverter.ToSingle(new byte[] { BitConverter.GetBytes(a)[1], BitConverter.GetBytes(a)[0], BitConverter.GetBytes(b)[1], BitConverter.GetBytes(b)[0] }, 0)",
                ByteOrder.LittleEndianBytesSwapped => "BitConverter.ToSingle(new byte[] { BitConverter.GetBytes(a)[0], BitConverter.GetBytes(a)[1], BitConverter.GetBytes(b)[0], BitConverter.GetBytes(b)[1] }, 0)",
                _ => "BitConverter.ToSingle(new byte[] { BitConverter.GetBytes(a)[1], BitConverter.GetBytes(a)[0], BitConverter.GetBytes(b)[1], BitConverter.GetBytes(b)[0] }, 0)"
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(FormulaService)}.{nameof(ModbusToFloatFormula)}");
            throw;
        }
    }

    /// <summary>
    /// Uses the same four layouts as ModbusToFloatFormula, but the expression reads the bytes as an
    /// unsigned 32-bit integer and converts that to float. Counts above 16777216 therefore come out
    /// rounded to the nearest representable float.
    /// </summary>
    public string ModbusToUInt32Formula(ByteOrder byteOrder)
    {
        try
        {
            return byteOrder switch
            {
                ByteOrder.BigEndian => "Convert.ToSingle(BitConverter.ToUInt32(new byte[] { BitConverter.GetBytes(b)[0], BitConverter.GetBytes(b)[1], BitConverter.GetBytes(a)[0], BitConverter.GetBytes(a)[1] }, 0))",
                ByteOrder.BigEndianBytesSwapped => "Convert.ToSingle(BitConverter.ToUInt32(new byte[] { BitConverter.GetBytes(b)[1], BitConverter.GetBytes(b)[0], BitConverter.GetBytes(a)[1], BitConverter.GetBytes(a)[0] }, 0))",
                ByteOrder.LittleEndian => "Convert.ToSingle(BitConverter.ToUInt32(new byte[] { BitConverter.GetBytes(a)[1], BitConverter.GetBytes(a)[0], BitConverter.GetBytes(b)[1], BitConverter.GetBytes(b)[0] }, 0))",
                ByteOrder.LittleEndianBytesSwapped => "Convert.ToSingle(BitConverter.ToUInt32(new byte[] { BitConverter.GetBytes(a)[0], BitConverter.GetBytes(a)[1], BitConverter.GetBytes(b)[0], BitConverter.GetBytes(b)[1] }, 0))",
                _ => "Convert.ToSingle(BitConverter.ToUInt32(new byte[] { BitConverter.GetBytes(a)[1], BitConverter.GetBytes(a)[0], BitConverter.GetBytes(b)[1], BitConverter.GetBytes(b)[0] }, 0))"
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(FormulaService)}.{nameof(ModbusToUInt32Formula)}");
            throw;
        }
    }

    /// <summary>
    /// Returns two expressions, one per register in the order they are written. The first takes two
    /// bytes of a and the second two bytes of b, at the positions ConvertFloatToModbus uses on its
    /// single value. An order outside the four named ones matches no case and gives an empty list.
    /// </summary>
    public List<string> FloatToModbusFormula(ByteOrder byteOrder)
    {
        try
        {
            List<string> formulas = [];

            switch (byteOrder)
            {
                // Bytes 2 and 3 of a float on a little-endian host hold its high word, so for
                // BigEndian the high word is written first.
                case ByteOrder.BigEndian:
                    formulas.Add("BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(a)[2], BitConverter.GetBytes(a)[3] }, 0)");
                    formulas.Add("BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(b)[0], BitConverter.GetBytes(b)[1] }, 0)");
                    break;
                case ByteOrder.BigEndianBytesSwapped:
                    formulas.Add("BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(a)[3], BitConverter.GetBytes(a)[2] }, 0)");
                    formulas.Add("BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(b)[1], BitConverter.GetBytes(b)[0] }, 0)");
                    break;
                case ByteOrder.LittleEndian:
                    formulas.Add("BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(a)[1], BitConverter.GetBytes(a)[0] }, 0)");
                    formulas.Add("BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(b)[3], BitConverter.GetBytes(b)[2] }, 0)");
                    break;
                case ByteOrder.LittleEndianBytesSwapped:
                    formulas.Add("BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(a)[0], BitConverter.GetBytes(a)[1] }, 0)");
                    formulas.Add("BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(b)[2], BitConverter.GetBytes(b)[3] }, 0)");
                    break;
            }

            return formulas;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(FormulaService)}.{nameof(FloatToModbusFormula)}");
            throw;
        }
    }

    /// <summary>
    /// Reads the float stored in data[index] and data[index + 1], widens it to double and rounds it
    /// to four decimal places. For example, 0.1f widens to about 0.100000001 and comes back as 0.1.
    /// An unknown byte order returns -1.
    /// </summary>
    public double ConvertModbusToDouble(ushort[] modbusData, int index, ByteOrder byteOrder)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(modbusData);
            // The test requires index + 1 to be a valid position: with 2 registers, index 0 passes
            // (1 > 1 is false) and index 1 throws. A negative index can pass this test and then
            // fails with the same exception type when the array is read.
            if (index + 1 > modbusData.Length - 1)
            {
                throw new IndexOutOfRangeException("The index supplied is greater than the length of the supplied Modbus data.");
            }

            // BigEndian makes data[index] the high word. BigEndianBytesSwapped does the same with
            // each register's bytes swapped. LittleEndian makes the byte-swapped data[index + 1]
            // the high word and the byte-swapped data[index] the low word.
            // LittleEndianBytesSwapped makes data[index + 1] the high word unchanged, so [0x0000,
            // 0x4120] gives 10.0.
            return byteOrder switch
            {
                ByteOrder.BigEndian => Math.Round(BitConverter.ToSingle(new byte[] { BitConverter.GetBytes(modbusData[index + 1])[0], BitConverter.GetBytes(modbusData[index + 1])[1], BitConverter.GetBytes(modbusData[index])[0], BitConverter.GetBytes(modbusData[index])[1] }, 0), 4),
                ByteOrder.BigEndianBytesSwapped => Math.Round(BitConverter.ToSingle(new byte[] { BitConverter.GetBytes(modbusData[index + 1])[1], BitConverter.GetBytes(modbusData[index + 1])[0], BitConverter.GetBytes(modbusData[index])[1], BitConverter.GetBytes(modbusData[index])[0] }, 0), 4),
                ByteOrder.LittleEndian => Math.Round(BitConverter.ToSingle(new byte[] { BitConverter.GetBytes(modbusData[index])[1], BitConverter.GetBytes(modbusData[index])[0], BitConverter.GetBytes(modbusData[index + 1])[1], BitConverter.GetBytes(modbusData[index + 1])[0] }, 0), 4),
                ByteOrder.LittleEndianBytesSwapped => Math.Round(BitConverter.ToSingle(new byte[] { BitConverter.GetBytes(modbusData[index])[0], BitConverter.GetBytes(modbusData[index])[1], BitConverter.GetBytes(modbusData[index + 1])[0], BitConverter.GetBytes(modbusData[index + 1])[1] }, 0), 4),
                _ => -1,
            };
        }
        catch (Exception ex)
        {
            // Rethrowing with a bare throw keeps the original exception and stack trace, so
            // callers still receive the ArgumentNullException or IndexOutOfRangeException thrown
            // above, after it has been logged.
            _logger.LogError(ex, $"{nameof(FormulaService)}.{nameof(ConvertModbusToDouble)}");
            throw;
        }
    }

    /// <summary>
    /// Uses the same null check, index check and byte layouts as ConvertModbusToDouble, but returns
    /// the float without rounding. An unknown order returns -1.
    /// </summary>
    public float ConvertModbusToFloat(ushort[] data, int index, ByteOrder byteOrder)
    {
        try
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (index + 1 > data.Length - 1)
            {
                throw new IndexOutOfRangeException("The index value supplied is greater than the length of the supplied Modbus data.");
            }

            return byteOrder switch
            {
                ByteOrder.BigEndian => BitConverter.ToSingle(new byte[] { BitConverter.GetBytes(data[index + 1])[0], BitConverter.GetBytes(data[index + 1])[1], BitConverter.GetBytes(data[index])[0], BitConverter.GetBytes(data[index])[1] }, 0),
                ByteOrder.BigEndianBytesSwapped => BitConverter.ToSingle(new byte[] { BitConverter.GetBytes(data[index + 1])[1], BitConverter.GetBytes(data[index + 1])[0], BitConverter.GetBytes(data[index])[1], BitConverter.GetBytes(data[index])[0] }, 0),
                ByteOrder.LittleEndian => BitConverter.ToSingle(new byte[] { BitConverter.GetBytes(data[index])[1], BitConverter.GetBytes(data[index])[0], BitConverter.GetBytes(data[index + 1])[1], BitConverter.GetBytes(data[index + 1])[0] }, 0),
                ByteOrder.LittleEndianBytesSwapped => BitConverter.ToSingle(new byte[] { BitConverter.GetBytes(data[index])[0], BitConverter.GetBytes(data[index])[1], BitConverter.GetBytes(data[index + 1])[0], BitConverter.GetBytes(data[index + 1])[1] }, 0),
                _ => -1,
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(FormulaService)}.{nameof(ConvertModbusToFloat)}");
            throw;
        }
    }

    /// <summary>
    /// Reads the same four bytes as a signed 32-bit integer, so a high word of 0x8000 or above
    /// gives a negative result. For example, BigEndian [0xFFFF, 0xFFFE] gives the bits 0xFFFFFFFE,
    /// which is -2.
    /// </summary>
    public int ConvertModbusToInt(ushort[] data, int index, ByteOrder byteOrder)
    {
        try
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (index + 1 > data.Length - 1)
            {
                throw new IndexOutOfRangeException("The index value supplied is greater than the length of the supplied Modbus data.");
            }

            return byteOrder switch
            {
                ByteOrder.BigEndian => BitConverter.ToInt32(new byte[] { BitConverter.GetBytes(data[index + 1])[0], BitConverter.GetBytes(data[index + 1])[1], BitConverter.GetBytes(data[index])[0], BitConverter.GetBytes(data[index])[1] }, 0),
                ByteOrder.BigEndianBytesSwapped => BitConverter.ToInt32(new byte[] { BitConverter.GetBytes(data[index + 1])[1], BitConverter.GetBytes(data[index + 1])[0], BitConverter.GetBytes(data[index])[1], BitConverter.GetBytes(data[index])[0] }, 0),
                ByteOrder.LittleEndian => BitConverter.ToInt32(new byte[] { BitConverter.GetBytes(data[index])[1], BitConverter.GetBytes(data[index])[0], BitConverter.GetBytes(data[index + 1])[1], BitConverter.GetBytes(data[index + 1])[0] }, 0),
                ByteOrder.LittleEndianBytesSwapped => BitConverter.ToInt32(new byte[] { BitConverter.GetBytes(data[index])[0], BitConverter.GetBytes(data[index])[1], BitConverter.GetBytes(data[index + 1])[0], BitConverter.GetBytes(data[index + 1])[1] }, 0),
                _ => -1,
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(FormulaService)}.{nameof(ConvertModbusToInt)}");
            throw;
        }
    }

    /// <summary>
    /// Splits value into two registers in the order they are written. This is the inverse of
    /// ConvertModbusToFloat for the same byte order. An order outside the four named ones yields an
    /// empty list.
    /// </summary>
    public List<ushort> ConvertFloatToModbus(float value, ByteOrder byteOrder)
    {
        try
        {
            List<ushort> data = [];

            switch (byteOrder)
            {
                case ByteOrder.BigEndian:
                    // ToUInt16 of {byte 2, byte 3} forms the high word, so 10.0f, with bits
                    // 0x41200000, gives 0x4120 and then 0x0000.
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[2], BitConverter.GetBytes(value)[3] }, 0));
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[0], BitConverter.GetBytes(value)[1] }, 0));
                    break;
                case ByteOrder.BigEndianBytesSwapped:
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[3], BitConverter.GetBytes(value)[2] }, 0));
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[1], BitConverter.GetBytes(value)[0] }, 0));
                    break;
                case ByteOrder.LittleEndian:
                    // Each word is built from its bytes in reverse order, so the low word goes
                    // first with its bytes swapped: 10.0f gives 0x0000 and then 0x2041.
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[1], BitConverter.GetBytes(value)[0] }, 0));
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[3], BitConverter.GetBytes(value)[2] }, 0));
                    break;
                case ByteOrder.LittleEndianBytesSwapped:
                    // Keeps each word's bytes as they are but sends the low word first: 10.0f
                    // gives 0x0000 and then 0x4120.
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[0], BitConverter.GetBytes(value)[1] }, 0));
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[2], BitConverter.GetBytes(value)[3] }, 0));
                    break;
            }

            return data;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(FormulaService)}.{nameof(ConvertFloatToModbus)}");
            throw;
        }
    }

    /// <summary>
    /// Applies the same register layouts as ConvertFloatToModbus to an unsigned integer.
    /// ConvertModbusToInt reads them back unchanged for values up to int.MaxValue. For example,
    /// 0x00012345 gives 0x0001, 0x2345 for BigEndian and 0x2345, 0x0001 for
    /// LittleEndianBytesSwapped.
    /// </summary>
    public List<ushort> ConvertUIntToModbus(uint value, ByteOrder byteOrder)
    {
        try
        {
            List<ushort> data = [];

            switch (byteOrder)
            {
                case ByteOrder.BigEndian:
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[2], BitConverter.GetBytes(value)[3] }, 0));
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[0], BitConverter.GetBytes(value)[1] }, 0));
                    break;
                case ByteOrder.BigEndianBytesSwapped:
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[3], BitConverter.GetBytes(value)[2] }, 0));
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[1], BitConverter.GetBytes(value)[0] }, 0));
                    break;
                case ByteOrder.LittleEndian:
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[1], BitConverter.GetBytes(value)[0] }, 0));
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[3], BitConverter.GetBytes(value)[2] }, 0));
                    break;
                case ByteOrder.LittleEndianBytesSwapped:
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[0], BitConverter.GetBytes(value)[1] }, 0));
                    data.Add(BitConverter.ToUInt16(new byte[] { BitConverter.GetBytes(value)[2], BitConverter.GetBytes(value)[3] }, 0));
                    break;
            }

            return data;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(FormulaService)}.{nameof(ConvertUIntToModbus)}");
            throw;
        }
    }

}
