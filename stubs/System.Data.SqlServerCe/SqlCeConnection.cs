// Stand-in for SqlCeConnection of SQL Server Compact 4.0 (assembly System.Data.SqlServerCe 4.0.0.0).
// It opens the database file through Microsoft.Data.Sqlite; the file is an SQLite database.
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A connection to one database file.
    /// </summary>
    public class SqlCeConnection
    {
        #region Fields

        SqliteConnection connection;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the connection string, e.g. "Data Source = C:\...\Database.sdf;Persist Security Info=False".
        /// Only Data Source is used; the file must exist.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets the state of the connection: Open after <see cref="Open"/>, Closed before it and after <see cref="Close"/>.
        /// </summary>
        public ConnectionState State
        {
            get { return connection == null ? ConnectionState.Closed : connection.State; }
        }

        /// <summary>
        /// The open SQLite connection that the commands run on, or null.
        /// </summary>
        internal SqliteConnection Connection
        {
            get { return connection; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens the database file named by Data Source. Throws a <see cref="SqliteException"/> if the file does not exist.
        /// </summary>
        public void Open()
        {
            if (connection == null)
            {
                connection = new SqliteConnection(ToSqliteConnectionString(ConnectionString));
            }
            connection.Open();
        }

        /// <summary>
        /// Closes the database file. The connection can be opened again.
        /// </summary>
        public void Close()
        {
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        /// <summary>
        /// Turns the SQL CE connection string into an SQLite one: the same file, opened read-write
        /// without creating it, and without pooling so that closing releases the file.
        /// </summary>
        static string ToSqliteConnectionString(string connectionString)
        {
            DbConnectionStringBuilder sqlCe = new DbConnectionStringBuilder();
            sqlCe.ConnectionString = connectionString;

            object dataSource;
            if (!sqlCe.TryGetValue("Data Source", out dataSource) || string.IsNullOrWhiteSpace(dataSource as string))
            {
                throw new ArgumentException("The connection string has no Data Source.", "connectionString");
            }

            // SQLite opens the file itself, where Mono's mapping of Windows paths does not reach.
            string path = ((string)dataSource).Trim();
            if (Path.DirectorySeparatorChar != '\\')
            {
                path = path.Replace('\\', Path.DirectorySeparatorChar);
            }

            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            sqlite.DataSource = path;
            sqlite.Mode = SqliteOpenMode.ReadWrite;
            sqlite.Pooling = false;
            return sqlite.ConnectionString;
        }

        #endregion
    }
}
