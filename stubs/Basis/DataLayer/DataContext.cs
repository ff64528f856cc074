// Stand-in for the host's data access service (the host program is not here); it runs over System.Data.SqlClient.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Basis.DataLayer
{
    public class DataContext
    {
        private readonly string _ConnectionString;

        public DataContext(string connectionString)
        {
            _ConnectionString = connectionString;
        }

        public DbParameter CreateParameter(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// Opens a connection and returns the reader; with CommandBehavior.CloseConnection disposing the reader closes it.
        /// </summary>
        public NullableDataReader ExecuteReader(string commandText, CommandType commandType, CommandBehavior behavior, DbParameter[] parameters)
        {
            var connection = new SqlConnection(_ConnectionString);
            try
            {
                var command = new SqlCommand(commandText, connection) { CommandType = commandType };
                if (parameters != null)
                {
                    command.Parameters.AddRange(parameters);
                }
                connection.Open();
                return new NullableDataReader(command.ExecuteReader(behavior));
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        public T ExecuteScalar<T>(string sql)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                object value = command.ExecuteScalar();
                if (value == null || value is DBNull)
                {
                    return default(T);
                }
                return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
        }
    }
}
