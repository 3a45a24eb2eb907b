// Stand-in for the maker's GSQL (generic SQL) translator and ADO provider (VALRELIO.Runtime.GSql.*): the SQL passes through to the named database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using VALRELIO.Runtime.GSql.Client.Translator;
using VALRELIO.Runtime.GSql.Dialect;

namespace VALRELIO.Runtime.GSql.Dialect
{
    /// <summary>
    /// 一种数据库的 GSQL 方言
    /// </summary>
    public interface IDialect
    {
        /// <summary>
        /// 把 GSQL 译为本方言的 SQL，并给出其中的参数名
        /// </summary>
        string TranslateGSql(string gsql, out List<string> parameters);
    }
}

namespace VALRELIO.Runtime.GSql.Client.Translator
{
    /// <summary>
    /// 按数据库名取得方言。SQL 原样通过，只把参数前缀（@ 或 :）换成该数据库的前缀
    /// </summary>
    public static class TranslatorFactory
    {
        public static IDialect GetTranslator(string nativeDatabase)
        {
            switch (nativeDatabase)
            {
                case "Microsoft SQL Server":
                    return new PassThroughDialect('@');
                case "Oracle":
                    return new PassThroughDialect(':');
                default:
                    throw new NotSupportedException(string.Format("不支持的数据库: {0}", nativeDatabase));
            }
        }

        private class PassThroughDialect : IDialect
        {
            // A parameter is @name or :name, outside string literals, and not a :: cast or @@ variable.
            private static readonly Regex _tokens = new Regex(@"'(?:[^']|'')*'|(?<![@:\w])[@:](?<name>[A-Za-z_]\w*)", RegexOptions.Compiled);
            private readonly char _prefix;

            public PassThroughDialect(char prefix)
            {
                _prefix = prefix;
            }

            public string TranslateGSql(string gsql, out List<string> parameters)
            {
                var found = new List<string>();
                string result = _tokens.Replace(gsql ?? string.Empty, m =>
                {
                    Group name = m.Groups["name"];
                    if (!name.Success)
                    {
                        return m.Value;
                    }
                    if (!found.Contains(name.Value, StringComparer.OrdinalIgnoreCase))
                    {
                        found.Add(name.Value);
                    }
                    return _prefix + name.Value;
                });
                parameters = found;
                return result;
            }
        }
    }
}

namespace VALRELIO.Runtime.GSql.Client
{
    /// <summary>
    /// GSQL 连接背后的数据库
    /// </summary>
    public enum NativeDb
    {
        SqlServer,
        Oracle
    }
}

namespace VALRELIO.Runtime.GSql.Client.ADO
{
    using VALRELIO.Runtime.GSql.Client;

    /// <summary>
    /// GSQL 的 ADO.NET 提供程序：连接串前面的 "native database=…;gsql mode=…;" 取出后，
    /// 其余交给该数据库自己的提供程序；命令文本经方言翻译后执行
    /// </summary>
    public class GSqlProviderFactory : DbProviderFactory
    {
        private readonly NativeDb _nativeDb;

        private GSqlProviderFactory(NativeDb nativeDb)
        {
            _nativeDb = nativeDb;
        }

        public static GSqlProviderFactory GetDefaultProviderFactory(NativeDb nativeDb)
        {
            return new GSqlProviderFactory(nativeDb);
        }

        public override DbConnection CreateConnection()
        {
            return new GSqlConnection(NativeFactory(_nativeDb).CreateConnection());
        }

        public override DbCommand CreateCommand()
        {
            return new GSqlCommand(NativeFactory(_nativeDb).CreateCommand());
        }

        private static DbProviderFactory NativeFactory(NativeDb nativeDb)
        {
            switch (nativeDb)
            {
                case NativeDb.SqlServer:
                    return System.Data.SqlClient.SqlClientFactory.Instance;
                default:
                    return DbProviderFactories.GetFactory("System.Data.OracleClient");
            }
        }

        private class GSqlConnection : DbConnection
        {
            private readonly DbConnection _inner;
            private string _connectionString = string.Empty;

            public GSqlConnection(DbConnection inner)
            {
                _inner = inner;
            }

            public DbConnection Inner
            {
                get { return _inner; }
            }

            public IDialect Dialect { get; private set; }

            public override string ConnectionString
            {
                get { return _connectionString; }
                set
                {
                    _connectionString = value ?? string.Empty;
                    var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
                    object nativeDatabase;
                    if (builder.TryGetValue("native database", out nativeDatabase))
                    {
                        Dialect = TranslatorFactory.GetTranslator(Convert.ToString(nativeDatabase));
                        builder.Remove("native database");
                    }
                    builder.Remove("gsql mode");
                    _inner.ConnectionString = builder.ConnectionString;
                }
            }

            public override string Database
            {
                get { return _inner.Database; }
            }

            public override string DataSource
            {
                get { return _inner.DataSource; }
            }

            public override string ServerVersion
            {
                get { return _inner.ServerVersion; }
            }

            public override ConnectionState State
            {
                get { return _inner.State; }
            }

            public override void ChangeDatabase(string databaseName)
            {
                _inner.ChangeDatabase(databaseName);
            }

            public override void Open()
            {
                _inner.Open();
            }

            public override void Close()
            {
                _inner.Close();
            }

            protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
            {
                return new GSqlTransaction(this, _inner.BeginTransaction(isolationLevel));
            }

            protected override DbCommand CreateDbCommand()
            {
                return new GSqlCommand(_inner.CreateCommand()) { Connection = this };
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _inner.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        private class GSqlTransaction : DbTransaction
        {
            private readonly GSqlConnection _connection;

            public GSqlTransaction(GSqlConnection connection, DbTransaction inner)
            {
                _connection = connection;
                Inner = inner;
            }

            public DbTransaction Inner { get; private set; }

            public override IsolationLevel IsolationLevel
            {
                get { return Inner.IsolationLevel; }
            }

            protected override DbConnection DbConnection
            {
                get { return _connection; }
            }

            public override void Commit()
            {
                Inner.Commit();
            }

            public override void Rollback()
            {
                Inner.Rollback();
            }
        }

        private class GSqlCommand : DbCommand
        {
            private readonly DbCommand _inner;
            private GSqlConnection _connection;
            private GSqlTransaction _transaction;

            public GSqlCommand(DbCommand inner)
            {
                _inner = inner;
            }

            public override string CommandText { get; set; }

            public override int CommandTimeout
            {
                get { return _inner.CommandTimeout; }
                set { _inner.CommandTimeout = value; }
            }

            public override CommandType CommandType
            {
                get { return _inner.CommandType; }
                set { _inner.CommandType = value; }
            }

            public override bool DesignTimeVisible { get; set; }

            public override UpdateRowSource UpdatedRowSource
            {
                get { return _inner.UpdatedRowSource; }
                set { _inner.UpdatedRowSource = value; }
            }

            protected override DbConnection DbConnection
            {
                get { return _connection; }
                set
                {
                    _connection = (GSqlConnection)value;
                    _inner.Connection = _connection == null ? null : _connection.Inner;
                }
            }

            protected override DbParameterCollection DbParameterCollection
            {
                get { return _inner.Parameters; }
            }

            protected override DbTransaction DbTransaction
            {
                get { return _transaction; }
                set
                {
                    _transaction = (GSqlTransaction)value;
                    _inner.Transaction = _transaction == null ? null : _transaction.Inner;
                }
            }

            public override void Cancel()
            {
                _inner.Cancel();
            }

            protected override DbParameter CreateDbParameter()
            {
                return _inner.CreateParameter();
            }

            public override int ExecuteNonQuery()
            {
                Translate();
                return _inner.ExecuteNonQuery();
            }

            public override object ExecuteScalar()
            {
                Translate();
                return _inner.ExecuteScalar();
            }

            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
            {
                Translate();
                return _inner.ExecuteReader(behavior);
            }

            public override void Prepare()
            {
                Translate();
                _inner.Prepare();
            }

            private void Translate()
            {
                List<string> parameters;
                IDialect dialect = _connection == null ? null : _connection.Dialect;
                _inner.CommandText = dialect == null ? CommandText : dialect.TranslateGSql(CommandText, out parameters);
            }
        }
    }
}
