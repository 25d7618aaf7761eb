/*
 * The two fetching types a collector can use: SQL and PowerShell.
 */
namespace Domain.Models
{
    public enum CollectorType
    {
        SQL,
        PowerShell,
    }
}
