/*
 * Runs the PowerShell script file named by args["File"] and returns the string form of its first
 * output object. It returns an empty string when the file is missing or the script outputs
 * nothing. Every args entry, including File, is set as a session variable before the script is
 * added and invoked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Application.Interfaces;
using Microsoft.Extensions.Logging;

namespace Infrastructure.Handlers;
public class PowershellHandler : IPowershellHandler
{
    private readonly ILogger<PowershellHandler> _logger;

    public PowershellHandler(ILogger<PowershellHandler> logger)
    {
        _logger = logger;
    }

    public string Fetch(Dictionary<string, string> args)
    {
        var result = string.Empty;

        if (!File.Exists(args["File"]))
            return result;

        using (var ps = PowerShell.Create())
        {
            if (OperatingSystem.IsWindows())
                ps.AddCommand("Set-ExecutionPolicy")
                    .AddParameter("ExecutionPolicy", "Bypass")
                    .AddParameter("Scope", "Process")
                    .AddParameter("Force");

            var script = File.ReadAllText(args["File"]);

            // Each placeholder becomes a variable, so a value is never run as script.
            foreach (var arg in args)
            {
                // For example, {{Server}} in the script text becomes $Server, and the session
                // variable Server is given args["Server"].
                script = script.Replace("{{" + arg.Key + "}}", "$" + arg.Key);
                ps.Runspace.SessionStateProxy.SetVariable(arg.Key, arg.Value);
            }

            _logger.LogTrace(script);

            ps.AddScript(script);
            result = ps.Invoke().FirstOrDefault()?.ToString() ?? result;
        }
        return result;
    }
}
