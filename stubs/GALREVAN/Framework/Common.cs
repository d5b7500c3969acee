// Stand-in for GALREVAN.Framework.Common and GALREVAN.Framework.Business (the GALREVAN framework, not part of this
// module): paging, the request's user and the helpers that the module calls.
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace GALREVAN.Framework.Common
{
    public class PaginationRequest
    {
        public int? CurrentPage { get; set; }
        public int? PageSize { get; set; }
        public string? Sort { get; set; }
        public string? FullTextSearch { get; set; }
        public List<string>? ListTextSearch { get; set; }
        public List<Guid>? ListId { get; set; }
        public Guid? Id { get; set; }
    }

    public class Pagination<T>
    {
        public IEnumerable<T> Content { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public int TotalPages { get; set; }
        public int TotalRecords { get; set; }
        public int NumberOfRecords { get; set; }
    }

    public static class GuidUtils
    {
        /// <summary>
        /// The same Guid for the same text
        /// </summary>
        public static Guid GenerateGuidFromString(string input) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(input)));
    }

    public static class QueryUtils
    {
        public static string? FormatSortInput(string? sort) => sort?.Trim();
    }

    public static class AutoMapperUtils
    {
        /// <summary>
        /// Copies the same-named properties, those that a derived type re-declares included, converting enums and numbers
        /// </summary>
        public static TDestination AutoMap<TSource, TDestination>(TSource source) where TDestination : new()
        {
            var destination = new TDestination();
            for (var type = typeof(TDestination); type != null; type = type.BaseType)
            {
                foreach (var target in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(x => x.CanWrite))
                {
                    var from = FindProperty(typeof(TSource), target.Name);
                    if (from == null)
                    {
                        continue;
                    }

                    var value = from.GetValue(source);
                    var targetType = Nullable.GetUnderlyingType(target.PropertyType) ?? target.PropertyType;
                    if (value != null && targetType.IsEnum)
                    {
                        value = Enum.ToObject(targetType, value);
                    }
                    else if (value is Enum)
                    {
                        value = Convert.ChangeType(value, targetType);
                    }

                    if (value == null ? !target.PropertyType.IsValueType || targetType != target.PropertyType : targetType.IsInstanceOfType(value))
                    {
                        target.SetValue(destination, value);
                    }
                }
            }

            return destination;
        }

        private static PropertyInfo? FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property;
                }
            }

            return null;
        }
    }
}

namespace GALREVAN.Framework.Business
{
    public class RequestUser
    {
        public Guid UserId { get; set; }
    }
}
