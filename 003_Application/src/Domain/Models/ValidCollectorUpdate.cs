/*
 * Collector input plus the Id and failure count that ChangeCollector writes back.
 */
namespace Domain.Models;

public class ValidCollectorUpdate : ValidCollector
{
    public int Id { get; set; }
    public int FailedCount { get; set; }
}
