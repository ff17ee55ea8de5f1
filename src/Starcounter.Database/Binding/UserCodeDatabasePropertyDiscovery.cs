/*
 * Decides which properties of a type become database properties. It first collects violations:
 * properties whose ProxyState marking differs from a same-named base declaration, unmarked fields
 * that are not auto-property backing fields, and unmarked properties redeclaring an abstract base
 * property. Any violation rejects the whole type with no properties; otherwise abstract or
 * auto-implemented unmarked properties are filtered by accessor rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Starcounter.Database.Binding
{
    internal class UserCodeDatabasePropertyDiscovery
    {
        public IEnumerable<PropertyInfo> GetProperties(Type type, bool includeInherited = false)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            return GetProperties(type, out var _, includeInherited);
        }

        public IEnumerable<PropertyInfo> GetProperties(Type type, out IEnumerable<MemberInfo> rejectedMembers, bool includeInherited = false)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

            // By default only members declared on the type itself are inspected; inherited ones
            // join when includeInherited is true.
            if (!includeInherited)
                flags |= BindingFlags.DeclaredOnly;

            var properties = type.GetProperties(flags);

            var violations =
                FindViolatingProxyStateDeclarations(properties)
                    .Concat        
                (
                    type.GetFields(flags).Where(f => !f.IsMarkedProxyState() && !f.IsAutoPropertyBackingField())
                )
                    .Concat
                (
                    FindViolatingOverrides(properties.Where(p => !p.IsMarkedProxyState()))
                );

            // The violation query is lazy: Any evaluates it here and the caller re-evaluates it
            // when enumerating rejectedMembers.
            if (violations.Any())
            {
                rejectedMembers = violations;
                return Enumerable.Empty<PropertyInfo>();
            }

            var candidates = properties.Where(p => (p.IsAbstract() || p.IsAutoImplemented()) && !p.IsMarkedProxyState());
            var discovered = DiscoverProperties(candidates, type.ShouldBindVirtualProperties());

            // Rejected members here are the candidates that failed the accessor or override
            // checks.
            rejectedMembers = candidates.Except(discovered);
            return discovered;
        }

        private IEnumerable<MemberInfo> FindViolatingOverrides(IEnumerable<PropertyInfo> declaredProperties)
        {
            return declaredProperties.Where(p => p.GetBaseDeclarations().Any(b => b.IsAbstract()));
        }

        private IEnumerable<MemberInfo> FindViolatingProxyStateDeclarations(IEnumerable<PropertyInfo> properties)
        {
            return properties.Where(p =>
            {
                var isProxyState = p.IsMarkedProxyState();

                return p.GetBaseDeclarations().Any(bp => bp.IsMarkedProxyState() != isProxyState);
            });
        }

        internal IEnumerable<PropertyInfo> DiscoverProperties(IEnumerable<PropertyInfo> candidates, bool includeVirtualProperties = false)
        {
            if (candidates == null)
                throw new ArgumentNullException(nameof(candidates));

            return candidates.Where(p =>
                IsDatabaseProperty(p, includeVirtualProperties)
                && !p.IsOverrideOfParentProperty()
            );
        }

        private bool IsDatabaseProperty(PropertyInfo p, bool includeVirtualProperties = false)
        {
            var isAutoProperty = p.IsAutoImplemented();
            var isUsable = new Func<MethodInfo, bool>(mi =>
            {
                if (mi == null)
                    return false;

                // Private, internal-only and sealed accessors never qualify, even though
                // non-public accessors are fetched below.
                if (mi.IsPrivate || mi.IsAssembly || mi.IsFinal)
                    return false;

                // An abstract accessor always qualifies; a virtual one only for an auto-property
                // with virtual binding enabled, e.g. public virtual int Age { get; set; } on a
                // type or assembly marked AllowVirtualProperties.
                return mi.IsAbstract || (includeVirtualProperties && mi.IsVirtual && isAutoProperty);
            });

            // Both accessors must pass, so read-only and write-only properties are never bound.
            return isUsable(p.GetGetMethod(true)) && isUsable(p.GetSetMethod(true));
        }
    }
}
