/*
 * Computes a date from the current time and a code string.
 */
namespace Application.Interfaces;

public interface ITestService
{
    DateTime CalcDate(DateTime now, string code);
}
