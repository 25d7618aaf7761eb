/*
 * Contract for finding the next date-time from rule strings and testing whether a date-time falls
 * inside a pattern window.
 */
namespace Domain.Common
{
    public interface IDateTimeRuleCalculator
    {
        DateTime GetNextDateTime(DateTime currentDate, IEnumerable<string> rules);

        bool IsWithinDates(DateTime dateTime, string pattern);
    }
}
