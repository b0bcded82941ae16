/*
 * The shape of a service's license record: its identifier, archived flag, service name and
 * reregistration URL.
 */
namespace Common.ServiceInfrastructure.External
{
    internal class ServiceLicense
    {
        public string ID { get; set; }
        public bool IsArchived { get; set; }
        public string ServiceName { get; set; }
        public string ReregistrationUrl { get; set; }
    }
}
