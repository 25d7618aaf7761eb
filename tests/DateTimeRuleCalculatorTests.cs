/*
 * Tests DateTimeRuleCalculator's rule strings against fixed times. 2026-12-14 is a Monday, so W3
 * means Wednesday, and 3W3 means the third Wednesday of the month (2026-12-16). D32 stands for the
 * last day of the month, while D31 skips to a month that has a 31st.
 */
using Domain.Common;
using Xunit;

namespace Tests;

public class DateTimeRuleCalculatorTests
{
    private readonly DateTimeRuleCalculator _calculator = new();

    private DateTime Next(string now, params string[] rules) => _calculator.GetNextDateTime(DateTime.Parse(now), rules);

    [Theory]
    [InlineData("2026-12-14 10:00", "T12:00", "2026-12-14 12:00")]
    [InlineData("2026-12-14 10:00", "T08:00", "2026-12-15 08:00")]
    [InlineData("2026-12-14 10:00", "T10:00", "2026-12-14 10:00")]
    public void TimeOfDay_IsTheNextOccurrence(string now, string rule, string expected)
        => Assert.Equal(DateTime.Parse(expected), Next(now, rule));

    [Fact]
    public void Relative_AddsDaysAndTimeToNow()
        => Assert.Equal(new DateTime(2026, 12, 3, 11, 30, 0), Next("2026-12-01 10:00", "+D2T1:30"));

    [Theory]
    [InlineData("2026-12-14 10:00", "D20T08:00", "2026-12-20 08:00")]
    [InlineData("2026-12-14 10:00", "D10T08:00", "2027-01-10 08:00")]
    [InlineData("2026-04-05 10:00", "D31", "2026-05-31 00:00")]
    [InlineData("2026-12-14 10:00", "D32T18:00", "2026-12-31 18:00")]
    [InlineData("2026-12-31 20:00", "D32T18:00", "2027-01-31 18:00")]
    public void DayOfMonth_IsThisOrALaterMonth(string now, string rule, string expected)
        => Assert.Equal(DateTime.Parse(expected), Next(now, rule));

    [Theory]
    [InlineData("3W3T08:00", "2026-12-16 08:00")]
    [InlineData("2W3T08:00", "2027-01-13 08:00")]
    [InlineData("5W3T08:00", "2026-12-30 08:00")]
    [InlineData("W3T08:00", "2026-12-16 08:00")]
    public void Weekday_RulesGiveTheNextMatchingWeekday(string rule, string expected)
        => Assert.Equal(DateTime.Parse(expected), Next("2026-12-14 10:00", rule));

    [Theory]
    [InlineData("2026-12-14 10:00", "2026-12-15 08:00")]
    [InlineData("2026-12-18 10:00", "2026-12-21 08:00")]
    public void WorkDay_SkipsTheWeekend(string now, string expected)
        => Assert.Equal(DateTime.Parse(expected), Next(now, "WDT08:00"));

    [Fact]
    public void SeveralRules_GiveTheEarliest()
        => Assert.Equal(new DateTime(2026, 12, 14, 12, 0, 0), Next("2026-12-14 10:00", "D20T08:00", "T12:00"));

    /// <summary>
    /// Assert.Throws needs exactly System.Exception, not a subclass.
    /// </summary>
    [Fact]
    public void NoRules_Throws()
        => Assert.Throws<Exception>(() => Next("2026-12-14 10:00"));

    /// <summary>
    /// The window runs from Friday 18:00 to Monday 06:00, so Saturday 2026-12-19 is inside it and
    /// Wednesday 2026-12-16 is not.
    /// </summary>
    [Theory]
    [InlineData("2026-12-19 12:00", true)]
    [InlineData("2026-12-16 12:00", false)]
    public void IsWithinDates_TellsWhetherNowIsInTheWeeklyWindow(string now, bool expected)
        => Assert.Equal(expected, _calculator.IsWithinDates(DateTime.Parse(now), "W5T18:00-W1T06:00"));
}
