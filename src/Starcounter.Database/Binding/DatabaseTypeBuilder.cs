/*
 * Creates abstract CLR types at runtime for database types that have no CLR class. Build makes
 * three passes over a shared name-to-type map. First, DefineType creates every type, base classes
 * first. Next, each new type gets abstract properties typed by GetDataType. Finally, each
 * TypeBuilder is replaced by its created type. The map may already hold existing CLR types, which
 * serve as bases and reference targets but are not rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Starcounter.Metadata.Views;

namespace Starcounter.Database.Binding
{
    //A class that builds a database type
    internal class DatabaseTypeBuilder
    {
        private readonly ModuleBuilder module;
        /// <summary>
        /// Maps each type name to its base type name; a null, empty or System.Object entry means
        /// the type derives directly from object.
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> typeBaseTable;

        private readonly IReadOnlyDictionary<byte, Type> primitiveTypeTable;

        public DatabaseTypeBuilder(ModuleBuilder moduleBuilder, IReadOnlyDictionary<byte, Type> primitiveTypes, IReadOnlyDictionary<string, string> databaseTypeBaseTable)
        {
            module = moduleBuilder ?? throw new ArgumentNullException(nameof(moduleBuilder));
            typeBaseTable = databaseTypeBaseTable ?? throw new ArgumentNullException(nameof(databaseTypeBaseTable));
            primitiveTypeTable = primitiveTypes ?? throw new ArgumentNullException(nameof(primitiveTypes));
        }

        public void Build(Dictionary<string, Type> result, IDictionary<string, IDatabaseTypeView> types)
        {
            foreach (var typeName in types.Keys)
                DefineType(result, typeName);

            var definedTypes = new List<TypeBuilder>();
            // Properties are added only once all types exist, so a reference to any database type
            // resolves through result; result is read here and changed only in the final step.
            foreach (var type in result.Where(p => p.Value is TypeBuilder).Select(p => p.Value as TypeBuilder))
            {
                foreach (var databasePropertyView in types[type.FullName].Properties)
                {
                    DefineProperty(type, databasePropertyView.Name, GetDataType(databasePropertyView, result));
                }
                definedTypes.Add(type);
            }

            definedTypes.ForEach(b => result[b.FullName] = b.CreateTypeInfo().AsType());
        }

        /// <summary>
        /// Example: a nullable column whose primitive code maps to long yields long?. A reference
        /// column yields the type registered under its name, or throws ArgumentOutOfRangeException
        /// if no type is registered.
        /// </summary>
        internal Type GetDataType(IDatabasePropertyView propertyView, Dictionary<string, Type> nameToTypeTable)
        {
            if (propertyView.PrimitiveType != null)
            {
                var type = primitiveTypeTable[propertyView.PrimitiveType.Value];
                if (type.IsValueType && propertyView.IsNullable)
                {
                    type = typeof(Nullable<>).MakeGenericType(type);
                }
                return type;
            }
            var dataType = propertyView.ReferenceTypeName;
            Type referenceType;
            if (!nameToTypeTable.TryGetValue(dataType, out referenceType))
            {
                throw new ArgumentOutOfRangeException("name", $"Data type {dataType} is not recognized.");
            }
            return referenceType;
        }

        //Defines a type and its baseclasses
        public Type DefineType(Dictionary<string, Type> result, string name)
        {
            Type type;
            if (result.TryGetValue(name, out type))
                return type;

            var baseType = typeof(object);

            // Every name being defined needs an entry here, because the indexer throws for a
            // missing key.
            var baseTypeName = typeBaseTable[name];
            if (!string.IsNullOrEmpty(baseTypeName) && !baseTypeName.Equals(typeof(object).FullName))
                if (!result.TryGetValue(baseTypeName, out baseType))
                    baseType = DefineType(result, baseTypeName);
        
            var typeBuilder = module.DefineType(
                name,
                TypeAttributes.Public | TypeAttributes.Abstract,
                baseType);

            result.Add(name, typeBuilder);

            return typeBuilder;
        }

        //Defines one property and associates it with the appropriate accessors
        public void DefineProperty(TypeBuilder type, string propertyName, Type dataType)
        {
            var property = type.DefineProperty(propertyName, PropertyAttributes.HasDefault, dataType, null);

            // The accessors are abstract and virtual with no body, so a concrete subclass must
            // implement them; the get_ and set_ names plus SpecialName make them ordinary property
            // accessors.
            MethodAttributes attributes =
                MethodAttributes.Virtual | MethodAttributes.SpecialName | MethodAttributes.Abstract
                | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Public;

            // Get
            var getter = type.DefineMethod(
                "get_" + propertyName,
                attributes,
                dataType, null);

            // Set
            var setter = type.DefineMethod(
                "set_" + propertyName,
                attributes,
                null, new Type[] { dataType });

            property.SetGetMethod(getter);
            property.SetSetMethod(setter);
        }
    }
}
