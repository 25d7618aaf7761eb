/*
 * Describes one status report for a monitor. It is checked both by data annotations and by the
 * FluentValidation validator below.
 */
using Domain.Models;
using FluentValidation;
using System.ComponentModel.DataAnnotations;

namespace Application.Models;

public class ValidReport
{
    [Required]
    [MinLength(3)]
    [MaxLength(100)]
    public string Code { get; set; } = null!;

    [Required]
    public MonitorStatus Status { get; set; }

    [Required]
    public string Info { get; set; } = null!;

    [Required]
    public DateTime NextReportDeadline { get; set; }

    public int? Result { get; set; }

    public decimal? Percentage { get; set; }
}

public class ValidReportValidator : AbstractValidator<ValidReport>
{
    public ValidReportValidator()
    {
        // The deadline must be more than ten minutes after DateTime.Now, as read when this
        // validator is constructed.
        RuleFor(t => t.NextReportDeadline).GreaterThan(DateTime.Now.AddMinutes(10));
        // Percentage must lie between 0 and 100, both inclusive.
        RuleFor(t => t.Percentage).GreaterThanOrEqualTo(0).LessThanOrEqualTo(100);
    }
}
