using System;
using System.Collections.Generic;
using System.Linq;
using Starcounter;
using Starcounter.Database;
using Starcounter.Metadata;
using Starcounter.Internal.Metadata;
using Starcounter.ErrorCodes;

namespace Starcounter.Metadata.Views {
    internal static class DatabaseContextSponsor {

        /// <summary>
        /// Maps 16-bit type ids to table full names; entries with no type are skipped. ToDictionary
        /// throws on a duplicate, so two ids sharing the same low 16 bits would fail.
        /// </summary>
        public static IDictionary<UInt16, String> GetTypesByTypeId(this IDatabaseContext db) {
            return db.Sql<TypeIdsMeta>("SELECT t FROM " + typeof(TypeIdsMeta).FullName + " t").Where(
                (meta) => (meta.TypeIdsMeta_Type != null)
            ).ToDictionary(
                (meta) => (UInt16)(meta.TypeIdsMeta_Id & UInt16.MaxValue),
                (meta) => meta.TypeIdsMeta_Type.FullName
            );
        }

        public static IEnumerable<IDatabaseTypeView> GetTypeViews(this IDatabaseContext db, Boolean withSystemTraits = false) {
            // Runs lazily; each raw view gets its columns query when the result is enumerated.
            return from rw in db.Sql<RawView>("SELECT rw FROM " + typeof(RawView).FullName + " rw") select GetTypeView(db, rw, withSystemTraits);

        }

        public static IDatabaseTypeView GetTypeView(this IDatabaseContext db, String typeName, Boolean withSystemTraits = false) {
            // Throws the not-found error from GetRawView if no table has this full name.
            return GetTypeView(db, GetRawView(db, typeName), withSystemTraits);
        }

        public static IDatabaseTypeView GetTypeView(this IDatabaseContext db, RawView type, Boolean withSystemTraits = false) {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            // Filters on the view itself, so inherited members appear as rows flagged Inherited.
            var columns = db.Sql<Column>("SELECT c FROM " + typeof(Column).FullName + " c WHERE c.Table = ?", type);
            return new DatabaseTypeViewOverRawView(type, columns, withSystemTraits);
        }

        /// <summary>
        /// Returns a read-only view of all the current indexes in the database.
        /// </summary>
        /// <param name="db">Current database context.</param>
        /// <returns>An enumerable of all index views currently available in the database.</returns>
        public static IEnumerable<IDatabaseIndexView> GetIndexViews(this IDatabaseContext db) {
            // Escaped because the index class name could otherwise clash with SQL keywords.
            return from idx in db.Sql<Index>("SELECT idx FROM " + EscapeIdentifier(typeof(Index).FullName) + " idx") select GetIndexView(db, idx);
        }

        /// <summary>
        /// Returns a read-only view of all the current indexes in the database, matching with the specified type name.
        /// </summary>
        /// <param name="db">Current database context.</param>
        /// <param name="tableName">Table name.</param>
        /// <param name="includeInherited">If true, all indexes of an type will also include indexes of all its base types.</param>
        /// <returns>An enumerable of all index views currently available in the database, matching with the specified type name.</returns>
        public static IEnumerable<IDatabaseIndexView> GetIndexViewsByTable(this IDatabaseContext db, String tableName, Boolean includeInherited = true) {
            // An empty name gets the same exception as null.
            if (String.IsNullOrEmpty(tableName))
                throw new ArgumentNullException(nameof(tableName));
            // Without inheritance only the named table is used; otherwise the table and every
            // raw-view ancestor, starting with the most derived.
            IEnumerable<RawView> tables;
            if (!includeInherited)
                tables = new[] { db.GetRawView(tableName) };
            else
                tables = GetInheritedTables(db, tableName);
            var query = "SELECT idx FROM " + EscapeIdentifier(typeof(Index).FullName) + " idx WHERE idx.Table = ?";
            // Lazy: the tables and indexes are queried only when the result is enumerated.
            return from index in tables.SelectMany((table) => db.Sql<Index>(query, table)) select GetIndexView(db, index);
        }

        /// <summary>
        /// Returns a read-only view of an index in the database.
        /// </summary>
        /// <param name="db">Current database context.</param>
        /// <param name="indexName">Index view name.</param>
        /// <returns>A read-only index view of the corresponding index, if one is found.</returns>
        public static IDatabaseIndexView GetIndexView(this IDatabaseContext db, String indexName) {
            if (String.IsNullOrEmpty(indexName))
                throw new ArgumentNullException(nameof(indexName));
            // Takes the first match if several indexes share a name.
            var index = db.Sql<Index>("SELECT idx FROM " + EscapeIdentifier(typeof(Index).FullName) + " idx WHERE idx.Name = ?", indexName).FirstOrDefault();
            if (index == null) {
                // Error code for a missing index; the custom factory passes on the name and code
                // in a NamedObjectNotFoundException.
                var error = 4229u;
                throw ErrorCode.ToException(error, "Index \"" + indexName + "\" not found", (msg, e) => { return new Database.NamedObjectNotFoundException(indexName, error, msg); });
            }
            return GetIndexView(db, index);
        }

        /// <summary>
        /// Gets a read-only view of an index.
        /// </summary>
        /// <param name="db">Current database context.</param>
        /// <param name="index">Database index.</param>
        /// <returns>A read-only view of the index and its index columns.</returns>
        public static IDatabaseIndexView GetIndexView(this IDatabaseContext db, Index index) {
            if (index == null)
                throw new ArgumentNullException(nameof(index));
            // The column path is escaped because "Index" names a metadata class.
            var columns = db.Sql<IndexedColumn>("SELECT c FROM " + typeof(IndexedColumn).FullName + " c WHERE " + EscapeIdentifier("c.Index") + " = ?", index);
            return new DatabaseIndexViewOverMetadataIndex(index, columns);
        }

        static RawView GetRawView(this IDatabaseContext db, String typeName) {
            if (String.IsNullOrEmpty(typeName))
                throw new ArgumentNullException(nameof(typeName));
            // Matches the full name, such as "MyObjectNoAssembly2.Person", not the short Name.
            var type = db.Sql<RawView>("SELECT rw FROM " + typeof(RawView).FullName + " rw WHERE rw.FullName = ?", typeName).FirstOrDefault();
            if (type == null) {
                // Error code for a missing type, raised in the same way as a missing index.
                var error = 15003u;
                throw ErrorCode.ToException(error, "Type \"" + typeName + "\" not found", (msg, e) => { return new Database.NamedObjectNotFoundException(typeName, error, msg); });
            }
            return type;
        }

        static String EscapeIdentifier(String value) {
            // Quotes each dot-separated part, so "A.B" becomes "\"A\".\"B\"".
            return "\"" + value.Replace(".", "\".\"") + '"';
        }

        /// <summary>
        /// Lazy iterator: the first table is resolved only on the first MoveNext, so the not-found
        /// error is raised then, not at the call.
        /// </summary>
        internal static IEnumerable<RawView> GetInheritedTables(IDatabaseContext db, String tableName) {
            var current = db.GetRawView(tableName);
            while (current != null) {
                yield return current;
                // The walk stops at a null base or one that is not a RawView.
                current = current.Inherits as RawView;
            }
        }
    }
}
