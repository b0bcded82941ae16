/*
 * Extends the discovery settings with a processor's name, version and time-to-live, used when
 * registering a processor.
 */
using System;

namespace Common.ServiceInfrastructure.ConfigurationParts
{
    public interface IProcessorRegistrationConfiguration : IServiceDiscoveryConfiguration
    {
        string ProcessorName { get; set; }

        string ProcessorVersion { get; set; }

        TimeSpan TimeToLive { get; set; }
    }
}
