/*
 * Carries a prepared search request and rendering options into EventLogQuery.ListHtmlEvents. The
 * request is fixed at construction, while the type info and header property name can be changed
 * afterwards.
 */
using System.Reflection;
using Nest;

namespace Common.ServiceInfrastructure.Logging
{
    public class EventLogQueryParameters
    {
        public SearchRequest SearchRequest { get; }
        public TypeInfo EventTypeInfo { get; set; }
        public string HeaderTagPropertyName { get; set; }

        public EventLogQueryParameters(SearchRequest searchRequest, TypeInfo eventTypeInfo = null, string headerTagPropertyName = "header")
        {
            SearchRequest = searchRequest;
            EventTypeInfo = eventTypeInfo;
            HeaderTagPropertyName = headerTagPropertyName;
        }
    }
}
