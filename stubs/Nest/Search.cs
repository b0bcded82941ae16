// Stands in for NEST 6's search requests, queries and sorts (NEST 6 is not served here): the members src/ calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Nest
{
    public class Indices
    {
        private Indices(string[] names)
        {
            Names = names;
        }

        internal string[] Names { get; }

        public static Indices Parse(string names)
        {
            return new Indices(names.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        }

        public static implicit operator Indices(string names)
        {
            return Parse(names);
        }
    }

    public class SearchRequest
    {
        public SearchRequest(Indices indices)
        {
            Indices = indices;
        }

        internal Indices Indices { get; set; }

        internal string TypeName { get; set; }

        public QueryContainer Query { get; set; }

        public IList<ISort> Sort { get; set; }

        public int? Size { get; set; }
    }

    public class SearchDescriptor<T>
    {
        internal SearchRequest Request { get; } = new SearchRequest(null);

        public SearchDescriptor<T> Index(string index)
        {
            Request.Indices = Indices.Parse(index);
            return this;
        }

        public SearchDescriptor<T> Type(string type)
        {
            Request.TypeName = type;
            return this;
        }

        public SearchDescriptor<T> Query(Func<QueryContainerDescriptor<T>, QueryContainer> selector)
        {
            Request.Query = selector(new QueryContainerDescriptor<T>());
            return this;
        }
    }

    public abstract class QueryContainer
    {
        internal abstract bool Matches(JObject document);

        protected static string ValueOf(JObject document, string field)
        {
            // An array gives null here and so never matches, where Elasticsearch matches a query
            // against any element of an array.
            return document[field] is JValue value ? value.ToString(CultureInfo.InvariantCulture) : null;
        }
    }

    /// <summary>
    /// the field holds exactly the value
    /// </summary>
    public class TermQuery : QueryContainer
    {
        public string Field { get; set; }

        public object Value { get; set; }

        internal override bool Matches(JObject document)
        {
            // Compares the whole stored value exactly, while Elasticsearch compares the term with
            // the field's indexed tokens, which for analysed text are separate lowercased words.
            return string.Equals(ValueOf(document, Field), Convert.ToString(Value, CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }
    }

    public class QueryContainerDescriptor<T>
    {
        public QueryContainer Match(Func<MatchQueryDescriptor<T>, MatchQueryDescriptor<T>> selector)
        {
            return selector(new MatchQueryDescriptor<T>());
        }
    }

    /// <summary>
    /// the field holds the value, ignoring case
    /// </summary>
    public class MatchQueryDescriptor<T> : QueryContainer
    {
        private string _field;
        private string _query;

        public MatchQueryDescriptor<T> Field(string field)
        {
            _field = field;
            return this;
        }

        public MatchQueryDescriptor<T> Query(string query)
        {
            _query = query;
            return this;
        }

        internal override bool Matches(JObject document)
        {
            // Needs the whole value to equal the query apart from case, while Elasticsearch
            // analyses the query and by default matches a document that holds any one of its
            // words.
            return string.Equals(ValueOf(document, _field), _query, StringComparison.OrdinalIgnoreCase);
        }
    }

    public enum SortOrder
    {
        Ascending,
        Descending
    }

    public interface ISort
    {
        string Field { get; }

        SortOrder Order { get; }
    }

    public class SortField : ISort
    {
        public string Field { get; set; }

        public SortOrder Order { get; set; }
    }

    public class SearchResponse<T>
    {
        public SearchResponse(IReadOnlyCollection<Hit<T>> hits)
        {
            Hits = hits;
        }

        public IReadOnlyCollection<Hit<T>> Hits { get; }
    }

    public class Hit<T>
    {
        public Hit(Elasticsearch.Net.InMemoryDocument document, T source)
        {
            Index = document.Index;
            Type = document.Type;
            Source = source;
        }

        public string Index { get; }

        public string Type { get; }

        public T Source { get; }
    }

    public class DeleteByQueryResponse
    {
        public DeleteByQueryResponse(long deleted)
        {
            Deleted = deleted;
        }

        public long Deleted { get; }
    }
}
