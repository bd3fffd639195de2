// Stands in for the MongoDB server: a small in-memory wire-protocol replacement for local runs and tests.
// This file: TCP listener and wire-protocol framing (OP_QUERY / OP_REPLY for the handshake, OP_MSG for everything else).
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

namespace MongoServer;

public static class Program
{
    const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
    const int MaxMessageSize = 48_000_000;
    static int _lastConnectionId, _lastRequestId;

    public static async Task Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 27017;
        var commands = new Commands(new Store());
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"MongoServer (in-memory stand-in) listening on 127.0.0.1:{port}");
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            int connectionId = Interlocked.Increment(ref _lastConnectionId);
            _ = Task.Run(() => ServeAsync(client, commands, connectionId));
        }
    }

    static async Task ServeAsync(TcpClient client, Commands commands, int connectionId)
    {
        using var _ = client;
        client.NoDelay = true;
        var stream = client.GetStream();
        var header = new byte[16];
        try
        {
            while (await stream.ReadAtLeastAsync(header, 16, throwOnEndOfStream: false) == 16)
            {
                int length = BinaryPrimitives.ReadInt32LittleEndian(header);
                int requestId = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4));
                int opCode = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(12));
                if (length < 16 || length > MaxMessageSize) return;
                var body = new byte[length - 16];
                await stream.ReadExactlyAsync(body);
                byte[]? reply = opCode switch
                {
                    OpQuery => HandleQuery(body, requestId, commands, connectionId),
                    OpMsg => HandleMsg(body, requestId, commands, connectionId),
                    _ => throw new InvalidDataException($"unsupported opcode {opCode}"),
                };
                if (reply != null) await stream.WriteAsync(reply);
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or InvalidDataException or SocketException)
        {
            if (e is InvalidDataException) Console.Error.WriteLine($"connection {connectionId}: {e.Message}");
        }
    }

    // OP_QUERY: int32 flags, cstring fullCollectionName, int32 skip, int32 numberToReturn, document query [, fields].
    static byte[] HandleQuery(byte[] body, int requestId, Commands commands, int connectionId)
    {
        int pos = 4;
        string ns = ReadCString(body, ref pos);
        pos += 8;
        var query = ReadDocument(body, ref pos);
        BsonDocument result;
        if (ns.EndsWith(".$cmd"))
        {
            if (query.TryGetValue("$query", out var inner) && inner is BsonDocument wrapped) query = wrapped;
            result = commands.Execute(ns[..^5], query, connectionId);
        }
        else
            result = new BsonDocument { { "$err", "OP_QUERY is only supported for commands" }, { "code", 352 }, { "ok", 0.0 } };

        var doc = Serialize(result);
        var reply = new byte[16 + 20 + doc.Length];
        WriteHeader(reply, requestId, OpReply);
        BinaryPrimitives.WriteInt32LittleEndian(reply.AsSpan(16), ns.EndsWith(".$cmd") ? 0 : 2); // responseFlags (2 = QueryFailure)
        BinaryPrimitives.WriteInt64LittleEndian(reply.AsSpan(20), 0);                              // cursorID
        BinaryPrimitives.WriteInt32LittleEndian(reply.AsSpan(28), 0);                              // startingFrom
        BinaryPrimitives.WriteInt32LittleEndian(reply.AsSpan(32), 1);                              // numberReturned
        doc.CopyTo(reply, 36);
        return reply;
    }

    // OP_MSG: uint32 flagBits, then sections (kind 0: one body document; kind 1: int32 size, cstring identifier, documents).
    static byte[]? HandleMsg(byte[] body, int requestId, Commands commands, int connectionId)
    {
        uint flags = BinaryPrimitives.ReadUInt32LittleEndian(body);
        int end = (flags & 1) != 0 ? body.Length - 4 : body.Length; // checksumPresent: trailing CRC-32C, not checked
        int pos = 4;
        BsonDocument? command = null;
        var sequences = new List<(string Name, BsonArray Docs)>();
        while (pos < end)
        {
            byte kind = body[pos++];
            if (kind == 0) command = ReadDocument(body, ref pos);
            else if (kind == 1)
            {
                int sectionEnd = pos + BinaryPrimitives.ReadInt32LittleEndian(body.AsSpan(pos));
                pos += 4;
                var docs = new BsonArray();
                sequences.Add((ReadCString(body, ref pos), docs));
                while (pos < sectionEnd) docs.Add(ReadDocument(body, ref pos));
            }
            else throw new InvalidDataException($"unknown OP_MSG section kind {kind}");
        }
        if (command == null) throw new InvalidDataException("OP_MSG without a body section");
        foreach (var (name, docs) in sequences) command[name] = docs;

        // A body without $db runs against admin here, whereas MongoDB rejects an OP_MSG command
        // that lacks $db.
        string db = command.GetValue("$db", "admin").AsString;
        var result = commands.Execute(db, command, connectionId);
        if ((flags & 2) != 0) return null; // moreToCome: the client expects no reply

        var doc = Serialize(result);
        var reply = new byte[16 + 5 + doc.Length];
        WriteHeader(reply, requestId, OpMsg);
        BinaryPrimitives.WriteUInt32LittleEndian(reply.AsSpan(16), 0);
        reply[20] = 0;
        doc.CopyTo(reply, 21);
        return reply;
    }

    static void WriteHeader(byte[] message, int responseTo, int opCode)
    {
        BinaryPrimitives.WriteInt32LittleEndian(message, message.Length);
        BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(4), Interlocked.Increment(ref _lastRequestId));
        BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(8), responseTo);
        BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(12), opCode);
    }

    static string ReadCString(byte[] buffer, ref int pos)
    {
        int zero = Array.IndexOf(buffer, (byte)0, pos);
        if (zero < 0) throw new InvalidDataException("unterminated cstring");
        var s = Encoding.UTF8.GetString(buffer, pos, zero - pos);
        pos = zero + 1;
        return s;
    }

    static readonly BsonBinaryReaderSettings ReaderSettings = new() { MaxDocumentSize = MaxMessageSize };
    static readonly BsonBinaryWriterSettings WriterSettings = new() { MaxDocumentSize = MaxMessageSize };

    static BsonDocument ReadDocument(byte[] buffer, ref int pos)
    {
        int size = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(pos));
        using var reader = new BsonBinaryReader(new MemoryStream(buffer, pos, size, writable: false), ReaderSettings);
        pos += size;
        return BsonSerializer.Deserialize<BsonDocument>(reader);
    }

    public static byte[] Serialize(BsonDocument doc)
    {
        using var ms = new MemoryStream();
        using (var writer = new BsonBinaryWriter(ms, WriterSettings)) BsonSerializer.Serialize(writer, doc);
        return ms.ToArray();
    }
}
