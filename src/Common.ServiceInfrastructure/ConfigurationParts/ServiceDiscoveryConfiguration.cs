/*
 * A settable implementation of the discovery settings, holding only the discovery service URI.
 */
using System;

namespace Common.ServiceInfrastructure.ConfigurationParts
{
    public class ServiceDiscoveryConfiguration : IServiceDiscoveryConfiguration
    {
        public Uri ConsulUri { get; set; }
    }
}
