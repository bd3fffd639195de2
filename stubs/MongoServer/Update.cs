// Stands in for the MongoDB server: a small in-memory wire-protocol replacement for local runs and tests.
// This file: replacement-style updates (the only updates the app sends).
using MongoDB.Bson;

namespace MongoServer;

public static class Updates
{
    public static bool IsReplacement(BsonDocument update) => !Filter.IsOperatorDocument(update);

    /// <summary>The document after a replacement; the original is left untouched and keeps its _id.</summary>
    public static BsonDocument Replace(BsonDocument original, BsonDocument update)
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

    static MongoError ImmutableId() => new(66, "ImmutableField", "Performing an update on the path '_id' would modify the immutable field '_id'");
}
