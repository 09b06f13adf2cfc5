using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Linq.Expressions;
using Lanvivik.CSharp.Extensions.Models;
using Lanvivik.CSharp.Extensions.Platform;

namespace Lanvivik.CSharp.Extensions.Repository
{
    public abstract class AbstractRepository<T> : IQueryable<T> where T : class
    {
        private readonly DbContext _context;
        private IQueryable<T> _queryable;

        protected DbSet<T> DbSet { get; }

        private bool SoftDeletable { get; }

        protected AbstractRepository(DbContext context)
        {
            _context = context;
            DbSet = _context.Set<T>();

            _queryable = DbSet.AsQueryable();

            // This is decided once per repository and switches every Remove overload between
            // setting IsDeleted and deleting.
            SoftDeletable = typeof(T).IsImplementationOf(typeof(ISoftDelete));
        }

        public Expression Expression => _queryable.Expression;

        public Type ElementType => _queryable.ElementType;

        public IQueryProvider Provider => _queryable.Provider;

        #region Filters
        protected void ApplyFilters(Expression<Func<T, bool>> filter)
        {
            // Filters accumulate. Each call narrows the query further and none can be removed;
            // only GetAllIgnoreFilters and GetAll(true) bypass them.
            _queryable = _queryable.Where(filter);
        }
        #endregion

        protected IQueryable<T> GetAllIgnoreFilters()
        {
            return DbSet.AsQueryable();
        }


        /// <summary>
        /// Returns null if not found
        /// </summary>
        public virtual T Get(long id)
        {

            var record = DbSet.Find(id);
            // DbSet.Find ignores the filters added through ApplyFilters, so this check makes Get
            // return null both for missing ids and for records those filters exclude. The check
            // runs over the filtered set in memory.
            if (!_queryable.AsEnumerable().Contains(record)) return null;
            return record;
        }

        public virtual IQueryable<T> GetAll(bool includeDeleted = false)
        {
            // includeDeleted bypasses every filter from ApplyFilters, not just a soft-delete one.
            return includeDeleted ? DbSet.AsQueryable() : _queryable;
        }

        public virtual IQueryable<TV> GetAll<TV>()
        {
            return _queryable.OfType<TV>();
        }

        public BindingList<T> GetAllBindable()
        {
            return new BindingList<T>(_queryable.ToList());
        }

        public virtual IEnumerable<T> GetAllDescending(Func<T, object> sortBy)
        {
            // sortBy is a delegate, so sorting happens in memory after the filtered rows are
            // loaded.
            return _queryable.AsEnumerable().OrderByDescending(sortBy);
        }

        public IEnumerable<T> GetAllReadOnly()
        {
            return _queryable.AsNoTracking().AsEnumerable();
        }

        public List<T> SearchFor(Expression<Func<T, bool>> predicate)
        {
            return _queryable.Where(predicate).ToList();
        }

        /// <summary>
        /// Needs confirmation that the entity is actually persisted to the database.
        /// Call the Save method from the unit of work object
        /// </summary>
        public virtual void Add(T entity)
        {
            DbSet.Add(entity);
        }

        public virtual void Update(T entity)
        {
            // This marks every property modified and attaches the entity if the context is not
            // tracking it.
            _context.Entry(entity).State = EntityState.Modified;
        }

        /// <summary>
        /// Needs confirmation that the entity is actually persisted to the database.
        /// Call the Save method from the unit of work object
        /// </summary>
        public virtual void AddRange(IEnumerable<T> entities)
        {
            DbSet.AddRange(entities);
        }

        /// <summary>
        /// Add or update an entity
        /// </summary>
        public virtual void AddOrUpdate(T entity)
        {
            DbSet.AddOrUpdate(entity);
        }

        /// <summary>
        /// Needs confirmation that the entity is actually persisted to the database.
        /// Call the Save method from the unit of work object
        /// </summary>
        public virtual void Remove(long id, bool isHardRemove = false)
        {
            var entity = DbSet.Find(id);
            if (entity == null) return;

            // Soft-deletable entities are only flagged, with UpdatedAt set to now, unless a hard
            // remove is asked for; the change reaches the database when the unit of work saves.
            if (SoftDeletable && !isHardRemove)
            {
                ((ISoftDelete)entity).IsDeleted = true;
                ((ISoftDelete)entity).UpdatedAt = DateTime.Now;
            }
            else
            {
                DbSet.Remove(entity);
            }
        }

        /// <summary>
        /// Needs confirmation that the entity is actually persisted to the database.
        /// Call the Save method from the unit of work object
        /// </summary>
        public virtual void Remove(T entity)
        {
            // There is no hard-remove option here, so soft-deletable entities are always flagged,
            // with UpdatedAt set to now, never removed.
            if (SoftDeletable)
            {
                ((ISoftDelete)entity).IsDeleted = true;
                ((ISoftDelete)entity).UpdatedAt = DateTime.Now;
            }
            else
            {
                DbSet.Remove(entity);
            }
        }

        public virtual void RemoveRange(List<T> entities)
        {
            if (SoftDeletable)
            {
                entities.ForEach(x =>
                {
                    ((ISoftDelete)x).IsDeleted = true;
                    ((ISoftDelete)x).UpdatedAt = DateTime.Now;
                });
            }
            else
            {
                DbSet.RemoveRange(entities);
            }
        }

        /// <summary>
        /// Removes all records that satisfy a given condition
        /// </summary>
        public virtual void RemoveRange(Expression<Func<T, bool>> predicate)
        {
            var matches = _queryable.Where(predicate);
            // Each match goes through Remove(T), so soft-deletable types are flagged rather than
            // deleted.
            foreach (var match in matches) Remove(match);
        }


        public int Count(Expression<Func<T, bool>> predicate = null)
        {
            return predicate == null ? _queryable.Count() : _queryable.Count(predicate);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _queryable.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public abstract List<KeyValue> GetKeyValues();

    }
}
