// Stand-in for SqlCeCommand of SQL Server Compact 4.0 (assembly System.Data.SqlServerCe 4.0.0.0).
// It runs the SQL text as written through a Microsoft.Data.Sqlite command.
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// One SQL statement with @parameters, run on an open <see cref="SqlCeConnection"/>.
    /// </summary>
    public class SqlCeCommand
    {
        #region Fields

        readonly SqliteCommand command;
        readonly SqlCeConnection connection;

        #endregion

        #region Constructor

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            this.command = new SqliteCommand(commandText);
            this.connection = connection;
            this.Parameters = new SqlCeParameterCollection(command.Parameters);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the values for the @parameters of the statement.
        /// </summary>
        public SqlCeParameterCollection Parameters { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the statement and returns the number of rows it changed.
        /// </summary>
        public int ExecuteNonQuery()
        {
            command.Connection = OpenConnection();
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the statement and returns a reader over its rows.
        /// </summary>
        public SqlCeDataReader ExecuteReader()
        {
            command.Connection = OpenConnection();
            return new SqlCeDataReader(command.ExecuteReader());
        }

        SqliteConnection OpenConnection()
        {
            if (connection == null || connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The command needs an open connection.");
            }
            return connection.Connection;
        }

        #endregion
    }
}
