/*
 * Calls other services over HTTP and turns their JSON replies into typed results. Each public call
 * either locates the target through a ServiceFinder or takes a URI directly, then builds the
 * request path by appending route, method and parameter segments to the service address. The
 * service-based requests share one retry rule: after a failed request or failed status check, the
 * code waits, asks a ServiceAvailabilityChecker whether the service is up, and tries exactly once
 * more only if it is. The raw response text is then deserialized with Newtonsoft.Json into a
 * single object, an int or a list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Common.ServiceInfrastructure.ConfigurationParts;
using Common.Support.ErrorHandling;
using Humanizer;
using Newtonsoft.Json;

namespace Common.ServiceInfrastructure.Service
{
    /// <summary>
    /// Holds only the discovery configuration, so every call builds its own finder, client and
    /// checker and shares no connection state.
    /// </summary>
    public class ServiceQueryRunner
    {
        private readonly IServiceDiscoveryConfiguration _serviceDiscoveryConfiguration;

        public ServiceQueryRunner(IServiceDiscoveryConfiguration configuration)
        {
            _serviceDiscoveryConfiguration = configuration;
        }

        public async Task<TResult> GetResultFromService<TResult>(string serviceName, string routeName, string methodName, string parameter1, string parameter2 = null, string parameter3 = null) where TResult : class
        {
            var result = await GetRawResultFromService(serviceName, routeName, methodName, parameter1, parameter2, parameter3);
            return JsonConvert.DeserializeObject<TResult>(result);
        }

        /// <summary>
        /// The service is expected to reply with a bare JSON number, so a body of "42" yields 42.
        /// </summary>
        public async Task<int> GetIntResultFromService(string serviceName, string routeName, string methodName, string parameter1, string parameter2 = null, string parameter3 = null)
        {
            var result = await GetRawResultFromService(serviceName, routeName, methodName, parameter1, parameter2, parameter3);
            return JsonConvert.DeserializeObject<int>(result);
        }

        /// <summary>
        /// Uses the given URI as is, with no service lookup and no retry; the status check runs
        /// before the body is read.
        /// </summary>
        public async Task<string> GetRawResultFromUri(Uri uri)
        {
            // Buffering more than 256000 bytes of response makes HttpClient throw instead of
            // returning a truncated body.
            using var client = new HttpClient() {BaseAddress = uri, MaxResponseContentBufferSize = 256000};

            using var response = await client.GetAsync(uri);

            await response.EnsureSuccessStatusCodeOrThrowServiceException();

            return await response.Content.ReadAsStringAsync();
        }

        public async Task<List<TResult>> GetEnumerableResultFromService<TResult>(string serviceName, string routeName, string methodName, string parameter1, string parameter2 = null, string parameter3 = null) where TResult : class
        {
            var result = await GetRawResultFromService(serviceName, routeName, methodName, parameter1, parameter2, parameter3);
            return JsonConvert.DeserializeObject<List<TResult>>(result);
        }

        /// <summary>
        /// Sends "GET" as the method name, which becomes a path segment, while the request itself
        /// is still sent as a POST.
        /// </summary>
        public async Task<TResult> GetResultFromServiceWithComplexParameters<TResult>(string serviceName, string routeName, string content)
        {
            return await GetResultFromServiceWithComplexParameters<TResult>(serviceName, routeName, "GET", content);
        }

        /// <summary>
        /// Posts the content as a UTF-8 JSON body to service/route/method and deserializes the
        /// reply into TResult.
        /// </summary>
        public async Task<TResult> GetResultFromServiceWithComplexParameters<TResult>(string serviceName, string routeName, string methodName, string content)
        {
            var finder = new ServiceFinder(_serviceDiscoveryConfiguration);
            var uri = await finder.GetServiceUri(serviceName);

            using var client = new HttpClient();

            client.BaseAddress = uri;
            client.MaxResponseContentBufferSize = 256000;

            var uriBuilder = new UriBuilder(uri).WithPathSegment(routeName);

            if (!string.IsNullOrEmpty(methodName))
            {
                uriBuilder = uriBuilder.WithPathSegment(methodName);
            }

            // A null content throws here, before any request is made.
            var byteContent = Encoding.UTF8.GetBytes(content);

            var httpContent = new ByteArrayContent(byteContent);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = null;

            try
            {
                response = await client.PostAsync(uriBuilder.Uri, httpContent);

                await response.EnsureSuccessStatusCodeOrThrowServiceException();
            }
            catch (Exception)
            {
                // Wait a few seconds, to see if the problem is with Consul not get it right
                await Task.Delay(4.Seconds());

                var serviceChecker = new ServiceAvailabilityChecker(_serviceDiscoveryConfiguration, new LicenseChecker(_serviceDiscoveryConfiguration), null);

                // Passing true asks the checker for a fresh answer rather than relying on any
                // earlier state.
                if (await serviceChecker.IsServiceAvailable(serviceName, true))
                {
                    // When the service is reported available, the code waits another six seconds
                    // before the single retry, so the total delay is about ten seconds.
                    await Task.Delay(6.Seconds());

                    // An exception from the retry is not caught and reaches the caller in place of
                    // the first one.
                    response = await client.PostAsync(uriBuilder.Uri, httpContent);

                    await response.EnsureSuccessStatusCodeOrThrowServiceException();
                }
                else
                {
                    throw;
                }
            }

            if (response == null)
            {
                return default(TResult);
            }

            var result = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<TResult>(result);
            
        }

        /// <summary>
        /// Shared by the GET-based public methods; it returns the body text and leaves parsing to
        /// them.
        /// </summary>
        private async Task<string> GetRawResultFromService(string serviceName, string routeName, string methodName, string parameter1, string parameter2, string parameter3)
        {
            var finder = new ServiceFinder(_serviceDiscoveryConfiguration);
            var uri = await finder.GetServiceUri(serviceName);

            using var client = new HttpClient();

            client.BaseAddress = uri;
            client.MaxResponseContentBufferSize = 256000;

            // Segments are appended in order and empty ones are skipped, so route "orders", method
            // "byCustomer", parameter1 "42", an empty parameter2 and parameter3 "open" give
            // .../orders/byCustomer/42/open.
            var uriBuilder = new UriBuilder(uri).WithPathSegment(routeName);

            if (!string.IsNullOrEmpty(methodName))
            {
                uriBuilder = uriBuilder.WithPathSegment(methodName);
            }

            if (!string.IsNullOrEmpty(parameter1))
            {
                uriBuilder = uriBuilder.WithPathSegment(parameter1);
            }

            if (!string.IsNullOrEmpty(parameter2))
            {
                uriBuilder = uriBuilder.WithPathSegment(parameter2);
            }

            if (!string.IsNullOrEmpty(parameter3))
            {
                uriBuilder = uriBuilder.WithPathSegment(parameter3);
            }


            HttpResponseMessage response = null;

            try
            {
                response = await client.GetAsync(uriBuilder.Uri);

                await response.EnsureSuccessStatusCodeOrThrowServiceException();
            }
            catch (Exception)
            {
                // Wait a few seconds, to see if the problem is with Consul not get it right
                await Task.Delay(4.Seconds());

                var serviceChecker = new ServiceAvailabilityChecker(_serviceDiscoveryConfiguration, new LicenseChecker(_serviceDiscoveryConfiguration), null);

                if (await serviceChecker.IsServiceAvailable(serviceName, true))
                {
                    await Task.Delay(6.Seconds());

                    response = await client.GetAsync(uriBuilder.Uri);

                    await response.EnsureSuccessStatusCodeOrThrowServiceException();
                }
                else
                {
                    throw;
                }
            }

            if (response == null)
            {
                return null;
            }

            return await response.Content.ReadAsStringAsync();
        }
    }
}
