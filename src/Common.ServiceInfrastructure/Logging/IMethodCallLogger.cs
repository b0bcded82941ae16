/*
 * Contract for logging a named method call together with its parameter object, where failures are
 * suppressed by default.
 */
using System.Threading.Tasks;

namespace Common.ServiceInfrastructure.Logging
{
    public interface IMethodCallLogger
    {
        Task LogMethodCall<TParameter>(string methodName, TParameter parameterObject, bool throwExceptionOnFailure = false) where TParameter : class;
    }
}
