/*
 * Creates a new IUnitOfWork, which the caller then owns and disposes.
 */
namespace IxriLia.Data
{
    public interface IUnitOfWorkFactory
    {
        IUnitOfWork Create();
    }
}
