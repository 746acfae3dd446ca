/*
 * Unit of work that commits pending changes with Save and is disposable.
 */
using System;

namespace IxriLia.Data
{
    public interface IUnitOfWork : IDisposable
    {
        void Save();
    }
}
