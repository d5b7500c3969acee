// Stand-in for GALREVAN's BaseCategory, Dictionary and Portal modules (sibling modules, not part of this one): the
// category and system parameter services that the module calls, held in memory with the data that the host hands them,
// and the Author type.
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.BaseService.Entities
{
    public class BaseCategoryEntity
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool IsActive { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
    }
}

namespace GALREVAN.BaseCategory.Business
{
    public interface IBaseCategoryService
    {
        Task<IEnumerable<BaseCategoryEntity>> ListAllAsync(Guid applicationId, string type);
        Task<BaseCategoryEntity> UpdateAsync(Guid applicationId, string type, Guid id, BaseCategoryEntity category, Guid actorId);
        Task<IEnumerable<BaseCategoryEntity>> ListByAliasesAsync(Guid applicationId, string type, List<string> aliases);
        Task<bool> IsCodeAvailable(Guid applicationId, string type, Guid? id, string code);
    }

    /// <summary>
    /// The categories of each type, as the host hands them
    /// </summary>
    public class InMemoryBaseCategoryService : IBaseCategoryService
    {
        private readonly Dictionary<string, List<BaseCategoryEntity>> _categories;

        public InMemoryBaseCategoryService(Dictionary<string, List<BaseCategoryEntity>> categories)
        {
            _categories = categories ?? new();
        }

        public Task<IEnumerable<BaseCategoryEntity>> ListAllAsync(Guid applicationId, string type)
        {
            return Task.FromResult<IEnumerable<BaseCategoryEntity>>(OfType(type).ToList());
        }

        public Task<BaseCategoryEntity> UpdateAsync(Guid applicationId, string type, Guid id, BaseCategoryEntity category, Guid actorId)
        {
            lock (_categories)
            {
                var categories = OfType(type);
                categories.RemoveAll(x => x.Id == id);
                category.Id = id;
                categories.Add(category);
            }

            return Task.FromResult(category);
        }

        public Task<IEnumerable<BaseCategoryEntity>> ListByAliasesAsync(Guid applicationId, string type, List<string> aliases)
        {
            return Task.FromResult<IEnumerable<BaseCategoryEntity>>(OfType(type).Where(x => aliases.Contains(x.Code)).ToList());
        }

        public Task<bool> IsCodeAvailable(Guid applicationId, string type, Guid? id, string code)
        {
            return Task.FromResult(!OfType(type).Any(x => x.Code == code && x.Id != id));
        }

        private List<BaseCategoryEntity> OfType(string type)
        {
            lock (_categories)
            {
                if (!_categories.TryGetValue(type, out var categories))
                {
                    _categories[type] = categories = new List<BaseCategoryEntity>();
                }

                return categories;
            }
        }
    }
}

namespace GALREVAN.Dictionary.Entities
{
    public class SysParam
    {
        public string Value { get; set; }
    }
}

namespace GALREVAN.Dictionary.SystemParameters.Business
{
    public interface ISysParamService
    {
        Task<SysParam> FindByKeyAsync(Guid applicationId, string key);
    }

    /// <summary>
    /// The system parameters by key, as the host hands them
    /// </summary>
    public class InMemorySysParamService : ISysParamService
    {
        private readonly Dictionary<string, string> _values;

        public InMemorySysParamService(Dictionary<string, string> values)
        {
            _values = values ?? new();
        }

        public Task<SysParam> FindByKeyAsync(Guid applicationId, string key)
        {
            return Task.FromResult(_values.TryGetValue(key, out var value) ? new SysParam { Value = value } : null);
        }
    }
}

namespace GALREVAN.Portal.Common
{
    public class Author
    {
        public Guid AuthorId { get; set; }
        public string AuthorName { get; set; }
        public string AuthorPseudonym { get; set; }
    }
}
