/*
 * Holds the figures that PerformanceService.Report compares and substitutes into the Info
 * template.
 */
namespace Application.Models;

public class PerformanceResultResponse
{
    public int ResultValue { get; set; }
    public int ResultLimit { get; set; }
    public int HourLimit { get; set; }
    public string Info { get; set; }
}
