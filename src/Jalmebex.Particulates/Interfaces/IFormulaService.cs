/*
 * Converts between Modbus register words and numbers under a chosen ByteOrder, and returns the
 * matching formula strings. Reads start at index in data. A 32-bit float or uint spans two 16-bit
 * words, so ByteOrder decides how the pair is combined.
 */
using Jalmebex.Particulates.Enums;

namespace Jalmebex.Particulates.Interfaces;

public interface IFormulaService
{
    string ModbusToFloatFormula(ByteOrder byteOrder);
    string ModbusToUInt32Formula(ByteOrder byteOrder);
    List<string> FloatToModbusFormula(ByteOrder byteOrder);
    double ConvertModbusToDouble(ushort[] data, int index, ByteOrder byteOrder);
    float ConvertModbusToFloat(ushort[] data, int index, ByteOrder byteOrder);
    int ConvertModbusToInt(ushort[] data, int index, ByteOrder byteOrder);
    List<ushort> ConvertFloatToModbus(float value, ByteOrder byteOrder);
    List<ushort> ConvertUIntToModbus(uint value, ByteOrder byteOrder);
}
