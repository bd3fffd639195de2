/*
 * AirXsDevice stands in for an AirXs particulate monitor. It is a plain Modbus slave that holds
 * the monitor's register map as the AirXs code (src/AirXsComms) reads it. It does not rebuild the
 * device: there is no sampling, no alarm logic and no logging. Readings stay as they are set. It
 * serves Modbus TCP on 127.0.0.1 and, if a serial device path is given, Modbus RTU on that device
 * (for example one end of a socat pty pair).
 *
 * Functions: 3 and 4 read registers, 6 and 16 write them, and 1, 5 and 15 work on 16 plain coils.
 * Any other function gets exception 1, an address out of range gets exception 2 and a bad quantity
 * or value gets exception 3. A request for another slave id gets no answer (on TCP, unit 255 is
 * accepted too).
 *
 * Holding registers 0-18 (AirXsSettingsV100/V122), written values are kept and read back:
 *   0 byte order (ByteOrder: 0 BigEndian ABCD, 1 BigEndianBytesSwapped BADC, 2 LittleEndian DCBA,
 *     3 LittleEndianBytesSwapped CDAB); 1-2 particle density (float); 3-4 alarm A threshold (float);
 *   5 alarm A channel; 6 mode; 7 invert; 8-9 alarm B threshold (float); 10 channel; 11 mode;
 *   12 invert; 13-18 second, minute, hour, day, month, year (set from UTC at start).
 * Input registers 0-29: 1-3 firmware major, minor, patch; 4-8 serial number, two ASCII characters
 *   a register with the first in the high byte; 9 live particles; 10 live RCS; 11-12 particles per
 *   litre (uint32); 13-22 RCS 15 min, 1 h, 4 h, 8 h, and 1 min (12 h before firmware 1.2.2) as
 *   floats; 23-24 pump 1/2 flow; 25 temperature x10; 26 humidity x10; 27 internal voltage.
 *   0, 28 and 29 read 0. Two-register values follow holding register 0, as FormulaService reads
 *   them: 0 (high word, low word), 1 both bytes swapped, 2 (swapped low, swapped high), 3 (low, high).
 *
 * Options (--name value):
 *   --port 5020            Modbus TCP port on 127.0.0.1 (default 5020; off if only --rtu is given)
 *   --rtu /tmp/ttyA        serial device for Modbus RTU; --baud 9600  --parity none|even|odd
 *                          --stopbits 1|2
 *   --slave 1              slave id          --serial AX12345   serial number (up to 10 ASCII)
 *   --firmware 1.2.2       firmware version  --byteorder 3      0-3, enum name or ABCD/BADC/DCBA/CDAB
 *   --density 1.92  --alarm-a 0  --alarm-b 0     particle density and alarm A/B thresholds (floats)
 *   --particles N  --live-rcs N  --particles-per-litre N  --flow1 N  --flow2 N  --voltage N  (integers)
 *   --rcs15 X  --rcs1h X  --rcs4h X  --rcs8h X  --rcs1m X (same as --rcs12h)   RCS averages (floats)
 *   --temperature X  --humidity X                 degrees C and %, stored x10
 * While it runs, a line "name value" on standard input (e.g. "rcs15 2.5") changes a reading.
 *
 * Start: dotnet run --project stubs/AirXsDevice -- --port 5020 --serial AX12345 --firmware 1.2.2 --rcs15 0.5
 */
using System.Globalization;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace AirXsDevice;

internal static class Program
{
    private static readonly string[] TransportOptions = ["port", "rtu", "baud", "parity", "stopbits"];

    private static async Task<int> Main(string[] args)
    {
        var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < args.Length; i++)
        {
            if (!args[i].StartsWith("--") || i + 1 >= args.Length)
            {
                Console.Error.WriteLine($"Expected --name value, got '{args[i]}'. See the top of Program.cs for the options.");
                return 2;
            }
            options[args[i][2..]] = args[++i];
        }

        var device = new Device();
        List<Task> servers = [];
        try
        {
            device.Apply("byteorder", options.GetValueOrDefault("byteorder", "3"));
            device.Apply("firmware", options.GetValueOrDefault("firmware", "1.2.2"));
            device.ResetSettings();
            foreach (var (name, value) in options)
            {
                if (name is not ("byteorder" or "firmware") && !TransportOptions.Contains(name))
                {
                    device.Apply(name, value);
                }
            }

            if (options.TryGetValue("rtu", out string? path))
            {
                var parity = Enum.Parse<Parity>(options.GetValueOrDefault("parity", "none"), true);
                var stopBits = options.GetValueOrDefault("stopbits", "1") == "2" ? StopBits.Two : StopBits.One;
                var line = new SerialPort(path, int.Parse(options.GetValueOrDefault("baud", "9600")), parity, 8, stopBits) { ReadTimeout = 50 };
                line.Open(); // 50 ms without a byte ends a frame
                Console.WriteLine($"Modbus RTU on {path}, slave {device.Slave}");
                servers.Add(Task.Factory.StartNew(() => ServeRtu(device, line), TaskCreationOptions.LongRunning));
            }
            if (options.ContainsKey("port") || !options.ContainsKey("rtu"))
            {
                var listener = new TcpListener(IPAddress.Loopback, int.Parse(options.GetValueOrDefault("port", "5020")));
                listener.Start();
                Console.WriteLine($"Modbus TCP on {listener.LocalEndpoint}, slave {device.Slave}");
                servers.Add(ServeTcp(device, listener));
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"AirXsDevice: {e.Message}");
            return 2;
        }

        _ = Task.Factory.StartNew(() => ReadConsole(device), TaskCreationOptions.LongRunning);
        var ended = await Task.WhenAny(servers);
        Console.Error.WriteLine($"AirXsDevice stopped: {ended.Exception?.GetBaseException().Message}");
        return 1;
    }

    /// <summary>Lines "name value" on standard input change readings while the slave runs.</summary>
    private static void ReadConsole(Device device)
    {
        for (string? text; (text = Console.ReadLine()) != null;)
        {
            string[] parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                device.Apply(parts.Length == 2 ? parts[0].TrimStart('-') : throw new ArgumentException("expected: name value"), parts[1]);
                Console.WriteLine($"set {text.Trim()}");
            }
            catch (Exception e)
            {
                Console.WriteLine($"not set: {e.Message}");
            }
        }
    }

    /// <summary>Modbus TCP: MBAP header, PDU; one task a connection.</summary>
    private static async Task ServeTcp(Device device, TcpListener listener)
    {
        while (true)
        {
            TcpClient client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(async () =>
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    var header = new byte[7];
                    try
                    {
                        while (true)
                        {
                            await stream.ReadExactlyAsync(header);
                            int length = (header[4] << 8) | header[5];
                            if (length < 2 || length > 254)
                            {
                                return;
                            }
                            var pdu = new byte[length - 1];
                            await stream.ReadExactlyAsync(pdu);
                            Console.WriteLine($"TCP RX {Hex([.. header, .. pdu])}");
                            if (header[6] != device.Slave && header[6] != 0xFF)
                            {
                                continue;
                            }
                            byte[] reply = device.Handle(pdu);
                            byte[] frame = [header[0], header[1], 0, 0, (byte)((reply.Length + 1) >> 8), (byte)(reply.Length + 1), header[6], .. reply];
                            Console.WriteLine($"TCP TX {Hex(frame)}");
                            await stream.WriteAsync(frame);
                        }
                    }
                    catch (IOException)
                    {
                        // EndOfStreamException included: the master closed the connection.
                    }
                }
            });
        }
    }

    /// <summary>Modbus RTU: a frame ends at its expected length or at 50 ms of silence.</summary>
    private static void ServeRtu(Device device, SerialPort line)
    {
        var frame = new List<byte>();
        while (true)
        {
            try
            {
                frame.Add((byte)line.ReadByte());
                if (frame.Count < RequestLength(frame))
                {
                    continue;
                }
            }
            catch (TimeoutException)
            {
                if (frame.Count == 0)
                {
                    continue;
                }
            }
            byte[] adu = [.. frame];
            frame.Clear();
            Console.WriteLine($"RTU RX {Hex(adu)}");
            if (adu.Length < 4 || Crc16(adu, adu.Length - 2) != (adu[^2] | (adu[^1] << 8)) || adu[0] != device.Slave)
            {
                continue;
            }
            byte[] reply = [adu[0], .. device.Handle(adu[1..^2]), 0, 0];
            ushort crc = Crc16(reply, reply.Length - 2);
            reply[^2] = (byte)crc;
            reply[^1] = (byte)(crc >> 8);
            Console.WriteLine($"RTU TX {Hex(reply)}");
            line.Write(reply, 0, reply.Length);
        }
    }

    /// <summary>Expected RTU request length from what has arrived; unknown functions end at silence.</summary>
    private static int RequestLength(List<byte> frame) => frame.Count < 2 ? int.MaxValue : frame[1] switch
    {
        >= 1 and <= 6 => 8,
        15 or 16 => frame.Count < 7 ? int.MaxValue : 9 + frame[6],
        _ => int.MaxValue
    };

    /// <summary>Modbus CRC-16, initial 0xFFFF, reflected polynomial 0xA001.</summary>
    private static ushort Crc16(byte[] data, int count)
    {
        ushort crc = 0xFFFF;
        for (int i = 0; i < count; i++)
        {
            crc ^= data[i];
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
        }
        return crc;
    }

    private static string Hex(byte[] data) => BitConverter.ToString(data);
}

/// <summary>A Modbus exception code to answer with.</summary>
internal sealed class ModbusFault(byte code) : Exception
{
    public byte Code => code;
}

/// <summary>The monitor's register tables and readings; Handle answers one request PDU.</summary>
internal sealed class Device
{
    private readonly object _sync = new();
    private readonly ushort[] _holding = new ushort[19];
    private readonly bool[] _coils = new bool[16];
    private readonly float[] _rcs = new float[5];
    private ushort _major, _minor, _patch, _particles, _liveRcs, _flow1, _flow2, _voltage;
    private uint _particlesPerLitre;
    private float _temperature = 21.5f, _humidity = 45f;
    private string _serial = "AX12345";

    public byte Slave { get; private set; } = 1;

    /// <summary>The settings a fresh monitor holds: density 1.92, alarms on RCS 15 min, latching, off.</summary>
    public void ResetSettings()
    {
        ushort rcs15 = (ushort)(_major > 1 || (_major == 1 && (_minor > 2 || (_minor == 2 && _patch >= 2))) ? 1 : 0);
        DateTime now = DateTime.UtcNow;
        lock (_sync)
        {
            SetFloat(1, 1.92f);
            SetFloat(3, 0f);
            SetFloat(8, 0f);
            (_holding[5], _holding[6], _holding[7]) = (rcs15, 3, 0);
            (_holding[10], _holding[11], _holding[12]) = (rcs15, 3, 0);
            ushort[] clock = [(ushort)now.Second, (ushort)now.Minute, (ushort)now.Hour, (ushort)now.Day, (ushort)now.Month, (ushort)now.Year];
            clock.CopyTo(_holding, 13);
        }
    }

    /// <summary>Set one command-line option (name without the leading dashes).</summary>
    public void Apply(string name, string value)
    {
        float F() => float.Parse(value, CultureInfo.InvariantCulture);
        ushort U() => ushort.Parse(value, CultureInfo.InvariantCulture);
        lock (_sync)
        {
            switch (name.ToLowerInvariant())
            {
                case "slave": Slave = byte.Parse(value, CultureInfo.InvariantCulture); break;
                case "serial":
                    _serial = value.Length <= 10 && value.All(char.IsAscii) ? value : throw new ArgumentException("serial: up to 10 ASCII characters");
                    break;
                case "firmware":
                    ushort[] parts = [.. value.Split('.').Select(ushort.Parse)];
                    (_major, _minor, _patch) = parts.Length == 3 ? (parts[0], parts[1], parts[2]) : throw new ArgumentException("firmware: major.minor.patch");
                    break;
                case "byteorder": _holding[0] = ParseByteOrder(value); break;
                case "density": SetFloat(1, F()); break;
                case "alarm-a": SetFloat(3, F()); break;
                case "alarm-b": SetFloat(8, F()); break;
                case "particles": _particles = U(); break;
                case "live-rcs": _liveRcs = U(); break;
                case "particles-per-litre": _particlesPerLitre = uint.Parse(value, CultureInfo.InvariantCulture); break;
                case "rcs15": _rcs[0] = F(); break;
                case "rcs1h": _rcs[1] = F(); break;
                case "rcs4h": _rcs[2] = F(); break;
                case "rcs8h": _rcs[3] = F(); break;
                case "rcs1m" or "rcs12h": _rcs[4] = F(); break;
                case "flow1": _flow1 = U(); break;
                case "flow2": _flow2 = U(); break;
                case "temperature": _temperature = F(); break;
                case "humidity": _humidity = F(); break;
                case "voltage": _voltage = U(); break;
                default: throw new ArgumentException($"unknown option --{name}");
            }
        }
    }

    private static ushort ParseByteOrder(string value) => value.ToUpperInvariant() switch
    {
        "0" or "BIGENDIAN" or "ABCD" => 0,
        "1" or "BIGENDIANBYTESSWAPPED" or "BADC" => 1,
        "2" or "LITTLEENDIAN" or "DCBA" => 2,
        "3" or "LITTLEENDIANBYTESSWAPPED" or "CDAB" => 3,
        _ => throw new ArgumentException("byteorder: 0-3, a ByteOrder name or ABCD/BADC/DCBA/CDAB")
    };

    /// <summary>Two registers for a 32-bit value in the byte order of holding register 0.</summary>
    private (ushort, ushort) Split(uint bits)
    {
        ushort high = (ushort)(bits >> 16), low = (ushort)bits;
        static ushort Swap(ushort v) => (ushort)((v >> 8) | (v << 8));
        return _holding[0] switch
        {
            0 => (high, low),
            1 => (Swap(high), Swap(low)),
            2 => (Swap(low), Swap(high)),
            _ => (low, high)
        };
    }

    private void SetFloat(int at, float value) => (_holding[at], _holding[at + 1]) = Split(BitConverter.SingleToUInt32Bits(value));

    /// <summary>Input registers 0-29 built from the current readings.</summary>
    private ushort[] InputRegisters()
    {
        var r = new ushort[30];
        (r[1], r[2], r[3]) = (_major, _minor, _patch);
        string serial = _serial.PadRight(10, '\0');
        for (int i = 0; i < 5; i++)
        {
            r[4 + i] = (ushort)((serial[2 * i] << 8) | serial[2 * i + 1]);
        }
        (r[9], r[10]) = (_particles, _liveRcs);
        (r[11], r[12]) = Split(_particlesPerLitre);
        for (int i = 0; i < 5; i++)
        {
            (r[13 + 2 * i], r[14 + 2 * i]) = Split(BitConverter.SingleToUInt32Bits(_rcs[i]));
        }
        (r[23], r[24]) = (_flow1, _flow2);
        r[25] = (ushort)(short)Math.Round(_temperature * 10);
        r[26] = (ushort)(short)Math.Round(_humidity * 10);
        r[27] = _voltage;
        return r;
    }

    /// <summary>Answer one request PDU with a reply PDU or an exception reply.</summary>
    public byte[] Handle(byte[] pdu)
    {
        byte function = pdu[0];
        try
        {
            lock (_sync)
            {
                if (pdu.Length < 5)
                {
                    throw new ModbusFault(function is 1 or 3 or 4 or 5 or 6 or 15 or 16 ? (byte)3 : (byte)1);
                }
                int address = (pdu[1] << 8) | pdu[2], count = (pdu[3] << 8) | pdu[4];
                switch (function)
                {
                    case 3 or 4:
                        ushort[] table = function == 3 ? _holding : InputRegisters();
                        Check(count >= 1 && count <= 125, address + count <= table.Length);
                        return [function, (byte)(count * 2), .. table.Skip(address).Take(count).SelectMany(v => new[] { (byte)(v >> 8), (byte)v })];
                    case 1:
                        Check(count >= 1 && count <= 2000, address + count <= _coils.Length);
                        var bits = new byte[(count + 7) / 8];
                        for (int i = 0; i < count; i++)
                        {
                            bits[i / 8] |= (byte)(_coils[address + i] ? 1 << (i % 8) : 0);
                        }
                        return [function, (byte)bits.Length, .. bits];
                    case 5:
                        Check(count is 0xFF00 or 0x0000, address < _coils.Length);
                        _coils[address] = count == 0xFF00;
                        return pdu[..5];
                    case 6:
                        Check(address != 0 || count <= 3, address < _holding.Length);
                        _holding[address] = (ushort)count;
                        return pdu[..5];
                    case 15:
                        Check(count >= 1 && count <= 1968 && pdu.Length == 6 + (count + 7) / 8 && pdu[5] == (count + 7) / 8, address + count <= _coils.Length);
                        for (int i = 0; i < count; i++)
                        {
                            _coils[address + i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
                        }
                        return pdu[..5];
                    case 16:
                        Check(count >= 1 && count <= 123 && pdu.Length == 6 + 2 * count && pdu[5] == 2 * count, address + count <= _holding.Length);
                        ushort[] values = [.. Enumerable.Range(0, count).Select(i => (ushort)((pdu[6 + 2 * i] << 8) | pdu[7 + 2 * i]))];
                        Check(address != 0 || values[0] <= 3, true);
                        values.CopyTo(_holding, address);
                        return pdu[..5];
                    default:
                        throw new ModbusFault(1);
                }
            }
        }
        catch (ModbusFault fault)
        {
            return [(byte)(function | 0x80), fault.Code];
        }
    }

    /// <summary>Exception 3 for a bad quantity or value, then exception 2 for a bad address.</summary>
    private static void Check(bool valueOk, bool addressOk)
    {
        if (!valueOk)
        {
            throw new ModbusFault(3);
        }
        if (!addressOk)
        {
            throw new ModbusFault(2);
        }
    }
}
