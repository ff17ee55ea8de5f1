/*
 * Recognises auto-property backing fields by the C# naming pattern, as in
 * "<Price>k__BackingField".
 */
using System.Reflection;

namespace Starcounter.Database.Binding
{
    internal static class FieldInfoExtensions
    {
        public static bool IsAutoPropertyBackingField(this FieldInfo field)
        {
            return field.Name.StartsWith("<") && field.Name.EndsWith(">k__BackingField");
        }
    }
}
