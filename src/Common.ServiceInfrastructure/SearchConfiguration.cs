using System;
using Common.ServiceInfrastructure.ConfigurationParts;
using Common.ServiceInfrastructure.Logging;
using Elasticsearch.Net;
using Nest;

namespace Common.ServiceInfrastructure
{
    public class SearchConfiguration : ISearchConfiguration
    {
        /// <summary>
        /// for use in an 'omnisearch'.. omnisearch means search across ALL logs - not just for for ONE service.
        /// </summary>
        public string OmniSearchAliasName => "omnisearch";

        public Uri ElasticSearchUri { get; }
        public LogSuffixType DefaultLogSuffixType { get; }

        public SearchConfiguration(Uri elasticSearchUri, LogSuffixType logSuffixType)
        {
            ElasticSearchUri = elasticSearchUri;
            DefaultLogSuffixType = logSuffixType;
        }

        /// <summary>
        /// prove that ElasticSearchUri is well-formed uri
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // A null ElasticSearchUri throws inside the try, so it yields false rather than an
            // exception.
            try
            {
                // This checks the string as originally given, so an escaped but badly formed input
                // still fails.
                return ElasticSearchUri.IsWellFormedOriginalString();
            }
            catch
            {
                return false;
            }
        }
    }
}
