// Stand-in for Microsoft.ApplicationBlocks.Data.SqlHelper: each call runs the named database
// function (PostgreSQL here, in SQL Server's place) through Npgsql with the values in order.
using System.Data;
using Npgsql;
using DotNetNuke;

namespace Microsoft.ApplicationBlocks.Data
{
    public static class SqlHelper
    {
        private static NpgsqlCommand Open(string connectionString, string procedureName, object[] values)
        {
            var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            var names = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
                names[i] = "@p" + i;
            return Host.Command(connection, "SELECT * FROM " + procedureName + "(" + string.Join(", ", names) + ")", values);
        }

        /// <summary>The reader closes its connection when it is closed.</summary>
        public static IDataReader ExecuteReader(string connectionString, string procedureName, params object[] values)
        {
            return Open(connectionString, procedureName, values).ExecuteReader(CommandBehavior.CloseConnection);
        }

        public static object ExecuteScalar(string connectionString, string procedureName, params object[] values)
        {
            using (var cmd = Open(connectionString, procedureName, values))
            using (cmd.Connection)
                return cmd.ExecuteScalar();
        }

        public static int ExecuteNonQuery(string connectionString, string procedureName, params object[] values)
        {
            using (var cmd = Open(connectionString, procedureName, values))
            using (cmd.Connection)
                return cmd.ExecuteNonQuery();
        }
    }
}
