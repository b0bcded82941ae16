/*
 * Writes a command object into an Elasticsearch index named after the command's runtime type. On
 * first use it creates that index with an automapped mapping and the group alias. Each LogCommand
 * call builds a new client from the settings made in the constructor, checks for or creates the
 * index, makes sure the alias points at it, then stores the object under a new random id. Errors
 * are swallowed unless the caller asks for them to be rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Humanizer;
using Nest;
using Newtonsoft.Json;

namespace Common.ServiceInfrastructure.Logging
{
    public class CommandLogger : ICommandLogger
    {
        private readonly ConnectionSettings _elasticConnectionSettings;
        private readonly string _groupNameAlias;
        private readonly LogSuffixType _logSuffixType;

        public CommandLogger(string groupNameAlias, Uri elasticSearchUri, LogSuffixType logSuffixType)
        {
            _groupNameAlias = groupNameAlias;
            _logSuffixType = logSuffixType;
            _elasticConnectionSettings = ElasticConnectionFactory.GetDefaultConnectionSettings(elasticSearchUri);
        }

        public async Task LogCommand<TCommand>(TCommand commandObject, bool throwExceptionOnFailure = false)
            where TCommand : class
        {
            try
            {
                var elasticClient = new ElasticClient(_elasticConnectionSettings);
                var type = commandObject.GetType();
                var typeFullName = type.FullName;
                // The name comes from the runtime type, not from TCommand; for CreateUserCommand,
                // Underscore gives create_user_command and Dasherize turns that into
                // c_create-user-command, before the suffix is appended.
                var indexName = "c_" + type.Name.Underscore().Dasherize() + _logSuffixType.GetSuffixString();

                IExistsResponse existsResponse = null;
                // If the existence check fails, the failure is ignored and existsResponse stays
                // null, so the code goes on to create the index as if it were missing.
                try
                {
                    existsResponse = await elasticClient.IndexExistsAsync(new IndexExistsRequest(Indices.Parse(indexName)));
                }
                catch
                {
                    // no op
                }

                if (existsResponse == null || !existsResponse.Exists)
                {
                    await
                        elasticClient.CreateIndexAsync(
                            indexName,
                            index =>
                                index.Index(indexName)
                                    .Aliases(AddGroupAlias<TCommand>)
                                    .Mappings(
                                        ms => new MappingsDescriptor().Map<TCommand>(x => x.AutoMap())));
                }

                // This check runs on every call, including for an index that already existed, so
                // the group alias is added whenever it is missing.
                var aliasExistsResponse = await elasticClient.AliasExistsAsync(a => a.Name(_groupNameAlias).Index(indexName));
                if (!aliasExistsResponse.Exists)
                {
                    var request = new BulkAliasDescriptor();
                    request.Add(add => add.Alias(_groupNameAlias).Index(indexName));
                    await elasticClient.AliasAsync(request);
                }

                // Each call gets a fresh Guid id, so logging the same object twice stores two
                // documents.
                await elasticClient.IndexAsync(
                    commandObject,
                    idx => idx.Index(indexName).Type(typeFullName).Id(Guid.NewGuid().ToString()));
            }
            catch (Exception)
            {
                if (throwExceptionOnFailure)
                {
                    throw;
                }
            }
        }

        private IPromise<IAliases> AddGroupAlias<TCommand>(AliasesDescriptor a) where TCommand : class => a.Alias(_groupNameAlias);
    }
}
