/*
 * Holds a collector's fetching type and arguments, its schedule text, next fetch time, report
 * deadline delay, failure count and last key value.
 */
namespace Domain.Models
{
    public class Collector
    {
        public int Id { get; set; }
        public CollectorType FetchingType { get; set; }
        public string FetchingArgs { get; set; }
        public string intervall { get; set; }
        public DateTime NextFetch { get; set; }
        public string NextReportDeadlineDelay { get; set; }
        public int FailedCount { get; set; }
        public string LastKeyValue { get; set; }
    }
}
