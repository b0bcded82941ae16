/*
 * Drops every character that is not a letter or digit, so "REF-1001" becomes "REF1001".
 */
using System.Linq;

namespace Common.Support.Extensions
{
    public static class StringExtensions
    {
        public static string ToLettersAndNumbersOnly(this string value)
        {
            return new string(value.Where(char.IsLetterOrDigit).ToArray());
        }
    }
}
