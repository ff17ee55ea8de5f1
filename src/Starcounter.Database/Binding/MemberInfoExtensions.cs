/*
 * Tells whether a member itself carries ProxyStateAttribute; attributes inherited from base
 * declarations are not considered.
 */
using System.Reflection;

namespace Starcounter.Database.Binding
{
    internal static class MemberInfoExtensions
    {
        public static bool IsMarkedProxyState(this MemberInfo member)
        {
            return member.IsDefined(typeof(ProxyStateAttribute), false);
        }
    }
}
