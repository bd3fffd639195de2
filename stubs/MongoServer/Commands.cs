// Stands in for the MongoDB server: a small in-memory wire-protocol replacement for local runs and tests.
// This file: the database commands it answers, those the app's MongoDB driver sends: hello/isMaster, ping, createIndexes,
// drop, insert, update (one replacement a statement), delete, find, getMore and aggregate ($match, then $group with $sum).
// Filters take equality, $gte and $lte. One lock serialises the commands, so any number of connections may call Execute at once.
using MongoDB.Bson;

namespace MongoServer;

/// <summary>
/// Answers MongoDB database commands given as BSON documents and returns the reply document.
/// Execute holds one lock around Dispatch, which picks the handler by the command's first element
/// name. A MongoError becomes an error reply with its own code, and any other exception becomes a
/// BadValue reply. Reads filter the store's documents through Query, and results too large for one
/// batch are kept as store cursors that getMore pages through.
/// </summary>
public sealed class Commands(Store store)
{
    const int DefaultFirstBatch = 101, MaxBatchBytes = 15 * 1024 * 1024;
    readonly object _gate = new();

    public BsonDocument Execute(string db, BsonDocument command, int connectionId)
    {
        string name = command.ElementCount > 0 ? command.GetElement(0).Name : "";
        try
        {
            lock (_gate) return Dispatch(db, name, command, connectionId);
        }
        catch (MongoError e) { return Error(e.Code, e.CodeName, e.Message); }
        catch (Exception e) { return Error(2, "BadValue", $"{name}: {e.Message}"); } // e.g. a field of the wrong BSON type
    }

    static BsonDocument Error(int code, string codeName, string message) =>
        new() { { "ok", 0.0 }, { "errmsg", message }, { "code", code }, { "codeName", codeName } };

    static BsonDocument Ok(BsonDocument? fields = null)
    {
        var reply = fields ?? new BsonDocument();
        reply["ok"] = 1.0;
        return reply;
    }

    BsonDocument Dispatch(string db, string name, BsonDocument cmd, int connectionId)
    {
        string Coll() => cmd[0].IsString ? cmd[0].AsString : throw new MongoError(73, "InvalidNamespace", $"{name} needs a collection name");
        return name switch
        {
            "hello" or "isMaster" or "ismaster" => Hello(name, connectionId),
            "ping" => Ok(),
            "drop" => Drop(db, Coll()),
            "createIndexes" => CreateIndexes(db, Coll(), cmd),
            "insert" => Insert(db, Coll(), cmd),
            "update" => Update(db, Coll(), cmd),
            "delete" => Delete(db, Coll(), cmd),
            "find" => Find(db, Coll(), cmd),
            "getMore" => GetMore(cmd),
            "aggregate" => Aggregate(db, cmd),
            _ => Error(59, "CommandNotFound", $"no such command: '{name}'"),
        };
    }

    static MongoError NsNotFound() => new(26, "NamespaceNotFound", "ns not found");

    static BsonDocument Hello(string name, int connectionId) => Ok(new BsonDocument
    {
        { "helloOk", true },
        { name == "hello" ? "isWritablePrimary" : "ismaster", true },
        { "maxBsonObjectSize", 16 * 1024 * 1024 },
        { "maxMessageSizeBytes", 48_000_000 },
        { "maxWriteBatchSize", 100_000 },
        { "localTime", new BsonDateTime(DateTime.UtcNow) },
        { "logicalSessionTimeoutMinutes", 30 },
        { "connectionId", connectionId },
        { "minWireVersion", 0 },
        { "maxWireVersion", 21 },
        { "readOnly", false },
    });

    IEnumerable<BsonDocument> Query(string db, string coll, BsonDocument filter) =>
        (store.Get(db, coll)?.Docs ?? []).Where(d => Filter.Matches(d, filter));

    // ---- cursors ----

    BsonDocument CursorReply(string ns, List<BsonDocument> docs, BsonDocument cmd, bool singleBatch = false)
    {
        var cursorOptions = cmd.GetValue("cursor", new BsonDocument()).AsBsonDocument;
        int batchSize = cmd.GetValue("batchSize", cursorOptions.GetValue("batchSize", DefaultFirstBatch)).ToInt32();
        var batch = TakeBatch(docs, 0, batchSize);
        long id = !singleBatch && batch.Count < docs.Count ? store.OpenCursor(ns, docs, batch.Count) : 0;
        return Ok(new BsonDocument("cursor", new BsonDocument { { "firstBatch", batch }, { "id", id }, { "ns", ns } }));
    }

    static BsonArray TakeBatch(List<BsonDocument> docs, int position, int batchSize)
    {
        var batch = new BsonArray();
        long bytes = 0;
        for (int i = position; i < docs.Count && (batchSize <= 0 || batch.Count < batchSize); i++)
        {
            bytes += Program.Serialize(docs[i]).Length;
            if (bytes > MaxBatchBytes && batch.Count > 0) break;
            batch.Add(docs[i]);
        }
        return batch;
    }

    BsonDocument GetMore(BsonDocument cmd)
    {
        long id = cmd["getMore"].ToInt64();
        if (!store.Cursors.TryGetValue(id, out var cursor)) throw new MongoError(43, "CursorNotFound", $"cursor id {id} not found");
        var batch = TakeBatch(cursor.Docs, cursor.Position, cmd.GetValue("batchSize", 0).ToInt32());
        cursor.Position += batch.Count;
        if (cursor.Position >= cursor.Docs.Count) { store.Cursors.Remove(id); id = 0; }
        return Ok(new BsonDocument("cursor", new BsonDocument { { "nextBatch", batch }, { "id", id }, { "ns", cursor.Ns } }));
    }

    // ---- reads ----

    BsonDocument Find(string db, string coll, BsonDocument cmd)
    {
        var docs = Query(db, coll, cmd.GetValue("filter", new BsonDocument()).AsBsonDocument);
        var sort = cmd.GetValue("sort", new BsonDocument()).AsBsonDocument;
        if (sort.ElementCount > 0) docs = Shaping.Sort(docs, sort);
        long limit = cmd.GetValue("limit", 0).ToInt64();
        if (limit != 0) docs = docs.Take((int)Math.Min(Math.Abs(limit), int.MaxValue));
        return CursorReply($"{db}.{coll}", docs.ToList(), cmd, singleBatch: limit < 0 || cmd.GetValue("singleBatch", false).ToBoolean());
    }

    BsonDocument Aggregate(string db, BsonDocument cmd)
    {
        string coll = cmd[0].IsString ? cmd[0].AsString : throw new MongoError(2, "BadValue", "database-level aggregation is not supported");
        IEnumerable<BsonDocument> docs = store.Get(db, coll)?.Docs ?? [];
        foreach (var stage in cmd["pipeline"].AsBsonArray.Select(s => s.AsBsonDocument.GetElement(0)))
        {
            var arg = stage.Value;
            // Only $match and $group stages run here; any other stage, such as $sort or $project,
            // fails with code 40324, where MongoDB would run it.
            docs = stage.Name switch
            {
                "$match" => docs.Where(d => Filter.Matches(d, arg.AsBsonDocument)),
                "$group" => Group(docs, arg.AsBsonDocument),
                _ => throw new MongoError(40324, "Location40324", $"Unrecognized pipeline stage name: '{stage.Name}'"),
            };
        }
        return CursorReply($"{db}.{coll}", docs.ToList(), cmd);
    }

    static IEnumerable<BsonDocument> Group(IEnumerable<BsonDocument> docs, BsonDocument spec)
    {
        var accumulators = spec.Where(e => e.Name != "_id").Select(e => (e.Name, Op: e.Value.AsBsonDocument.GetElement(0))).ToList();
        var groups = new Dictionary<BsonValue, List<BsonValue?>[]>(BsonOrder.EqualityComparer);
        var order = new List<BsonValue>();
        foreach (var doc in docs)
        {
            var key = Expressions.Eval(spec["_id"]);
            if (!groups.TryGetValue(key, out var collected))
            {
                groups[key] = collected = accumulators.Select(_ => new List<BsonValue?>()).ToArray();
                order.Add(key);
            }
            for (int i = 0; i < accumulators.Count; i++)
                collected[i].Add(Expressions.Eval(accumulators[i].Op.Value));
        }
        foreach (var key in order)
        {
            var result = new BsonDocument("_id", key);
            for (int i = 0; i < accumulators.Count; i++)
                result[accumulators[i].Name] = Accumulate(accumulators[i].Op.Name, groups[key][i]);
            yield return result;
        }
    }

    static BsonValue Accumulate(string op, List<BsonValue?> values)
    {
        var numbers = values.OfType<BsonValue>().Where(v => v.IsNumeric).ToList();
        // Only $sum is handled; other group operators that MongoDB supports, such as $avg or $max,
        // fail with code 15952.
        switch (op)
        {
            case "$sum":
                if (numbers.Any(v => v.IsDecimal128)) return new BsonDecimal128(numbers.Sum(v => v.ToDecimal()));
                if (numbers.Any(v => v.IsDouble)) return numbers.Sum(v => v.ToDouble());
                long sum = numbers.Sum(v => v.ToInt64());
                return numbers.All(v => v.IsInt32) && sum is >= int.MinValue and <= int.MaxValue ? new BsonInt32((int)sum) : new BsonInt64(sum);
            default: throw new MongoError(15952, "Location15952", $"unknown group operator '{op}'");
        }
    }

    // ---- writes ----

    static BsonDocument WriteReply(int n, BsonArray errors, BsonDocument? extra = null)
    {
        var reply = extra ?? new BsonDocument();
        reply.InsertAt(0, new BsonElement("n", n));
        if (errors.Count > 0) reply["writeErrors"] = errors;
        return Ok(reply);
    }

    static BsonDocument WriteError(int index, MongoError e) =>
        new() { { "index", index }, { "code", e.Code }, { "codeName", e.CodeName }, { "errmsg", e.Message } };

    static BsonDocument WithId(BsonDocument doc)
    {
        if (!doc.TryGetValue("_id", out var id)) doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
        else if (doc.GetElement(0).Name != "_id") { doc.Remove("_id"); doc.InsertAt(0, new BsonElement("_id", id)); }
        if (doc["_id"] is BsonArray) throw new MongoError(2, "BadValue", "can't use an array for _id");
        return doc;
    }

    BsonDocument Insert(string db, string name, BsonDocument cmd)
    {
        var coll = store.GetOrCreate(db, name);
        bool ordered = cmd.GetValue("ordered", true).ToBoolean();
        var docs = cmd.GetValue("documents", new BsonArray()).AsBsonArray;
        var errors = new BsonArray();
        int n = 0;
        for (int i = 0; i < docs.Count && !(ordered && errors.Count > 0); i++)
        {
            try { coll.Add(WithId(docs[i].AsBsonDocument)); n++; }
            catch (MongoError e) { errors.Add(WriteError(i, e)); }
        }
        return WriteReply(n, errors);
    }

    BsonDocument Update(string db, string name, BsonDocument cmd)
    {
        bool ordered = cmd.GetValue("ordered", true).ToBoolean();
        var statements = cmd.GetValue("updates", new BsonArray()).AsBsonArray;
        var errors = new BsonArray();
        int n = 0, modified = 0;
        for (int i = 0; i < statements.Count && !(ordered && errors.Count > 0); i++)
        {
            try
            {
                var s = statements[i].AsBsonDocument;
                var filter = s.GetValue("q", new BsonDocument()).AsBsonDocument;
                // Only replacement documents are accepted, and multi or upsert statements fail
                // with FailedToParse, while MongoDB also applies operator updates such as $set,
                // multi-document updates and upserts.
                var update = s["u"] is BsonDocument u && Updates.IsReplacement(u) ? u
                    : throw new MongoError(9, "FailedToParse", "only replacement-style updates are supported");
                if (s.GetValue("multi", false).ToBoolean() || s.GetValue("upsert", false).ToBoolean())
                    throw new MongoError(9, "FailedToParse", "multi and upsert updates are not supported");
                foreach (var target in Query(db, name, filter).Take(1).ToList())
                {
                    var after = Updates.Replace(target, update);
                    n++;
                    if (Program.Serialize(after).AsSpan().SequenceEqual(Program.Serialize(target))) continue;
                    store.Get(db, name)!.Replace(target, after);
                    modified++;
                }
            }
            catch (MongoError e) { errors.Add(WriteError(i, e)); }
        }
        return WriteReply(n, errors, new BsonDocument("nModified", modified));
    }

    BsonDocument Delete(string db, string name, BsonDocument cmd)
    {
        var statements = cmd.GetValue("deletes", new BsonArray()).AsBsonArray;
        int n = 0;
        foreach (var s in statements.Select(x => x.AsBsonDocument))
        {
            var matches = Query(db, name, s.GetValue("q", new BsonDocument()).AsBsonDocument);
            // A limit of 1 removes the first match, and any other limit removes every match;
            // MongoDB accepts only 0 or 1 here.
            var targets = (s.GetValue("limit", 0).ToInt32() == 1 ? matches.Take(1) : matches).ToList();
            store.Get(db, name)?.Remove(targets);
            n += targets.Count;
        }
        return WriteReply(n, new BsonArray());
    }

    // ---- catalog ----

    BsonDocument Drop(string db, string name)
    {
        var coll = store.Get(db, name) ?? throw NsNotFound();
        store.Drop(db, name);
        return Ok(new BsonDocument { { "nIndexesWas", coll.Indexes.Count }, { "ns", $"{db}.{name}" } });
    }

    BsonDocument CreateIndexes(string db, string name, BsonDocument cmd)
    {
        var coll = store.GetOrCreate(db, name, out bool created);
        int before = coll.Indexes.Count;
        foreach (var spec in cmd["indexes"].AsBsonArray.Select(x => x.AsBsonDocument))
        {
            var key = spec["key"].AsBsonDocument;
            string indexName = spec.GetValue("name", string.Join("_", key.Select(e => $"{e.Name}_{e.Value}"))).AsString;
            // An index whose name or key matches an existing one is skipped, whereas MongoDB
            // reports a conflict when only the name or only the key matches.
            if (coll.Indexes.Any(i => i["name"] == indexName || BsonOrder.Compare(i["key"], key) == 0)) continue;
            var index = new BsonDocument { { "v", 2 }, { "key", key }, { "name", indexName } };
            index.AddRange(spec.Where(e => e.Name is not ("key" or "name" or "v")));
            coll.Indexes.Add(index);
        }
        return Ok(new BsonDocument
        {
            { "numIndexesBefore", before }, { "numIndexesAfter", coll.Indexes.Count }, { "createdCollectionAutomatically", created },
        });
    }
}
