/*
 * Contract for logging an event object, where the default asks for failures to be thrown.
 */
using System.Threading.Tasks;

namespace Common.ServiceInfrastructure.Logging
{
    public interface IEventLogger
    {
        Task LogEvent<TEvent>(TEvent eventObject, bool throwExceptionOnFailure = true) where TEvent : class;
    }
}
