/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace Ixdavo.App.Data
{
    public class Class1
    {
        public Class1()
        {
        }
    }
}
