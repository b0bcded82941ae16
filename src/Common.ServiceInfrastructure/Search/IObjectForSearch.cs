/*
 * The identifier that every object stored through the search repository must expose.
 */
namespace Common.ServiceInfrastructure.Search
{
    public interface IObjectForSearch
    {
        string ID { get; set; }
    }
}
