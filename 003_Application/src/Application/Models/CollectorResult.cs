/*
 * Holds what a collector type service returns. PopReport replaces a missing Info with an empty
 * string and derives a missing deadline.
 */
using Domain.Models;

namespace Application.Models;

public class CollectorResult
{
    public MonitorStatus Status { get; set; }
    public string? Info { get; set; }
    public DateTime? NextReportDeadline { get; set; }
    public int? Result { get; set; }
    public decimal? Percentage { get; set; }
    public string? LastKeyValue { get; set; }
}
