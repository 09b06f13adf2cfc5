/*
 * Owns an Entity Framework DbContext set by subclasses. It commits that context's changes,
 * disposes it, and runs raw SQL Server queries for identity values and row counts.
 */
using System;
using System.Data.Entity;
using System.Linq;

namespace Lanvivik.CSharp.Extensions.Repository
{
    public abstract class BaseUnitOfWork : IDisposable
    {
        /// <summary>
        /// Must be assigned before any member is used; Dispose releases it.
        /// </summary>
        protected DbContext Context;

        public virtual string Connection
        {
            get { return Context.Database.Connection.ConnectionString; }
        }

        public virtual int SaveChanges()
        {
            return Context.SaveChanges();
        }

        public virtual void Dispose()
        {
            Context.Dispose();
        }

        public decimal GetNextIdentity(string tableName)
        {
            // The current identity plus its increment is the next value, for example 41 + 1 gives
            // 42; the table name is bound as parameter @p0.
            var query = "SELECT IDENT_CURRENT(@p0) + IDENT_INCR(@p0)";
            // FirstOrDefault gives 0 when no row comes back.
            return Context.Database.SqlQuery<decimal>(query, tableName).FirstOrDefault();
        }

        public decimal IDENT_CURRENT(string tableName)
        {
            var query = "SELECT IDENT_CURRENT(@p0)";
            return Context.Database.SqlQuery<decimal>(query, tableName).FirstOrDefault();
        }

        public decimal IDENT_INCR(string tableName)
        {
            var query = "SELECT IDENT_INCR(@p0)";
            return Context.Database.SqlQuery<decimal>(query, tableName).FirstOrDefault();
        }

        public int COUNT_ROWS(string tableName)
        {
            // The name is resolved through OBJECT_ID and re-quoted with QUOTENAME before the
            // dynamic COUNT runs through sp_executesql.
            var query = "DECLARE @sql nvarchar(max) = N'SELECT COUNT(*) FROM ' + QUOTENAME(OBJECT_SCHEMA_NAME(OBJECT_ID(@p0))) + N'.' + QUOTENAME(OBJECT_NAME(OBJECT_ID(@p0))); EXEC sp_executesql @sql";
            return Context.Database.SqlQuery<int>(query, tableName).FirstOrDefault();
        }

    }
}
