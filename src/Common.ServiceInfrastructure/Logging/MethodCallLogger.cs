/*
 * Writes one Elasticsearch document per logged method call into an index named after that method.
 * When needed, it creates the index and attaches it to a shared group alias. The constructor fixes
 * the connection settings, alias, optional prefix and suffix type. Each LogMethodCall then runs
 * four steps in order: an existence check, creation, an alias check, and indexing of the document.
 */
using System;
using System.Threading.Tasks;
using Humanizer;
using Nest;

namespace Common.ServiceInfrastructure.Logging
{
    public class MethodCallLogger : IMethodCallLogger
    {
        private readonly ConnectionSettings _elasticConnectionSettings;
        private readonly string _groupNameAlias;
        private readonly string _indexNamePrefix;
        private readonly LogSuffixType _logSuffixType;

        public MethodCallLogger(string groupNameAlias, Uri elasticSearchUri, string indexNamePrefix, LogSuffixType logSuffixType)
        {
            _elasticConnectionSettings = ElasticConnectionFactory.GetDefaultConnectionSettings(elasticSearchUri);
            _groupNameAlias = groupNameAlias;
            _indexNamePrefix = indexNamePrefix;
            _logSuffixType = logSuffixType;
        }

        public async Task LogMethodCall<TParameter>(string methodName, TParameter parameterObject, bool throwExceptionOnFailure = false) where TParameter : class
        {
            try
            {
                // A new client is built on every call from the connection settings that the
                // constructor built once.
                var elasticClient = new ElasticClient(_elasticConnectionSettings);

                // Without a prefix, method GetUser gives m_getuser. With prefix OrderService, the
                // text OrderService-getuser becomes order_service_getuser through Underscore and
                // then order-service-getuser through Dasherize, giving m_order-service-getuser.
                // The suffix string is appended in both cases.
                var indexName = string.IsNullOrWhiteSpace(_indexNamePrefix)
                    ? $"m_{methodName.ToLower()}" + _logSuffixType.GetSuffixString()
                    : "m_" + string.Format("{0}-{1}", _indexNamePrefix, methodName.ToLower()).Underscore().Dasherize() + _logSuffixType.GetSuffixString();

                IExistsResponse indexExistsResponse = null;

                // A failed existence check is swallowed and leaves the response null, so the code
                // goes on to creation.
                try
                {
                    indexExistsResponse = await elasticClient.IndexExistsAsync(new IndexExistsRequest(Indices.Parse(indexName)));
                }
                catch {}

                if (indexExistsResponse == null || !indexExistsResponse.Exists)
                {
                    // A new index gets the group alias, plus mappings for both the parameter type
                    // and the call record.
                    await elasticClient.CreateIndexAsync(indexName, index => index
                        .Index(indexName)
                        .Aliases(AddGroupAliasToIndex<TParameter>)
                        .Mappings(ms => ms
                            .Map<TParameter>(x => x.AutoMap())
                            .Map<MethodCall>(x => x.AutoMap())
                        )
                    );
                }

                // This check runs even for an index that already existed, so an existing index
                // lacking the alias gets attached here.
                var aliasExists = (await elasticClient.AliasExistsAsync(a => a
                    .Name(_groupNameAlias)
                    .Index(indexName)
                )).Exists;

                if (!aliasExists)
                {
                    var aliasDescriptor = new BulkAliasDescriptor().Add(add => add
                        .Alias(_groupNameAlias)
                        .Index(indexName)
                    );

                    await elasticClient.AliasAsync(aliasDescriptor);
                }
                
                var methodCall = new MethodCall(methodName, new[] { parameterObject }, DateTime.Now);

                // A fresh GUID id means every call adds a new document and never overwrites an
                // earlier one.
                await elasticClient.IndexAsync(methodCall, idx => idx
                    .Index(indexName)
                    .Type<MethodCall>()
                    .Id(Guid.NewGuid().ToString())
                );
            }
            catch (Exception)
            {
                // With the default false, any failure is dropped and the call completes normally;
                // this includes a null methodName failing at ToLower.
                if (throwExceptionOnFailure)
                {
                    throw;
                }
            }
        }

        private IPromise<IAliases> AddGroupAliasToIndex<TParameter>(AliasesDescriptor a) where TParameter : class
        {
            return a.Alias(_groupNameAlias);
        }
    }
}
