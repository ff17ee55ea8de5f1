/*
 * Gives the generated proxy a Context property backed by a private static field of the interface
 * property's type. The getter only reads that field. The field is filled by reflection once the
 * concrete type exists, when ConcreteProxyTypeCreated fires; until then the property reads null.
 * All instances of one generated type therefore share the same context object.
 */
using Starcounter.Database.Abstractions;
using Starcounter.Database.Binding.Abstractions;
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Starcounter.Database.Binding
{
    internal class DatabaseContextAwareEmitter : IIlCodeEmitter
    {
        private const string GlobalContextFieldName = "_<>__global_context";
        private static PropertyInfo contextInterfaceProperty = typeof(IDatabaseContextAware).GetProperty(nameof(IDatabaseContextAware.Context));
        private readonly EmitterConfiguration config;
        private readonly IDatabaseContext dbContext;

        public DatabaseContextAwareEmitter(EmitterConfiguration emitterConfig, IDatabaseContext databaseContext)
        {
            config = emitterConfig ?? throw new ArgumentNullException(nameof(emitterConfig));
            dbContext = databaseContext ?? throw new ArgumentNullException(nameof(databaseContext));
        }

        public void Emit()
        {
            var contextField = config.TypeBuilder.DefineField(GlobalContextFieldName, contextInterfaceProperty.PropertyType, FieldAttributes.Private | FieldAttributes.Static);
            // Public, virtual and final, and named get_ plus the interface property name, so it
            // can stand as the interface getter by name and signature.
            var methodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.Virtual;
            var getContextMethod = config.TypeBuilder.DefineMethod("get_" + contextInterfaceProperty.Name, methodAttributes);
            getContextMethod.SetReturnType(contextInterfaceProperty.PropertyType);
            getContextMethod.SetParameters(Type.EmptyTypes);

            var gen = getContextMethod.GetILGenerator();
            gen.Emit(OpCodes.Ldsfld, contextField);
            gen.Emit(OpCodes.Ret);

            var contextProperty = config.TypeBuilder.DefineProperty(contextInterfaceProperty.Name, PropertyAttributes.None, contextInterfaceProperty.PropertyType, Type.EmptyTypes);

            contextProperty.SetGetMethod(getContextMethod);

            // A static field cannot be set through a TypeBuilder, so the value is assigned on the
            // created type, found again by the same constant name.
            config.ConcreteProxyTypeCreated += (object s, ConcreteProxyTypeCreatedEventArgs e) =>
            {
                var field = e.ConcreteType.GetField(GlobalContextFieldName, BindingFlags.NonPublic | BindingFlags.Static);
                field.SetValue(null, dbContext);
            };
        }
    }
}
