using System;

namespace Starcounter.Tooling {
    public static class ExtensionMethods {
        /// <summary>
        /// Returns the escaped reference to the table in the corresponding
        /// .NET type.
        /// </summary>
        /// <param name="type">Type of table.</param>
        /// <returns>Table reference string in quotes.</returns>
        public static string GetEscapedTableIdentifier(this Type type) {
            if (type == null) {
                throw new ArgumentNullException(nameof(type));
            }

            // FullName is null for generic parameters and some open generic types, which cannot
            // name a table.
            var fullName = type.FullName;

            if (fullName == null) {
                throw new ArgumentNullException(nameof(type));
            }

            // Each dot-separated part is quoted on its own, so "A.B.C" becomes "A"."B"."C".
            return '\"' + fullName.Replace(".", "\".\"") + '\"';
        }

        /// <summary>
        /// Gets the ID for this object.
        /// </summary>
        /// <param name="obj">The object for which the ID is wanted.</param>
        /// <returns>The ID for a given object.</returns>
        public static ulong GetOid(this object obj) {
            // The object's own database context supplies the id, so the object must be one that
            // context tracks.
            return Database.DbProxy.GetContext(obj).GetOid(obj);
        }
    }
}
