/*
 * Contract for logging a command object, where failures are suppressed by default.
 */
using System.Threading.Tasks;

namespace Common.ServiceInfrastructure.Logging
{
    public interface ICommandLogger
    {
        Task LogCommand<TCommand>(TCommand commandObject, bool throwExceptionOnFailure = false) where TCommand : class;
    }
}
