/*
 * Renders a JSON object as an HTML heading and table. Rows come from a type's public instance
 * properties, not from the JSON's own keys, and every title, name and value is HTML-encoded.
 */
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Support.Extensions
{
    public static class JObjectExtensions
    {
        /// <summary>
        /// the title inside a headerTagPropertyName element, then a row for each public property of the type that the json holds
        /// </summary>
        public static string ToHTML(this JObject json, string title, HTMLLayout layout, TypeInfo typeInfo, string headerTagPropertyName)
        {
            var html = new StringBuilder($"<div><{headerTagPropertyName}>{WebUtility.HtmlEncode(title)}</{headerTagPropertyName}><table>");

            foreach (var property in typeInfo.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // The lookup uses the exact, case-sensitive property name, so keys with no
                // matching property never show, and a property with no key gives no row.
                var token = json[property.Name];
                if (token == null)
                {
                    continue;
                }

                // Scalars use invariant culture, so 1.5 stays "1.5"; arrays and objects become
                // compact JSON.
                var value = token is JValue jsonValue
                    ? jsonValue.ToString(CultureInfo.InvariantCulture)
                    : token.ToString(Formatting.None);
                html.Append($"<tr><th>{WebUtility.HtmlEncode(property.Name)}</th><td>{WebUtility.HtmlEncode(value)}</td></tr>");
            }

            return html.Append("</table></div>").ToString();
        }
    }
}
