/*
 * Holds the discovery service URI that the registration settings interfaces build on.
 */
using System;

namespace Common.ServiceInfrastructure.ConfigurationParts
{
    public interface IServiceDiscoveryConfiguration
    {
        /// <summary>
        /// Consul
        /// </summary>
        Uri ConsulUri { get; set; }
    }
}
