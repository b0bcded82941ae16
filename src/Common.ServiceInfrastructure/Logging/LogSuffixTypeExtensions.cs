/*
 * Appends an underscore and the local year and month, the month not zero-padded, for YearAndMonth;
 * otherwise the suffix is empty.
 */
using System;

namespace Common.ServiceInfrastructure.Logging
{
    public static class LogSuffixTypeExtensions
    {
        public static string GetSuffixString(this LogSuffixType logSuffixType)
        {
            return logSuffixType == LogSuffixType.YearAndMonth ? $"_{DateTime.Now.Year}-{DateTime.Now.Month}" : string.Empty;
        }
    }
}
