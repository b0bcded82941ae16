using System;

namespace Common.ServiceInfrastructure.ConfigurationParts
{
    /// <summary>
    /// Services register with a health-check URI, while processors use a time-to-live instead.
    /// </summary>
    public interface IServiceRegistrationConfiguration : IServiceDiscoveryConfiguration
    {
        string ServiceName { get; set; }

        /// <summary>
        /// Service uri
        /// </summary>
        Uri ServiceUri { get; set; }

        string ServiceVersion { get; set; }

        /// <summary>
        /// Service ping (health check)
        /// </summary>
        Uri ServiceHealthCheckUri { get; set; }
    }
}
