// Stand-in for GALREVAN.Framework.DB.Extensions and GALREVAN.Framework.Cache (the GALREVAN framework, not part of this
// module): paging of a query and the cache that the repositories call.
using System.Collections.Concurrent;
using System.Linq.Expressions;
using GALREVAN.Framework.Common;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Framework.DB.Extensions
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Counts, orders by the property that orderBy names ("-" first for descending) and returns the page
        /// </summary>
        public static async Task<Pagination<T>> GetPagedAsync<T>(this IQueryable<T> query, int page, int pageSize, string orderBy)
        {
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                var parameter = Expression.Parameter(typeof(T));
                var property = Expression.Property(parameter, orderBy.TrimStart('-', '+'));
                query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable),
                    orderBy.StartsWith('-') ? nameof(Queryable.OrderByDescending) : nameof(Queryable.OrderBy),
                    new[] { typeof(T), property.Type }, query.Expression, Expression.Lambda(property, parameter)));
            }

            var total = await query.CountAsync();
            var content = await query.Skip((page - 1) * pageSize).Take(pageSize).ToListAsync();
            return new Pagination<T>
            {
                Content = content,
                CurrentPage = page,
                PageSize = pageSize,
                TotalRecords = total,
                TotalPages = (total + pageSize - 1) / pageSize,
                NumberOfRecords = content.Count
            };
        }
    }
}

namespace GALREVAN.Framework.Cache
{
    public interface ICacheService
    {
        Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory);
        void Remove(string key);
    }

    /// <summary>
    /// Keeps each value in memory under its key until it is removed
    /// </summary>
    public class InMemoryCacheService : ICacheService
    {
        private readonly ConcurrentDictionary<string, object> _values = new();

        public async Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory)
        {
            if (_values.TryGetValue(key, out var value))
            {
                return (T)value;
            }

            var created = await factory();
            _values[key] = created;
            return created;
        }

        public void Remove(string key) => _values.TryRemove(key, out _);
    }
}
