/*
 * Decides whether a named service is licensed. It first confirms through service discovery that
 * the license service is reachable, then queries that service's active-licenses route for the
 * name. HasValidLicense throws when the reachability check fails. GetReregistrationUrl skips that
 * check and turns any query failure into null. Both methods build a fresh ServiceQueryRunner from
 * the same discovery configuration on each call.
 */
using System;
using System.Threading.Tasks;
using Common.ServiceInfrastructure.ConfigurationParts;
using Common.ServiceInfrastructure.External;

namespace Common.ServiceInfrastructure.Service
{

    public class LicenseChecker : ILicenseChecker
    {
        private readonly IServiceDiscoveryConfiguration _serviceDiscoveryConfiguration;

        public LicenseChecker(IServiceDiscoveryConfiguration serviceDiscoveryConfiguration)
        {
            _serviceDiscoveryConfiguration = serviceDiscoveryConfiguration;
        }

        
        /// <summary>
        /// A null result, or one whose ServiceName differs under ordinal case-sensitive comparison,
        /// yields false; for example, asking for "a" and getting back "A" returns false.
        /// </summary>
        public async Task<bool> HasValidLicense(string serviceName)
        {
            await CheckIfLicenseServiceIsAvailable();

            var result = await new ServiceQueryRunner(_serviceDiscoveryConfiguration)
                .GetResultFromService<ServiceLicense>(
                    LicenseServiceConfiguration.ServiceName, 
                    LicenseServiceConfiguration.Routing.ActiveServiceLicensesRoute, 
                    string.Empty, 
                    serviceName);

            return result?.ServiceName == serviceName;

        }

        /// <summary>
        /// Checks if the license service is available, if it is not available then it will ask to be registered via the server http endpoint provided via configuration
        /// </summary>
        private async Task CheckIfLicenseServiceIsAvailable()
        {
            var serviceAvailabilityChecker =
                new ServiceAvailabilityChecker(
                    _serviceDiscoveryConfiguration,
                    LicenseServiceConfiguration.DefaultLicenseServiceReregistrationUrl);


            var licenseServiceAvailable = await serviceAvailabilityChecker
                .IsServiceAvailable(LicenseServiceConfiguration.ServiceName, true);

            // Unavailability surfaces as a plain Exception, so HasValidLicense never returns false
            // for this case.
            if (!licenseServiceAvailable)
                throw new Exception("License service not available");
        }

        public async Task<string> GetReregistrationUrl(string serviceName)
        {
            try
            {
                var result = await new ServiceQueryRunner(_serviceDiscoveryConfiguration)
                    .GetResultFromService<ServiceLicense>(
                        LicenseServiceConfiguration.ServiceName,
                        LicenseServiceConfiguration.Routing.ActiveServiceLicensesRoute,
                        string.Empty,
                        serviceName);

                // This is null when the lookup finds nothing, so callers get the same "don't call
                // a reregistration URL" signal as for a query failure.
                return result?.ReregistrationUrl;
            }
            catch (Exception)
            {
                // if error getting settings from web-service then don't call reregistrationUrl
                return null;
            }
        }
    }
}
