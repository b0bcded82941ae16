using System;
using System.Linq;
using System.Net;
using System.Threading;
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

        /// <summary>
        /// Shared by all test services; updated with Interlocked because connection handlers run on
        /// pool threads.
        /// </summary>
        private static int _openConnections;

        public static async Task<WebApplication> Start(Action<WebApplication> mapRoutes)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            // Port 0 lets the OS choose; every connection passes through the counter until it
            // closes.
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0, listen => listen.Use(next => async connection =>
            {
                Interlocked.Increment(ref _openConnections);
                try
                {
                    await next(connection);
                }
                finally
                {
                    Interlocked.Decrement(ref _openConnections);
                }
            })));
            var application = builder.Build();
            // Routes must be mapped before StartAsync begins serving.
            mapRoutes(application);
            await application.StartAsync();
            return application;
        }

        /// <summary>
        /// the connections to the tests' services still open once their callers have had a moment to close them
        /// </summary>
        public static async Task<int> OpenConnections()
        {
            // Waits at most 20 × 100 ms = 2 s for clients to close their connections.
            for (var i = 0; i < 20 && _openConnections > 0; i++)
            {
                await Task.Delay(100);
            }

            return _openConnections;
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
            // The port is read from the first address the application listens on.
            return Register(consulUri, name, new Uri(service.Urls.First()).Port);
        }
    }
}
