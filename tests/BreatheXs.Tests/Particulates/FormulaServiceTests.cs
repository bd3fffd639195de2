/*
 * Checks that conversions between numbers and pairs of Modbus registers round-trip in every
 * ByteOrder. The expected registers are built by hand from the same constants.
 */
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace BreatheXs.Tests.Particulates;

public class FormulaServiceTests
{
    private readonly IFormulaService _formula = DeviceServices.Build().GetRequiredService<IFormulaService>();

    [Fact]
    public void FloatAndUInt32RoundTripInEachByteOrder()
    {
        const uint pi = 0x40490FDB, count = 0x11223344;
        foreach (ByteOrder order in Enum.GetValues<ByteOrder>())
        {
            // The registers are put after a leading zero and read from offset 1, which checks that
            // the offset is applied.
            ushort[] words = [.. _formula.ConvertFloatToModbus((float)Math.PI, order)];
            Assert.Equal(Registers(pi, order), words);
            ushort[] data = [0, .. words];
            Assert.Equal((float)Math.PI, _formula.ConvertModbusToFloat(data, 1, order));
            // The double conversion of the same registers is expected to be rounded to four
            // decimal places.
            Assert.Equal(3.1416, _formula.ConvertModbusToDouble(data, 1, order));

            words = [.. _formula.ConvertUIntToModbus(count, order)];
            Assert.Equal(Registers(count, order), words);
            Assert.Equal((int)count, _formula.ConvertModbusToInt([0, .. words], 1, order));
        }
    }

    /// <summary>The two registers a monitor holds a 32-bit value in (stubs/AirXsDevice, Program.cs).</summary>
    private static ushort[] Registers(uint value, ByteOrder order)
    {
        // For 0x11223344, the high word is 0x1122 and the low word is 0x3344. BigEndian gives
        // [0x1122, 0x3344], BigEndianBytesSwapped gives [0x2211, 0x4433], LittleEndian gives
        // [0x4433, 0x2211], and any other order gives [0x3344, 0x1122].
        ushort high = (ushort)(value >> 16), low = (ushort)value;
        static ushort Swap(ushort v) => (ushort)((v >> 8) | (v << 8));
        return order switch
        {
            ByteOrder.BigEndian => [high, low],
            ByteOrder.BigEndianBytesSwapped => [Swap(high), Swap(low)],
            ByteOrder.LittleEndian => [Swap(low), Swap(high)],
            _ => [low, high],
        };
    }
}
