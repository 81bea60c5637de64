// Stand-in for SQL Server Compact (System.Data.SqlServerCe), a native Windows engine that no package serves:
// only the members GarriRen calls, handing the work on to SQLite through Mono's Mono.Data.Sqlite.
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection
    {
        internal SqliteConnection conexao;

        /// <summary>
        /// Takes Data Source from the connection string, with backslashes as slashes; Max Database Size and
        /// Password mean nothing to SQLite and are left out.
        /// </summary>
        public SqlCeConnection(string connectionString)
        {
            string arquivo = Regex.Match(connectionString, @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value;
            this.conexao = new SqliteConnection("Data Source=" + arquivo.Trim().Replace('\\', '/'));
        }

        public void Open()
        {
            this.conexao.Open();
        }

        public void Close()
        {
            this.conexao.Close();
        }
    }

    public class SqlCeCommand : IDisposable
    {
        private SqliteCommand comando;

        /// <summary>
        /// CONVERT(nvarchar(10),X,103), the dd/mm/yyyy form of a date, becomes SQLite's strftime.
        /// </summary>
        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            string sql = Regex.Replace(commandText, @"CONVERT\(nvarchar\(10\),([^,()]+),103\)", "strftime('%d/%m/%Y',$1)", RegexOptions.IgnoreCase);
            this.comando = new SqliteCommand(sql, connection.conexao);
        }

        public SqlCeParameterCollection Parameters
        {
            get { return new SqlCeParameterCollection(this.comando.Parameters); }
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(this.comando.ExecuteReader());
        }

        public object ExecuteScalar()
        {
            return this.comando.ExecuteScalar();
        }

        public void Dispose()
        {
            this.comando.Dispose();
        }
    }

    public class SqlCeParameterCollection
    {
        private SqliteParameterCollection parametros;

        internal SqlCeParameterCollection(SqliteParameterCollection parametros)
        {
            this.parametros = parametros;
        }

        public void AddWithValue(string parameterName, object value)
        {
            this.parametros.AddWithValue(parameterName, value);
        }
    }

    public class SqlCeDataReader
    {
        private SqliteDataReader leitor;

        internal SqlCeDataReader(SqliteDataReader leitor)
        {
            this.leitor = leitor;
        }

        public bool Read()
        {
            return this.leitor.Read();
        }

        public object GetValue(int i)
        {
            return this.leitor.GetValue(i);
        }

        public void Close()
        {
            this.leitor.Close();
        }
    }
}
