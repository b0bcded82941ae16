using System;
using Common.ServiceInfrastructure.ConfigurationParts;
using Common.ServiceInfrastructure.Logging;

namespace Common.ServiceInfrastructure
{
    /// <summary>
    /// One object serves search, registration and discovery settings, so IsValid checks the fields
    /// all three need.
    /// </summary>
    public class ServiceConfiguration : ISearchConfiguration, IServiceRegistrationConfiguration, IServiceDiscoveryConfiguration
    {
        /// <summary>
        /// for use in an 'omnisearch'.. omnisearch means search across ALL logs - not just for for ONE service.
        /// </summary>
        public string OmniSearchAliasName => "omnisearch";

        public LogSuffixType DefaultLogSuffixType { get; set; }
        public string ServiceName { get; set; }
        public Uri ServiceUri { get; set; }
        public string ServiceVersion { get; set; }
        public Uri ServiceHealthCheckUri { get; set; }
        public Uri ConsulUri { get; set; }
        public Uri ElasticSearchUri { get; set; }
 
        /// <summary>
        /// prove that all url's are in a valid format and the serviceName and serviceVersion are non-null
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // Any null URI throws here and falls to the catch, so missing values fail validation
            // rather than crash.
            try
            {
                return
                    ElasticSearchUri.IsWellFormedOriginalString() &&
                    ConsulUri.IsWellFormedOriginalString() &&
                    !string.IsNullOrWhiteSpace(ServiceName) &&
                    !string.IsNullOrWhiteSpace(ServiceVersion) &&
                    ServiceUri.IsWellFormedOriginalString() &&
                    ServiceHealthCheckUri.IsWellFormedOriginalString();
            }
            catch
            {
                return false;
            }
        }

    }
}
