/*
 * Generic repository for any class entity, which hands the given Entity Framework DbContext to the
 * base repository.
 */
using System.Data.Entity;
using Lanvivik.CSharp.Extensions.Models;

namespace Lanvivik.CSharp.Extensions.Repository
{
    public class BaseRepository<T> : AbstractRepository<T> where T : class
    {
        public BaseRepository(DbContext context) : base(context)
        {
        }

        public override System.Collections.Generic.List<KeyValue> GetKeyValues()
        {
            throw new System.NotImplementedException();
        }
    }
}
