using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Common.ServiceInfrastructure.Service;
using Consul;
using Xunit;

namespace Common.ServiceInfrastructure.Tests.Service
{
    public class RegistrationTests
    {
        [Fact]
        public async Task WebServiceRegistrationWaitsForConsulAndIsRefusedWithoutALicence()
        {
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            var port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            var configuration = new ServiceConfiguration
            {
                ConsulUri = new Uri($"http://127.0.0.1:{port}"),
                ServiceName = "orders",
                ServiceVersion = "1",
                ServiceUri = new Uri("http://127.0.0.1:5100"),
                ServiceHealthCheckUri = new Uri("http://127.0.0.1:5100/health")
            };
            var registrar = new ServiceRegistrar(configuration, new LicenseChecker(configuration));
            var output = new StringWriter();
            Console.SetOut(output);

            // Consul not yet listening when the service starts
            var registering = registrar.RegisterThisService();
            // During this second Consul is unreachable, and the registrar is expected to print
            // "Waiting for Consul.." and keep trying.
            await Task.Delay(1000);
            await using var agent = await ConsulAgentStandIn.Start(port);
            var exception = await Assert.ThrowsAsync<Exception>(() => registering);

            Assert.Equal("No valid license found for 'orders'", exception.Message);
            Assert.Contains("Waiting for Consul..", output.ToString());
            Assert.Contains("Checking license...FAILED", output.ToString());
            // A refused registration leaves nothing registered.
            Assert.False(await registrar.IsRegistered());

            // Registering ID orders_1_5100 by hand makes IsRegistered true. So the registrar's own
            // ID is expected to be name, version and port joined by underscores.
            await TestService.Register(agent.Uri, "orders", 5100, "orders_1_5100");
            Assert.True(await registrar.IsRegistered());
            await registrar.DeregisterThisService();
            Assert.False(await registrar.IsRegistered());
        }

        [Fact]
        public async Task ProcessorIsRegisteredKeptAliveAndDeregistered()
        {
            await using var agent = await ConsulAgentStandIn.Start();
            var registrar = new ProcessorRegistrar(new ProcessorConfiguration
            {
                ConsulUri = agent.Uri,
                ProcessorName = "invoicer",
                ProcessorVersion = "2",
                TimeToLive = TimeSpan.FromSeconds(10)
            });

            await registrar.RegisterThisService();
            Assert.True(await registrar.IsRegistered());
            // PassTTL reports the processor's TTL check as passing while it is registered.
            await registrar.PassTTL();

            await registrar.DeregisterThisService();
            Assert.False(await registrar.IsRegistered());
            // After deregistration the check is gone, and PassTTL fails with HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => registrar.PassTTL());
        }
    }
}
