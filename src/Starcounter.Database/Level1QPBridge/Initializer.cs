/*
 * Wires the level-1 query processor into the current process and turns registered database types
 * into the type, table and column definitions it needs. InitializeCurrentProcess installs the
 * static scheduler factory, dependencies and binding builder, loads the setspec index handle,
 * starts the query module and registers a native index-updated callback, then hands back a
 * registration object. Calling RegisterTypeDefs on that object runs one reflection pass per type
 * inside a single TransactIgnoreHooks call. Each pass builds column and property definitions, maps
 * every column to a type code and copies the live table's layout data. When the native layer
 * reports an index update, the callback invalidates the global and current-context query caches
 * with the reported generation.
 */
using Starcounter.Binding;
using Starcounter.BluestarFFI.ScCore;
using Starcounter.Database.Data;
using Starcounter.Database.Logging;
using Starcounter.ErrorCodes;
using Starcounter.Query;
using Starcounter.QueryProcessor;
using Starcounter.QueryProcessor.Interfaces;
using Starcounter.SqlProcessor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Starcounter.Database.Level1QPBridge
{
    static class Initializer
    {
        /// <summary>
        /// Forwards to the private static RegisterTypeDefs; the only instance created is the one
        /// InitializeCurrentProcess returns after its static setup has run.
        /// </summary>
        private class TypeRegistration : IL1QPBridgeTypeRegistration
        {
            public void RegisterTypeDefs(Func<IEnumerable<KeyValuePair<Type, DbProxyFactory>>> typeAndFactoryProvider) => Initializer.RegisterTypeDefs(typeAndFactoryProvider);
        }

        /// <summary>
        /// The statics set first are read later by the index callback (scheduler factory) and by
        /// type registration and table lookup (dependencies), so they are in place before the
        /// callback is registered in the last step.
        /// </summary>
        public static IL1QPBridgeTypeRegistration InitializeCurrentProcess(IDatabaseContext databaseContext)
        {
            StaticSqlEnumeratorSchedulerFactory.Current = new SqlEnumeratorSchedulerFactory();
            StaticDependencies.Current = new Dependencies(databaseContext, NopLogger.Instance);
            StaticBindingBuilder.Current = new BindingBuilder();
            SqlProcessor.SqlProcessor.LoadGlobalSetspecIndexHandle();
            QueryModule.Initiate(0, Path.GetTempPath());
            ConfigureIndexUpdateCallbacks();
            return new TypeRegistration();
        }

        /// <summary>
        /// Kept in a static field so the delegate stays reachable for as long as native code may
        /// call it through its function pointer; a delegate held only by a local could be collected
        /// while the pointer is still registered. The first callback argument is ignored and only
        /// the generation is used.
        /// </summary>
        private static readonly ScCoreDb.ON_INDEX_UPDATED _onIndexUpdated = (_, generation) =>
        {
            InvalidateCache(generation);
        };

        /// <summary>
        /// Starts from a default StarSystemCallbacks, so every callback other than on_index_updated
        /// is left at its zero value; the native return code is passed to Error.Check.
        /// </summary>
        public static void ConfigureIndexUpdateCallbacks()
        {
            var callbacks = default(StarSystemCallbacks);
            callbacks.on_index_updated = Marshal.GetFunctionPointerForDelegate(_onIndexUpdated);

            Error.Check(ScCoreDb.star_set_system_callbacks(ref callbacks));
        }

        /// <summary>
        ///    Maps the property definitions to the column definitions and returns the type code
        ///    to use for each column.
        /// </summary>
        public static DbTypeCode[] MapPropertyDefsToColumnDefs(ColumnDef[] columnDefs, PropertyDef[] propertyDefs)
        {
            // Nullable so that a column no property matched can be told apart from one mapped to a
            // real type code.
            DbTypeCode?[] mappings = new DbTypeCode?[columnDefs.Length];

            // Matching is by name, ignoring case, and each property stops at its first matching
            // column; properties with a null ColumnName are skipped and keep their ColumnIndex.
            // Example: with columns __id, __setspecifier, __type_id, Name, a property with
            // ColumnName "name" gets ColumnIndex 3.
            for (int i = 0; i < propertyDefs.Length; i++)
            {
                var propertyDef = propertyDefs[i];
                var propertyName = propertyDef.ColumnName;
                if (propertyName != null)
                {
                    for (int columnIndex = 0; columnIndex < columnDefs.Length; columnIndex++)
                    {
                        if (propertyName.Equals(columnDefs[columnIndex].Name, StringComparison.OrdinalIgnoreCase))
                        {
                            // ColumnIndex is set even when the column is already claimed, so a
                            // hiding property and the property it hides both point at the same
                            // column.
                            propertyDef.ColumnIndex = columnIndex;
                            if (mappings[columnIndex] != null)
                            {
                                // Column already mapped, multiple property refer it because of inheritance:
                                // class Father { public string Surname { get; set; };
                                // class Son : Father { public new string Surname { get; set; };
                                // the respective table column Surname can be mapped either to Father.Surname or Son.Surname.
                                break;
                            }

                            // The first property in the array to claim a column decides its type
                            // code; GatherColumnAndPropertyDefs adds base-type properties before
                            // the type's own.
                            mappings[columnIndex] = propertyDef.Type;
                            break;
                        }
                    }
                }
            }

            DbTypeCode[] rowTypeBindingMappings = new DbTypeCode[columnDefs.Length];

            // Columns no property claimed, such as the three system columns TypeDefFromType adds,
            // fall back to the column's own sc type code converted back to a DbTypeCode.
            for (int i = 0; i < mappings.Length; i++)
            {
                if (mappings[i] != null)
                {
                    rowTypeBindingMappings[i] = mappings[i].Value;
                }
                else
                {
                    rowTypeBindingMappings[i] = BindingHelper.ConvertScTypeCodeToDbTypeCode(columnDefs[i].Type);
                }
            }

            return rowTypeBindingMappings;
        }

        /// <summary>
        /// CLR types that can be stored directly; char shares UInt16 with ushort. A type missing
        /// here that ProxyMap also lacks makes ConvertPropertyTypeToDatabaseAttributes return a
        /// null type code.
        /// </summary>
        private static readonly Dictionary<Type, DbTypeCode> _primitiveTypeCodes = new()
        {
            { typeof(bool), DbTypeCode.Boolean },
            { typeof(byte), DbTypeCode.Byte },
            { typeof(DateTime), DbTypeCode.DateTime },
            { typeof(decimal), DbTypeCode.Decimal },
            { typeof(float), DbTypeCode.Single },
            { typeof(double), DbTypeCode.Double },
            { typeof(long), DbTypeCode.Int64 },
            { typeof(int), DbTypeCode.Int32 },
            { typeof(short), DbTypeCode.Int16 },
            { typeof(sbyte), DbTypeCode.SByte },
            { typeof(string), DbTypeCode.String },
            { typeof(ulong), DbTypeCode.UInt64 },
            { typeof(uint), DbTypeCode.UInt32 },
            { typeof(ushort), DbTypeCode.UInt16 },
            { typeof(Binary), DbTypeCode.Binary },
            { typeof(char), DbTypeCode.UInt16 }
        };

        /// <returns>
        ///   <para><see langword="null"/> when the property type is not specified in Starcounter - in other words
        ///   it's not persistable in Starcounter.</para>
        /// </returns>
        private static (DbTypeCode?, string, bool) ConvertPropertyTypeToDatabaseAttributes(Type propType)
        {
            DbTypeCode propDbType;
            string propSpecification;
            bool propNullable;

            // Proxied database types become Object columns that are always nullable, with the
            // type's full name as the specification.
            if (ProxyMap.Instance.ContainsType(propType))
            {
                propDbType = DbTypeCode.Object;
                propNullable = true;
                propSpecification = propType.FullName;
            }
            else
            {
                propSpecification = null;

                // Nullable<T> is unwrapped to T and marked nullable; other value types are not
                // nullable and reference types are. Example: int? gives Int32 with nullable true,
                // int gives Int32 with nullable false.
                if (propType.GetTypeInfo().IsGenericType && (propType.GetTypeInfo().GetGenericTypeDefinition() == typeof(Nullable<>)))
                {
                    propNullable = true;
                    propType = propType.GetTypeInfo().GetGenericArguments().First();
                }
                else
                {
                    propNullable = !propType.GetTypeInfo().IsValueType;
                }

                // Runs after the Nullable step, so it sees the inner type of a nullable property.
                propType = propType.UnwrapEnum();

                if (!_primitiveTypeCodes.TryGetValue(propType, out propDbType))
                {
                    return (null, null, false);
                }
            }

            return (propDbType, propSpecification, propNullable);
        }

        /// <summary>
        /// Gather all property definitions of all types from all ProxyFactory objects that act on types in the type chains.
        /// Property names are mapped to table columns.
        /// </summary>
        static void GatherColumnAndPropertyDefs(Type dbType, Type proxyType, List<ColumnDef> columnDefs, List<PropertyDef> propertyDefs, bool inherited = false)
        {
            // Recursing into the base first puts base-type columns and properties ahead of the
            // type's own ones, with inherited set to true; the recursion stops at the first base
            // type ProxyMap does not contain.
            Type baseType = dbType.GetTypeInfo().BaseType;
            if (ProxyMap.Instance.ContainsType(baseType)) 
            {
                GatherColumnAndPropertyDefs(baseType, proxyType, columnDefs, propertyDefs, true);
            }

            // First pass: properties declared on the proxy type itself that the current database
            // type has and its base type lacks. Each yields a column and a property definition
            // linked by ColumnName for MapPropertyDefsToColumnDefs.
            foreach (PropertyInfo p in proxyType.GetProperties().Where(p => p.DeclaringType == proxyType && dbType.GetProperty(p.Name)!=null && baseType.GetProperty(p.Name)==null)) 
            {
                
                (DbTypeCode? propDbType, string propSpecification, bool propNullable) = ConvertPropertyTypeToDatabaseAttributes(p.PropertyType);

                ColumnDef columnDef = new ColumnDef(p.Name, BindingHelper.ConvertDbTypeCodeToScTypeCode(propDbType.Value), propNullable, inherited);
                columnDefs.Add(columnDef);

                PropertyDef propertyDef = new PropertyDef(p.Name, propDbType.Value, propNullable, propSpecification);
                propertyDef.ColumnName = p.Name;
                propertyDefs.Add(propertyDef);
            }
            // Second pass: public instance properties the proxy does not declare itself, under the
            // same database-type filter. These add property definitions only, with no column and
            // no ColumnName, so MapPropertyDefsToColumnDefs skips them; types with no database
            // type code are dropped.
            foreach (PropertyInfo p in proxyType.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.DeclaringType != proxyType && dbType.GetProperty(p.Name) != null && baseType.GetProperty(p.Name) == null))
            {

                (DbTypeCode? propDbType, string propSpecification, bool propNullable) = ConvertPropertyTypeToDatabaseAttributes(p.PropertyType);
                if (propDbType != null)
                {
                    PropertyDef propertyDef = new PropertyDef(p.Name, propDbType.Value, propNullable, propSpecification);
                    propertyDefs.Add(propertyDef);
                }
            }

        }

        /// <summary>
        /// Used when the name token resolves to several layouts; the metadata view is queried by
        /// exact full name, First() takes one LayoutHandle, and a nonzero error from the native
        /// layout call is thrown as an exception.
        /// </summary>
        private static StarLayoutInfo QueryMetadataForLayoutInfo(string name)
        {
            ushort handle = Db.Sql<ushort>("SELECT LayoutHandle FROM Starcounter.Metadata.RawView r WHERE r.FullName = ?", name).First();

            var error = ScCoreDb.stari_context_get_layout_info(
                StaticDependencies.Current.ThreadData.ContextHandle,
                handle,
                out var layout_info
            );

            if (error != 0)
            {
                throw ErrorCode.ToException(error);
            }

            return layout_info;
        }

        /// <summary>
        /// Returns null when the name has no token or no layout is found. count is passed in as 1
        /// and read back after the call: 0 means nothing was found and more than 1 means several
        /// layouts exist, in which case the metadata query picks one.
        /// </summary>
        public static TableDef LookupTable(string name)
        {
            var token = SqlProcessor.SqlProcessor.GetTokenFromName(name);
            if (token == 0)
            {
                return null;
            }

            uint count = 1;
            var error = ScCoreDb.stari_context_get_layout_infos_by_token(
                StaticDependencies.Current.ThreadData.ContextHandle,
                token,
                ref count,
                out var layout_info);

            if (error != 0)
            {
                throw ErrorCode.ToException(error);
            }

            if (count == 0)
            {
                return null; // Nothing found
            }

            if (count > 1)
            {
                // There are more than 1 versions of this table, (multiple copies in memory). 
                layout_info = QueryMetadataForLayoutInfo(name);
            }

            return TableDef.ConstructTableDef(layout_info, false);
        }

        private static void InvalidateCache(ulong generation)
        {
            StaticSqlEnumeratorSchedulerFactory.Current.InvalidateGlobalAndCurrentContextCache(generation);
        }

        /// <summary>
        /// Builds the type definition for one database type. The three system columns come first,
        /// so reflected property columns start at index 3.
        /// </summary>
        private static TypeDef TypeDefFromType(Type dbType, Type proxyType)
        {
            Type baseType = dbType.GetTypeInfo().BaseType;
            // The base specification is set only when the base type is itself proxied; it also
            // decides the inherited flag of the three system columns.
            string baseSpecification = ProxyMap.Instance.ContainsType(baseType) ? baseType.FullName : null;

            List<ColumnDef> columnDefs = new List<ColumnDef>();
            List<PropertyDef> propertyDefs = new List<PropertyDef>();


            
            columnDefs.Add(new ColumnDef("__id", (byte)DbTypeCode.Object, false, baseSpecification != null));
            columnDefs.Add(new ColumnDef("__setspecifier", (byte)1, true, baseSpecification != null));
            columnDefs.Add(new ColumnDef("__type_id", (byte)4, false, baseSpecification != null));
            GatherColumnAndPropertyDefs(dbType, proxyType, columnDefs, propertyDefs, false);

            var columnDefArr = columnDefs.ToArray();
            var propertyDefArr = propertyDefs.ToArray();
            var columnTypes = MapPropertyDefsToColumnDefs(columnDefArr, propertyDefArr);

            // The table for dbType.FullName has to exist already: its name, base name and layout
            // ids are copied onto a new table def that carries the reflected columns instead of
            // the stored ones.
            var defTable = LookupTable(dbType.FullName);
            var tableDef = new TableDef(defTable.Name, defTable.BaseName, columnDefArr, defTable.LayoutId);
            tableDef.allLayoutIds = defTable.allLayoutIds;

            var typeLoader = new TypeLoader(dbType);
            var typeDef = new TypeDef(dbType.FullName, baseSpecification, propertyDefArr, typeLoader, tableDef, columnTypes);
            // Only types from the Starcounter.Database.Metadata assembly use only their full name.
            typeDef.UseOnlyFullNamespaceSqlName = dbType.GetTypeInfo().Assembly.GetName().Name == "Starcounter.Database.Metadata";
            return typeDef;
        }

        /// <summary>
        /// The proxy type is the declared return type of the factory delegate's method; a null
        /// factory gives null.
        /// </summary>
        private static Type ProxyTypeFromFactory(DbProxyFactory f)
        {
            return f?.GetMethodInfo().ReturnType;
        }

        /// <summary>
        /// The provider is invoked once, every type def is built before anything is registered, and
        /// the whole array then goes to the query module's schema info and to Bindings, all within
        /// one TransactIgnoreHooks call.
        /// </summary>
        private static void RegisterTypeDefs(Func<IEnumerable<KeyValuePair<Type, DbProxyFactory>>> typeAndFactoryProvider)
        {
            StaticDependencies.Current.TransactIgnoreHooks(() =>
            {
                var typeDefs = typeAndFactoryProvider.Invoke().Select((tf) => (type: tf.Key, proxy: ProxyTypeFromFactory(tf.Value))).Select((tp) => TypeDefFromType(tp.type, tp.proxy)).ToArray();

                QueryModule.UpdateSchemaInfo(StaticDependencies.Current.DatabaseNameLower, typeDefs, false);
                Bindings.RegisterTypeDefs(typeDefs);
            });
        }
    }
}
