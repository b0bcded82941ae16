/*
 * Registers, checks, heartbeats and removes one processor instance in Consul using a TTL health
 * check. The service ID combines the processor name and version, so each version is a separate
 * registration under the same service name. Every method opens and disposes its own ConsulClient
 * from the stored address setting. After RegisterThisService, PassTTL must be called within each
 * TTL period. Otherwise Consul marks the check critical and, after the deregistration delay,
 * removes the service.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Consul;

namespace Common.ServiceInfrastructure.Service
{
    public class ProcessorRegistrar : IProcessorRegistrar, IServiceRegistrar
    {
        private readonly Action<ConsulClientConfiguration> _consulConfiguration;
        private readonly string _processorName;
        private readonly string _serviceID;
        private readonly TimeSpan _timeToLive;

        public ProcessorRegistrar(ConfigurationParts.IProcessorRegistrationConfiguration configuration)
        {
            _processorName = configuration.ProcessorName;
            _timeToLive = configuration.TimeToLive;
            // For example, name "ingest" and version "2" give the ID "ingest_2", which PassTTL and
            // DeregisterThisService target.
            _serviceID = $"{_processorName}_{configuration.ProcessorVersion}";
 
            _consulConfiguration =
                config =>
                {
                    config.Address = configuration.ConsulUri;
                };
        }

        public async Task RegisterThisService(double secondsToDeregisterIfFailing = 0)
        {
            Console.Write("Registering service with Consul...");

            if (secondsToDeregisterIfFailing <= 0)
                secondsToDeregisterIfFailing = _timeToLive.TotalSeconds * 3.3; // 10 sec TTL * 3.3 Multiplier - Gives 33 seconds of leeway before removing service

            using (var consulClient = new ConsulClient(_consulConfiguration))
            {
                var registration = new AgentServiceRegistration
                {
                    ID = _serviceID,
                    Name = _processorName,
                    Check = new AgentServiceCheck
                    {
                        TTL = _timeToLive,
                        Status = HealthStatus.Passing,
                        DeregisterCriticalServiceAfter = TimeSpan.FromSeconds(secondsToDeregisterIfFailing)
                    }
                };

                await consulClient.Agent.ServiceRegister(registration);

                await Task.Delay(500); // Wait half a second before updating the TTL status
                // The check ID is the service ID prefixed with "service:", which is how Consul
                // names a service's own TTL check.
                await consulClient.Agent.PassTTL($"service:{_serviceID}", "PASS at registration");
            }

            Console.WriteLine("ok");
        }

        public async Task<bool> IsRegistered()
        {
            using (var consulClient = new ConsulClient(_consulConfiguration))
            {
                var result = await consulClient.Catalog.Service(_processorName);
                var service = result?.Response?.FirstOrDefault();

                // Only the first catalog entry under the processor name is examined, so a
                // registered instance of any version, not necessarily this ID, counts as
                // registered.
                if ((result == null) || (result.StatusCode != HttpStatusCode.OK) || string.IsNullOrEmpty(service?.ServiceID))
                    return false;

                return true;
            }
        }

        public async Task DeregisterThisService()
        {
            using (var consulClient = new ConsulClient(_consulConfiguration))
            {
                await consulClient.Agent.ServiceDeregister(_serviceID);
            }
        }

        public async Task PassTTL()
        {
            using (var consulClient = new ConsulClient(_consulConfiguration))
            {
                await consulClient.Agent.PassTTL($"service:{_serviceID}", $"PASS at {DateTime.Now}");
            }
        }

    }
}
