/*
 * Exposes the date rule calculator so a rule string can be tried out. CalcDate splits the code on
 * commas, the same way collector intervals are split, and returns the next date after the given
 * time.
 */
using Application.Interfaces;
using Domain.Common;
using Microsoft.Extensions.Logging;

namespace Application.Services;

public class TestService : ITestService
{
    private readonly ILogger<TestService> _logger;
    private readonly IDateTimeRuleCalculator _dateTimeRuleCalculator;

    public TestService(ILogger<TestService> logger, IDateTimeRuleCalculator dateTimeRuleCalculator)
    {
        _logger = logger;
        _dateTimeRuleCalculator = dateTimeRuleCalculator;
    }

    public DateTime CalcDate(DateTime now, string code)
    {
        return _dateTimeRuleCalculator.GetNextDateTime(now, code.Split(","));
    }
}
