/*
 * Exception whose message is the Json.NET serialization of the configuration object passed to it.
 */
using System;
using Newtonsoft.Json;

namespace Common.ServiceInfrastructure.Service
{
    public class ServiceInfrastructureConfigurationException : Exception
    {
        public ServiceInfrastructureConfigurationException(object configurationObject) :
            base(JsonConvert.SerializeObject(configurationObject))
        {
        }
    }
}
