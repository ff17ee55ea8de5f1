/*
 * Caches getter and setter lookups per Type on top of two abstract resolvers that subclasses
 * implement. The public methods consult their dictionary first and call the resolver only on a
 * miss, storing whatever it returns.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Starcounter.BluestarFFI;
using Starcounter.Database.Abstractions;
using Starcounter.Database.Data;
using Starcounter.Database.Binding.Abstractions;
using Microsoft.Extensions.Logging;

namespace Starcounter.Database.Binding
{
    /// <summary>
    /// Defines an <see cref="IPropertyHandler" /> than can inspect a <see cref="Type"/>
    /// for the <see cref="MethodInfo"/> of its getter and setter.
    /// </summary>
    internal abstract class PropertyHandler : IPropertyHandler
    {
        /// <summary>
        /// Keyed by the inspected type; a null result is stored too, so the resolver runs at most
        /// once per type unless it throws.
        /// </summary>
        private readonly Dictionary<Type, MethodInfo> _gettersMethodInfo = new Dictionary<Type, MethodInfo>();
        private readonly Dictionary<Type, MethodInfo> _settersMethodInfo = new Dictionary<Type, MethodInfo>();

        protected abstract MethodInfo GetGetMethodInfoImpl(Type t);

        protected abstract MethodInfo GetSetMethodInfoImpl(Type t);

        public MethodInfo GetGetMethodInfo(Type t)
        {
            if (!_gettersMethodInfo.TryGetValue(t, out var mi))
            {
                mi = GetGetMethodInfoImpl(t);
                _gettersMethodInfo[t] = mi;
            }

            return mi;
        }

        public MethodInfo GetSetMethodInfo(Type t)
        {
            if (!_settersMethodInfo.TryGetValue(t, out var mi))
            {
                mi = GetSetMethodInfoImpl(t);
                _settersMethodInfo[t] = mi;
            }

            return mi;
        }
    }
}
