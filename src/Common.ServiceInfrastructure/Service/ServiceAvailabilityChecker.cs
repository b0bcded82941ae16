/*
 * Checks whether a named service is registered in Consul with a non-empty address and, if not, can
 * ask a reregistration endpoint to register it again and then look once more. Each check opens a
 * ConsulClient aimed at the configured Consul URI and reads the first catalog entry for the name.
 * Each miss is logged through the optional event logger. The reregistration URL comes from the
 * optional license checker, or from the URL given at construction when there is no license
 * checker.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Consul;
using Common.ServiceInfrastructure.ConfigurationParts;
using Common.ServiceInfrastructure.Logging;
using System.Linq;

namespace Common.ServiceInfrastructure.Service {
    public class ServiceAvailabilityChecker : IServiceAvailabilityChecker {
        /// <summary>
        /// The delegate reads _consulUri when a ConsulClient applies it, so every client created in
        /// IsServiceAvailable targets the same address.
        /// </summary>
        private readonly Action<ConsulClientConfiguration> _consulConfiguration;
        private readonly IEventLogger _eventLogger;
        private readonly Uri _consulUri;
        private readonly ILicenseChecker _licenseChecker;
        private readonly string _defaultReregisterServicesUrl;

        /// <summary>
        /// Leaves the default reregistration URL null, so without a license checker this instance
        /// never attempts reregistration.
        /// </summary>
        public ServiceAvailabilityChecker(IServiceDiscoveryConfiguration configuration, ILicenseChecker licenseChecker = null, IEventLogger eventLogger = null) {
            _consulUri = configuration.ConsulUri;
            _consulConfiguration = config => {
                config.Address = _consulUri;
            };
            _eventLogger = eventLogger;
            _licenseChecker = licenseChecker;
        }

        public ServiceAvailabilityChecker(IServiceDiscoveryConfiguration configuration, string defaultReregisterServicesUrl, ILicenseChecker licenseChecker = null, IEventLogger eventLogger = null) {
            _consulUri = configuration.ConsulUri;
            _consulConfiguration = config => {
                config.Address = _consulUri;
            }; 
            _eventLogger = eventLogger;
            _licenseChecker = licenseChecker;
            _defaultReregisterServicesUrl = defaultReregisterServicesUrl;
        }
        
        /// <summary>
        /// Returns true only when a catalog entry has a non-empty ServiceAddress, either at once or
        /// after one successful reregistration and a second lookup; passing false for
        /// canTryToReregister limits it to the first lookup.
        /// </summary>
        public async Task<bool> IsServiceAvailable(string serviceName, bool canTryToReregister = true) {
            using (var client = new ConsulClient(_consulConfiguration)) {
                var service = await GetCatalogService(serviceName, client);

                if (string.IsNullOrEmpty(service?.ServiceAddress)) {
                    if (_eventLogger != null) await _eventLogger.LogEvent(new ServiceNotAvailableLogEntry { AttemptNumber = 1, ServiceName = serviceName, SearchedConsulUrl = _consulUri.AbsoluteUri }, true);
                    string reregisterUri = null;
                    
                    // With a license checker present, an empty URL from it ends the check as
                    // unavailable, and the default URL is never used.
                    if (_licenseChecker != null) {
                        reregisterUri = await _licenseChecker.GetReregistrationUrl(serviceName);

                        if (string.IsNullOrEmpty(reregisterUri))
                            return false;
                    }

                    // The URL can still be empty here only when no license checker is set.
                    if (string.IsNullOrEmpty(reregisterUri))
                        reregisterUri = _defaultReregisterServicesUrl;
                    
                    if (canTryToReregister && !string.IsNullOrEmpty(reregisterUri)) {
                        var reregistrationResult = await new ServiceReregister().Go(serviceName, reregisterUri);
                        // A null response or a non-success status counts as unavailable without a
                        // second lookup.
                        if (reregistrationResult == null || !reregistrationResult.IsSuccessStatusCode) return false;
                        // A fixed six-second pause before the second lookup, so a new registration
                        // has time to show in the catalog.
                        await Task.Delay(6000);

                        service = await GetCatalogService(serviceName, client);
                        
                        if (string.IsNullOrEmpty(service?.ServiceAddress) && _eventLogger != null) {
                            await _eventLogger.LogEvent(new ServiceNotAvailableLogEntry {AttemptNumber = 2, ServiceName = serviceName, SearchedConsulUrl = _consulUri.AbsoluteUri}, true);
                        }
                    }
                }

                return !string.IsNullOrEmpty(service?.ServiceAddress);
            }
        }
        
        private async Task<CatalogService> GetCatalogService(string serviceName, IConsulClient client) {
            // Only the first catalog entry is examined; a null response or an empty list gives
            // null, which the caller treats as unavailable.
            return (await client.Catalog.Service(serviceName))?.Response?.FirstOrDefault();
        }
    }
}
