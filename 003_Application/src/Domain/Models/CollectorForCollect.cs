/*
 * A collector joined with its monitor's code and last status, as loaded for a collection pass and
 * written back after it.
 */
namespace Domain.Models;

public class CollectorForCollect
{
    public int Id { get; set; }
    public CollectorType FetchingType { get; set; }
    public string FetchingArgs { get; set; }

    /// <summary>
    /// Comma-separated date rules, which are split and used to compute the next fetch.
    /// </summary>
    public string intervall { get; set; }
    public DateTime NextFetch { get; set; }
    public string NextReportDeadlineDelay { get; set; }
    public int FailedCount { get; set; }
    /// <summary>
    /// Compared with a new result's key value to tell whether that result is old.
    /// </summary>
    public string LastKeyValue { get; set; }

    public string MonitorCode { get; set; }
    public MonitorStatus LastStatus { get; set; }
}
