using Application.Models;
using Domain.Models;

namespace Infrastructure.Repositories;

public interface ISqlCollectorRepository
{
    void SetContext(string contextName);
    /// <summary>
    /// The result is nullable, so callers must handle null.
    /// </summary>
    CollectorResult? Fetch(Dictionary<string, string> args);
}
