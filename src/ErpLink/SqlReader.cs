using System.Data;
using System.Data.SqlClient;

namespace Selletec.ErpLink
{
    /// <summary>
    /// Reads query results straight from SQL Server.
    /// </summary>
    public class SqlReader
    {
        readonly string _connectionString;

        public SqlReader(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Runs the query; closing the reader closes its connection.
        /// </summary>
        public IDataReader Open(string query)
        {
            var connection = new SqlConnection(_connectionString);
            try
            {
                connection.Open();
                var command = new SqlCommand(query, connection);
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }
    }
}
