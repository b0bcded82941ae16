/*
 * Runs the library once against an in-process Consul agent. It registers a processor with a
 * ten-second TTL, marks it passing and prints whether it is registered. It then tries to register
 * the web service, logs an OrderShipped event and prints what the event query finds for the same
 * reference number. Next it stores a Customer and reads it back, and finally deregisters the
 * processor and prints its registration again. The agent starts first because both configurations
 * take its URI, and `await using` disposes it only when Main returns.
 */
using System;
using System.Threading.Tasks;
using Common.ServiceInfrastructure;
using Common.ServiceInfrastructure.Logging;
using Common.ServiceInfrastructure.Search;
using Common.ServiceInfrastructure.Service;
using Consul;

namespace Example
{
    public class OrderShipped
    {
        public string ID { get; set; }
        public string ReferenceNumber { get; set; }
        public DateTime Created { get; set; }
    }

    public class Customer : IObjectForSearch
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// a processor using the library against the stand-ins: dotnet run --project example [processor-name] [reference-number]
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // With no arguments the name is "order-shipper" and the reference is "REF-1001"; the
            // one name serves as processor name, service name and event log name.
            var processorName = args.Length > 0 ? args[0] : "order-shipper";
            var referenceNumber = args.Length > 1 ? args[1] : "REF-1001";

            await using var consul = await ConsulAgentStandIn.Start();
            var configuration = new ServiceConfiguration
            {
                ConsulUri = consul.Uri,
                ElasticSearchUri = new Uri("http://127.0.0.1:9200/"), // kept in memory by the NEST stand-in, never called
                ServiceName = processorName,
                ServiceVersion = "1",
                ServiceUri = new Uri("http://127.0.0.1:5000"),
                ServiceHealthCheckUri = new Uri("http://127.0.0.1:5000/health")
            };

            var processor = new ProcessorRegistrar(new ProcessorConfiguration
            {
                ConsulUri = consul.Uri,
                ProcessorName = processorName,
                ProcessorVersion = "1",
                TimeToLive = TimeSpan.FromSeconds(10)
            });
            await processor.RegisterThisService();
            await processor.PassTTL();
            Console.WriteLine($"IsRegistered: {await processor.IsRegistered()}");

            // A failure here is only printed, so the event and search steps still run.
            try
            {
                await new ServiceRegistrar(configuration, new LicenseChecker(configuration)).RegisterThisService();
            }
            catch (Exception exception)
            {
                Console.WriteLine($"Web service not registered: {exception.Message}");
            }

            var eventLogger = new EventLogger(processorName, configuration.ElasticSearchUri, LogSuffixType.YearAndMonth);
            await eventLogger.LogEvent(new OrderShipped { ID = Guid.NewGuid().ToString(), ReferenceNumber = referenceNumber, Created = DateTime.Now });
            var eventLogQuery = new EventLogQuery(processorName, configuration.ElasticSearchUri, new[] { typeof(Program).Assembly });
            foreach (var html in await eventLogQuery.GetByReferenceNumber(referenceNumber))
            {
                Console.WriteLine(html);
            }

            var searchRepository = new SearchRepository(configuration);
            // The customer's ID is the reference number, which is also the key it is read back by
            // on the next line.
            await searchRepository.AddOrUpdateSearchableObject(new Customer { ID = referenceNumber, Name = "Ann Smith" });
            var customer = await searchRepository.GetSearchableObjectOrDefault<Customer>(referenceNumber);
            Console.WriteLine($"Searchable object read back: {customer.ID} {customer.Name}");

            await processor.DeregisterThisService();
            // Printed after deregistration, so the two IsRegistered lines show the state before
            // and after.
            Console.WriteLine($"IsRegistered: {await processor.IsRegistered()}");
        }
    }
}
