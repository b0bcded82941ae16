/*
 * Turns a non-2xx HTTP response into a ServiceException carrying its status code and body text,
 * and returns quietly on any status from 200 to 299.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Common.Support.ErrorHandling
{
    public static class HttpResponseMessageExtensions
    {
        public static async Task EnsureSuccessStatusCodeOrThrowServiceException(this HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            throw new ServiceException(response.StatusCode, await response.Content.ReadAsStringAsync());
        }
    }
}
