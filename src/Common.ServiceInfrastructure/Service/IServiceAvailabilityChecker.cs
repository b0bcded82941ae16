using System.Net.Http;
using System.Threading.Tasks;

namespace Common.ServiceInfrastructure.Service
{
    /// <summary>
    /// Contract for checking whether a named service is available, where reregistration may be
    /// attempted by default.
    /// </summary>
    public interface IServiceAvailabilityChecker
    {
        Task<bool> IsServiceAvailable(string serviceName, bool canTryToReregister = true);
    }
}
