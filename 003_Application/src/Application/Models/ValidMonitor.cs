/*
 * Input for creating a monitor. The annotations require a Code and a Title of 3 to 100 characters,
 * and a Description.
 */
using System.ComponentModel.DataAnnotations;

namespace Application.Models;

public class ValidMonitor
{
    [Required]
    [MinLength(3)]
    [MaxLength(100)]
    public string Code { get; set; } = null!;

    [Required]
    [MinLength(3)]
    [MaxLength(100)]
    public string Title { get; set; } = null!;

    [Required]
    public string Description { get; set; } = null!;
}
