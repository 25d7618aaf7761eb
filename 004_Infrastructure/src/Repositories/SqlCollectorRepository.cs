/*
 * Runs the SQL file named by args["File"] as a text query and returns its first row as a
 * CollectorResult. It returns null when the file is missing.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;
using System.Linq;
using System;
using Application.Models;

namespace Infrastructure.Repositories;
public class SqlCollectorRepository : Repository, ISqlCollectorRepository
{
    private readonly ILogger<SqlCollectorRepository> _logger;
    public SqlCollectorRepository(IEnumerable<DbContextFactory> dbContextFactory, ILogger<SqlCollectorRepository> logger) : base(dbContextFactory)
    {
        _logger = logger;
    }

    public CollectorResult Fetch(Dictionary<string, string> args)
    {
        if (!File.Exists(args["File"]))
            return null;

        var query = File.ReadAllText(args["File"]);

        // Each placeholder becomes a parameter, so a value is never run as SQL.
        foreach (var arg in args)
            query = query.Replace("{{" + arg.Key + "}}", "@" + arg.Key);

        _logger.LogTrace(query);

        // Every args entry, File included, is passed as a string parameter. For example,
        // {{Database}} in the file was rewritten to @Database above. The call blocks until the
        // query finishes.
        return LoadData<CollectorResult>(query, args.ToDictionary(arg => arg.Key, arg => (object)arg.Value)).Result.FirstOrDefault();
    }
}
