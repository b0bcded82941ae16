using System;

namespace Common.Support.RESTClient
{
    public static class UriExtensions
    {
        public static Uri Append(this Uri uri, string path)
        {
            return new Uri(uri.AbsoluteUri.TrimEnd('/') + "/" + path.TrimStart('/'));
        }
    }
}
