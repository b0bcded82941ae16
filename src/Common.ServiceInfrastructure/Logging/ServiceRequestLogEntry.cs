using System;
using Nest;

namespace Common.ServiceInfrastructure.Logging
{
    /// <summary>
    /// Log record of an incoming request with a geo location; its Timestamp defaults to local
    /// construction time but can be overwritten.
    /// </summary>
    public class ServiceRequestLogEntry
    {
        public ServiceRequestLogEntry()
        {
            Timestamp = DateTime.Now;
        }

        [Text]
        public string Method { get; set; }

        [Text]
        public string Path { get; set; }

        [Text]
        public string Parameters { get; set; }

        [Text]
        public string UserHostAddress { get; set; }

        [Date]
        public DateTime Timestamp { get; set; }

        [GeoPoint]
        public GeoLocation GeoLocation { get; set; }
    }
}
