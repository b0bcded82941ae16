using System;
using System.Threading.Tasks;
using Common.ServiceInfrastructure.Logging;
using Common.ServiceInfrastructure.Search;
using Common.ServiceInfrastructure.Service;
using Xunit;

namespace Common.ServiceInfrastructure.Tests.Search
{
    public class SearchRepositoryTests
    {
        private readonly Uri _elasticSearchUri = new Uri($"http://127.0.0.1:9200/{Guid.NewGuid():N}/");

        public class Widget : IObjectForSearch
        {
            public string ID { get; set; }
            public string Name { get; set; }
        }

        [Fact]
        public async Task SearchableObjectIsAddedReplacedReadAndDeleted()
        {
            // Reads and deletes must find the same year-and-month index that the writes went to.
            var repository = new SearchRepository(new SearchConfiguration(_elasticSearchUri, LogSuffixType.YearAndMonth));

            await repository.AddOrUpdateSearchableObject(new Widget { ID = "w1", Name = "first" });
            // The same ID w1 is written twice, so the second write replaces the first and the read
            // gives "second".
            await repository.AddOrUpdateSearchableObject(new Widget { ID = "w1", Name = "second" });

            Assert.Equal("second", (await repository.GetSearchableObjectOrDefault<Widget>("w1")).Name);
            // The delete reports a count of documents removed, here 1.
            Assert.Equal(1, await repository.DeleteSearchableObject<Widget>("w1"));
            var missing = await repository.GetSearchableObjectOrDefault<Widget>("w1");
            // A missing object comes back as an empty Widget rather than null, so callers must
            // test its ID to detect absence.
            Assert.NotNull(missing);
            Assert.Null(missing.ID);
        }

        [Fact]
        public async Task ObjectWithoutIDIsRefused()
        {
            var repository = new SearchRepository(new SearchConfiguration(_elasticSearchUri, LogSuffixType.None));

            // ThrowsAsync matches the exact type, so the refusal must be a plain Exception, not a
            // subclass.
            var exception = await Assert.ThrowsAsync<Exception>(() => repository.AddOrUpdateSearchableObject(new Widget { Name = "nameless" }));
            Assert.Equal("searchableObject does not have an ID", exception.Message);
        }

        [Fact]
        public void InvalidConfigurationIsRefused()
        {
            // A relative URI is rejected when the repository is constructed, not on first use.
            Assert.Throws<ServiceInfrastructureConfigurationException>(
                () => new SearchRepository(new SearchConfiguration(new Uri("not a uri", UriKind.Relative), LogSuffixType.None)));
            // This ServiceConfiguration is refused at construction even with these five settings
            // given.
            Assert.Throws<ServiceInfrastructureConfigurationException>(
                () => new SearchRepository(new ServiceConfiguration
                {
                    ElasticSearchUri = _elasticSearchUri,
                    ConsulUri = new Uri("http://127.0.0.1:8500"),
                    ServiceName = "orders",
                    ServiceUri = new Uri("http://127.0.0.1:5000"),
                    ServiceHealthCheckUri = new Uri("http://127.0.0.1:5000/health")
                }));
        }
    }
}
