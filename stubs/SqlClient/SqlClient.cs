// Stand-in for System.Data.SqlClient: SQL Server can't be had on these machines, so these few members,
// the ones Batch_EOD.cs calls, hand every statement unchanged to PostgreSQL through Npgsql.
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient
{
    public class SqlConnection
    {
        internal readonly NpgsqlConnection Connection;

        public SqlConnection(string connectionString)
        {
            var sqlServer = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // SQL Server resolves unqualified names to dbo.
            var postgres = new NpgsqlConnectionStringBuilder { SearchPath = "dbo" };
            foreach (string key in sqlServer.Keys)
            {
                var value = sqlServer[key].ToString();
                switch (key.ToLowerInvariant())
                {
                    case "data source": postgres.Host = value; break;
                    case "initial catalog": postgres.Database = value; break;
                    case "user id": postgres.Username = value; break;
                    case "password": postgres.Password = value; break;
                    case "multipleactiveresultsets": break;
                    default: postgres[key] = value; break;
                }
            }
            Connection = new NpgsqlConnection(postgres.ConnectionString);
        }

        public ConnectionState State => Connection.State;

        public void Open() => Connection.Open();

        public void Close() => Connection.Close();
    }

    public class SqlCommand
    {
        internal readonly NpgsqlCommand Command;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            Command = new NpgsqlCommand(cmdText, connection.Connection);
        }

        public NpgsqlParameterCollection Parameters => Command.Parameters;

        public int ExecuteNonQuery() => Command.ExecuteNonQuery();
    }

    public class SqlDataAdapter
    {
        public SqlDataAdapter(string selectCommandText, SqlConnection selectConnection)
        {
            SelectCommand = new SqlCommand(selectCommandText, selectConnection);
        }

        public SqlCommand SelectCommand { get; }

        // Opens and closes the connection itself when it is closed, as SqlDataAdapter does.
        public int Fill(DataSet dataSet) => new NpgsqlDataAdapter(SelectCommand.Command).Fill(dataSet);
    }
}
