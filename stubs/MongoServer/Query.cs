// Stands in for the MongoDB server: a small in-memory wire-protocol replacement for local runs and tests.
// This file: BSON ordering, query filters (equality, $gte and $lte), sorting and the literal aggregation expression.
using MongoDB.Bson;

namespace MongoServer;

/// <summary>MongoDB's cross-type order: MinKey, Null, Numbers, String, Object, Array, BinData, ObjectId, Boolean, Date, Timestamp, Regex, MaxKey.</summary>
public static class BsonOrder
{
    public static int Rank(BsonValue v) => v.BsonType switch
    {
        BsonType.MinKey => 0,
        BsonType.Null or BsonType.Undefined => 1,
        BsonType.Int32 or BsonType.Int64 or BsonType.Double or BsonType.Decimal128 => 2,
        BsonType.String or BsonType.Symbol => 3,
        BsonType.Document => 4,
        BsonType.Array => 5,
        BsonType.Binary => 6,
        BsonType.ObjectId => 7,
        BsonType.Boolean => 8,
        BsonType.DateTime => 9,
        BsonType.Timestamp => 10,
        BsonType.RegularExpression => 11,
        BsonType.JavaScript or BsonType.JavaScriptWithScope => 12,
        _ => 13, // MaxKey
    };

    static string Text(BsonValue v) => v is BsonSymbol s ? s.Name : v.AsString;

    public static int Compare(BsonValue a, BsonValue b)
    {
        int rank = Rank(a), c = rank.CompareTo(Rank(b));
        if (c != 0) return c;
        switch (rank)
        {
            case 2: return CompareNumbers(a, b);
            case 3: return Math.Sign(string.CompareOrdinal(Text(a), Text(b)));
            case 4:
            {
                BsonDocument x = a.AsBsonDocument, y = b.AsBsonDocument;
                for (int i = 0; i < Math.Min(x.ElementCount, y.ElementCount); i++)
                {
                    BsonElement ex = x.GetElement(i), ey = y.GetElement(i);
                    if ((c = Rank(ex.Value).CompareTo(Rank(ey.Value))) != 0) return c;
                    if ((c = Math.Sign(string.CompareOrdinal(ex.Name, ey.Name))) != 0) return c;
                    if ((c = Compare(ex.Value, ey.Value)) != 0) return c;
                }
                return x.ElementCount.CompareTo(y.ElementCount);
            }
            case 5:
            {
                BsonArray x = a.AsBsonArray, y = b.AsBsonArray;
                for (int i = 0; i < Math.Min(x.Count, y.Count); i++)
                    if ((c = Compare(x[i], y[i])) != 0) return c;
                return x.Count.CompareTo(y.Count);
            }
            case 6:
            {
                BsonBinaryData x = a.AsBsonBinaryData, y = b.AsBsonBinaryData;
                if ((c = x.Bytes.Length.CompareTo(y.Bytes.Length)) != 0) return c;
                if ((c = ((byte)x.SubType).CompareTo((byte)y.SubType)) != 0) return c;
                return Math.Sign(x.Bytes.AsSpan().SequenceCompareTo(y.Bytes));
            }
            case 7: return a.AsObjectId.CompareTo(b.AsObjectId);
            case 8: return a.AsBoolean.CompareTo(b.AsBoolean);
            case 9: return a.AsBsonDateTime.MillisecondsSinceEpoch.CompareTo(b.AsBsonDateTime.MillisecondsSinceEpoch);
            case 10: return ((ulong)a.AsBsonTimestamp.Value).CompareTo((ulong)b.AsBsonTimestamp.Value);
            case 11:
            {
                BsonRegularExpression x = a.AsBsonRegularExpression, y = b.AsBsonRegularExpression;
                c = string.CompareOrdinal(x.Pattern, y.Pattern);
                return Math.Sign(c != 0 ? c : string.CompareOrdinal(x.Options, y.Options));
            }
            case 12: return Math.Sign(string.CompareOrdinal(a.AsBsonJavaScript.Code, b.AsBsonJavaScript.Code));
            default: return 0;
        }
    }

    static int CompareNumbers(BsonValue a, BsonValue b)
    {
        if (a.IsDecimal128 || b.IsDecimal128)
        {
            try { return a.ToDecimal().CompareTo(b.ToDecimal()); }
            catch (Exception e) when (e is OverflowException or InvalidCastException) { }
        }
        if (a.BsonType is BsonType.Int32 or BsonType.Int64 && b.BsonType is BsonType.Int32 or BsonType.Int64)
            return a.ToInt64().CompareTo(b.ToInt64());
        double x = a.ToDouble(), y = b.ToDouble();
        return x.CompareTo(y); // double.CompareTo puts NaN below every number, as MongoDB does
    }

    public static IEqualityComparer<BsonValue> EqualityComparer { get; } = new ValueComparer();

    sealed class ValueComparer : IEqualityComparer<BsonValue>
    {
        public bool Equals(BsonValue? x, BsonValue? y) => x is not null && y is not null && Compare(x, y) == 0;
        public int GetHashCode(BsonValue v) => Rank(v) switch
        {
            2 => v.ToDouble().GetHashCode(),
            3 => Text(v).GetHashCode(),
            1 or 4 or 5 => Rank(v),
            _ => v.GetHashCode(),
        };
    }
}

public static class Filter
{
    /// <summary>Values found at a dotted path; null stands for a missing field. Arrays of subdocuments are descended into.</summary>
    public static List<BsonValue?> Resolve(BsonValue doc, string path)
    {
        var found = new List<BsonValue?>();
        Walk(doc, path.Split('.'), 0, found);
        return found;
    }

    static void Walk(BsonValue? v, string[] parts, int i, List<BsonValue?> found)
    {
        if (i == parts.Length) { found.Add(v); return; }
        switch (v)
        {
            case BsonDocument d:
                Walk(d.TryGetValue(parts[i], out var child) ? child : null, parts, i + 1, found);
                break;
            case BsonArray a:
                if (int.TryParse(parts[i], out int index) && index >= 0 && index < a.Count) Walk(a[index], parts, i + 1, found);
                foreach (var element in a)
                    if (element is BsonDocument) Walk(element, parts, i, found);
                break;
            default:
                found.Add(null);
                break;
        }
    }

    /// <summary>Each value, and the elements of those that are arrays (MongoDB's implicit array matching).</summary>
    static IEnumerable<BsonValue> Expand(List<BsonValue?> values)
    {
        foreach (var v in values)
        {
            if (v is null) continue;
            yield return v;
            if (v is BsonArray a) foreach (var e in a) yield return e;
        }
    }

    public static bool Matches(BsonDocument doc, BsonDocument filter) => filter.All(e => MatchesElement(doc, e.Name, e.Value));

    static bool MatchesElement(BsonDocument doc, string name, BsonValue condition)
    {
        // Top-level operators such as $and, $or and $nor, which MongoDB accepts, are rejected here
        // with BadValue.
        if (name.StartsWith('$')) throw new MongoError(2, "BadValue", $"unknown top level operator: {name}");
        var values = Resolve(doc, name);
        if (IsOperatorDocument(condition))
            return condition.AsBsonDocument.All(op => MatchesOperator(values, op.Name, op.Value));
        return EqualsAny(values, condition);
    }

    public static bool IsOperatorDocument(BsonValue v) => v is BsonDocument d && d.ElementCount > 0 && d.GetElement(0).Name.StartsWith('$');

    static bool EqualsAny(List<BsonValue?> values, BsonValue operand)
    {
        if (operand.IsBsonNull && (values.Count == 0 || values.Any(v => v is null))) return true;
        return Expand(values).Any(v => BsonOrder.Compare(v, operand) == 0);
    }

    static bool MatchesOperator(List<BsonValue?> values, string op, BsonValue operand)
    {
        switch (op)
        {
            case "$gte": case "$lte":
                return Expand(values).Any(v =>
                {
                    if (BsonOrder.Rank(v) != BsonOrder.Rank(operand)) return false;
                    int c = BsonOrder.Compare(v, operand);
                    return op == "$gte" ? c >= 0 : c <= 0;
                });
            // Only $gte and $lte are evaluated here; every other operator, including $eq, $in, $gt
            // and $exists, which MongoDB supports, throws BadValue.
            default: throw new MongoError(2, "BadValue", $"unknown operator: {op}");
        }
    }
}

public static class Shaping
{
    public static List<BsonDocument> Sort(IEnumerable<BsonDocument> docs, BsonDocument sort)
    {
        // Any negative number sorts descending and any other number ascending, and keys whose
        // values are not numbers, such as a $meta document, are dropped; MongoDB accepts only 1,
        // -1 or $meta.
        var keys = sort.Where(e => e.Value.IsNumeric).Select(e => (Path: e.Name, Direction: e.Value.ToDouble() < 0 ? -1 : 1)).ToList();
        if (keys.Count == 0) return docs.ToList();
        var comparer = Comparer<BsonValue[]>.Create((x, y) =>
        {
            for (int i = 0; i < keys.Count; i++)
            {
                int c = BsonOrder.Compare(x[i], y[i]) * keys[i].Direction;
                if (c != 0) return c;
            }
            return 0;
        });
        return docs.OrderBy(d => keys.Select(k => SortKey(d, k.Path, k.Direction)).ToArray(), comparer).ToList();
    }

    // An array sorts by its smallest element ascending, its largest descending; a missing field sorts as null.
    static BsonValue SortKey(BsonDocument doc, string path, int direction)
    {
        BsonValue? best = null;
        foreach (var v in Filter.Resolve(doc, path))
        {
            // An empty array becomes Undefined, which ranks and compares equal to null here, so it
            // ties with a missing field; MongoDB sorts an empty array before null and missing
            // fields.
            IEnumerable<BsonValue> candidates = v switch
            {
                null => [BsonNull.Value],
                BsonArray { Count: 0 } => [BsonUndefined.Value],
                BsonArray a => a,
                _ => [v],
            };
            foreach (var c in candidates)
                if (best is null || BsonOrder.Compare(c, best) * direction < 0) best = c;
        }
        return best ?? BsonNull.Value;
    }
}

/// <summary>The one aggregation expression the stand-in evaluates: a literal, as in {$group: {_id: 1, n: {$sum: 1}}}.</summary>
public static class Expressions
{
    /// <summary>
    /// Strings starting with $ (field paths and variables), documents and arrays throw
    /// InvalidPipelineOperator here, though MongoDB evaluates them; any other value comes back
    /// unchanged.
    /// </summary>
    public static BsonValue Eval(BsonValue expr) => expr is BsonString s && s.Value.StartsWith('$') || expr is BsonDocument or BsonArray
        ? throw new MongoError(168, "InvalidPipelineOperator", $"Unsupported expression '{expr}'")
        : expr;
}
