/*
 * Generic repository that exposes entities as an IQueryable and supports adding and removing them.
 */
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;

namespace IxriLia.Data
{
    public interface IRepository<T>
    {
        IQueryable<T> All();
        
        void Add(T entity);
        void Remove(T entity);
    }
}
