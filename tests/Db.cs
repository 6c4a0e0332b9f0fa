using System;
using Npgsql;

namespace belverex.DNN.Modules.Form.Tests
{
    /// <summary>Test helper: makes a module of its own in the host's table for each test.</summary>
    internal static class Db
    {
        private const string ConnectionString = "Host=127.0.0.1;Port=5432;Username=form;Password=form;Database=form";
        private static int _next = Environment.TickCount & 0xFFFFF;

        public static object Scalar(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                var cmd = new NpgsqlCommand(sql, connection);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, values[i]);
                return cmd.ExecuteScalar();
            }
        }

        public static int NewModule(int portalId = 0)
        {
            int id = System.Threading.Interlocked.Increment(ref _next) * 10 + new Random().Next(10);
            Scalar("INSERT INTO modules VALUES (@p0, @p1, 2, @p0, 'belverex Form', 'dorlaBex')", id, portalId);
            return id;
        }
    }
}

namespace belverex.DNN.Modules.Form.Tests
{
    internal static class Culture
    {
        /// <summary>Runs read with the thread's culture set to name, as a request in that language would.</summary>
        public static T In<T>(string name, Func<T> read)
        {
            var thread = System.Threading.Thread.CurrentThread;
            var before = thread.CurrentCulture;
            thread.CurrentCulture = new System.Globalization.CultureInfo(name);
            try { return read(); }
            finally { thread.CurrentCulture = before; }
        }
    }
}

namespace belverex.DNN.Modules.Form.Tests
{
    /// <summary>Test helper: a request context on plain http, as the host gives the module's code.</summary>
    internal class Request : System.Web.Hosting.SimpleWorkerRequest
    {
        private Request() : base("/", AppDomain.CurrentDomain.BaseDirectory, "Default.aspx", "", System.IO.TextWriter.Null) { }

        public override string GetServerVariable(string name)
        {
            return name == "HTTPS" ? "off" : base.GetServerVariable(name);
        }

        public static void Enter()
        {
            System.Web.HttpContext.Current = new System.Web.HttpContext(new Request());
        }
    }
}
