/*
 * Fetches a string result from a dictionary of named string arguments.
 */
namespace Application.Interfaces;

public interface IPowershellHandler
{
    string Fetch(Dictionary<string, string> args);
}
