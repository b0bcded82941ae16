using System.Threading.Tasks;

namespace Common.ServiceInfrastructure.Service
{
    /// <summary>
    /// Contract for registering, checking and deregistering the current service, with a default
    /// deregistration timeout of 120 seconds.
    /// </summary>
    public interface IServiceRegistrar
    {
        Task RegisterThisService(double secondsToDeregisterIfFailing = 120.0d);

        Task<bool> IsRegistered();

        Task DeregisterThisService();
    }
}
