/*
 * Formats one column definition as a single readable line for logs: the column name, then the
 * primitive type name, then "?" when the column is nullable.
 */
using Starcounter.BluestarFFI;
using Starcounter.Database.Data;
using System.Text;

namespace Starcounter.Database.Binding
{
    internal static class BluestarColumnExtensions
    {
        private const byte ObjectPrimitiveType = 8;

        /// <summary>
        /// Only used for logging.
        /// </summary>
        public static string ToInfo(this StarColumnDefinitionNames c)
        {
            var ret = new StringBuilder();
            ret.Append(c.name + ": " + DbType.GetPrimitiveTypeName(c.primitive_type));
            if (c.is_nullable)
                ret.Append("?");
            // type_name is appended only for object columns, which is also the only case where
            // ToColumn fills it.
            if (c.primitive_type == ObjectPrimitiveType)
                ret.Append(" (" + c.type_name + ")");
            return ret.ToString();
        }
    }
}
