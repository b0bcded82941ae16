/*
 * Builds NEST settings that use a type's full name as the document type and keep property names
 * unchanged as field names, with no camel-casing.
 */
using System;
using Nest;

namespace Common.ServiceInfrastructure.Logging
{
    public static class ElasticConnectionFactory
    {
        public static ConnectionSettings GetDefaultConnectionSettings(Uri elasticSearchUri)
        {
            return new ConnectionSettings(elasticSearchUri)
                .DefaultTypeNameInferrer(p => p.FullName)
                .DefaultFieldNameInferrer(p => p);
        }
    }
}
