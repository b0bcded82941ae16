using System;
using Nest;

namespace Common.ServiceInfrastructure.Logging
{
    /// <summary>
    /// Log record for a service found unavailable; its Timestamp is read-only and fixed to local
    /// time when the entry is constructed.
    /// </summary>
    public class ServiceNotAvailableLogEntry
    {
        public ServiceNotAvailableLogEntry()
        {
            Timestamp = DateTime.Now;
        }

        [Text]
        public string ServiceName { get; set; }

        [Text]
        public string SearchedConsulUrl { get; set; }

        [Number]
        public int AttemptNumber { get; set; }

        [Date]
        public DateTime Timestamp { get; }
    }
}
