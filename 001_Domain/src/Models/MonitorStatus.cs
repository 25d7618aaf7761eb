/*
 * Three status levels with explicit values: Ok 0, Warning 1 and Error 2.
 */
namespace Domain.Models
{
    public enum MonitorStatus
    {
        Ok = 0,
        Warning = 1,
        Error = 2,
    }
}
