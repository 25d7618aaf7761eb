/*
 * Logs one integer result value for a performance entry, linked by PerformanceId, with its log
 * time.
 */
namespace Domain.Models
{
    public class PerformanceHistory
    {
        public int Id { get; set; }
        public int PerformanceId { get; set; }
        public int ResultValue { get; set; }
        public DateTime LogTime { get; set; }
    }
}
