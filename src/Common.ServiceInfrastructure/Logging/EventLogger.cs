/*
 * Writes event objects to Elasticsearch, one index per event class, grouped under a shared alias
 * so they can be searched together. LogEvent derives the index name and creates the index with the
 * alias and an automapped mapping when it is missing. It then makes sure the alias is attached and
 * stores the event with its full type name as the document type and a fresh GUID as its id.
 */
using System;
using System.Threading.Tasks;
using Humanizer;
using Nest;

// ReSharper disable UnusedVariable
namespace Common.ServiceInfrastructure.Logging
{
    public class EventLogger : IEventLogger
    {
        private readonly ConnectionSettings _elasticConnectionSettings;
        private readonly string _groupNameAlias;
        private readonly LogSuffixType _logSuffixType;

        public EventLogger(string groupNameAlias, Uri elasticSearchUri, LogSuffixType logSuffixType)
        {
            _groupNameAlias = groupNameAlias;
            _logSuffixType = logSuffixType;
            _elasticConnectionSettings = ElasticConnectionFactory.GetDefaultConnectionSettings(elasticSearchUri);
        }

        public async Task LogEvent<TEvent>(TEvent eventObject, bool throwExceptionOnFailure = true) 
            where TEvent : class
        {
            try
            {
                var client = new ElasticClient(_elasticConnectionSettings);

                var type = eventObject.GetType();
                var typeFullName = type.FullName;
                // For example, OrderPlaced becomes order_placed, then order-placed, giving
                // e_order-placed plus the suffix. The dashes keep underscores out of the type
                // part, so EventLogQuery's cut at the first underscore drops the suffix.
                var indexName = "e_" + type.Name.Underscore().Dasherize() + _logSuffixType.GetSuffixString();

                IExistsResponse indexExists = null;
                try
                {
                    // Any failure while checking is swallowed and treated as a missing index, so
                    // creation is attempted.
                    indexExists = await client.IndexExistsAsync(Nest.Indices.Parse(indexName));
                }
                catch{}
            
                if (indexExists == null || !indexExists.Exists)
                    await client.CreateIndexAsync(indexName,
                        index =>
                            index.Index(indexName)
                                .Aliases(AddGroupAlias<TEvent>)
                                .Mappings(
                                    ms => new MappingsDescriptor()
                                        .Map<TEvent>(x => x.AutoMap())));

                // Covers indices that already existed without the alias.
                if (!(await client.AliasExistsAsync(descriptor => descriptor.Name(_groupNameAlias).Index(indexName))).Exists)
                {
                    var aliasRequest = new BulkAliasDescriptor()
                        .Add(add => add.Alias(_groupNameAlias).Index(indexName));
                    await client.AliasAsync(aliasRequest);
                }

                await client.IndexAsync(eventObject, idx => idx
                    .Index(indexName)
                    .Type(typeFullName)
                    .Id(Guid.NewGuid().ToString()));
            }
            catch (Exception)
            {
                // With the flag false, any failure while logging is swallowed and the caller
                // continues.
                if (throwExceptionOnFailure) throw;
            }
        }

        private IPromise<IAliases> AddGroupAlias<TEvent>(AliasesDescriptor a) where TEvent : class
        {
            return a.Alias(_groupNameAlias);
        }
    }
}
