// Stand-in for SqlCeProviderFactory of SQL Server Compact 4.0 (assembly System.Data.SqlServerCe 4.0.0.0).
// App.config registers it under the invariant name "System.Data.SqlServerCe.4.0".
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// The provider factory that DbProviderFactories.GetFactory("System.Data.SqlServerCe.4.0") returns.
    /// The program only asks for it to see that the provider is registered.
    /// </summary>
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        /// <summary>
        /// The one instance; DbProviderFactories reads this public static field.
        /// </summary>
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        SqlCeProviderFactory()
        {
        }
    }
}
