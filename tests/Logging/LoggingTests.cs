using System;
using System.Linq;
using System.Threading.Tasks;
using Common.ServiceInfrastructure.Logging;
using Nest;
using Xunit;

namespace Common.ServiceInfrastructure.Tests.Logging
{
    public class LoggingTests
    {
        /// <summary>
        /// xUnit builds the class anew for each test, so each test gets its own base URI ending in
        /// a new 32-digit hexadecimal segment.
        /// </summary>
        private readonly Uri _elasticSearchUri = new Uri($"http://127.0.0.1:9200/{Guid.NewGuid():N}/");

        public class OrderPlaced
        {
            public string ID { get; set; }
            public string ReferenceNumber { get; set; }
            public DateTime Created { get; set; }
            public decimal Amount { get; set; }
        }

        public class PlaceOrder
        {
            public string ID { get; set; }
            public string Customer { get; set; }
        }

        /// <summary>
        /// Passes the assemblies that hold OrderPlaced, PlaceOrder and MethodCall, which are the
        /// types of the logged documents.
        /// </summary>
        private EventLogQuery Query()
        {
            return new EventLogQuery("orders", _elasticSearchUri, new[] { typeof(LoggingTests).Assembly, typeof(MethodCall).Assembly });
        }

        [Fact]
        public async Task EventsAreLoggedAndReadBackAsHtmlByIDAndByReferenceNumberNewestFirst()
        {
            var logger = new EventLogger("orders", _elasticSearchUri, LogSuffixType.None);
            await logger.LogEvent(new OrderPlaced { ID = "1", ReferenceNumber = "R-7", Created = new DateTime(2026, 1, 1), Amount = 12.5m });
            await logger.LogEvent(new OrderPlaced { ID = "2", ReferenceNumber = "R-7", Created = new DateTime(2026, 2, 1), Amount = 3m });
            await logger.LogEvent(new OrderPlaced { ID = "3", ReferenceNumber = "R-8", Created = new DateTime(2026, 3, 1), Amount = 1m });

            // The ID lookup in index e_order-placed must return exactly one HTML block, even
            // though three events were logged.
            var html = Assert.Single(await Query().GetByID("1", "e_order-placed"));
            Assert.StartsWith("<div><header>Orderplaced</header>", html);
            // Each property becomes a th/td row, and the decimal 12.5m is expected to print as
            // 12.5.
            Assert.Contains("<tr><th>Amount</th><td>12.5</td></tr>", html);

            // Two events share R-7, and they are expected newest first. ID 2 was logged second and
            // dated February, so it comes before ID 1.
            var byReferenceNumber = (await Query().GetByReferenceNumber("R-7")).ToList();
            Assert.Equal(2, byReferenceNumber.Count);
            Assert.Contains("<tr><th>ID</th><td>2</td></tr>", byReferenceNumber[0]);
            Assert.Contains("<tr><th>ID</th><td>1</td></tr>", byReferenceNumber[1]);
        }

        [Fact]
        public async Task CommandIsLoggedInItsIndexUnderTheGroupAlias()
        {
            await new CommandLogger("orders", _elasticSearchUri, LogSuffixType.None).LogCommand(new PlaceOrder { ID = "c1", Customer = "Ann" });

            var html = Assert.Single(await Query().GetByID("c1", "c_place-order"));
            Assert.StartsWith("<div><header>Placeorder</header>", html);
            Assert.Contains("<tr><th>Customer</th><td>Ann</td></tr>", html);
            // Finding c1 through the group name shows that the alias reaches the command index
            // too.
            Assert.Single(await Query().GetByID("c1", "orders"));
        }

        [Fact]
        public async Task MethodCallIsLoggedInItsIndexUnderTheGroupAlias()
        {
            // Shop is joined with the method name Place into both the index m_shop-place and the
            // header Shopplace.
            var logger = new MethodCallLogger("orders", _elasticSearchUri, "Shop", LogSuffixType.None);
            await logger.LogMethodCall("Place", new PlaceOrder { ID = "c2", Customer = "Bo" }, true);

            var html = Assert.Single(await Query().ListHtmlEvents(new EventLogQueryParameters(new SearchRequest("m_shop-place"))));
            Assert.StartsWith("<div><header>Shopplace</header>", html);
            Assert.Contains("<tr><th>MethodName</th><td>Place</td></tr>", html);
            // The argument object is written as JSON inside the HTML, with its quotes encoded as
            // &quot;.
            Assert.Contains("&quot;Customer&quot;:&quot;Bo&quot;", html);
            // Listing everything under the alias gives one block, since this test logged only the
            // method call.
            Assert.Single(await Query().ListHtmlEvents(new EventLogQueryParameters(new SearchRequest("orders"))));
        }

        [Fact]
        public async Task YearAndMonthSuffixEndsTheIndexNameAndIsLeftOutOfTheTitle()
        {
            await new EventLogger("orders", _elasticSearchUri, LogSuffixType.YearAndMonth).LogEvent(new OrderPlaced { ID = "4" });

            // The expected suffix is year, hyphen and unpadded month, taken from local time;
            // January 2026 gives e_order-placed_2026-1.
            var html = Assert.Single(await Query().GetByID("4", $"e_order-placed_{DateTime.Now.Year}-{DateTime.Now.Month}"));
            Assert.StartsWith("<div><header>Orderplaced</header>", html);
        }

        [Fact]
        public async Task LoggersThrowTheirFailuresOnlyWhenAskedTo()
        {
            // With its settings as used here, only EventLogger lets the exception from a null
            // event escape. The other two loggers must complete despite null arguments, including
            // a null component name.
            await Assert.ThrowsAsync<NullReferenceException>(() => new EventLogger("orders", _elasticSearchUri, LogSuffixType.None).LogEvent<OrderPlaced>(null));
            await new CommandLogger("orders", _elasticSearchUri, LogSuffixType.None).LogCommand<PlaceOrder>(null);
            await new MethodCallLogger("orders", _elasticSearchUri, null, LogSuffixType.None).LogMethodCall<PlaceOrder>(null, null);
        }
    }
}
