using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common.ServiceInfrastructure.ConfigurationParts;
using Common.ServiceInfrastructure.Logging;
using Common.ServiceInfrastructure.Service;
using Consul;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Nest;
using Xunit;

namespace Common.ServiceInfrastructure.Tests.Service
{
    public class DiscoveryTests
    {
        [Fact]
        public async Task ServiceAddressIsFoundByNameAndAMissingServiceIsNotAvailable()
        {
            await using var agent = await ConsulAgentStandIn.Start();
            await TestService.Register(agent.Uri, "orders", 5101);
            var finder = new ServiceFinder(new ServiceDiscoveryConfiguration { ConsulUri = agent.Uri });

            Assert.Equal("http://127.0.0.1:5101/", await finder.GetServiceUrl("orders"));
            Assert.Equal(new Uri("http://127.0.0.1:5101/"), await finder.GetServiceUri("orders"));
            var exception = await Assert.ThrowsAsync<ServiceNotAvailableException>(() => finder.GetServiceUrl("billing"));
            // The exception carries the name that was looked up.
            Assert.Equal("billing", exception.ServiceName);
        }

        [Fact]
        public async Task MissingServiceIsReregisteredThroughTheUrlAndItsAbsenceIsLogged()
        {
            await using var agent = await ConsulAgentStandIn.Start();
            var configuration = new ServiceDiscoveryConfiguration { ConsulUri = agent.Uri };
            // Stands in for a reregistration endpoint: the posted body is taken as a service name
            // and registered at port 5102. So orders is absent until the checker posts to this
            // route.
            await using var reregistration = await TestService.Start(application => application.MapPost("/reregister",
                async (HttpRequest request) => await TestService.Register(agent.Uri, await new StreamReader(request.Body).ReadToEndAsync(), 5102)));
            var elasticSearchUri = new Uri($"http://127.0.0.1:9200/{Guid.NewGuid():N}/");
            var eventLogger = new EventLogger("availability", elasticSearchUri, LogSuffixType.None);

            // IsServiceAvailable is expected to find orders missing, post its name to the
            // reregistration URL and then find it. It should also log the absence through the
            // given event logger.
            var checker = new ServiceAvailabilityChecker(configuration, reregistration.Urls.First() + "/reregister", eventLogger: eventLogger);
            Assert.True(await checker.IsServiceAvailable("orders"));

            var query = new EventLogQuery("availability", elasticSearchUri, new[] { typeof(ServiceNotAvailableLogEntry).Assembly });
            var html = Assert.Single(await query.ListHtmlEvents(new EventLogQueryParameters(new SearchRequest("availability"))));
            // The logged entry's columns run ServiceName and then SearchedConsulUrl, and the first
            // try counts as attempt 1.
            Assert.Contains("<tr><th>ServiceName</th><td>orders</td></tr><tr><th>SearchedConsulUrl</th>", html);
            Assert.Contains("<tr><th>AttemptNumber</th><td>1</td></tr>", html);

            // With a LicenseChecker in place of a URL, a missing service stays unavailable,
            // because that checker yields no reregistration URL.
            var licensedChecker = new ServiceAvailabilityChecker(configuration, new LicenseChecker(configuration));
            Assert.False(await licensedChecker.IsServiceAvailable("billing"));
        }

        [Fact]
        public async Task LicenceServiceRefusesEveryLicence()
        {
            await using var agent = await ConsulAgentStandIn.Start();
            var checker = new LicenseChecker(new ServiceDiscoveryConfiguration { ConsulUri = agent.Uri });

            Assert.False(await checker.HasValidLicense("orders"));
            // A refused licence gives no reregistration URL, which is null here.
            Assert.Null(await checker.GetReregistrationUrl("orders"));
        }
    }
}
