// Stand-in for SQL Server, which can't be had on these machines: an in-memory SQLite database
// served to Entity Framework 6 by System.Data.SQLite's provider, with SQL Server's IDENT_CURRENT
// and IDENT_INCR bound on the connection so that BaseUnitOfWork's identity queries run unchanged.
// COUNT_ROWS is a T-SQL batch that SQLite can't parse; it has no stand-in.
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace Stubs
{
    /// <summary>
    /// Code-based EF6 configuration, found by EF in the assembly of the caller's DbContext.
    /// </summary>
    public class SqlServerStandIn : DbConfiguration
    {
        public SqlServerStandIn()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
        }

        /// <summary>
        /// Opens a new in-memory database; it lives as long as the connection.
        /// </summary>
        public static SQLiteConnection Open()
        {
            var connection = new SQLiteConnection("Data Source=:memory:");
            connection.Open();

            // The last id the table handed out, or the seed 1 where it has handed out none.
            connection.BindFunction(new SQLiteFunctionAttribute("IDENT_CURRENT", 1, FunctionType.Scalar),
                (SQLiteInvokeDelegate)((invoke, args) =>
                {
                    using (var command = new SQLiteCommand("SELECT seq FROM sqlite_sequence WHERE name = @name", connection))
                    {
                        command.Parameters.AddWithValue("@name", args[0]);
                        return command.ExecuteScalar() ?? 1L;
                    }
                }), null);

            // AUTOINCREMENT in SQLite always steps by 1.
            connection.BindFunction(new SQLiteFunctionAttribute("IDENT_INCR", 1, FunctionType.Scalar),
                (SQLiteInvokeDelegate)((invoke, args) => 1L), null);
            return connection;
        }
    }
}
