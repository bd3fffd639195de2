/*
 * Exposes a MongoDB async cursor as an IAsyncEnumerable, so callers can consume its results with
 * await foreach.
 */
using MongoDB.Driver;

namespace BreatheXs.Infrastructure.Extensions;

public static class ExtensionMethods
{
    public static async IAsyncEnumerable<T> ToAsyncEnumerable<T>(this IAsyncCursor<T> asyncCursor)
    {
        // Each call fetches the next batch, and a false result ends the enumeration.
        while (await asyncCursor.MoveNextAsync())
        {
            foreach (var item in asyncCursor.Current) yield return item;
        }
    }
}
