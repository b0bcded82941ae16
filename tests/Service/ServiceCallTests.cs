using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Common.ServiceInfrastructure.ConfigurationParts;
using Common.ServiceInfrastructure.Service;
using Common.Support.ErrorHandling;
using Consul;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;
using Order = Common.ServiceInfrastructure.Tests.Service.TestService.Order;

namespace Common.ServiceInfrastructure.Tests.Service
{
    public class ServiceCallTests
    {
        [Fact]
        public async Task ServiceIsQueriedOverHttp()
        {
            await using var agent = await ConsulAgentStandIn.Start();
            await using var orders = await TestService.Start(application =>
            {
                application.MapGet("/Orders/ById/{id}", (string id) => new Order { ID = id, Quantity = 2 });
                // The answer is year minus the length of the customer name. For ann in 2026 that
                // is 2026 - 3 = 2023, which shows both segments arrived in order.
                application.MapGet("/Orders/Count/{customer}/{year}", (string customer, int year) => year - customer.Length);
                application.MapGet("/Orders/ByCustomer/{customer}", (string customer) => new[] { new Order { ID = customer + "-1" }, new Order { ID = customer + "-2" } });
                application.MapPost("/Orders/{method}", (string method, Order order) => new Order { ID = method + order.ID });
            });
            await TestService.Register(agent.Uri, "orders", orders);
            var runner = new ServiceQueryRunner(new ServiceDiscoveryConfiguration { ConsulUri = agent.Uri });

            // The arguments after the service name become path segments, so this call requests GET
            // /Orders/ById/7.
            Assert.Equal(2, (await runner.GetResultFromService<Order>("orders", "Orders", "ById", "7")).Quantity);
            Assert.Equal(2023, await runner.GetIntResultFromService("orders", "Orders", "Count", "ann", "2026"));
            Assert.Equal(new[] { "ann-1", "ann-2" }, (await runner.GetEnumerableResultFromService<Order>("orders", "Orders", "ByCustomer", "ann")).Select(order => order.ID));
            Assert.Contains("\"8\"", await runner.GetRawResultFromUri(new System.Uri(orders.Urls.First() + "/Orders/ById/8")));
            // Only the POST route /Orders/{method} can match here. So without a method name, the
            // JSON is posted to /Orders/GET and comes back with ID GET9; with "Search" it comes
            // back as Search9.
            Assert.Equal("GET9", (await runner.GetResultFromServiceWithComplexParameters<Order>("orders", "Orders", "{\"ID\":\"9\"}")).ID);
            Assert.Equal("Search9", (await runner.GetResultFromServiceWithComplexParameters<Order>("orders", "Orders", "Search", "{\"ID\":\"9\"}")).ID);
            // OpenConnections waits up to 20 times 100 ms, so every connection the runner opened
            // must be closed within about two seconds.
            Assert.Equal(0, await TestService.OpenConnections());
        }

        [Fact]
        public async Task FailingAnswerIsTriedAgainOnceWhileTheServiceIsListedAndEndsInServiceException()
        {
            await using var agent = await ConsulAgentStandIn.Start();
            var calls = 0;
            await using var orders = await TestService.Start(application =>
            {
                // Each failure carries a running count, so the content shows how many attempts
                // arrived.
                application.MapGet("/Orders/ById/{id}", () => Results.Text($"failure {++calls}", statusCode: 500));
                // Any other route removes from the catalogue the service named by its first
                // segment, then answers 503. This works because Register uses the name as the ID.
                application.Map("/{name}/{**rest}", async (string name) =>
                {
                    using (var consulClient = new ConsulClient(config => config.Address = agent.Uri))
                    {
                        await consulClient.Agent.ServiceDeregister(name);
                    }

                    return Results.Text($"{name} has gone", statusCode: 503);
                });
            });
            // Four names point at the same web app, so each failing route below belongs to a
            // listed service.
            foreach (var name in new[] { "orders", "query", "search", "command" })
            {
                await TestService.Register(agent.Uri, name, orders);
            }

            var configuration = new ServiceDiscoveryConfiguration { ConsulUri = agent.Uri };
            var runner = new ServiceQueryRunner(configuration);

            var exception = await Assert.ThrowsAsync<ServiceException>(() => runner.GetResultFromService<Order>("orders", "Orders", "ById", "7"));

            Assert.Equal(HttpStatusCode.InternalServerError, exception.StatusCode);
            // "failure 2" means exactly two attempts: one retry, made while orders stayed listed.
            Assert.Equal("failure 2", exception.Content);

            // services that leave the catalogue as they fail are not tried again, and their failure is not lost
            var gone = new[]
            {
                Assert.ThrowsAsync<ServiceException>(() => runner.GetResultFromService<Order>("query", "query", "ById", "7")),
                Assert.ThrowsAsync<ServiceException>(() => runner.GetResultFromServiceWithComplexParameters<Order>("search", "search", "{}")),
                Assert.ThrowsAsync<ServiceException>(() => new ServiceExecuteCommand(configuration).PostToService("command", "command", "Place", "{}"))
            };
            // Each of these services is gone after its first 503, so it gets no retry, and the 503
            // text must still reach Content. Task.WhenAll keeps array order, which the expected
            // list follows.
            Assert.Equal(new[] { "query has gone", "search has gone", "command has gone" }, (await Task.WhenAll(gone)).Select(failure => failure.Content));
        }

        [Fact]
        public async Task CommandsReachTheServiceWithTheirRouteAndJsonBody()
        {
            await using var agent = await ConsulAgentStandIn.Start();
            var received = new List<string>();
            // Records the HTTP method, route value, content type and body of each request, in
            // arrival order.
            await using var orders = await TestService.Start(application => application.Map("/Orders/{method}", async (string method, HttpRequest request) =>
            {
                received.Add($"{request.Method} {method} {request.ContentType} {await new StreamReader(request.Body).ReadToEndAsync()}");
                return new Order { ID = method };
            }));
            await TestService.Register(agent.Uri, "orders", orders);
            var command = new ServiceExecuteCommand(new ServiceDiscoveryConfiguration { ConsulUri = agent.Uri });

            await command.PostToService("orders", "Orders", "Place", "{\"ID\":\"1\"}");
            var result = await command.PostToServiceWithResult<Order>("orders", "Orders", "Confirm", "{\"ID\":\"2\"}");
            await command.PutToService("orders", "Orders", "Update", "{\"ID\":\"3\"}");

            Assert.Equal("Confirm", result.ID);
            // Both POST calls and the PUT call are expected to send the JSON string unchanged,
            // with content type application/json.
            Assert.Equal(new[]
            {
                "POST Place application/json {\"ID\":\"1\"}",
                "POST Confirm application/json {\"ID\":\"2\"}",
                "PUT Update application/json {\"ID\":\"3\"}"
            }, received);
            // The command calls must close their connections as well.
            Assert.Equal(0, await TestService.OpenConnections());
        }
    }
}
