/*
 * Reads logged events back out of Elasticsearch and renders each hit as an HTML fragment. The two
 * lookup methods build a term search sorted newest first and capped at 500 hits, wrap it in
 * EventLogQueryParameters, and pass it to ListHtmlEvents. ListHtmlEvents runs the search, derives
 * a title from each hit's index name, resolves the hit's document type to a CLR type through the
 * TypeFinder, and renders the source JSON with that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Common.Support;
using Common.Support.Extensions;
using Humanizer;
using Nest;
using Newtonsoft.Json.Linq;

namespace Common.ServiceInfrastructure.Logging
{
    public class EventLogQuery
    {
        private readonly IConnectionSettingsValues _connectionSettings;
        private readonly string _aliasName;
        private readonly TypeFinder _typeFinder;

        public EventLogQuery(string aliasName, Uri elasticSearchUri, Assembly[] typeLookupAssemblies)
        {
            _aliasName = aliasName;
            _connectionSettings = new ConnectionSettings(elasticSearchUri);
            _typeFinder = new TypeFinder(typeLookupAssemblies);
        }

        public async  Task<IEnumerable<string>> GetByID(string id, string eventGroupName)
        {
            // Searches only the index or indices named by eventGroupName, not the alias given to
            // the constructor.
            var logEventSearchRequest = new SearchRequest(Nest.Indices.Parse(eventGroupName))
            {
                Query = new TermQuery() { Field = "ID", Value = id },
                Sort = new List<ISort>() { new SortField { Field = "Created", Order = SortOrder.Descending } },
                Size = 500
            };

            var logEventQueryParameters = new EventLogQueryParameters(logEventSearchRequest);
            
            return await ListHtmlEvents(logEventQueryParameters);
        }

        public async Task<IEnumerable<string>> GetByReferenceNumber(string referenceNumber)
        {
            // Searches through the alias, so one query can span every event index the alias
            // covers.
            var logEventSearchRequest = new SearchRequest(_aliasName)
            {
                Query = new TermQuery { Field = "ReferenceNumber", Value = referenceNumber },
                Sort = new List<ISort>() { new SortField { Field = "Created", Order = SortOrder.Descending } },
                Size = 500
            };

            var logEventQueryParameters = new EventLogQueryParameters(logEventSearchRequest);

            return await ListHtmlEvents(logEventQueryParameters);
        }


        public async Task<IEnumerable<string>> ListHtmlEvents(EventLogQueryParameters eventLogQueryParameters)
        {
            var client = new ElasticClient(_connectionSettings);
            var logEventSearchResponse = await client.SearchAsync<object>(eventLogQueryParameters.SearchRequest);

            var eventHtmlList = new List<string>();
            foreach (var logEventItem in logEventSearchResponse.Hits)
            {
                var json = logEventItem.Source;
                // Every occurrence of the prefixes is removed. For example, e_order-placed_suffix
                // becomes order-placed_suffix, and the cut at the first underscore below leaves
                // order-placed.
                var source = logEventItem.Index
                    .Replace("c_", "")
                    .Replace("m_", "")
                    .Replace("e_", "");
                
                if (source.Contains("_"))
                {
                    source = source.Substring(0, source.IndexOf("_", StringComparison.Ordinal));
                }

                source = source.ToLettersAndNumbersOnly();
                var title = source.Humanize(LetterCasing.Title);
                var eventTypeName = logEventItem.Type;

                // The hit type holds the full CLR type name that EventLogger stored as the
                // document type, and TypeFinder maps it back to a type for the HTML renderer.
                var eventType = _typeFinder.GetTypeFromFullName(eventTypeName);
                var eventItemJson = JObject.Parse(json.ToString());
                var eventTypeInfo = eventType.GetTypeInfo();
                var eventHtml = eventItemJson.ToHTML(title, HTMLLayout.Vertical, eventTypeInfo, eventLogQueryParameters.HeaderTagPropertyName);
                eventHtmlList.Add(eventHtml);
            }

            return eventHtmlList;
        }
    }
}
