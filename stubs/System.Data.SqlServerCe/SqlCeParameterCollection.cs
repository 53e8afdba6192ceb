// Stand-in for SqlCeParameterCollection of SQL Server Compact 4.0 (assembly System.Data.SqlServerCe 4.0.0.0).
// It fills the parameters of the Microsoft.Data.Sqlite command behind a SqlCeCommand.
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// The @parameters of a <see cref="SqlCeCommand"/>.
    /// </summary>
    public class SqlCeParameterCollection
    {
        readonly SqliteParameterCollection parameters;

        internal SqlCeParameterCollection(SqliteParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>
        /// Adds a parameter, e.g. ("@id", "..."); DBNull.Value stands for NULL.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            parameters.AddWithValue(parameterName, value);
        }
    }
}
