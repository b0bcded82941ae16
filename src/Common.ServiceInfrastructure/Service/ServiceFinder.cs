/*
 * Resolves a service name to a URL through the Consul catalog, using the first registration
 * returned. Each lookup opens its own Consul client aimed at the configured Consul address. If the
 * query is not OK or gives no address, an availability check runs. If it passes, the catalog is
 * queried again after six seconds; if not, ServiceNotAvailableException is thrown.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Common.ServiceInfrastructure.ConfigurationParts;
using Consul;

namespace Common.ServiceInfrastructure.Service
{
    public class ServiceFinder
    {

        /// <summary>
        /// Every ConsulClient created here applies this callback, so it targets the configured
        /// Consul URI.
        /// </summary>
        private readonly Action<ConsulClientConfiguration> _consulConfiguration;
        private readonly Uri _consulUri;

        public ServiceFinder(IServiceDiscoveryConfiguration configuration)
        {
            _consulUri = configuration.ConsulUri;
            _consulConfiguration = config => { config.Address = _consulUri; };
        }

        public async Task<string> GetServiceUrl(string serviceName)
        {
            using (var consulClient = new ConsulClient(_consulConfiguration))
            {
                QueryResult<CatalogService[]> queryResult = await consulClient.Catalog.Service(serviceName);
                CatalogService service = queryResult?.Response?.FirstOrDefault();
                // This branch also runs when the catalog returns no entries, because service is
                // then null.
                if (queryResult?.StatusCode != HttpStatusCode.OK ||
                    string.IsNullOrEmpty(service?.ServiceAddress))
                {
                    var discoveryConfiguration = new ServiceDiscoveryConfiguration
                    {
                        ConsulUri = _consulUri
                    };
                    var result = await new ServiceAvailabilityChecker(discoveryConfiguration,
                        new LicenseChecker(discoveryConfiguration), null).IsServiceAvailable(serviceName, true);
                    
                    if (result)
                    {
                        // The retried result is used without further checks, so the returned value
                        // may still be null.
                        await Task.Delay(6000);
                        queryResult = await consulClient.Catalog.Service(serviceName);
                        service = queryResult?.Response?.FirstOrDefault();
                    }
                    else
                    {
                        throw new ServiceNotAvailableException(serviceName, _consulUri);
                    }
                }
                // A zero port leaves the address as the catalog returned it, and a null service
                // yields null.
                if (service?.ServicePort > 0)
                {
                    return new UriBuilder(service.ServiceAddress)
                        .WithPort(service.ServicePort).Uri.AbsoluteUri;
                }
                return service?.ServiceAddress;
            }
        }

        public async Task<Uri> GetServiceUri(string serviceName)
        {
            // new Uri throws when GetServiceUrl returns null.
            return new Uri(await GetServiceUrl(serviceName));
        }

    }
}
