/*
 * Registers the running service with a Consul agent, checks the catalog for it and removes it
 * again. RegisterThisService first polls the Consul leader status endpoint until it answers with
 * success, then checks the license, which throws on failure, and only then sends the registration
 * with an HTTP health check. Each call builds and disposes its own ConsulClient from the stored
 * configuration action, so no client is shared between calls. ServiceReregister posts a service
 * name as text to a given URL and returns the raw response.
 */
using Common.Support.RESTClient;
using Consul;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Common.ServiceInfrastructure.Service
{
    public class ServiceRegistrar : IServiceRegistrar
    {
        private readonly Action<ConsulClientConfiguration> _consulConfiguration;
        private readonly Uri _consulUri;
        private readonly Uri _serviceHealthCheckUri;
        private readonly Uri _serviceUri;
        private readonly string _serviceID;
        private readonly string _serviceName;
        private readonly ILicenseChecker _licenseChecker;

        public ServiceRegistrar(ConfigurationParts.IServiceRegistrationConfiguration configuration, ILicenseChecker licenseChecker)
        {
            _serviceName = configuration.ServiceName;
            _serviceUri = configuration.ServiceUri;
            _serviceHealthCheckUri = configuration.ServiceHealthCheckUri;
            // Name "orders", version "2" and port 5000 give "orders_2_5000", so instances on
            // different ports get distinct IDs; deregistration relies on this same ID.
            _serviceID = string.Format("{0}_{1}_{2}", _serviceName, configuration.ServiceVersion, _serviceUri.Port);
            // Applied each time a ConsulClient is constructed, pointing it at the configured
            // Consul address.
            _consulConfiguration = config => config.Address = configuration.ConsulUri;
            _licenseChecker = licenseChecker;
            _consulUri = configuration.ConsulUri;
        }

        public async Task RegisterThisService(double secondsToDeregisterIfFailing = 120)
        {
            await WaitForConsul(); //called first so we do not try registering App Host apps with only ourselves
            await CheckLicense(); //fail fast before checking with Consul

            Console.Write("Registering service with Consul...");

            using (var consul = new ConsulClient(_consulConfiguration))
            {
                var registration = new AgentServiceRegistration()
                {
                    ID = _serviceID,
                    Name = _serviceName,
                    Port = _serviceUri.Port,
                    Address = string.Format("{0}://{1}", _serviceUri.Scheme, _serviceUri.Host),
                    Check = new AgentServiceCheck()
                    {
                        HTTP = _serviceHealthCheckUri.AbsoluteUri,
                        Timeout = TimeSpan.FromSeconds(3),
                        Interval = TimeSpan.FromSeconds(15),
                        Status = HealthStatus.Passing,
                        DeregisterCriticalServiceAfter = TimeSpan.FromSeconds(secondsToDeregisterIfFailing)
                    }
                };

                await consul.Agent.ServiceRegister(registration);
            }

            Console.WriteLine("ok");
        }

        public async Task<bool> IsRegistered()
        {
            using (var consul = new ConsulClient(_consulConfiguration))
            {
                // Looks up by service name, not by ID, so any instance sharing the name counts as
                // registered.
                var result = await consul.Catalog.Service(_serviceName);
                var service = result?.Response?.FirstOrDefault();

                // True only when the query returned OK and the first catalog entry has a non-empty
                // address; an empty list also yields false.
                if (result == null || result.StatusCode != System.Net.HttpStatusCode.OK || string.IsNullOrEmpty(service?.ServiceAddress))
                    return false;

                return true;
            }
        }

        public async Task DeregisterThisService()
        {
            using (var consul = new ConsulClient(_consulConfiguration))
            {
                await consul.Agent.ServiceDeregister(_serviceID);
            }
        }

        private async Task CheckLicense()
        {
            Console.Write("Checking license...");

            if (!await _licenseChecker.HasValidLicense(_serviceName))
            {
                Console.WriteLine("FAILED");
                // Aborts registration before the Consul agent is contacted.
                throw new Exception($"No valid license found for '{_serviceName}'");
            }

            Console.WriteLine("ok");
        }

        private async Task WaitForConsul()
        {
            var uri = _consulUri.Append("v1/status/leader");

            using (HttpClient client = new HttpClient())
            {
                // At most 100 tries of about 3 s each, roughly 300 s in all; if none succeeds the
                // loop just ends without throwing and registration goes ahead anyway.
                for (int i = 0; i < 100; i++)
                {
                    HttpResponseMessage response;
                    try
                    {
                        response = await client.GetAsync(uri);
                    }
                    catch (HttpRequestException)
                    {
                        // Consul not listening yet: wait for it as for a failing answer
                        response = new HttpResponseMessage(System.Net.HttpStatusCode.ServiceUnavailable);
                    }
                    // Runs before the status check, so even a Consul that answers at once costs
                    // one second.
                    await Task.Delay(1000);

                    if (response.IsSuccessStatusCode)
                    {
                        // Prints only when the waiting message was written on an earlier failed
                        // try.
                        if (i > 0)
                            Console.WriteLine("found it!");

                        break;
                    }

                    Console.Write(i == 0 ? $"Consul at: {uri.AbsoluteUri}  {Environment.NewLine}Waiting for Consul.." : ".");
                    await Task.Delay(2000);
                }
            }
        }
    }

    public class ServiceReregister
    {
        public async Task<HttpResponseMessage> Go(string name, string funcReregisterServicesUrl)
        {
            using (var client = new HttpClient())
            {
                // The name goes as the plain text body of the POST.
                var request = new StringContent(name);

                return await client.PostAsync(funcReregisterServicesUrl, request);
            }
        }
    }
}
