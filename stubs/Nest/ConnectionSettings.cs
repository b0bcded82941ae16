// Stands in for NEST 6's connection settings (NEST 6 is not served here; NEST 7 lacks what src/ calls):
// the URI, the type-name inferrer, and the field-name inferrer that the documents' JSON is written and read with.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Nest
{
    public interface IConnectionSettingsValues
    {
        Uri Uri { get; }

        Func<Type, string> TypeNameInferrer { get; }

        JsonSerializer CreateSerializer();
    }

    public class ConnectionSettings : IConnectionSettingsValues
    {
        private Func<string, string> _fieldNameInferrer = name => char.ToLowerInvariant(name[0]) + name.Substring(1);

        public ConnectionSettings(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }

        public Func<Type, string> TypeNameInferrer { get; private set; } = type => type.Name.ToLowerInvariant();

        public ConnectionSettings DefaultTypeNameInferrer(Func<Type, string> typeNameInferrer)
        {
            TypeNameInferrer = typeNameInferrer;
            return this;
        }

        public ConnectionSettings DefaultFieldNameInferrer(Func<string, string> fieldNameInferrer)
        {
            _fieldNameInferrer = fieldNameInferrer;
            return this;
        }

        public JsonSerializer CreateSerializer()
        {
            return JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new FieldNameResolver(_fieldNameInferrer) });
        }

        private class FieldNameResolver : DefaultContractResolver
        {
            private readonly Func<string, string> _fieldNameInferrer;

            public FieldNameResolver(Func<string, string> fieldNameInferrer)
            {
                _fieldNameInferrer = fieldNameInferrer;
            }

            protected override string ResolvePropertyName(string propertyName)
            {
                return _fieldNameInferrer(propertyName);
            }
        }
    }
}
