// Stands in for the UriBuilder.Fluent package (not served here): the two extensions on System.UriBuilder that src/ calls.
namespace System
{
    public static class UriBuilderExtensions
    {
        public static UriBuilder WithPathSegment(this UriBuilder builder, string segment)
        {
            builder.Path = builder.Path.TrimEnd('/') + "/" + Uri.EscapeDataString(segment);
            return builder;
        }

        public static UriBuilder WithPort(this UriBuilder builder, int port)
        {
            builder.Port = port;
            return builder;
        }
    }
}
