using Dapper;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Shared.Helpers
{
    /// <summary>
    /// Runs stored procedures on the Web.config connection string of the given name; its providerName picks the ADO.NET provider.
    /// </summary>
    public class BaseRepository
    {
        private static readonly ConcurrentDictionary<string, string[]> declaredParameters = new ConcurrentDictionary<string, string[]>();
        private readonly ConnectionStringSettings settings;

        public BaseRepository(string connectionName)
        {
            settings = ConfigurationManager.ConnectionStrings[connectionName];
        }

        protected DbConnection Connect()
        {
            var connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            connection.Open();
            return connection;
        }

        /// <summary>
        /// The first row of the procedure's result, or null. A procedure parameter that the caller left out is sent as NULL;
        /// each procedure's parameter names are read once.
        /// </summary>
        public T ExecuteWithSingleOuput<T>(string procedure, DynamicParameters param)
        {
            using (var connection = Connect())
            {
                var declared = declaredParameters.GetOrAdd(settings.ConnectionString + "|" + procedure, _ => connection.Query<string>(
                    "SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @procedure AND PARAMETER_NAME IS NOT NULL", new { procedure }).ToArray());
                foreach (var name in declared.Where(n => !param.ParameterNames.Contains(n, StringComparer.OrdinalIgnoreCase)))
                {
                    param.Add(name, null);
                }
                return connection.QueryFirstOrDefault<T>(procedure, param, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
