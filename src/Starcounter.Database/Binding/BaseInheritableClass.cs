/*
 * Abstract base with two protected ulong fields and only a protected parameterless constructor.
 */
namespace Starcounter.Database.Binding
{
    internal abstract class BaseInheritableClass
    {
        protected ulong __oid;
        protected ulong __dbRef;

        protected BaseInheritableClass() { }
    }
}
