using System.Threading.Tasks;

namespace Common.ServiceInfrastructure.Search
{
    /// <summary>
    /// Contract for reading, adding or updating, and deleting searchable objects by string id;
    /// deletion returns a count as a long.
    /// </summary>
    public interface ISearchRepository
    {
        Task<T> GetSearchableObjectOrDefault<T>(string id) where T : class, new();

        Task AddOrUpdateSearchableObject<T>(T searchableObject) where T : class, IObjectForSearch;

        Task<long> DeleteSearchableObject<T>(string id) where T : class, IObjectForSearch;
    }
}
