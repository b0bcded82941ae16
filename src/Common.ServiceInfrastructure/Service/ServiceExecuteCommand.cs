/*
 * Sends a JSON string to a named service, looking up its base address through ServiceFinder on
 * each call and building the URL from a route segment and an optional method segment. Both POST
 * methods go through the private Post, which makes one more attempt after a failure if an
 * availability check says the service is up. PutToService builds its request the same way but
 * tries only once. Each call creates and disposes its own HttpClient.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Common.ServiceInfrastructure.ConfigurationParts;
using Common.Support.ErrorHandling;
using Newtonsoft.Json;

namespace Common.ServiceInfrastructure.Service
{
    public class ServiceExecuteCommand
    {
        private readonly IServiceDiscoveryConfiguration _serviceDiscoveryConfiguration;

        public ServiceExecuteCommand(IServiceDiscoveryConfiguration configuration)
        {
            _serviceDiscoveryConfiguration = configuration;
        }

        public async Task PostToService(string serviceName, string routeName, string methodName, string content)
        {
            (await Post(serviceName, routeName, methodName, content)).Dispose();
        }

        public async Task<TResult> PostToServiceWithResult<TResult>(string serviceName, string routeName,
            string methodName, string content) where TResult : class
        {
            using var response = await Post(serviceName, routeName, methodName, content);
            var responseString = await response.Content.ReadAsStringAsync();

            // The whole body is read as a string and parsed as JSON into TResult.
            return JsonConvert.DeserializeObject<TResult>(responseString);
        }

        public async Task PutToService(string serviceName, string routeName, string methodName, string content)
        {
            var serviceFinder = new ServiceFinder(_serviceDiscoveryConfiguration);
            var serviceUri = await serviceFinder.GetServiceUri(serviceName);
            // Buffered response bodies are limited to 256000 bytes.
            using var httpClient = new HttpClient
            {
                BaseAddress = serviceUri,
                MaxResponseContentBufferSize = 256000,
            };

            var builder = new UriBuilder(serviceUri)
                .WithPathSegment(routeName);

            // A null or empty methodName leaves the URL at the service address plus the route
            // segment.
            if (!string.IsNullOrEmpty(methodName))
            {
                builder = builder.WithPathSegment(methodName);
            }

            // The content is not validated. It is sent as UTF-8 bytes labelled application/json.
            var httpContent = new ByteArrayContent(Encoding.UTF8.GetBytes(content));
            httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var httpResponse = await httpClient.PutAsync(builder.Uri, httpContent);
            // A non-success status goes to the shared extension, and this path makes no second
            // attempt.
            await httpResponse.EnsureSuccessStatusCodeOrThrowServiceException();
        }

        private async Task<HttpResponseMessage> Post(
            string serviceName, string routeName, string methodName, string content)
        {
            var serviceFinder = new ServiceFinder(_serviceDiscoveryConfiguration);
            var serviceUri = await serviceFinder.GetServiceUri(serviceName);
            using var httpClient = new HttpClient
            {
                BaseAddress = serviceUri,
                MaxResponseContentBufferSize = 256000,
            };
            
            var builder = new UriBuilder(serviceUri)
                .WithPathSegment(routeName);

            if (!string.IsNullOrEmpty(methodName))
            {
                builder = builder.WithPathSegment(methodName);
            }

            var contentBytes = Encoding.UTF8.GetBytes(content);
            var httpContent = new ByteArrayContent(contentBytes);
            httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            
            // Stays null until a request returns.
            HttpResponseMessage response = null;
            
            try
            {
                response = await httpClient.PostAsync(builder.Uri, httpContent);
                await response.EnsureSuccessStatusCodeOrThrowServiceException();
            }
            catch
            {
                // Any exception reaches this point, whether from the network or from a non-success
                // status. After 4 seconds the availability checker is asked about the service,
                // with true as its second argument.
                await Task.Delay(4000);
                var availabilityChecker = new ServiceAvailabilityChecker(_serviceDiscoveryConfiguration, new LicenseChecker(_serviceDiscoveryConfiguration), null);
                var isAvailable = await availabilityChecker.IsServiceAvailable(serviceName, true);
                if (isAvailable)
                {
                    // Waits 6 more seconds, then sends the same URI and content object again. A
                    // second failure propagates with no further attempt.
                    await Task.Delay(6000);
                    response = await httpClient.PostAsync(builder.Uri, httpContent);
                    await response.EnsureSuccessStatusCodeOrThrowServiceException();
                }
                else
                {
                    // Rethrows the first exception with its stack trace kept.
                    throw;
                }
            }
            
             // The caller owns the returned response and must dispose it, as both public POST
             // methods do.
             return response;
        }
    }
}
