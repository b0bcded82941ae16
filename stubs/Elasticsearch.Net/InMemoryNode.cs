// Stands in for an Elasticsearch server, which can't be had here: the indices, aliases and documents of one
// Elasticsearch URI, kept in memory in this process. The NEST stand-in (stubs/Nest) works on it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Elasticsearch.Net
{
    public class InMemoryNode
    {
        private static readonly ConcurrentDictionary<string, InMemoryNode> Nodes = new ConcurrentDictionary<string, InMemoryNode>();
        private readonly Dictionary<string, HashSet<string>> _aliasesByIndex = new Dictionary<string, HashSet<string>>();
        private readonly List<InMemoryDocument> _documents = new List<InMemoryDocument>();

        public static InMemoryNode For(Uri uri)
        {
            return Nodes.GetOrAdd(uri.AbsoluteUri, _ => new InMemoryNode());
        }

        public bool IndexExists(string index)
        {
            lock (_documents)
            {
                return _aliasesByIndex.ContainsKey(index);
            }
        }

        public void CreateIndex(string index, IEnumerable<string> aliases)
        {
            lock (_documents)
            {
                if (!_aliasesByIndex.ContainsKey(index))
                {
                    // Creating an index that already exists does nothing here, where Elasticsearch
                    // refuses it with an error.
                    _aliasesByIndex[index] = new HashSet<string>(aliases);
                }
            }
        }

        public bool AliasExists(string alias, string index)
        {
            lock (_documents)
            {
                return _aliasesByIndex.TryGetValue(index, out var aliases) && aliases.Contains(alias);
            }
        }

        public void AddAlias(string alias, string index)
        {
            lock (_documents)
            {
                // An unknown index throws KeyNotFoundException here, where Elasticsearch answers
                // with an index-not-found error.
                _aliasesByIndex[index].Add(alias);
            }
        }

        public void Index(InMemoryDocument document)
        {
            lock (_documents)
            {
                CreateIndex(document.Index, Enumerable.Empty<string>());
                _documents.RemoveAll(stored => stored.Index == document.Index && stored.Id == document.Id);
                // The document can be searched at once, while Elasticsearch shows it to searches
                // only after the next refresh.
                _documents.Add(document);
            }
        }

        /// <summary>
        /// the documents of the indices named, or standing under the aliases named
        /// </summary>
        public List<InMemoryDocument> Documents(IEnumerable<string> indicesOrAliases)
        {
            lock (_documents)
            {
                var indices = _aliasesByIndex
                    .Where(index => indicesOrAliases.Any(name => name == index.Key || index.Value.Contains(name)))
                    .Select(index => index.Key)
                    .ToList();
                return _documents.Where(document => indices.Contains(document.Index)).ToList();
            }
        }

        public long Remove(IEnumerable<InMemoryDocument> documents)
        {
            lock (_documents)
            {
                return documents.ToList().Count(document => _documents.Remove(document));
            }
        }
    }

    public class InMemoryDocument
    {
        public string Index { get; set; }
        public string Type { get; set; }
        public string Id { get; set; }
        public JObject Source { get; set; }
    }
}
