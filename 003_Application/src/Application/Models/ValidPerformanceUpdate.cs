/*
 * Performance input plus the Id that ChangePerformance passes on to select the rule.
 */
namespace Application.Models;

public class ValidPerformanceUpdate : ValidPerformance
{
    public int Id { get; set; }
}
