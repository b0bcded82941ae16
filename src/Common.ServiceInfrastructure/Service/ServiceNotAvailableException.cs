/*
 * Exception carrying a service name and the Consul URI searched for it, with no message passed to
 * the base Exception.
 */
using System;

namespace Common.ServiceInfrastructure.Service
{
    public class ServiceNotAvailableException : Exception
    {
        public string ServiceName { get; }

        public Uri SearchedConsulUri { get; }

        public ServiceNotAvailableException(string serviceName, Uri searchedConsulUri)
        {
            ServiceName = serviceName;
            SearchedConsulUri = searchedConsulUri;
        }
    }
}
