// Stands in for the MongoDB server: a small in-memory wire-protocol replacement for local runs and tests.
// This file: the in-memory databases, collections and open cursors. Callers hold Commands' lock while using them.
// Stored documents are never mutated in place (updates swap in a new document), so cursors and replies can share them.
using MongoDB.Bson;

namespace MongoServer;

public sealed class MongoError(int code, string codeName, string message) : Exception(message)
{
    public int Code { get; } = code;
    public string CodeName { get; } = codeName;
}

public sealed class Collection(string db, string name)
{
    public List<BsonDocument> Docs { get; } = new();
    public List<BsonDocument> Indexes { get; } = [new BsonDocument { { "v", 2 }, { "key", new BsonDocument("_id", 1) }, { "name", "_id_" } }];
    readonly Dictionary<BsonValue, BsonDocument> _byId = new(BsonOrder.EqualityComparer);

    public void Add(BsonDocument doc)
    {
        var id = doc["_id"];
        if (!_byId.TryAdd(id, doc))
            throw new MongoError(11000, "DuplicateKey", $"E11000 duplicate key error collection: {db}.{name} index: _id_ dup key: {{ _id: {id} }}");
        Docs.Add(doc);
    }

    public void Replace(BsonDocument old, BsonDocument replacement)
    {
        Docs[Docs.FindIndex(d => ReferenceEquals(d, old))] = replacement;
        _byId.Remove(old["_id"]);
        _byId[replacement["_id"]] = replacement;
    }

    public void Remove(IReadOnlyCollection<BsonDocument> docs)
    {
        var set = new HashSet<BsonDocument>(docs, ReferenceEqualityComparer.Instance);
        Docs.RemoveAll(set.Contains);
        foreach (var d in docs) _byId.Remove(d["_id"]);
    }
}

public sealed class Cursor(string ns, List<BsonDocument> docs, int position)
{
    public readonly string Ns = ns;
    public readonly List<BsonDocument> Docs = docs;
    public int Position = position;
}

public sealed class Store
{
    public Dictionary<string, Dictionary<string, Collection>> Databases { get; } = new();
    public Dictionary<long, Cursor> Cursors { get; } = new();
    long _lastCursorId = 1000;

    public Collection? Get(string db, string name) =>
        Databases.TryGetValue(db, out var colls) && colls.TryGetValue(name, out var c) ? c : null;

    public Collection GetOrCreate(string db, string name, out bool created)
    {
        created = false;
        if (!Databases.TryGetValue(db, out var colls)) Databases[db] = colls = new();
        if (colls.TryGetValue(name, out var c)) return c;
        if (name.Length == 0 || name.Contains('$') || name.Contains('\0'))
            throw new MongoError(73, "InvalidNamespace", $"Invalid collection name: {name}");
        created = true;
        return colls[name] = new Collection(db, name);
    }

    public Collection GetOrCreate(string db, string name) => GetOrCreate(db, name, out _);

    public bool Drop(string db, string name)
    {
        if (!Databases.TryGetValue(db, out var colls) || !colls.Remove(name)) return false;
        if (colls.Count == 0) Databases.Remove(db);
        return true;
    }

    public long OpenCursor(string ns, List<BsonDocument> docs, int position)
    {
        // Ids count up from 1001 in each Store, whereas MongoDB hands out unpredictable 64-bit
        // cursor ids.
        long id = ++_lastCursorId;
        Cursors[id] = new Cursor(ns, docs, position);
        return id;
    }
}
