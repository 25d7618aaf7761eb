/*
 * Records one status report of a monitor, linked by MonitorId, with its report time, status, info
 * and optional percentage.
 */
namespace Domain.Models
{
    public class MonitorHistory
    {
        /// <summary>
        /// Sets every property from its arguments; unlike Monitor, Status here is not nullable, so
        /// each entry carries a status.
        /// </summary>
        public MonitorHistory(int id, int monitorId, DateTime reportDateTime, MonitorStatus status, string info, decimal? percentage)
        {
            Id = id;
            MonitorId = monitorId;
            ReportDateTime = reportDateTime;
            Status = status;
            Info = info;
            Percentage = percentage;
        }

        public int Id { get; set; }
        public int MonitorId { get; set; }
        public DateTime ReportDateTime { get; set; }
        public MonitorStatus Status { get; set; }
        public string Info { get; set; }
        public decimal? Percentage { get; set; }
    }
}
