/*
 * Stores, removes and looks up searchable objects in Elasticsearch, one index per type, named "e_"
 * plus the dasherized type name plus the configured suffix. The configuration is validated before
 * anything is built. Its connection settings feed the clients created for each delete and search,
 * while writes go through an event logger built from the same configuration. An update first
 * deletes every document whose ID field matches, then logs the object again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.ServiceInfrastructure.ConfigurationParts;
using Common.ServiceInfrastructure.Logging;
using Common.ServiceInfrastructure.Service;
using Humanizer;
using Nest;

namespace Common.ServiceInfrastructure.Search
{
    public class SearchRepository : ISearchRepository
    {
        private readonly ConnectionSettings _connectionSettings;
        
        /// <summary>
        /// Used only by AddOrUpdateSearchableObject to write the object back after its old copies
        /// have been deleted.
        /// </summary>
        private readonly IEventLogger _eventLogger;
        private readonly LogSuffixType _logSuffixType;

        public SearchRepository(ISearchConfiguration configuration)
        {
            if (!configuration.IsValid())
            {
                throw new ServiceInfrastructureConfigurationException(configuration);
            }

            _connectionSettings = ElasticConnectionFactory.GetDefaultConnectionSettings(configuration.ElasticSearchUri);
            _eventLogger = new EventLogger(configuration.OmniSearchAliasName, configuration.ElasticSearchUri, configuration.DefaultLogSuffixType);
            _logSuffixType = configuration.DefaultLogSuffixType;
        }

        public async Task AddOrUpdateSearchableObject<T>(T searchableObject)
            where T : class, IObjectForSearch
        {
            // A null object and an empty ID both fail here, before any delete is sent.
            if (string.IsNullOrEmpty(searchableObject?.ID))
            {
                throw new Exception("searchableObject does not have an ID");
            }

            await DeleteSearchableObject<T>(searchableObject.ID);
            await _eventLogger.LogEvent(searchableObject, true);
        }

        public async Task<long> DeleteSearchableObject<T>(string id)
            where T : class, IObjectForSearch
        {
            //https://www.elastic.co/guide/en/elasticsearch/reference/2.x/docs-delete-by-query.html

            var client = new ElasticClient(_connectionSettings);
            var typeName = typeof(T).FullName;
            // For a type named CustomerRecord this gives e_customer-record followed by the suffix.
            var indexName = "e_" + typeof(T).Name.Underscore().Dasherize() + _logSuffixType.GetSuffixString();
            var response = await client.DeleteByQueryAsync<T>(
                s => s
                    .Type(typeName)
                    .Index(indexName)
                    .Query(
                        q => q.Match(
                            m => m
                                .Field("ID")
                                .Query(id))));
            // The number of documents removed; zero when nothing matched the ID.
            return response.Deleted;
        }

        public async Task<T> GetSearchableObjectOrDefault<T>(string id)
            where T : class, new()
        {
            var client = new ElasticClient(_connectionSettings);
            var typeName = typeof(T).FullName;
            var indexName = "e_" + typeof(T).Name.Underscore().Dasherize() + _logSuffixType.GetSuffixString();
            var response = await client.SearchAsync<T>(
                s => s
                    .Type(typeName)
                    .Index(indexName)
                    .Query(
                        q => q.Match(
                            m => m
                                .Field("ID")
                                .Query(id))));
            // Only the first hit is used; when several documents match, which one comes first
            // depends on search scoring.
            var foundObject = response.Hits.FirstOrDefault()?.Source;
            if (foundObject == null)
            {
                // A missing object yields a newly constructed T rather than null.
                foundObject = new T();
            }

            return foundObject;
        }
    }
}
