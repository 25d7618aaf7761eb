/*
 * Handles collectors of type SQL. It reads the JSON argument object, requires Connstring and File
 * entries, points the repository at the connection string and returns the repository's result.
 */
using Application.Interfaces;
using Application.Models;
using Domain.Models;
using Infrastructure.Repositories;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Application.Services;

public class SqlCollectorService : ICollectorTypeService
{
    private readonly ILogger<SqlCollectorService> _logger;
    private readonly ISqlCollectorRepository _sqlCollectorRepository;

    public CollectorType Type => CollectorType.SQL;

    public SqlCollectorService(ILogger<SqlCollectorService> logger, ISqlCollectorRepository sqlCollectorRepository)
    {
        _logger = logger;
        _sqlCollectorRepository = sqlCollectorRepository;
    }

    /// <summary>
    /// Implemented explicitly, so Fetch can be reached only through ICollectorTypeService.
    /// </summary>
    CollectorResult? ICollectorTypeService.Fetch(int id, string args)
    {
        try
        {
            var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(args);

            // The Connstring entry is left out of the logged arguments.
            _logger.LogTrace("Calling sql with args {@values}", values?.Where(v => v.Key != "Connstring"));

            if (!ValidateInput(id, values))
            {
                return null;
            }

            // SetContext must run before Fetch so the query uses this collector's connection
            // string. The repository holds that setting between the two calls.
            _sqlCollectorRepository.SetContext(values["Connstring"]);
            var result = _sqlCollectorRepository.Fetch(values);

            _logger.LogTrace("Result from sql {@result}", result);

            return result;
        }
        catch (Exception ex)
        {
            // Any exception is logged, preferring the inner exception, and becomes a null result,
            // which counts as a failed fetch.
            _logger.LogError((ex.InnerException ?? ex).ToString());
            return null;
        }
    }

    public bool ValidateInput(int id, Dictionary<string, string> values)
    {
        // Connstring is checked before File. An absent key throws, and Fetch catches it.
        if (string.IsNullOrEmpty(values["Connstring"]))
        {
            _logger.LogWarning("Missing Connstring for {id}", id);
            return false;
        }
        if (string.IsNullOrEmpty(values["File"]))
        {
            _logger.LogWarning("Missing File for {id}", id);
            return false;
        }

        return true;
    }
}
