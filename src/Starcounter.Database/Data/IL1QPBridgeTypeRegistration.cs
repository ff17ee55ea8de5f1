using System;
using System.Collections.Generic;

namespace Starcounter.Database.Data
{
    /// <summary>
    /// Interface for type registration for L1-QP bridge.
    /// </summary>
    internal interface IL1QPBridgeTypeRegistration
    {
        /// <summary>
        /// Takes a provider instead of a ready list, so the type and factory pairs are fetched only
        /// when the registration calls it.
        /// </summary>
        void RegisterTypeDefs(Func<IEnumerable<KeyValuePair<Type, DbProxyFactory>>> typeAndFactoryProvider);
    }
}
