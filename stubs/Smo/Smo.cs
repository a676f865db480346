// Stand-in for the few members of SQL Server Management Objects (SMO) that RaltaZo Server calls.
// The served SMO packages do not restore for net48 here and take Microsoft.Data.SqlClient connections,
// so this small library runs scripts over the System.Data.SqlClient connection it is handed and asks
// the server for its folders.
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        private readonly SqlConnection connection;

        public ServerConnection(SqlConnection sqlConnection)
        {
            connection = sqlConnection;
        }

        // runs each GO-separated batch of the script
        public int ExecuteNonQuery(string sqlCommand)
        {
            int rows = 0;
            try
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                foreach (string batch in Regex.Split(sqlCommand, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim().Length == 0)
                        continue;
                    using (SqlCommand cmd = new SqlCommand(batch, connection))
                        rows += cmd.ExecuteNonQuery();
                }
            }
            catch (SqlException e)
            {
                throw new ExecutionFailureException(e.Message, e);
            }
            return rows;
        }

        internal string ServerProperty(string property)
        {
            if (connection.State != ConnectionState.Open)
                connection.Open();
            using (SqlCommand cmd = new SqlCommand("SELECT SERVERPROPERTY('" + property + "')", connection))
                return Convert.ToString(cmd.ExecuteScalar());
        }
    }

    public class ExecutionFailureException : Exception
    {
        public ExecutionFailureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    using Microsoft.SqlServer.Management.Common;

    public class Server
    {
        public Server(ServerConnection serverConnection)
        {
            ConnectionContext = serverConnection;
        }

        public ServerConnection ConnectionContext { get; private set; }

        public string BackupDirectory
        {
            get { return ConnectionContext.ServerProperty("InstanceDefaultBackupPath"); }
        }

        // the instance folder that holds DATA
        public string InstallDataDirectory
        {
            get { return Path.GetDirectoryName(Path.GetDirectoryName(ConnectionContext.ServerProperty("InstanceDefaultDataPath"))); }
        }
    }
}
