/*
 * Reflection helpers that classify a property: auto-implemented, abstract, redeclared in base
 * types, or overriding a public base getter.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Starcounter.Database.Binding
{
    internal static class PropertyInfoExtensions
    {
        public static bool IsAutoImplemented(this PropertyInfo property)
        {
            // Detects an auto-property by its hidden backing field on the declaring type; e.g.
            // property Age looks for <Age>k__BackingField.
            var backingName = "<" + property.Name + ">k__BackingField";
            var backingField = property.DeclaringType.GetField(backingName, BindingFlags.Instance | BindingFlags.NonPublic);

            return backingField != null;
        }

        public static bool IsAbstract(this PropertyInfo property)
        {
            var method = property.GetMethod ?? property.SetMethod;
            return (method.Attributes & MethodAttributes.Abstract) != 0;
        }

        public static IEnumerable<PropertyInfo> GetBaseDeclarations(this PropertyInfo p)
        {
            var list = new List<PropertyInfo>();
            Type type = p.DeclaringType.BaseType;

            // Iterate over base types chain
            while (type != null)
            {
                // DeclaredOnly matches the name only where each base declares it, so results run
                // nearest base first and may repeat across levels.
                var baseProperty = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (baseProperty != null)
                    list.Add(baseProperty);

                type = type.BaseType;
            }

            return list;
        }

        public static bool IsOverrideOfParentProperty(this PropertyInfo p)
        {
            var name = p.GetGetMethod()?.Name;

            // Only a public getter is checked, matched by name against public methods of the
            // direct base, e.g. get_Name; non-public getters yield false.
            if (name != null)
                return p.DeclaringType.GetTypeInfo().BaseType?.GetMethod(name) != null;

            return false;
        }
    }
}
