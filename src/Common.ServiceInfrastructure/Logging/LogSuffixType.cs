/*
 * Selects which suffix, if any, is added to log index names; GetSuffixString turns it into text.
 */
namespace Common.ServiceInfrastructure.Logging
{
    public enum LogSuffixType
    {
        None,
        YearAndMonth
    }
}
