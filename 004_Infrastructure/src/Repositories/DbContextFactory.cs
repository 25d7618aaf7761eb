/*
 * Opens one SQL Server connection when built and returns that same instance from every GetContext
 * call.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Infrastructure.Repositories;

public class DbContextFactory
{
    private IDbConnection _context;
    public readonly string Name;

    public DbContextFactory(string configuration, string name)
    {
        try
        {
            Name = name;
            _context = new SqlConnection(configuration);
            _context.Open();
        }
        catch (Exception)
        {
            // A failed open is rethrown only for names starting with Internal. Other factories
            // stay constructed, holding an unopened connection or none.
            if (Name.StartsWith("Internal"))
                throw;
        }
    }

    public IDbConnection GetContext()
    {
        return _context;
    }

    public void Dispose()
    {
        _context.Close();
    }
}
