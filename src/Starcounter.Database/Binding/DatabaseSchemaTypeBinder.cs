/*
 * Creates database tables for the configured CLR types, then makes sure an index exists for each
 * property marked with IndexAttribute. Bind defines every table inside one transaction, binding
 * each base class before its subclass through BindToDatabase. It ends that transaction with
 * UpdateReferenceColumnTypes. A shared registered map keeps a type from being bound twice and ends
 * up mapping each type to its database type id. Index checks run afterwards, one transaction per
 * indexed property, and skip metadata types.
 */
using Starcounter.BluestarFFI;
using Starcounter.Database.Binding.Abstractions;
using Starcounter.Database.Data;
using Starcounter.ErrorCodes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;


namespace Starcounter.Database.Binding
{
    internal class DatabaseSchemaTypeBinder : ITypeBinder
    {
        private const uint InvalidDatabaseClassError = 4312;
        private const uint InvalidDatabaseClassDeclarationError = 4313;
        private const uint IndexAlreadyDefinedError = 4187;
        private const byte ObjectPrimitiveType = 8;

        private readonly TypeBindingContext context;
        private readonly IMetadataDdl metaDdl;

        public DatabaseSchemaTypeBinder(TypeBindingContext bindingContext, IMetadataDdl metadataDdl)
        {
            context = bindingContext ?? throw new ArgumentNullException(nameof(TypeBindingContext));
            metaDdl = metadataDdl ?? throw new ArgumentNullException(nameof(metadataDdl));
        }

        /// <summary>
        /// Returns every type reached during binding, including base classes and metadata types,
        /// mapped to its database type id.
        /// </summary>
        public IDictionary<Type, ushort> Bind()
        {
            var types = context.Options.Types;

            const string MethodName = nameof(DatabaseSchemaTypeBinder) + "." + nameof(Bind);
            context.Log.LogInformation($"{MethodName}: binding {types.Count()} given type(s).");

            var registered = new Dictionary<Type, ushort>();

            // The loop and the reference-column update share one transaction, and the update runs
            // only after every configured type and its bases have tables.
            context.Transactor.Transact(_ =>
            {
                foreach (var t in types) {
                    context.Log.LogDebug("Begin binding given type " + t.FullName);
                    BindToDatabase(t, registered);
                    context.Log.LogDebug("Done binding given type " + t.FullName);
                }
                metaDdl.UpdateReferenceColumnTypes();
            });

            context.Log.LogDebug("DatabaseSchemaTypeBinder.Bind: binding types done. Checking indexes.");

            // Metadata types are skipped here; base classes reached only through recursion are
            // still checked because they are keys of registered.
            var list = registered.Keys.Where(t => !metaDdl.IsMetadataType(t));
            foreach (var t in list) {
                context.Log.LogDebug("Begin checking index of given type " + t.FullName);
                CheckIndexes(t);
                context.Log.LogDebug("Done checking index of given type " + t.FullName);
            }

            return registered;
        }

        /// <summary>
        /// For each discovered property, an IndexAttribute leads to EnsureIndex; a property without
        /// one goes to EnsureNoAutoIndex.
        /// </summary>
        public void CheckIndexes(Type type)
        {
            foreach (var prop in context.PropertyDiscovery.GetProperties(type, true))
            {
                var attr = prop.GetCustomAttribute<IndexAttribute>(true);
                if (attr != null)
                    EnsureIndex(prop, attr);
                else
                    EnsureNoAutoIndex(prop);
            }
        }

        /// <summary>
        /// The name uses the declaring type, so an inherited property names its base class: Name
        /// declared on Shop.Person gives "Shop.Person_Name_AUTO" even when it is found on
        /// Shop.Customer.
        /// </summary>
        public static string AutoGenerateIndexName(PropertyInfo prop)
        {
            return prop.DeclaringType.FullName + "_" + prop.Name + "_AUTO";
        }

        public static void EnsureNoAutoIndex(PropertyInfo prop)
        {
        }

        /// <summary>
        /// The index goes on the declaring type's table, matching the generated name. An index that
        /// already exists only turns the log message into a debug line, so repeated binds leave it
        /// alone; any other DatabaseException propagates.
        /// </summary>
        public void EnsureIndex(PropertyInfo prop, IndexAttribute attr)
        {
            var indexName = AutoGenerateIndexName(prop);

            var qualifiedPropertyName = prop.DeclaringType.FullName + "." + prop.Name;

            context.Log.LogDebug($"{qualifiedPropertyName} is marked with IndexAttribute; creating index {indexName}.");

            context.Transactor.Transact(_ =>
            {
                // A single column, ascending unless Descending is true; the list ends with an
                // entry whose column name is null, in the same way BindOne ends its column list.
                var indexes = new[]
                {
                    new StarIndexedColumn(){column_name = prop.Name, ascending = attr.Descending != true},
                    new StarIndexedColumn(){column_name = null}
                };
                bool needToLogMessage = true;
                try {
                    metaDdl.CreateIndex(indexName, prop.DeclaringType.FullName, indexes, attr.Unique);
                }
                catch (DatabaseException ex) when (ex.Code == IndexAlreadyDefinedError)
                {
                    needToLogMessage = false;
                    context.Log.LogDebug($"{qualifiedPropertyName} already define index {indexName}");
                }
                if (needToLogMessage)
                {
                    context.Log.LogInformation($"Created index {indexName} for property {qualifiedPropertyName}");
                }
            });
        }
        
        /// <summary>
        /// Reference types are always nullable, while value types are nullable only when wrapped in
        /// Nullable&lt;T&gt;. For example, a property of type MyEnum? becomes nullable, loses the
        /// Nullable wrapper, and is then unwrapped by DbType.UnwrapEnum before its primitive type
        /// is mapped.
        /// </summary>
        public static StarColumnDefinitionNames ToColumn(PropertyInfo prop)
        {
            if (prop == null)
                throw new ArgumentNullException(nameof(prop));
            var column = new StarColumnDefinitionNames();
            column.name = prop.Name;
            var type = prop.PropertyType;
            var isNullable = false;
            var isValueType = type.GetTypeInfo().IsValueType;
            if (!isValueType)
            {
                isNullable = true;
            }
            else
            {
                var nullableType = Nullable.GetUnderlyingType(type);
                if (nullableType != null)
                {
                    isNullable = true;
                    type = nullableType;
                }
                type = DbType.UnwrapEnum(type);
            }
            column.is_nullable = isNullable;
            column.primitive_type = DbType.MapTypeToStarcounterType(type);
            // For object columns, type_name records the CLR full name, which ToInfo later shows in
            // the log.
            if (column.primitive_type == ObjectPrimitiveType)
            {
                column.type_name = type.FullName;
            }
            return column;
        }
        
        /// <summary>
        /// Throws for null, for a type that is neither public nor nested public, and for a generic
        /// type; the last two are raised through CreateInvalidDatabaseClassException.
        /// </summary>
        public static void ValidateType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            ValidateAccessModifiers(type);
            ValidateDeclaration(type);
        }

        private static void ValidateAccessModifiers(Type type)
        {
            if (!type.IsPublic && !type.IsNestedPublic)
            {
                throw CreateInvalidDatabaseClassException(InvalidDatabaseClassError, $"Type {type.FullName} is not public.");
            }
        }

        private static void ValidateDeclaration(Type type)
        {
            if (type.IsGenericType)
            {
                throw CreateInvalidDatabaseClassException(InvalidDatabaseClassError, $"Generic types are not supported. Type {type.FullName} is generic.");
            }
        }

        /// <summary>
        /// The base class is bound before the type's own table is created, so CreateTable can name
        /// the base. Example with Customer : Person and types [Customer, Person]: Customer is
        /// registered with 0, Person is bound and gets its id, then Customer's table is created.
        /// The later Person entry returns at the first check.
        /// </summary>
        private void BindToDatabase(Type type, Dictionary<Type, ushort> registered)
        {
            if (registered.ContainsKey(type))
                return;

            // Metadata types are recorded with their existing id and get neither validation nor a
            // table.
            if (metaDdl.IsMetadataType(type))
            {
                context.Log.LogDebug(type.FullName + " is a metadata type. Already bound.");
                registered.Add(type, metaDdl.GetTypeId(type));
                return;
            }

            context.Log.LogDebug("Attempting bind of " + type.FullName + ": it's not bound before");
            ValidateType(type);

            // We mark as registered before we recurse and bind the parent type.
            // The fact that it's recorded here as a value of 0 shouldn't be important.
            registered.Add(type, 0);

            // A base of object is treated like no base: recursion stops, and the table is created
            // with no base name.
            var parentType = type.GetTypeInfo().BaseType;
            if (parentType == typeof(Object))
            {
                parentType = null;
            }

            if (parentType != null)
            {
                context.Log.LogDebug("Attempting bind of " + parentType.FullName + ": it's the base type of " + type.FullName);
            }

            if (parentType != null)
                BindToDatabase(parentType, registered);

            IEnumerable<MemberInfo> illegalMembers;

            // Every illegal member is logged before a single exception is thrown, so one run
            // reports all offending members.
            var properties = context.PropertyDiscovery.GetProperties(type, out illegalMembers, false);
            if (illegalMembers.Any())
            {
                foreach (var illegalMember in illegalMembers)
                {
                    var message = ErrorCode.ToMessage(InvalidDatabaseClassDeclarationError,
                                                   "Type " + type.FullName + " defines unsupported property or field " + illegalMember.Name + ".");
                    context.Log.LogError(message);
                }
                throw CreateInvalidDatabaseClassException(InvalidDatabaseClassDeclarationError,
                    "Type " + type.FullName + " contains at least one property or field that is not supported. ");
            }

            BindOne(type, parentType, properties);
            var id = metaDdl.GetTypeId(type);
            context.Log.LogDebug($"Bound type {type.FullName} - type ID {id}");

            registered[type] = id;
        }

        /// <summary>
        /// Columns are logged before the null-named entry is appended, so the log lists only real
        /// columns; CreateTable receives that entry last.
        /// </summary>
        private void BindOne(Type type, Type baseType, IEnumerable<PropertyInfo> properties)
        {
            context.Log.LogInformation($"Binding type: {type} : {baseType ?? (object)"Object"}");

            var columnDefinitions = properties.Select(p => ToColumn(p)).ToList();
            columnDefinitions.ForEach(c => context.Log.LogInformation("Binding column: " + c.ToInfo()));

            columnDefinitions.Add(new StarColumnDefinitionNames() { name = null });
            metaDdl.CreateTable(type.FullName, baseType?.FullName, columnDefinitions);
        }

        /// <summary>
        /// Appends a hint that names this namespace as the logging category, which is where
        /// BindToDatabase writes the per-member errors.
        /// </summary>
        private static Exception CreateInvalidDatabaseClassException(uint errorCode, string message)
        {
            message += $" Enable logging category {typeof(DatabaseSchemaTypeBinder).Namespace} to see more information.";
            return ErrorCode.ToException(errorCode,
                message,
                (em, inner) => new InvalidDatabaseClassDeclarationException(errorCode, em, inner));
        }
    }
}
