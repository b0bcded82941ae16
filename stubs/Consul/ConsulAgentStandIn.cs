// Stands in for a Consul agent, which can't be had here: an in-memory catalogue behind the parts of Consul's HTTP API
// that the library calls, on 127.0.0.1. It stands in for the licence service too, and so always refuses: it lists
// system-license at its own address and answers every GET /ActiveServiceLicenses/{name} with no licence.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Consul
{
    public sealed class ConsulAgentStandIn : IAsyncDisposable
    {
        private readonly ConcurrentDictionary<string, JObject> _services = new ConcurrentDictionary<string, JObject>();
        private readonly ConcurrentDictionary<string, string> _checkStatuses = new ConcurrentDictionary<string, string>();
        private readonly WebApplication _application;

        private ConsulAgentStandIn(WebApplication application)
        {
            _application = application;
            // Answers with its own HTTP address, where a Consul agent gives the leader server's
            // RPC address.
            application.MapGet("/v1/status/leader", () => Json($"127.0.0.1:{Uri.Port}"));
            application.MapPut("/v1/agent/service/register", Register);
            application.MapPut("/v1/agent/service/deregister/{id}", (string id) => Deregister(id));
            application.MapPut("/v1/agent/check/pass/{checkId}", (string checkId, string note) => PassCheck(checkId, note));
            application.MapGet("/v1/catalog/service/{name}", (string name) => Json(_services.Values.Where(service => (string)service["ServiceName"] == name)));
            application.MapGet("/ActiveServiceLicenses/{name}", () => Json(null));
        }

        public Uri Uri { get; private set; }

        public static async Task<ConsulAgentStandIn> Start(int port = 0)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var agent = new ConsulAgentStandIn(builder.Build());
            await agent._application.StartAsync();
            agent.Uri = new Uri(agent._application.Urls.First());
            agent.AddService("system-license", "system-license", "http://127.0.0.1", agent.Uri.Port);
            return agent;
        }

        public async ValueTask DisposeAsync()
        {
            await _application.DisposeAsync();
        }

        private async Task<IResult> Register(HttpRequest request)
        {
            var registration = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            var id = (string)registration["ID"] ?? (string)registration["Name"];
            AddService(id, (string)registration["Name"], (string)registration["Address"] ?? string.Empty, (int?)registration["Port"] ?? 0);
            if (registration["Check"] is JObject check)
            {
                _checkStatuses[$"service:{id}"] = (string)check["Status"] ?? "critical";
            }

            return Results.Ok();
        }

        private IResult Deregister(string id)
        {
            _checkStatuses.TryRemove($"service:{id}", out _);
            return _services.TryRemove(id, out _) ? Results.Ok() : Results.NotFound($"Unknown service ID \"{id}\"");
        }

        private IResult PassCheck(string checkId, string note)
        {
            if (!_checkStatuses.ContainsKey(checkId))
            {
                return Results.NotFound($"Unknown check ID \"{checkId}\"");
            }

            // The note is folded into the status string here, where Consul sets the status to
            // passing and puts the note in the check's output.
            _checkStatuses[checkId] = $"passing: {note}";
            return Results.Ok();
        }

        private void AddService(string id, string name, string address, int port)
        {
            // Catalogue entries carry only these four fields, while Consul's also carry the node,
            // tags and more.
            _services[id] = new JObject { ["ServiceID"] = id, ["ServiceName"] = name, ["ServiceAddress"] = address, ["ServicePort"] = port };
        }

        private static IResult Json(object value)
        {
            return Results.Content(JsonConvert.SerializeObject(value), "application/json");
        }
    }
}
