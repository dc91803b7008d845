/*
 * Stand-in for SQL Server, which cannot run on this machine: a DbConnection over MariaDB (through
 * the MySqlConnector package) for DBContext. Each command's T-SQL, as the MSSql SqlBuilder makes
 * it, is carried into MariaDB's dialect before it runs: "TOP n" becomes "LIMIT n", "WITH(NOLOCK)"
 * is dropped and [bracketed] names take backticks. OFFSET ... FETCH NEXT, ORDER BY (SELECT NULL),
 * @@IDENTITY and the @p0 parameters run on MariaDB as they are.
 */
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SqlServerStandIn
{
    public class SqlServerStandInConnection : DbConnection
    {
        private readonly MySqlConnection _Inner;

        public SqlServerStandInConnection(string mariaDbConnectionString)
        {
            _Inner = new MySqlConnection(mariaDbConnectionString);
        }

        public override string ConnectionString
        {
            get { return _Inner.ConnectionString; }
            set { _Inner.ConnectionString = value; }
        }

        public override string Database { get { return _Inner.Database; } }
        public override string DataSource { get { return _Inner.DataSource; } }
        public override string ServerVersion { get { return _Inner.ServerVersion; } }
        public override ConnectionState State { get { return _Inner.State; } }
        public override void ChangeDatabase(string databaseName) { _Inner.ChangeDatabase(databaseName); }
        public override void Close() { _Inner.Close(); }
        public override void Open() { _Inner.Open(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return _Inner.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new Command(this, _Inner.CreateCommand());
        }

        /// <summary>Carries the T-SQL forms of the MSSql SqlBuilder into MariaDB's dialect.</summary>
        public static string ToMariaDb(string sql)
        {
            Match top = Regex.Match(sql, @"^SELECT TOP (\d+) ");
            if (top.Success)
            {
                sql = "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            }
            sql = sql.Replace(" WITH(NOLOCK)", "");
            return Regex.Replace(sql, @"\[([^\]]*)\]", "`$1`");
        }

        private class Command : DbCommand
        {
            private readonly SqlServerStandInConnection _Connection;
            private readonly MySqlCommand _Inner;
            private string _CommandText;

            public Command(SqlServerStandInConnection connection, MySqlCommand inner)
            {
                _Connection = connection;
                _Inner = inner;
            }

            /// <summary>
            /// Unlike SqlCommand, which runs its text as set, the command runs ToMariaDb of it. For
            /// example, SELECT TOP 10 * FROM [Users] WITH(NOLOCK) runs as SELECT * FROM `Users`
            /// LIMIT 10, while the getter still returns the text as set.
            /// </summary>
            public override string CommandText
            {
                get { return _CommandText; }
                set { _CommandText = value; _Inner.CommandText = ToMariaDb(value); }
            }

            public override int CommandTimeout { get { return _Inner.CommandTimeout; } set { _Inner.CommandTimeout = value; } }
            public override CommandType CommandType { get { return _Inner.CommandType; } set { _Inner.CommandType = value; } }
            public override bool DesignTimeVisible { get; set; }
            public override UpdateRowSource UpdatedRowSource { get { return _Inner.UpdatedRowSource; } set { _Inner.UpdatedRowSource = value; } }
            /// <summary>
            /// Setting Connection is ignored here, unlike SqlCommand, which switches to the given
            /// connection; the command stays on the connection that created it.
            /// </summary>
            protected override DbConnection DbConnection { get { return _Connection; } set { } }
            protected override DbParameterCollection DbParameterCollection { get { return _Inner.Parameters; } }
            protected override DbTransaction DbTransaction { get { return _Inner.Transaction; } set { _Inner.Transaction = (MySqlTransaction)value; } }
            public override void Cancel() { _Inner.Cancel(); }
            public override int ExecuteNonQuery() { return _Inner.ExecuteNonQuery(); }
            public override object ExecuteScalar() { return _Inner.ExecuteScalar(); }
            public override void Prepare() { _Inner.Prepare(); }
            protected override DbParameter CreateDbParameter() { return _Inner.CreateParameter(); }
            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return _Inner.ExecuteReader(behavior); }
            protected override void Dispose(bool disposing) { if (disposing) _Inner.Dispose(); base.Dispose(disposing); }
        }
    }
}
