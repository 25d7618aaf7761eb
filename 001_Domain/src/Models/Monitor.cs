/*
 * Describes a monitor by code, title and description, with its latest status, info, last report
 * time, next report deadline and percentage; the constructor copies each argument into the
 * matching property.
 */
namespace Domain.Models
{
    public class Monitor
    {
        public required int Id { get; set; }
        public required string Code { get; set; }
        public required string Title { get; set; }
        public required string Description { get; set; }
        /// <summary>
        /// Status, report times and percentage are nullable and may stay unset; Info starts as an
        /// empty string, though the constructor replaces it with its argument.
        /// </summary>
        public MonitorStatus? Status { get; set; }
        public string Info { get; set; } = string.Empty;
        public DateTime? LastReported { get; set; }
        public DateTime? NextReportDeadline { get; set; }
        public decimal? Percentage { get; set; }

        public Monitor(int id, string code, string title, string description, MonitorStatus? status, string info, DateTime? lastReported, DateTime? nextReportDeadline, decimal? percentage)
        {
            Id = id;
            Code = code;
            Title = title;
            Description = description;
            Status = status;
            Info = info;
            LastReported = lastReported;
            NextReportDeadline = nextReportDeadline;
            Percentage = percentage;
        }
    }
}
