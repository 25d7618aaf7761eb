/*
 * Base for the repositories. It picks one named connection from the injected factories and runs
 * stored procedures or text queries on it through Dapper, mapping rows to T or reading one scalar.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Linq;
using Dapper;

namespace Infrastructure.Repositories;

public abstract class Repository
{
    public Repository(IEnumerable<DbContextFactory> dbContextFactories)
    {
        _contexts = dbContextFactories;
        // Every repository starts on the Internal connection; Single throws if no factory, or more
        // than one, has that name.
        SetContext("Internal");
    }

    public void SetContext(string contextName)
    {
        _contextName = contextName;
        // The connection object is shared with every other repository given the same factory, not
        // opened per call.
        _context = _contexts.Single(x => x.Name.Equals(contextName)).GetContext();
    }

    protected readonly IEnumerable<DbContextFactory> _contexts;
    protected string _contextName;
    protected IDbConnection _context;

    protected async Task<IEnumerable<T>> LoadData<T, U>(string sp, U parameters)
    {
        return await _context.QueryAsync<T>(sp, parameters, commandType: CommandType.StoredProcedure);
    }

    protected async Task<IEnumerable<T>> LoadData<T>(string query, object parameters = null)
    {
        return await _context.QueryAsync<T>(query, parameters, commandType: CommandType.Text);
    }

    public async Task<T> LoadValue<T, U>(string sp, U parameters)
    {
        return (await _context.ExecuteScalarAsync<T>(sp, parameters, commandType: CommandType.StoredProcedure));
    }

    protected async Task SaveData<T>(string sp, T parameters)
    {
        await _context.ExecuteAsync(sp, parameters, commandType: CommandType.StoredProcedure);
    }
}
