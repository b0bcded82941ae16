// Stands in for NEST 6's ElasticClient (NEST 6 is not served here; NEST 7 lacks what src/ calls): the calls src/ makes,
// worked on the in-memory node of the settings' URI (stubs/Elasticsearch.Net), as Elasticsearch would answer them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elasticsearch.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Nest
{
    public class ElasticClient
    {
        private static readonly IComparer<JToken> ValueComparer =
            Comparer<JToken>.Create((x, y) => x is JValue left && y is JValue right ? left.CompareTo(right) : 0);

        private readonly IConnectionSettingsValues _settings;
        private readonly JsonSerializer _serializer;
        private readonly InMemoryNode _node;

        public ElasticClient(IConnectionSettingsValues settings)
        {
            _settings = settings;
            _serializer = settings.CreateSerializer();
            _node = InMemoryNode.For(settings.Uri);
        }

        public Task<IExistsResponse> IndexExistsAsync(Indices indices)
        {
            return Task.FromResult<IExistsResponse>(new ExistsResponse(indices.Names.All(_node.IndexExists)));
        }

        public Task<IExistsResponse> IndexExistsAsync(IndexExistsRequest request)
        {
            return IndexExistsAsync(request.Indices);
        }

        public Task CreateIndexAsync(string index, Func<CreateIndexDescriptor, CreateIndexDescriptor> selector)
        {
            var descriptor = selector(new CreateIndexDescriptor(index));
            // Returns a bare Task, where NEST 6 returns a create-index response that tells whether
            // Elasticsearch accepted the request.
            _node.CreateIndex(descriptor.IndexName, descriptor.AliasNames);
            return Task.CompletedTask;
        }

        public Task<IExistsResponse> AliasExistsAsync(Func<AliasExistsDescriptor, AliasAddDescriptor> selector)
        {
            var descriptor = selector(new AliasExistsDescriptor());
            return Task.FromResult<IExistsResponse>(new ExistsResponse(_node.AliasExists(descriptor.AliasName, descriptor.IndexName)));
        }

        public Task AliasAsync(BulkAliasDescriptor request)
        {
            foreach (var add in request.Actions)
            {
                _node.AddAlias(add.AliasName, add.IndexName);
            }

            return Task.CompletedTask;
        }

        public Task IndexAsync<T>(T document, Func<IndexDescriptor<T>, IndexDescriptor<T>> selector) where T : class
        {
            var descriptor = selector(new IndexDescriptor<T>());
            _node.Index(new InMemoryDocument
            {
                Index = descriptor.IndexName,
                Type = descriptor.TypeName ?? _settings.TypeNameInferrer(descriptor.ClrType ?? typeof(T)),
                Id = descriptor.DocumentId,
                Source = JObject.FromObject(document, _serializer)
            });
            return Task.CompletedTask;
        }

        public Task<SearchResponse<T>> SearchAsync<T>(SearchRequest request) where T : class
        {
            var hits = Find(request)
                .Take(request.Size ?? 10)
                .Select(document => new Hit<T>(document, typeof(T) == typeof(object) ? (T)(object)document.Source : document.Source.ToObject<T>(_serializer)))
                .ToList();
            return Task.FromResult(new SearchResponse<T>(hits));
        }

        public Task<SearchResponse<T>> SearchAsync<T>(Func<SearchDescriptor<T>, SearchDescriptor<T>> selector) where T : class
        {
            return SearchAsync<T>(selector(new SearchDescriptor<T>()).Request);
        }

        public Task<DeleteByQueryResponse> DeleteByQueryAsync<T>(Func<SearchDescriptor<T>, SearchDescriptor<T>> selector) where T : class
        {
            var request = selector(new SearchDescriptor<T>()).Request;
            return Task.FromResult(new DeleteByQueryResponse(_node.Remove(Find(request))));
        }

        private IEnumerable<InMemoryDocument> Find(SearchRequest request)
        {
            var documents = _node.Documents(request.Indices.Names)
                .Where(document => request.TypeName == null || document.Type == request.TypeName)
                .Where(document => request.Query == null || request.Query.Matches(document.Source));

            IOrderedEnumerable<InMemoryDocument> sorted = null;
            foreach (var sort in request.Sort ?? new List<ISort>())
            {
                // Sort fields are looked up as top-level keys only, so a dotted path such as
                // "address.city" finds nothing here, where Elasticsearch follows it into the
                // nested object.
                Func<InMemoryDocument, JToken> value = document => document.Source[sort.Field];
                Func<InMemoryDocument, bool> lacksValue = document => value(document) == null || value(document).Type == JTokenType.Null;
                sorted = sorted == null ? documents.OrderBy(lacksValue) : sorted.ThenBy(lacksValue);
                sorted = sort.Order == SortOrder.Descending ? sorted.ThenByDescending(value, ValueComparer) : sorted.ThenBy(value, ValueComparer);
            }

            return sorted ?? documents;
        }
    }
}
