/*
 * Generic storage contract chosen by type parameter. Filters are passed as expression trees, so an
 * implementation can turn them into database queries instead of running them in memory. Counts and
 * deletions return how many records were affected, and saves and single updates return success
 * flags.
 */
using System.Linq.Expressions;

namespace BreatheXs.Core.Repositories;

public interface IGenericRepository
{
    bool ConnectToDatabase();
    bool IsDatabaseInstalled();
    Task<long> CountAllAsync<T>();
    Task<long> CountAsync<T>(Expression<Func<T, bool>> predicate);
    Task<long> DeleteAsync<T>(Expression<Func<T, bool>> predicate);
    Task<List<T>> GetAllAsync<T>();
    Task<List<T>> GetMultipleItemsAsync<T>(Expression<Func<T, bool>> predicate);
    Task<T> GetSingleItemAsync<T>(Expression<Func<T, bool>> predicate);
    Task<bool> SaveAsync<T>(T item);
    Task<bool> SaveMultipleAsync<T>(List<T> items);
    Task<bool> UpdateAsync<T>(T item, Expression<Func<T, bool>> predicate = null);
    Task<long> UpdateMultipleAsync<T>(List<T> items);
    Task<bool> ClearDatabaseAsync();
}
