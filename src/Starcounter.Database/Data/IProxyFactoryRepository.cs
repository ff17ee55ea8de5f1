/*
 * Contract for looking up proxy factories by a ushort type ID or a CLR Type, and for listing every
 * type-to-factory pair.
 */
using System;
using System.Collections.Generic;

namespace Starcounter.Database.Data
{
    internal interface IProxyFactoryRepository
    {
        bool ContainsIdentity(ushort type);
        bool ContainsType(Type type);
        DbProxyFactory GetFactory(ushort typeId);
        DbProxyFactory GetFactory(Type type);
        IEnumerable<KeyValuePair<Type, DbProxyFactory>> GetFactories();
    }
}
