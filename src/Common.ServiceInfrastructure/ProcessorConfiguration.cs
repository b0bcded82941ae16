/*
 * A mutable settings bag for the Consul address, processor name, version and check time-to-live;
 * ProcessorRegistrar builds its service ID and TTL check from these.
 */
using System;
using Common.ServiceInfrastructure.ConfigurationParts;
using Elasticsearch.Net;
using Nest;

namespace Common.ServiceInfrastructure
{
    public class ProcessorConfiguration :  IProcessorRegistrationConfiguration, IServiceDiscoveryConfiguration
    {
        public Uri ConsulUri { get; set; }
        public string ProcessorName { get; set; }
        public string ProcessorVersion { get; set; }
        public TimeSpan TimeToLive { get; set; }
    }
}
