/*
 * Declares lookups of a class's create, delete and per-property handles, each returned as a ulong.
 */
using Starcounter.BluestarFFI;
using Starcounter.Database.Data;

namespace Starcounter.Database.Binding.Abstractions
{
    internal interface IHandleRetriever
    {
        ulong RetrieveCreateHandle();
        ulong RetrieveDeleteHandle();
        ulong RetrievePropertyHandle(string propertyName);
    }
}
