/*
 * Input for creating a collector. The fetching type is stored in its string form, and intervall
 * and NextReportDeadlineDelay hold date rules.
 */
namespace Domain.Models;

public class ValidCollector
{
    public int MonitorId { get; set; }
    public CollectorType FetchingType { get; set; }
    public string FetchingArgs { get; set; }
    public string intervall { get; set; }
    public DateTime NextFetch { get; set; }
    public string NextReportDeadlineDelay { get; set; }
    public string? LastKeyValue { get; set; }
}
