using System.Threading.Tasks;

namespace Common.ServiceInfrastructure.Service
{
    /// <summary>
    /// A registrar that can also report its time-to-live as passed.
    /// </summary>
    public interface IProcessorRegistrar : IServiceRegistrar
    {
        Task PassTTL();
    }
}
