/*
 * Turns compact schedule rule strings into the next due DateTime, and checks whether a moment lies
 * inside a weekly window. GetNextDateTime first expands WD rules into W1 to W5, then gives each
 * rule that starts with a weekday the ordinals 1W to 5W, so one rule can become up to 25
 * candidates. Each expanded rule is then routed by its parts: a '+' offset from now, the nth or
 * last weekday of a month, a day of the month, or a bare time of day. The earliest candidate wins.
 * IsWithinDates reads two W/T boundaries joined by '-' and uses the same weekday and time helpers.
 */
using System.Text.RegularExpressions;

namespace Domain.Common
{
    public class DateTimeRuleCalculator : IDateTimeRuleCalculator
    {
        /// <summary>
        /// Matches D and digits: a day offset in '+' rules, otherwise a day of the month, where 32
        /// stands for the month's last day.
        /// </summary>
        private readonly string _date = @"D\d+";
        /// <summary>
        /// Ordinal 1 to 5, then W, then weekday 0 to 7; ordinal 5 selects the last such weekday of
        /// the month, 7 is Sunday, and 0 skips the weekday shift.
        /// </summary>
        private readonly string _weekAndDay = @"[1-5]W[0-7]";
        /// <summary>
        /// Time of day as T and hour:minute, one or two digits each, such as T8:30.
        /// </summary>
        private readonly string _time = @"T\d{1,2}:\d{1,2}";
        /// <summary>
        /// Anchored, so only a rule or boundary that begins with W and a weekday digit matches.
        /// </summary>
        private readonly string _dayOfWeek = @"^W[1-7]";
        /// <summary>
        /// Matches WD anywhere in a rule; each match expands into five weekday rules.
        /// </summary>
        private readonly string _workDay = @"WD";

        public DateTime GetNextDateTime(DateTime currentDateTime, IEnumerable<string> InitialRules)
        {
            // A bare 'W3T8:00' has no ordinal, so without this expansion it would fall through to
            // the time-only branch.
            var rules = GenerateNewRules(InitialRules);
            var dateTimes = new List<DateTime>();

            foreach (var rule in rules)
            {
                var dayOrdinal = Regex.Match(rule, _weekAndDay)?.Value;
                var dateOrdinal = Regex.Match(rule, _date)?.Value;
                var time = Regex.Match(rule, _time)?.Value;

                var timeSpan = GetTimespan(time);

                // '+' is checked first so its D part is read as a day offset, not a day of month:
                // '+D2T1:30' gives now plus two days and 1:30, keeping the current time of day.
                if (rule.StartsWith("+"))
                {
                    var daysToAdd = GetDaysToAdd(dateOrdinal);
                    var nextDate = currentDateTime;
                    nextDate = nextDate.AddDays(daysToAdd);
                    nextDate = nextDate.AddTicks(timeSpan.Ticks);
                    dateTimes.Add(nextDate);
                    continue;
                }

                // Because of the continue, a weekday ordinal takes precedence over any D part in
                // the same rule.
                if (!string.IsNullOrWhiteSpace(dayOrdinal))
                {
                    // '2W5' splits into {2, 5}, the second Friday of the month.
                    var components = dayOrdinal.Split('W').Select(x => { return Convert.ToInt16(x); }).ToArray();
                    var nextDate = GetNextWeekDay(currentDateTime, components[0], components[1], timeSpan);
                    dateTimes.Add(nextDate);
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(dateOrdinal))
                {
                    dateTimes.Add(GetNextDateInMonth(currentDateTime, Convert.ToInt16(dateOrdinal.Trim('D')), timeSpan));
                }

                // A rule with neither part, such as 'T7:00', only fixes a time of day.
                if (string.IsNullOrWhiteSpace(dayOrdinal) && string.IsNullOrWhiteSpace(dateOrdinal))
                {
                    dateTimes.Add(GetNextTime(currentDateTime, timeSpan));
                }
            }

            // An empty rule list yields no candidates and ends here.
            if (dateTimes.Count == 0)
            {
                throw new Exception("No rules to calculate...");
            }

            return dateTimes.Min();
        }

        /// <summary>
        /// The pattern needs a '-' between two boundaries: scope[0] opens the window and scope[1]
        /// closes it, and both ends are inclusive. The variable named startDate holds the next
        /// occurrence of the closing boundary, and endDate holds the opening boundary found
        /// backwards from it. For 'W5T17:00-W1T08:00' on a Saturday at 10:00, the close is Monday
        /// 08:00 two days ahead and the open is Friday 17:00 three days before that Monday, so the
        /// result is true.
        /// </summary>
        public bool IsWithinDates(DateTime current, string pattern)
        {
            var scope = pattern.Split('-');
            var dayOfWeek = Regex.Match(scope[1], _dayOfWeek)?.Value;
            var time = Regex.Match(scope[1], _time)?.Value;
            var timeSpan = GetTimespan(time);
            // A boundary without a leading W digit parses as 0, which keeps the date and only sets
            // the time.
            int.TryParse(dayOfWeek.Trim('W'), out var dow);

            var startDate = GetNextWeekday(dow, timeSpan, current);

            // Same weekday but the time has passed: moving a week ahead keeps the closing boundary
            // at or after current.
            if (startDate < current)
            {
                startDate = startDate.AddDays(7);
            }

            dayOfWeek = Regex.Match(scope[0], _dayOfWeek)?.Value;
            time = Regex.Match(scope[0], _time)?.Value;
            timeSpan = GetTimespan(time);
            int.TryParse(dayOfWeek.Trim('W'), out dow);

            var endDate = GetPreviousWeekday(dow, timeSpan, startDate);

            return current >= endDate && current <= startDate;
        }

        private IEnumerable<string> GenerateNewRules(IEnumerable<string> InitialRules)
        {
            // Order matters: WD must first become W1..W5 so that _dayOfWeek matches them and gives
            // them ordinals; 'WD' itself never matches _dayOfWeek.
            var generated = GenerateNewRulesFromWorkDay(InitialRules);
            return GenerateNewRulesFromDayOfWeek(generated);
        }

        private IEnumerable<string> GenerateNewRulesFromDayOfWeek(IEnumerable<string> InitialRules)
        {
            foreach (var rule in InitialRules)
            {
                if (!Regex.Match(rule, _dayOfWeek).Success)
                {
                    yield return rule;
                    continue;
                }

                for (var i = 1; i <= 5; i++)
                {
                    // Every W gets the prefix, so 'W3T8:00' yields '1W3T8:00' through '5W3T8:00'.
                    yield return rule.Replace("W", i + "W");
                }
            }
        }

        private IEnumerable<string> GenerateNewRulesFromWorkDay(IEnumerable<string> InitialRules)
        {
            foreach (var rule in InitialRules)
            {
                if (!Regex.Match(rule, _workDay).Success)
                {
                    yield return rule;
                    continue;
                }

                for (var i = 1; i <= 5; i++)
                {
                    // 'WDT8:00' yields 'W1T8:00' (Monday) through 'W5T8:00' (Friday).
                    yield return rule.Replace("WD", "W" + i);
                }
            }
        }

        /// <summary>
        /// 'T8:30' becomes 8 h 30 min and a missing time gives zero; hours above 23 pass the regex
        /// and TimeSpan, carrying into later days.
        /// </summary>
        private TimeSpan GetTimespan(string? time)
        {
            var timeToAdd = TimeSpan.Zero;

            if (string.IsNullOrWhiteSpace(time))
            {
                return timeToAdd;
            }

            var components = time.Trim('T').Split(':');

            int.TryParse(components[0], out var hour);
            int.TryParse(components[1], out var minute);

            return new TimeSpan(hour, minute, 0);
        }

        /// <summary>
        /// Reads the offset of a '+' rule; a missing or unparsable D part means zero days.
        /// </summary>
        private int GetDaysToAdd(string? date)
        {
            if (string.IsNullOrWhiteSpace(date))
            {
                return 0;
            }

            if (int.TryParse(date.Trim('D'), out var days))
            {
                return days;
            }

            return 0;
        }

        private DateTime GetNextWeekDay(DateTime currentDate, int noInMonth, int weekDay, TimeSpan timeToAdd)
        {
            var maxNoInMonth = 5;
            if (noInMonth > maxNoInMonth)
            {
                throw new Exception($"Number of week can't be higher then {maxNoInMonth}");
            }

            // Ordinal 5 means the last occurrence, whether that is the fourth or the fifth in the
            // month.
            if (noInMonth == maxNoInMonth)
            {
                return GetNextLastWeekDayOfMonth(currentDate, weekDay, timeToAdd);
            }

            return GetNextNoWeekDayOfMonth(currentDate, noInMonth, weekDay, timeToAdd);
        }

        private DateTime GetNextLastWeekDayOfMonth(DateTime currentDate, int weekDay, TimeSpan timeToAdd)
        {
            // Starting one day before current makes the loop run at least once.
            var nextDate = currentDate.AddDays(-1);
            var i = 1;

            while (nextDate < currentDate)
            {
                // The first such weekday of month i minus 7 days is the last one of the month
                // before; with i starting at 1, the current month is tried first.
                nextDate = GetFirstOccurrenceOfWeekDayInCurrentMonth(currentDate.AddMonths(i),
                    weekDay, timeToAdd);
                nextDate = nextDate.AddDays(-7);
                i++;
            }

            return nextDate;
        }

        private DateTime GetNextNoWeekDayOfMonth(DateTime currentDate, int noInMonth, int weekDay, TimeSpan timeToAdd)
        {
            var nextDate = currentDate.AddDays(-1);
            var i = 0;

            while (nextDate < currentDate)
            {
                nextDate = GetFirstOccurrenceOfWeekDayInCurrentMonth(currentDate.AddMonths(i), weekDay, timeToAdd);
                // The nth occurrence is the first plus 7*(n-1) days; the first falls by the 7th,
                // so with n at most 4 it ends by the 28th and stays in the month.
                nextDate = nextDate.AddDays(7 * (noInMonth - 1));
                i++;
            }

            return nextDate;
        }

        private DateTime GetFirstOccurrenceOfWeekDayInCurrentMonth(DateTime current, int weekday, TimeSpan timeToAdd)
        {
            var start = new DateTime(current.Year, current.Month, 1);
            return GetNextWeekday(weekday, timeToAdd, start);
        }

        /// <summary>
        /// Weekdays run 1 for Monday to 7 for Sunday, with DayOfWeek.Sunday remapped from 0. The
        /// result keeps the date when it already matches and sets the time to timeToAdd. For
        /// example, from Saturday (6) to weekday 1, -5 becomes 2 days ahead.
        /// </summary>
        private static DateTime GetNextWeekday(int weekday, TimeSpan timeToAdd, DateTime current)
        {
            current = current.Date.AddTicks(timeToAdd.Ticks);

            if (weekday == 0)
            {
                return current;
            }

            var todayNum = (int)current.DayOfWeek;

            todayNum = todayNum == 0 ? 7 : todayNum;

            var daysToNext = weekday - todayNum;
            if (daysToNext < 0)
            {
                daysToNext += 7;
            }

            return current.AddDays(daysToNext);
        }

        /// <summary>
        /// Mirror of GetNextWeekday going backwards, returning the same date or up to six days
        /// earlier: from Monday (1) to weekday 5, 4 is reduced to -3, the Friday before.
        /// </summary>
        private DateTime GetPreviousWeekday(int weekday, TimeSpan timeToAdd, DateTime current)
        {
            current = current.Date.AddTicks(timeToAdd.Ticks);

            if (weekday == 0)
            {
                return current;
            }

            var todayNum = (int)current.DayOfWeek;

            todayNum = todayNum == 0 ? 7 : todayNum;

            var daysToNext = -(todayNum - weekday);
            if (daysToNext > 0)
            {
                daysToNext -= 7;
            }

            return current.AddDays(daysToNext);
        }

        private DateTime GetNextDateInMonth(DateTime currentDate, int date, TimeSpan timeToAdd)
        {
            // D32 means the last day of the current month, or of the next month once that moment
            // has passed.
            if (date == 32)
            {
                var lastDay = new DateTime(currentDate.Year, currentDate.Month,
                    DateTime.DaysInMonth(currentDate.Year, currentDate.Month)).Add(timeToAdd);
                return lastDay >= currentDate ? lastDay : GetNextDateInMonth(currentDate.Date.AddDays(1), date, timeToAdd);
            }

            var nextDate = currentDate.AddDays(-1);
            var i = 0;

            while (nextDate < currentDate)
            {
                // Builds year-month-day text for each month from the current one on; TryParse
                // fails when the month lacks that day, such as 31 in a 30-day month, so that month
                // is skipped.
                if (DateTime.TryParse($"{currentDate.AddMonths(i).Year}-{currentDate.AddMonths(i).Month}-{date}",
                        out var newDate))
                {
                    nextDate = newDate.Add(timeToAdd);
                }

                i++;
            }

            return nextDate;
        }

        private DateTime GetNextTime(DateTime currentDate, TimeSpan timeToAdd)
        {
            // A time equal to current still counts as today; only a time already passed moves to
            // tomorrow.
            if (currentDate > currentDate.Date.Add(timeToAdd))
            {
                return currentDate.Date.AddDays(1).Add(timeToAdd);
            }

            return currentDate.Date.Add(timeToAdd);
        }
    }
}
