/*
 * Holds a result limit and an hour limit tied to a monitor by MonitorId, with optional info text.
 */
namespace Domain.Models
{
    public class Performance
    {
        public int Id { get; set; }
        public int MonitorId { get; set; }
        public int ResultLimit { get; set; }
        public int HourLimit { get; set; }
        public string? Info { get; set; }
    }
}
