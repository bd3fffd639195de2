// Stands in for the MongoDB server: a small in-memory wire-protocol replacement for local runs and tests.
// This file: dotted-path editing and the update operators ($set, $unset, $inc, $push, ...) plus replacement updates.
using MongoDB.Bson;

namespace MongoServer;

public static class Paths
{
    static MongoError NotViable(string path) => new(28, "PathNotViable", $"Cannot create field along path '{path}'");

    /// <summary>The container holding the last segment of the path, creating subdocuments on the way if asked.</summary>
    static BsonValue? Parent(BsonDocument doc, string[] parts, bool create, string path)
    {
        BsonValue current = doc;
        foreach (var part in parts[..^1])
        {
            BsonValue? next = current switch
            {
                BsonDocument d => d.GetValue(part, null),
                BsonArray a when int.TryParse(part, out int i) && i >= 0 => i < a.Count ? a[i] : null,
                BsonArray => throw NotViable(path),
                _ => null,
            };
            if (next is null || next.IsBsonNull)
            {
                if (!create) return null;
                next = new BsonDocument();
                SetChild(current, part, next, path);
            }
            else if (next is not (BsonDocument or BsonArray))
            {
                if (!create) return null;
                throw NotViable(path);
            }
            current = next;
        }
        return current;
    }

    static void SetChild(BsonValue container, string name, BsonValue value, string path)
    {
        if (container is BsonDocument d) { d[name] = value; return; }
        if (container is not BsonArray a || !int.TryParse(name, out int i) || i < 0) throw NotViable(path);
        while (a.Count <= i) a.Add(BsonNull.Value);
        a[i] = value;
    }

    public static BsonValue? Get(BsonDocument doc, string path)
    {
        var parts = path.Split('.');
        return Parent(doc, parts, false, path) switch
        {
            BsonDocument d => d.GetValue(parts[^1], null),
            BsonArray a when int.TryParse(parts[^1], out int i) && i >= 0 && i < a.Count => a[i],
            _ => null,
        };
    }

    public static void Set(BsonDocument doc, string path, BsonValue value)
    {
        var parts = path.Split('.');
        SetChild(Parent(doc, parts, true, path)!, parts[^1], value, path);
    }

    public static void Remove(BsonDocument doc, string path)
    {
        var parts = path.Split('.');
        switch (Parent(doc, parts, false, path))
        {
            case BsonDocument d: d.Remove(parts[^1]); break;
            case BsonArray a when int.TryParse(parts[^1], out int i) && i >= 0 && i < a.Count: a[i] = BsonNull.Value; break;
        }
    }
}

public static class Updates
{
    public static bool IsReplacement(BsonDocument update) => !Filter.IsOperatorDocument(update);

    /// <summary>The document after the update; the original is left untouched.</summary>
    public static BsonDocument Apply(BsonDocument original, BsonDocument update, bool isInsert)
    {
        if (IsReplacement(update))
        {
            var replaced = new BsonDocument();
            if (original.TryGetValue("_id", out var id))
            {
                if (update.TryGetValue("_id", out var newId) && BsonOrder.Compare(id, newId) != 0)
                    throw ImmutableId();
                replaced["_id"] = id;
            }
            foreach (var e in update)
                if (e.Name != "_id") replaced[e.Name] = e.Value;
                else if (!replaced.Contains("_id")) replaced["_id"] = e.Value;
            return replaced;
        }

        var doc = original.DeepClone().AsBsonDocument;
        foreach (var op in update)
            foreach (var field in op.Value.AsBsonDocument)
                ApplyOperator(doc, op.Name, field.Name, field.Value, isInsert);
        if (!isInsert && original.TryGetValue("_id", out var before) &&
            (!doc.TryGetValue("_id", out var after) || BsonOrder.Compare(before, after) != 0))
            throw ImmutableId();
        return doc;
    }

    static MongoError ImmutableId() => new(66, "ImmutableField", "Performing an update on the path '_id' would modify the immutable field '_id'");

    static void ApplyOperator(BsonDocument doc, string op, string path, BsonValue arg, bool isInsert)
    {
        var current = Paths.Get(doc, path);
        switch (op)
        {
            case "$set": Paths.Set(doc, path, arg); break;
            case "$setOnInsert": if (isInsert) Paths.Set(doc, path, arg); break;
            case "$unset": Paths.Remove(doc, path); break;
            case "$inc": Paths.Set(doc, path, current is null ? arg : Add(current, arg, path)); break;
            case "$min": if (current is null || BsonOrder.Compare(arg, current) < 0) Paths.Set(doc, path, arg); break;
            case "$max": if (current is null || BsonOrder.Compare(arg, current) > 0) Paths.Set(doc, path, arg); break;
            case "$push":
            case "$addToSet":
                var array = current switch
                {
                    null => new BsonArray(),
                    BsonArray a => a,
                    _ => throw new MongoError(14, "TypeMismatch", $"The field '{path}' must be an array"),
                };
                var items = arg is BsonDocument d && d.Contains("$each") ? d["$each"].AsBsonArray : new BsonArray { arg };
                foreach (var item in items)
                    if (op == "$push" || !array.Any(x => BsonOrder.Compare(x, item) == 0)) array.Add(item);
                Paths.Set(doc, path, array);
                break;
            case "$pull":
                if (current is BsonArray pulled) Paths.Set(doc, path, new BsonArray(pulled.Where(x => !Filter.ValueMatches(x, arg))));
                break;
            default: throw new MongoError(9, "FailedToParse", $"Unknown modifier: {op}");
        }
    }

    static BsonValue Add(BsonValue a, BsonValue b, string path)
    {
        if (!a.IsNumeric || !b.IsNumeric) throw new MongoError(14, "TypeMismatch", $"Cannot apply $inc to a value of non-numeric type at '{path}'");
        if (a.IsDecimal128 || b.IsDecimal128) return new BsonDecimal128(a.ToDecimal() + b.ToDecimal());
        if (a.IsDouble || b.IsDouble) return new BsonDouble(a.ToDouble() + b.ToDouble());
        long sum = a.ToInt64() + b.ToInt64();
        return a.IsInt32 && b.IsInt32 && sum is >= int.MinValue and <= int.MaxValue ? new BsonInt32((int)sum) : new BsonInt64(sum);
    }

    /// <summary>The starting document of an upsert: the equality conditions of the filter.</summary>
    public static BsonDocument SeedFromFilter(BsonDocument filter)
    {
        var seed = new BsonDocument();
        void Walk(BsonDocument f)
        {
            foreach (var e in f)
            {
                if (e.Name == "$and") foreach (var sub in e.Value.AsBsonArray) Walk(sub.AsBsonDocument);
                else if (e.Name.StartsWith('$') || e.Value is BsonRegularExpression) continue;
                else if (!Filter.IsOperatorDocument(e.Value)) Paths.Set(seed, e.Name, e.Value);
                else if (e.Value.AsBsonDocument.TryGetValue("$eq", out var eq)) Paths.Set(seed, e.Name, eq);
            }
        }
        Walk(filter);
        return seed;
    }
}
