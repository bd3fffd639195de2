/*
 * JalmebexModbus.ModbusClient is the Modbus master that ModbusService drives: it connects, reads
 * and writes coils and registers, and disconnects. One client talks to one slave at a time. It uses
 * Modbus TCP (an MBAP header with a rising transaction id) when SerialPort is empty, and Modbus RTU
 * (CRC-16, poly 0xA001) on the named serial port otherwise.
 *
 * Each request waits up to ConnectionTimeout ms for its reply. After a timeout or a broken frame it
 * is sent again, up to NumberOfRetries more times; a TCP link is reopened first. A Modbus exception
 * reply (function | 0x80) throws ModbusException, which names the exception code, and is not
 * retried. ModbusDataSent and ModbusDataReceived raise every whole frame sent and received,
 * including the MBAP header or the slave address and CRC.
 */
using System.IO.Ports;
using System.Net.Sockets;
using SerialLine = System.IO.Ports.SerialPort;

namespace JalmebexModbus;

/// <summary>
///     Modbus TCP / RTU master
/// </summary>
public class ModbusClient
{
    // The open link: a TCP connection and its stream, or a serial port. The transaction id
    // numbers each MBAP request.
    private TcpClient? _tcpClient;
    private NetworkStream? _stream;
    private SerialLine? _serialLine;
    private ushort _transactionId;

    /// <summary>
    ///     IP address or host name of a Modbus TCP slave
    /// </summary>
    public string? IPAddress { get; set; } = "127.0.0.1";

    /// <summary>
    ///     TCP port of a Modbus TCP slave
    /// </summary>
    public int Port { get; set; } = 502;

    /// <summary>
    ///     Serial port name (COM3, /dev/ttyUSB0); empty or null selects Modbus TCP
    /// </summary>
    public string? SerialPort { get; set; }

    /// <summary>
    ///     Serial baud rate
    /// </summary>
    public int BaudRate { get; set; } = 9600;

    /// <summary>
    ///     Serial parity
    /// </summary>
    public Parity Parity { get; set; } = Parity.Even;

    /// <summary>
    ///     Serial stop bits
    /// </summary>
    public StopBits StopBits { get; set; } = StopBits.One;

    /// <summary>
    ///     Slave id (RTU address or MBAP unit identifier)
    /// </summary>
    public byte UnitIdentifier { get; set; } = 1;

    /// <summary>
    ///     Connect and reply timeout in milliseconds
    /// </summary>
    public int ConnectionTimeout { get; set; } = 1000;

    /// <summary>
    ///     Number of times a request is sent again after a timeout or a broken reply
    /// </summary>
    public int NumberOfRetries { get; set; } = 3;

    /// <summary>
    ///     Raised with each whole frame sent
    /// </summary>
    public event EventHandler<byte[]>? ModbusDataSent;

    /// <summary>
    ///     Raised with each whole frame received
    /// </summary>
    public event EventHandler<byte[]>? ModbusDataReceived;

    /// <summary>
    ///     Open the serial port, or the TCP connection when no serial port is set
    /// </summary>
    public void Connect()
    {
        Disconnect();
        if (!string.IsNullOrEmpty(SerialPort))
        {
            _serialLine = new SerialLine(SerialPort, BaudRate, Parity, 8, StopBits)
            {
                ReadTimeout = ConnectionTimeout,
                WriteTimeout = ConnectionTimeout
            };
            _serialLine.Open();
            return;
        }

        if (string.IsNullOrEmpty(IPAddress))
        {
            throw new InvalidOperationException("Neither a serial port nor an IP address is set.");
        }
        var client = new TcpClient { NoDelay = true, ReceiveTimeout = ConnectionTimeout, SendTimeout = ConnectionTimeout };
        try
        {
            using var cancel = new CancellationTokenSource(ConnectionTimeout);
            client.ConnectAsync(IPAddress, Port, cancel.Token).AsTask().GetAwaiter().GetResult();
        }
        catch (OperationCanceledException)
        {
            client.Dispose();
            throw new TimeoutException($"No connection to {IPAddress}:{Port} within {ConnectionTimeout} ms.");
        }
        catch
        {
            client.Dispose();
            throw;
        }
        _tcpClient = client;
        _stream = client.GetStream();
    }

    /// <summary>
    ///     Close the serial port or TCP connection; does nothing when not connected
    /// </summary>
    public void Disconnect()
    {
        _stream?.Dispose();
        _stream = null;
        _tcpClient?.Dispose();
        _tcpClient = null;
        _serialLine?.Dispose();
        _serialLine = null;
    }

    /// <summary>
    ///     Read coils (function 1)
    /// </summary>
    /// <param name="startingAddress">first coil, zero based</param>
    /// <param name="quantity">no of coils (1-2000)</param>
    /// <returns>coil states</returns>
    public bool[] ReadCoils(int startingAddress, int quantity)
    {
        CheckRange(startingAddress, quantity, 2000);
        int byteCount = (quantity + 7) / 8;
        byte[] reply = Request(Header(1, startingAddress, quantity), 2 + byteCount);
        var coils = new bool[quantity];
        for (int i = 0; i < quantity; i++)
        {
            coils[i] = (reply[2 + i / 8] & (1 << (i % 8))) != 0;
        }
        return coils;
    }

    /// <summary>
    ///     Read holding registers (function 3)
    /// </summary>
    /// <param name="startingAddress">first register, zero based</param>
    /// <param name="quantity">no of registers (1-125)</param>
    /// <returns>register values</returns>
    public ushort[] ReadHoldingRegisters(int startingAddress, int quantity) => ReadRegisters(3, startingAddress, quantity);

    /// <summary>
    ///     Read input registers (function 4)
    /// </summary>
    /// <param name="startingAddress">first register, zero based</param>
    /// <param name="quantity">no of registers (1-125)</param>
    /// <returns>register values</returns>
    public ushort[] ReadInputRegisters(int startingAddress, int quantity) => ReadRegisters(4, startingAddress, quantity);

    /// <summary>
    ///     Write single coil (function 5)
    /// </summary>
    /// <param name="startingAddress">coil, zero based</param>
    /// <param name="value">coil state</param>
    public void WriteSingleCoil(int startingAddress, bool value)
    {
        CheckRange(startingAddress, 1, 1);
        Request(Header(5, startingAddress, value ? 0xFF00 : 0x0000), 5);
    }

    /// <summary>
    ///     Write single register (function 6)
    /// </summary>
    /// <param name="startingAddress">register, zero based</param>
    /// <param name="value">register value</param>
    public void WriteSingleRegister(int startingAddress, ushort value)
    {
        CheckRange(startingAddress, 1, 1);
        Request(Header(6, startingAddress, value), 5);
    }

    /// <summary>
    ///     Write multiple coils (function 15)
    /// </summary>
    /// <param name="startingAddress">first coil, zero based</param>
    /// <param name="values">coil states (1-1968)</param>
    public void WriteMultipleCoils(int startingAddress, bool[] values)
    {
        ArgumentNullException.ThrowIfNull(values);
        CheckRange(startingAddress, values.Length, 1968);
        var packed = new byte[(values.Length + 7) / 8];
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i])
            {
                packed[i / 8] |= (byte)(1 << (i % 8));
            }
        }
        Request([.. Header(15, startingAddress, values.Length), (byte)packed.Length, .. packed], 5);
    }

    /// <summary>
    ///     Write multiple registers (function 16)
    /// </summary>
    /// <param name="startingAddress">first register, zero based</param>
    /// <param name="values">register values (1-123)</param>
    public void WriteMultipleRegisters(int startingAddress, ushort[] values)
    {
        ArgumentNullException.ThrowIfNull(values);
        CheckRange(startingAddress, values.Length, 123);
        byte[] data = values.SelectMany(v => new[] { (byte)(v >> 8), (byte)v }).ToArray();
        Request([.. Header(16, startingAddress, values.Length), (byte)data.Length, .. data], 5);
    }

    /// <summary>Read holding or input registers</summary>
    private ushort[] ReadRegisters(byte function, int startingAddress, int quantity)
    {
        CheckRange(startingAddress, quantity, 125);
        byte[] reply = Request(Header(function, startingAddress, quantity), 2 + 2 * quantity);
        var values = new ushort[quantity];
        for (int i = 0; i < quantity; i++)
        {
            values[i] = (ushort)((reply[2 + 2 * i] << 8) | reply[3 + 2 * i]);
        }
        return values;
    }

    /// <summary>Send a request PDU and return the reply PDU, retrying on timeouts and broken frames</summary>
    private byte[] Request(byte[] pdu, int replyLength)
    {
        if (_serialLine is null && _stream is null)
        {
            throw new InvalidOperationException("The Modbus client is not connected.");
        }
        for (int attempt = 0; ; attempt++)
        {
            try
            {
                byte[] reply = _serialLine is not null ? ExchangeRtu(pdu) : ExchangeTcp(pdu);
                if (reply[0] == (pdu[0] | 0x80) && reply.Length >= 2)
                {
                    throw new ModbusException(pdu[0], reply[1]);
                }
                if (reply[0] != pdu[0] || reply.Length != replyLength || (pdu[0] <= 4 && reply[1] != replyLength - 2))
                {
                    throw new IOException($"Malformed reply to function {pdu[0]}.");
                }
                return reply;
            }
            catch (Exception e) when (e is TimeoutException or IOException)
            {
                if (attempt >= NumberOfRetries)
                {
                    throw new TimeoutException($"No valid reply from slave {UnitIdentifier} after {attempt + 1} attempt(s): {e.Message}", e);
                }
                if (_serialLine is null)
                {
                    Connect();
                }
            }
        }
    }

    /// <summary>One Modbus TCP exchange; replies with another transaction id are skipped</summary>
    private byte[] ExchangeTcp(byte[] pdu)
    {
        ushort id = ++_transactionId;
        int length = pdu.Length + 1;
        byte[] frame = [(byte)(id >> 8), (byte)id, 0, 0, (byte)(length >> 8), (byte)length, UnitIdentifier, .. pdu];
        _stream!.Write(frame);
        ModbusDataSent?.Invoke(this, frame);
        while (true)
        {
            var header = new byte[7];
            _stream.ReadExactly(header);
            int replyLength = (header[4] << 8) | header[5];
            if (replyLength < 2 || replyLength > 254)
            {
                throw new IOException($"Invalid MBAP length {replyLength}.");
            }
            var body = new byte[replyLength - 1];
            _stream.ReadExactly(body);
            ModbusDataReceived?.Invoke(this, [.. header, .. body]);
            if (((header[0] << 8) | header[1]) == id)
            {
                return body;
            }
        }
    }

    /// <summary>One Modbus RTU exchange; the reply length follows from its function code</summary>
    private byte[] ExchangeRtu(byte[] pdu)
    {
        byte[] frame = [UnitIdentifier, .. pdu, 0, 0];
        ushort crc = Crc16(frame, frame.Length - 2);
        frame[^2] = (byte)crc;
        frame[^1] = (byte)(crc >> 8);
        _serialLine!.DiscardInBuffer();
        _serialLine.Write(frame, 0, frame.Length);
        ModbusDataSent?.Invoke(this, frame);

        var reply = new List<byte>(ReadSerial(2));
        int total = (reply[1] & 0x80) != 0 ? 5 : reply[1] <= 4 ? 0 : 8;
        if (total == 0)
        {
            reply.AddRange(ReadSerial(1));
            total = 5 + reply[2];
        }
        reply.AddRange(ReadSerial(total - reply.Count));
        byte[] adu = [.. reply];
        ModbusDataReceived?.Invoke(this, adu);

        crc = Crc16(adu, adu.Length - 2);
        if (adu[^2] != (byte)crc || adu[^1] != (byte)(crc >> 8))
        {
            throw new IOException("CRC error in the RTU reply.");
        }
        if (adu[0] != UnitIdentifier)
        {
            throw new IOException($"Reply from slave {adu[0]} instead of {UnitIdentifier}.");
        }
        return adu[1..^2];
    }

    /// <summary>Read exactly count bytes from the serial port; TimeoutException after ConnectionTimeout</summary>
    private byte[] ReadSerial(int count)
    {
        var buffer = new byte[count];
        for (int read = 0; read < count;)
        {
            read += _serialLine!.Read(buffer, read, count - read);
        }
        return buffer;
    }

    /// <summary>Function code followed by two big-endian 16-bit fields</summary>
    private static byte[] Header(byte function, int first, int second) =>
        [function, (byte)(first >> 8), (byte)first, (byte)(second >> 8), (byte)second];

    /// <summary>Check an address range against the Modbus limits</summary>
    private static void CheckRange(int startingAddress, int quantity, int maxQuantity)
    {
        if (startingAddress < 0 || startingAddress > ushort.MaxValue)
        {
            throw new ArgumentOutOfRangeException(nameof(startingAddress), startingAddress, "The address must be 0 to 65535.");
        }
        if (quantity < 1 || quantity > maxQuantity || startingAddress + quantity > ushort.MaxValue + 1)
        {
            throw new ArgumentOutOfRangeException(nameof(quantity), quantity, $"The quantity must be 1 to {maxQuantity} within the address space.");
        }
    }

    /// <summary>Modbus CRC-16 (initial 0xFFFF, reflected polynomial 0xA001), sent low byte first</summary>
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
}
