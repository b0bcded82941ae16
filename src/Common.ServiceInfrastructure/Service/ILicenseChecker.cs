using System.Threading.Tasks;

namespace Common.ServiceInfrastructure.Service
{
    /// <summary>
    /// Contract for checking a service's license and fetching its reregistration URL.
    /// </summary>
    public interface ILicenseChecker
    {
        Task<bool> HasValidLicense(string serviceName);

        Task<string> GetReregistrationUrl(string serviceName);
    }
}
