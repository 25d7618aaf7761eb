/*
 * Handles collectors of type PowerShell. It reads the JSON argument object, requires a File entry,
 * runs the handler and parses the handler's JSON output into a CollectorResult.
 */
using Application.Interfaces;
using Application.Models;
using Domain.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Application.Services;

public class PowershellCollectorService : ICollectorTypeService
{
    private readonly ILogger<PowershellCollectorService> _logger;
    private readonly IPowershellHandler _powerShellHandler;

    public CollectorType Type => CollectorType.PowerShell;

    public PowershellCollectorService(ILogger<PowershellCollectorService> logger, IPowershellHandler powerShellHandler)
    {
        _logger = logger;
        _powerShellHandler = powerShellHandler;
    }

    public CollectorResult? Fetch(int id, string args)
    {
        try
        {
            var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(args);

            _logger.LogTrace("Calling powershellscript with args {@values}", values);

            if (!ValidateInput(id, values))
            {
                return null;
            }

            // The output is read with System.Text.Json default options, which match property names
            // case-sensitively.
            var result = System.Text.Json.JsonSerializer.Deserialize<CollectorResult>(_powerShellHandler.Fetch(values)!);

            _logger.LogTrace("Result from powershellscript {@result}", result);

            return result;
        }
        catch (Exception ex)
        {
            // Any exception, including bad JSON or a missing File key in ValidateInput, is logged
            // and becomes a null result, which the manager counts as a failed fetch.
            _logger.LogError((ex.InnerException ?? ex).ToString());
            return null;
        }
    }

    public bool ValidateInput(int id, Dictionary<string, string> values)
    {
        // Indexing throws when File is absent, so only a present but null or empty value reaches
        // the warning.
        if (string.IsNullOrEmpty(values["File"]))
        {
            _logger.LogWarning("Missing File for {id}", id);
            return false;
        }

        return true;
    }
}
