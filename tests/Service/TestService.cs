using System;
using System.Linq;
using System.Threading.Tasks;
using Consul;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Xunit;

// one test at a time: the registration test reads what the library writes to the console
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Common.ServiceInfrastructure.Tests.Service
{
    /// <summary>
    /// the tests' own small HTTP services on 127.0.0.1, listed in the Consul agent stand-in's catalogue by the tests
    /// </summary>
    public static class TestService
    {
        public class Order
        {
            public string ID { get; set; }
            public int Quantity { get; set; }
        }

        public static async Task<WebApplication> Start(Action<WebApplication> mapRoutes)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            var application = builder.Build();
            mapRoutes(application);
            await application.StartAsync();
            return application;
        }

        public static async Task Register(Uri consulUri, string name, int port, string id = null)
        {
            using (var consulClient = new ConsulClient(config => config.Address = consulUri))
            {
                await consulClient.Agent.ServiceRegister(
                    new AgentServiceRegistration { ID = id ?? name, Name = name, Address = "http://127.0.0.1", Port = port });
            }
        }

        public static Task Register(Uri consulUri, string name, WebApplication service)
        {
            return Register(consulUri, name, new Uri(service.Urls.First()).Port);
        }
    }
}
