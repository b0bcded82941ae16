// Stands in for the Consul client package (not served here): the calls src/ makes, spoken over HttpClient to
// Consul's HTTP API at the configured address. A failing write throws.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Consul
{
    public class ConsulClientConfiguration
    {
        public Uri Address { get; set; }
    }

    public interface IConsulClient : IDisposable
    {
        /// <summary>
        /// Only the catalogue is on the interface here; Consul's client interface exposes the agent
        /// too.
        /// </summary>
        CatalogEndpoint Catalog { get; }
    }

    public class ConsulClient : IConsulClient
    {
        private readonly HttpClient _httpClient;

        public ConsulClient(Action<ConsulClientConfiguration> configure)
        {
            var configuration = new ConsulClientConfiguration();
            configure(configuration);
            _httpClient = new HttpClient { BaseAddress = configuration.Address };
            Agent = new AgentEndpoint(_httpClient);
            Catalog = new CatalogEndpoint(_httpClient);
        }

        public AgentEndpoint Agent { get; }

        public CatalogEndpoint Catalog { get; }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }

    public class AgentEndpoint
    {
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        private readonly HttpClient _httpClient;

        public AgentEndpoint(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ServiceRegister(AgentServiceRegistration registration)
        {
            var body = JsonConvert.SerializeObject(registration, SerializerSettings);
            return Put("v1/agent/service/register", new StringContent(body, Encoding.UTF8, "application/json"));
        }

        public Task ServiceDeregister(string serviceID)
        {
            return Put($"v1/agent/service/deregister/{Uri.EscapeDataString(serviceID)}", null);
        }

        public Task PassTTL(string checkID, string note)
        {
            return Put($"v1/agent/check/pass/{Uri.EscapeDataString(checkID)}?note={Uri.EscapeDataString(note)}", null);
        }

        private async Task Put(string path, HttpContent content)
        {
            var response = await _httpClient.PutAsync(path, content);
            // A refused write throws HttpRequestException here, where Consul's client throws its
            // own ConsulRequestException.
            response.EnsureSuccessStatusCode();
        }
    }

    public class CatalogEndpoint
    {
        private readonly HttpClient _httpClient;

        public CatalogEndpoint(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<QueryResult<CatalogService[]>> Service(string service)
        {
            var response = await _httpClient.GetAsync($"v1/catalog/service/{Uri.EscapeDataString(service)}");
            var result = new QueryResult<CatalogService[]> { StatusCode = response.StatusCode };
            if (response.StatusCode == HttpStatusCode.OK)
            {
                result.Response = JsonConvert.DeserializeObject<CatalogService[]>(await response.Content.ReadAsStringAsync());
            }

            return result;
        }
    }
}
