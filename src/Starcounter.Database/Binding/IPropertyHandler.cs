using System;
using System.Reflection;

namespace Starcounter.Database.Binding
{
    /// <summary>
    /// Defines a type for inspecting a <see cref="Type"/>
    /// for its regular <see cref="PropertyInfo"/> of its read access member and write access member.
    /// </summary>
    internal interface IPropertyHandler
    {
        /// <summary>
        /// Gets the getter method info.
        /// </summary>
        /// <param name="t">The databaseClass type.</param>
        /// <returns>MethodInfo.</returns>
        MethodInfo GetGetMethodInfo(Type t);

        /// <summary>
        /// Gets the setter method info.
        /// </summary>
        /// <param name="t">The databaseClass type.</param>
        /// <returns>MethodInfo.</returns>
        MethodInfo GetSetMethodInfo(Type t);
    }
}
