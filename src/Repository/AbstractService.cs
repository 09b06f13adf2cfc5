/*
 * Base for services over one entity type, where reads go straight to the repository and come back
 * as lists. Each write stages its change in the repository and then commits it with the unit of
 * work's SaveChanges, returning the number of entries written. Subclasses must assign Dbo and
 * Repository before any call, since both are otherwise null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Lanvivik.CSharp.Extensions.Models;

namespace Lanvivik.CSharp.Extensions.Repository
{
    public abstract class AbstractService<T> where T : class
    {
        /// <summary>
        /// The getter is private and the setter protected, so derived services can set these but
        /// can only use them through the methods below.
        /// </summary>
        protected BaseUnitOfWork Dbo { private get; set; }
        protected AbstractRepository<T> Repository { private get; set; }

        public abstract List<KeyValue> GetKeyValues();

        public T Get(long id)
        {
            return this.Repository.Get(id);
        }

        public List<T> GetAll(bool includeDeleted = false)
        {
            return this.Repository.GetAll(includeDeleted).ToList();
        }
        
        public List<TV> GetAll<TV>()
        {
            return this.Repository.GetAll<TV>().ToList();
        }

        public BindingList<T> GetAllBindable()
        {
            return this.Repository.GetAllBindable();
        }

        public List<T> GetAllDescending(Func<T,object> sortBy)
        {
            return this.Repository.GetAllDescending(sortBy).ToList();
        }

        public List<T> GetAllReadOnly()
        {
            return this.Repository.GetAllReadOnly().ToList();
        }

        /// <summary>
        /// This and every other write below commits immediately and returns the count from
        /// SaveChanges.
        /// </summary>
        public virtual int Add(T entity)
        {
            this.Repository.Add(entity);
            return this.Dbo.SaveChanges();
        }

        public virtual int Update(T entity)
        {
            this.Repository.Update(entity);
            return this.Dbo.SaveChanges();
        }

        public virtual int AddRange(List<T> entities)
        {
            this.Repository.AddRange(entities);
            return this.Dbo.SaveChanges();
        }

        public virtual int AddOrUpdate(T entity)
        {
            this.Repository.AddOrUpdate(entity);
            return this.Dbo.SaveChanges();
        }

        /// <summary>
        /// Returns true only when the commit wrote at least one entry; for example, records 0 gives
        /// false.
        /// </summary>
        public virtual bool AddOrUpdate(T entity, out int records)
        {
            this.Repository.AddOrUpdate(entity);
            records = this.Dbo.SaveChanges();
            return records > 0;
        }

        /// <summary>
        /// isHardRemove goes to the repository unchanged, and the commit follows regardless.
        /// </summary>
        public virtual int Remove(long id, bool isHardRemove = false)
        {
            this.Repository.Remove(id, isHardRemove);
            return this.Dbo.SaveChanges();
        }

        public virtual int RemoveRange(List<T> entities)
        {
            this.Repository.RemoveRange(entities);
            return this.Dbo.SaveChanges();
        }

        public virtual int RemoveRange(Expression<Func<T, bool>> predicate)
        {
            this.Repository.RemoveRange(predicate);
            return this.Dbo.SaveChanges();
        }

        /// <summary>
        /// The predicate, null by default, goes to the repository unchanged.
        /// </summary>
        public int Count(Expression<Func<T, bool>> predicate = null)
        {
            return this.Repository.Count(predicate);
        }
    }
}
