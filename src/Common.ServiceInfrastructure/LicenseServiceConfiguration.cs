/*
 * Fixed settings that LicenseChecker uses to find the license service by name, query its
 * active-licenses route and request reregistration.
 */
namespace Common.ServiceInfrastructure
{
    public static class LicenseServiceConfiguration
    {
        public static string ServiceName => "system-license";
        public static string DefaultLicenseServiceReregistrationUrl => "http://license-server.example:9999/reregister";
        public static class Routing
        {
            public const string ActiveServiceLicensesRoute = "ActiveServiceLicenses";
        }
    }
}
