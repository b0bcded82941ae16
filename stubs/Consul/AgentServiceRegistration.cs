// Stands in for the Consul client package's registration, check and catalogue types (not served here),
// written and read in Consul's JSON: durations as "10s", statuses in lower case.
using System;
using System.Globalization;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Consul
{
    public class AgentServiceRegistration
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public AgentServiceCheck Check { get; set; }
    }

    public class AgentServiceCheck
    {
        public string HTTP { get; set; }
        [JsonConverter(typeof(DurationConverter))]
        public TimeSpan? Timeout { get; set; }
        [JsonConverter(typeof(DurationConverter))]
        public TimeSpan? Interval { get; set; }
        [JsonConverter(typeof(DurationConverter))]
        public TimeSpan? TTL { get; set; }
        public HealthStatus Status { get; set; }
        [JsonConverter(typeof(DurationConverter))]
        public TimeSpan? DeregisterCriticalServiceAfter { get; set; }
    }

    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum HealthStatus
    {
        /// <summary>
        /// Only Passing is defined here, while Consul's client also has warning and critical
        /// statuses.
        /// </summary>
        Passing
    }

    public class CatalogService
    {
        public string ServiceID { get; set; }
        public string ServiceAddress { get; set; }
        public int ServicePort { get; set; }
    }

    public class QueryResult<T>
    {
        public HttpStatusCode StatusCode { get; set; }
        public T Response { get; set; }
    }

    public class DurationConverter : JsonConverter<TimeSpan?>
    {
        public override void WriteJson(JsonWriter writer, TimeSpan? value, JsonSerializer serializer)
        {
            writer.WriteValue(value.Value.TotalSeconds.ToString(CultureInfo.InvariantCulture) + "s");
        }

        public override TimeSpan? ReadJson(JsonReader reader, Type objectType, TimeSpan? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Reading a duration throws here, while Consul's client parses strings such as "10s"
            // back into a TimeSpan.
            throw new NotSupportedException();
        }
    }
}
