/*
 * Declares a factory that yields a handle retriever for a given class name.
 */
namespace Starcounter.Database.Binding.Abstractions
{
    internal interface IHandleRetrieverFactory
    {
        IHandleRetriever Create(string className);
    }
}
