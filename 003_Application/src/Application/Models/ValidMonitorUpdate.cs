/*
 * Monitor input plus the required Id that ChangeMonitor uses to select the monitor.
 */
using System.ComponentModel.DataAnnotations;

namespace Application.Models;

public class ValidMonitorUpdate : ValidMonitor
{
    [Required]
    public int Id { get; set; }
}
