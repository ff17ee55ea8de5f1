using System;
using System.Reflection;

namespace Starcounter.Database.Binding
{
    /// <summary>
    /// Provides helpers for reflection of database types.
    /// </summary>
    public static class TypeSponsor
    {
        /// <summary>
        /// Determines whether the type is defined as <see cref="DatabaseAttribute"/> or not.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>true if the argument type is a database type, otherwise false.</returns>
        public static bool IsDatabaseType(this Type type)
        {
            return type.GetTypeInfo().IsDefined(typeof(DatabaseAttribute));
        }

        /// <summary>
        /// Virtual properties bind when the attribute is on the type or on its whole assembly.
        /// </summary>
        internal static bool ShouldBindVirtualProperties(this Type type)
        {
            return type.IsDefined(typeof(AllowVirtualPropertiesAttribute)) || type.Assembly.IsDefined(typeof(AllowVirtualPropertiesAttribute));
        }
    }
}
