/*
 * Describes an error-response log document; its attributes set the Elasticsearch field types NEST
 * uses when the class is automapped.
 */
using System;
using Nest;

namespace Common.ServiceInfrastructure.Logging
{
    public class ErrorResponseLogEntry
    {
        public ErrorResponseLogEntry()
        {
            // Set to local server time, not UTC, when the object is created; assigning Timestamp
            // afterwards replaces it.
            Timestamp = DateTime.Now;
        }

        [Text]
        public string Method { get; set; }

        [Text]
        public string Path { get; set; }

        [Text]
        public string Parameters { get; set; }

        [Text]
        public string[] Tags { get; set; }

        [Text]
        public string UserHostAddress { get; set; }

        [Date]
        public DateTime Timestamp { get; set; }

        [Number]
        public int StatusCode { get; set; }

        [Text]
        public string StackTrace { get; set; }
    }
}
