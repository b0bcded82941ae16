/*
 * A Newtonsoft JsonSerializer preset with the default contract resolver and indented, multi-line
 * JSON output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


namespace Common.ServiceInfrastructure
{
    public sealed class CustomJsonSerializer : JsonSerializer
    {
        public CustomJsonSerializer()
        {
            ContractResolver = new DefaultContractResolver();
            Formatting = Formatting.Indented;
        }
    }
}
