// Stands in for the MongoDB server: a small in-memory wire-protocol replacement for local runs and tests.
// This file: the database commands. One lock serialises them, so any number of connections may call Execute at once.
using MongoDB.Bson;

namespace MongoServer;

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
            "ping" or "endSessions" or "killAllSessions" => Ok(),
            "buildInfo" or "buildinfo" => Ok(new BsonDocument
            {
                { "version", "7.0.0" }, { "gitVersion", "in-memory-stand-in" }, { "versionArray", new BsonArray { 7, 0, 0, 0 } },
                { "bits", 64 }, { "debug", false }, { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "storageEngines", new BsonArray { "inMemory" } },
            }),
            "listDatabases" => ListDatabases(cmd),
            "listCollections" => ListCollections(db, cmd),
            "create" => Create(db, Coll()),
            "drop" => Drop(db, Coll()),
            "dropDatabase" => Ok(new BsonDocument("dropped", store.Databases.Remove(db) ? db : BsonNull.Value)),
            "createIndexes" => CreateIndexes(db, Coll(), cmd),
            "listIndexes" => CursorReply($"{db}.{Coll()}", (store.Get(db, Coll()) ?? throw NsNotFound()).Indexes.ToList(), cmd),
            "insert" => Insert(db, Coll(), cmd),
            "update" => Update(db, Coll(), cmd),
            "delete" => Delete(db, Coll(), cmd),
            "find" => Find(db, Coll(), cmd),
            "getMore" => GetMore(cmd),
            "killCursors" => KillCursors(cmd),
            "count" => Ok(new BsonDocument("n", Count(Query(db, Coll(), cmd.GetValue("query", new BsonDocument()).AsBsonDocument), cmd))),
            "distinct" => Distinct(db, Coll(), cmd),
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

    static int Count(IEnumerable<BsonDocument> docs, BsonDocument cmd)
    {
        docs = docs.Skip(cmd.GetValue("skip", 0).ToInt32());
        int limit = Math.Abs(cmd.GetValue("limit", 0).ToInt32());
        return (limit > 0 ? docs.Take(limit) : docs).Count();
    }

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

    BsonDocument KillCursors(BsonDocument cmd)
    {
        var killed = new BsonArray();
        var notFound = new BsonArray();
        foreach (var id in cmd["cursors"].AsBsonArray)
            (store.Cursors.Remove(id.ToInt64()) ? killed : notFound).Add(id);
        return Ok(new BsonDocument
        {
            { "cursorsKilled", killed }, { "cursorsNotFound", notFound }, { "cursorsAlive", new BsonArray() }, { "cursorsUnknown", new BsonArray() },
        });
    }

    // ---- reads ----

    BsonDocument Find(string db, string coll, BsonDocument cmd)
    {
        var docs = Query(db, coll, cmd.GetValue("filter", new BsonDocument()).AsBsonDocument);
        var sort = cmd.GetValue("sort", new BsonDocument()).AsBsonDocument;
        if (sort.ElementCount > 0) docs = Shaping.Sort(docs, sort);
        docs = docs.Skip(cmd.GetValue("skip", 0).ToInt32());
        long limit = cmd.GetValue("limit", 0).ToInt64();
        if (limit != 0) docs = docs.Take((int)Math.Min(Math.Abs(limit), int.MaxValue));
        var projection = cmd.GetValue("projection", new BsonDocument()).AsBsonDocument;
        var result = docs.Select(d => Shaping.Project(d, projection)).ToList();
        return CursorReply($"{db}.{coll}", result, cmd, singleBatch: limit < 0 || cmd.GetValue("singleBatch", false).ToBoolean());
    }

    BsonDocument Distinct(string db, string coll, BsonDocument cmd)
    {
        var values = new List<BsonValue>();
        var seen = new HashSet<BsonValue>(BsonOrder.EqualityComparer);
        foreach (var doc in Query(db, coll, cmd.GetValue("query", new BsonDocument()).AsBsonDocument))
            foreach (var v in Filter.Resolve(doc, cmd["key"].AsString))
                foreach (var x in v is BsonArray a ? a : v is null ? [] : [v])
                    if (seen.Add(x)) values.Add(x);
        return Ok(new BsonDocument("values", new BsonArray(values)));
    }

    BsonDocument Aggregate(string db, BsonDocument cmd)
    {
        string coll = cmd[0].IsString ? cmd[0].AsString : throw new MongoError(2, "BadValue", "database-level aggregation is not supported");
        IEnumerable<BsonDocument> docs = store.Get(db, coll)?.Docs ?? [];
        foreach (var stage in cmd["pipeline"].AsBsonArray.Select(s => s.AsBsonDocument.GetElement(0)))
        {
            var arg = stage.Value;
            docs = stage.Name switch
            {
                "$match" => docs.Where(d => Filter.Matches(d, arg.AsBsonDocument)),
                "$skip" => docs.Skip(arg.ToInt32()),
                "$limit" => docs.Take(arg.ToInt32()),
                "$sort" => Shaping.Sort(docs, arg.AsBsonDocument),
                "$project" => docs.Select(d => Shaping.Project(d, arg.AsBsonDocument)),
                "$count" => new[] { new BsonDocument(arg.AsString, docs.Count()) }.Where(d => d[0].AsInt32 > 0),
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
            var key = Expressions.Eval(spec["_id"], doc) ?? BsonNull.Value;
            if (!groups.TryGetValue(key, out var collected))
            {
                groups[key] = collected = accumulators.Select(_ => new List<BsonValue?>()).ToArray();
                order.Add(key);
            }
            for (int i = 0; i < accumulators.Count; i++)
                collected[i].Add(accumulators[i].Op.Name == "$count" ? 1 : Expressions.Eval(accumulators[i].Op.Value, doc));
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
        var present = values.OfType<BsonValue>().Where(v => !v.IsBsonNull).ToList();
        var numbers = present.Where(v => v.IsNumeric).ToList();
        switch (op)
        {
            case "$sum" or "$count":
                if (numbers.Any(v => v.IsDecimal128)) return new BsonDecimal128(numbers.Sum(v => v.ToDecimal()));
                if (numbers.Any(v => v.IsDouble)) return numbers.Sum(v => v.ToDouble());
                long sum = numbers.Sum(v => v.ToInt64());
                return numbers.All(v => v.IsInt32) && sum is >= int.MinValue and <= int.MaxValue ? new BsonInt32((int)sum) : new BsonInt64(sum);
            case "$avg": return numbers.Count == 0 ? BsonNull.Value : numbers.Average(v => v.ToDouble());
            case "$min": return present.Count == 0 ? BsonNull.Value : present.Aggregate((a, b) => BsonOrder.Compare(b, a) < 0 ? b : a);
            case "$max": return present.Count == 0 ? BsonNull.Value : present.Aggregate((a, b) => BsonOrder.Compare(b, a) > 0 ? b : a);
            case "$first": return values.Count == 0 ? BsonNull.Value : values[0] ?? BsonNull.Value;
            case "$last": return values.Count == 0 ? BsonNull.Value : values[^1] ?? BsonNull.Value;
            case "$push": return new BsonArray(values.OfType<BsonValue>());
            case "$addToSet": return new BsonArray(values.OfType<BsonValue>().Distinct(BsonOrder.EqualityComparer));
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
        var upserted = new BsonArray();
        int n = 0, modified = 0;
        for (int i = 0; i < statements.Count && !(ordered && errors.Count > 0); i++)
        {
            try
            {
                var s = statements[i].AsBsonDocument;
                var filter = s.GetValue("q", new BsonDocument()).AsBsonDocument;
                var update = s["u"] is BsonDocument u ? u : throw new MongoError(9, "FailedToParse", "pipeline-style updates are not supported");
                bool multi = s.GetValue("multi", false).ToBoolean();
                if (multi && Updates.IsReplacement(update))
                    throw new MongoError(9, "FailedToParse", "multi update is not supported for replacement-style update");
                var matches = Query(db, name, filter);
                var targets = (multi ? matches : matches.Take(1)).ToList();
                if (targets.Count == 0 && s.GetValue("upsert", false).ToBoolean())
                {
                    var doc = WithId(Updates.Apply(Updates.SeedFromFilter(filter), update, isInsert: true));
                    store.GetOrCreate(db, name).Add(doc);
                    upserted.Add(new BsonDocument { { "index", i }, { "_id", doc["_id"] } });
                    n++;
                    continue;
                }
                foreach (var target in targets)
                {
                    var after = Updates.Apply(target, update, isInsert: false);
                    n++;
                    if (Program.Serialize(after).AsSpan().SequenceEqual(Program.Serialize(target))) continue;
                    store.Get(db, name)!.Replace(target, after);
                    modified++;
                }
            }
            catch (MongoError e) { errors.Add(WriteError(i, e)); }
        }
        var extra = new BsonDocument("nModified", modified);
        if (upserted.Count > 0) extra["upserted"] = upserted;
        return WriteReply(n, errors, extra);
    }

    BsonDocument Delete(string db, string name, BsonDocument cmd)
    {
        var statements = cmd.GetValue("deletes", new BsonArray()).AsBsonArray;
        int n = 0;
        foreach (var s in statements.Select(x => x.AsBsonDocument))
        {
            var matches = Query(db, name, s.GetValue("q", new BsonDocument()).AsBsonDocument);
            var targets = (s.GetValue("limit", 0).ToInt32() == 1 ? matches.Take(1) : matches).ToList();
            store.Get(db, name)?.Remove(targets);
            n += targets.Count;
        }
        return WriteReply(n, new BsonArray());
    }

    // ---- catalog ----

    BsonDocument ListDatabases(BsonDocument cmd)
    {
        var filter = cmd.GetValue("filter", new BsonDocument()).AsBsonDocument;
        bool nameOnly = cmd.GetValue("nameOnly", false).ToBoolean();
        var dbs = store.Databases.Select(kv =>
        {
            long size = kv.Value.Values.Sum(c => c.Docs.Sum(d => (long)Program.Serialize(d).Length));
            return nameOnly ? new BsonDocument("name", kv.Key)
                : new BsonDocument { { "name", kv.Key }, { "sizeOnDisk", size }, { "empty", size == 0 } };
        }).Where(d => Filter.Matches(d, filter)).ToList();
        var reply = new BsonDocument("databases", new BsonArray(dbs));
        if (!nameOnly) reply["totalSize"] = dbs.Sum(d => d["sizeOnDisk"].ToInt64());
        return Ok(reply);
    }

    BsonDocument ListCollections(string db, BsonDocument cmd)
    {
        var filter = cmd.GetValue("filter", new BsonDocument()).AsBsonDocument;
        bool nameOnly = cmd.GetValue("nameOnly", false).ToBoolean();
        var colls = store.Databases.GetValueOrDefault(db) ?? new Dictionary<string, Collection>();
        var docs = colls.Select(kv => nameOnly
            ? new BsonDocument { { "name", kv.Key }, { "type", "collection" } }
            : new BsonDocument
            {
                { "name", kv.Key }, { "type", "collection" }, { "options", kv.Value.Options },
                { "info", new BsonDocument { { "readOnly", false }, { "uuid", new BsonBinaryData(kv.Value.Uuid, GuidRepresentation.Standard) } } },
                { "idIndex", kv.Value.Indexes[0] },
            }).Where(d => Filter.Matches(d, filter)).ToList();
        return CursorReply($"{db}.$cmd.listCollections", docs, cmd);
    }

    BsonDocument Create(string db, string name)
    {
        store.GetOrCreate(db, name, out bool created);
        return created ? Ok() : Error(48, "NamespaceExists", $"Collection {db}.{name} already exists.");
    }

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
