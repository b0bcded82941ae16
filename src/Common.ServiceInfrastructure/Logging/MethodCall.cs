/*
 * Immutable record of one method invocation: its name, the argument values passed, and when it was
 * created, all fixed by the constructor.
 */
using System;
using System.Collections.Generic;

namespace Common.ServiceInfrastructure.Logging
{
    public class MethodCall
    {
        public string MethodName { get; }
        public IEnumerable<object> MethodParameters { get; }
        public DateTime Created { get; }

        public MethodCall(string methodName, IEnumerable<object> methodParameters, DateTime created)
        {
            MethodName = methodName;
            MethodParameters = methodParameters;
            Created = created;
        }
    }
}
