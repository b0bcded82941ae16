/*
 * Settings for reaching the search cluster: its URI, an alias name, a default log index suffix,
 * and a validity check.
 */
using System;

namespace Common.ServiceInfrastructure.ConfigurationParts
{
    public interface ISearchConfiguration
    {
        string OmniSearchAliasName { get; }

        Uri ElasticSearchUri { get; }

        Logging.LogSuffixType DefaultLogSuffixType { get; }

        bool IsValid();
    }
}
