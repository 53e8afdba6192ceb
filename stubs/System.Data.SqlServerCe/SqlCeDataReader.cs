// Stand-in for SqlCeDataReader of SQL Server Compact 4.0 (assembly System.Data.SqlServerCe 4.0.0.0).
// It reads the rows of a Microsoft.Data.Sqlite data reader.
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Reads the rows that a <see cref="SqlCeCommand"/> returns, one at a time.
    /// </summary>
    public class SqlCeDataReader
    {
        readonly SqliteDataReader reader;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Moves to the next row; false when there is none.
        /// </summary>
        public bool Read()
        {
            return reader.Read();
        }

        /// <summary>
        /// Gets the value of a column of the current row: a string, a long, a double, or DBNull.Value for NULL.
        /// </summary>
        public object this[int ordinal]
        {
            get { return reader[ordinal]; }
        }
    }
}
