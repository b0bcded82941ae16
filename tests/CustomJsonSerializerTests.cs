/*
 * Checks that CustomJsonSerializer writes an object as JSON indented by two spaces, one property
 * per line, with property names kept as written, so ID stays ID.
 */
using System;
using System.IO;
using Xunit;

namespace Common.ServiceInfrastructure.Tests
{
    public class CustomJsonSerializerTests
    {
        [Fact]
        public void ObjectIsWrittenAsIndentedJsonWithItsPropertyNamesAsWritten()
        {
            var writer = new StringWriter();

            new CustomJsonSerializer().Serialize(writer, new { ID = "1", ServiceName = "orders" });

            Assert.Equal($"{{{Environment.NewLine}  \"ID\": \"1\",{Environment.NewLine}  \"ServiceName\": \"orders\"{Environment.NewLine}}}", writer.ToString());
        }
    }
}
