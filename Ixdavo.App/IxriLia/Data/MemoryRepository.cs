/*
 * Keeps entities in an in-memory list behind the repository interface. Both seeding constructors
 * go through the virtual Add, so a subclass override of Add also runs during construction, before
 * the subclass constructor body.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace IxriLia.Data
{
    /// <summary>
    /// Basic Memory Repository, works on entities that are held in memory
    /// </summary>
    public class MemoryRepository<T> : IRepository<T>
    {
        /// <summary>
        /// The "db", basic list of T
        /// </summary>
        protected List<T> objectSet = new List<T>();

        public MemoryRepository() { }

        public MemoryRepository(IEnumerable<T> entities)
        {
            if (entities == null) return;
            foreach (var entity in entities)
            {
                Add(entity);
            }
        }

        public MemoryRepository(params T[] entities)
        {
            if (entities == null) return;
            foreach (var entity in entities)
            {
                Add(entity);
            }
        }

        public virtual IQueryable<T> All()
        {
            // The query reads the live list, so later Add or Remove calls show up in it. Changing
            // the list while a query is being enumerated throws.
            return objectSet.AsQueryable();
        }

        public virtual void Add(T entity)
        {
            objectSet.Add(entity);
        }

        public virtual void Remove(T entity)
        {
            // Removes only the first equal entity and does nothing if there is none. Add accepts
            // duplicates.
            objectSet.Remove(entity);
        }
    }
}
