/*
 * Input for a performance rule: the result limit, the hour limit and the Info template that
 * PerformanceService fills.
 */
namespace Application.Models;

public class ValidPerformance
{
    public int MonitorId { get; set; }
    public int ResultLimit { get; set; }
    public int HourLimit { get; set; }
    public string Info { get; set; }
}
