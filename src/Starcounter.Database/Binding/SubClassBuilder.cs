/*
 * Builds the runtime proxy type for one generatable class: a public sealed subclass of its parent
 * that declares IDbProxy and IDatabaseContextAware, with two private ulong fields for the oid and
 * the reference. Build defines the type, then runs a fixed list of emitters over one shared
 * EmitterConfiguration. These add the constructor, hashing, equality, metadata, delete, context
 * and property members. The returned BuiltClass defers creation: its final-type delegate creates
 * the type, then raises ConcreteProxyTypeCreated so emitters can finish configuring it.
 */
using Starcounter.Database.Abstractions;
using Starcounter.Database.Binding.Abstractions;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Starcounter.Database.Binding
{
    internal class SubClassBuilder : IClassBuilder
    {
        private FieldInfo _oidField;
        private FieldInfo _dbRefField;
        /// <summary>
        /// Example: class Shop.Item with a handler of type DbCrudPropertyHandler gives
        /// Shop.Item_DbCrudPropertyHandler.
        /// </summary>
        private string ImplName => _generatable.FullName + "_" + _propertyHandler.GetType().Name;

        private TypeBuilder _typeBuilder;
        private readonly ModuleBuilder _moduleBuilder;
        private readonly IGeneratableClass _generatable;
        private readonly IHandleRetriever _handleRetriever;
        private readonly IPropertyHandler _propertyHandler;
        private readonly TypeBindingContext _context;
        private EmitterConfiguration _emitterConfiguration;

        public SubClassBuilder(TypeBindingContext bindingContext, ModuleBuilder moduleBuilder, IGeneratableClass generatableClass, IEnumerable<Type> typeRepository, IHandleRetriever handleRetriever = null, IPropertyHandler propHandler = null)
        {
            // Assigned with its null check before the default handle retriever below reads
            // bindingContext.Transactor.
            _context = bindingContext ?? throw new ArgumentNullException(nameof(bindingContext));
            _moduleBuilder = moduleBuilder ?? throw new ArgumentNullException(nameof(moduleBuilder));
            // When no handler or retriever is given, defaults are built from the type repository,
            // and from the binding context's transactor with the class's full name.
            _propertyHandler = propHandler ?? new DbCrudPropertyHandler(typeRepository);

            _generatable = generatableClass ?? throw new ArgumentNullException(nameof(generatableClass));
            _handleRetriever = handleRetriever ?? new MetalayerHandleRetriever(bindingContext.Transactor, _generatable.FullName);
        }

        public IBuiltClass Build()
        {
            GenerateImplementation();


            return new BuiltClass(
                () =>
                {
                    // The event is raised only after creation, because reflection can set static
                    // fields on the created type but not on the TypeBuilder.
                    var type = _typeBuilder.CreateTypeInfo().AsType();
                    _emitterConfiguration.RaiseConcreteTypeCreated(type);

                    return type;
                }, _typeBuilder);
        }

        private void GenerateImplementation()
        {
            // The type name is the assembly name, a dot, ImplName and _Impl; a null assembly name
            // leaves the name starting with the dot.
            _typeBuilder = _moduleBuilder.DefineType(_moduleBuilder.Assembly.GetName()?.Name + "." + ImplName + "_Impl",
                                                    TypeAttributes.Public | TypeAttributes.Sealed,
                                                    _generatable.Parent,
                                                    new Type[] { typeof(IDbProxy), typeof(IDatabaseContextAware) });
            _oidField = _typeBuilder.DefineField("__oid", typeof(ulong), FieldAttributes.Private);
            _dbRefField = _typeBuilder.DefineField("__dbRef", typeof(ulong), FieldAttributes.Private);
            // The configuration must exist before GetEmitters runs, because every emitter takes it
            // at construction.
            _emitterConfiguration = new EmitterConfiguration(_typeBuilder, _handleRetriever, _oidField, _dbRefField);
            foreach (var emitter in GetEmitters())
                emitter.Emit();
        }

        private IEnumerable<IIlCodeEmitter> GetEmitters()
        {
            var emitters = new List<IIlCodeEmitter>();

            var constructor = new ConstructorEmitter(_emitterConfiguration);
            // The base constructor call is spliced into the constructor's create path, inside the
            // try block that deletes the new record on failure.
            constructor.BeforeReturn = EmitConstructorCalls;
            emitters.Add(constructor);
            emitters.Add(new GetHashCodeEmitter(_emitterConfiguration, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.Virtual));
            emitters.Add(new EqualsEmitter(_emitterConfiguration, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.Virtual));
            emitters.Add(new GetClassMetadataEmitter(_emitterConfiguration));
            emitters.Add(new DeleteEmitter(_emitterConfiguration));
            emitters.Add(new DatabaseContextAwareEmitter(_emitterConfiguration, _context.DatabaseContext));
            emitters.Add(new PropertyEmitter(_emitterConfiguration, _generatable, _propertyHandler));

            return emitters;
        }

        /// <summary>
        /// Calls the first parameterless constructor of the generatable class on this instance. If
        /// that constructor is private, or none exists, no call is emitted; the loop returns at the
        /// first parameterless one either way.
        /// </summary>
        private void EmitConstructorCalls(ILGenerator generator)
        {
            foreach (var c in _generatable.Constructors)
            {
                if (c.GetParameters().Length == 0)
                {
                    if (c.IsPrivate)
                        return;

                    generator.Emit(OpCodes.Ldarg_0);
                    generator.Emit(OpCodes.Call, c);
                    return;
                }
            }
        }
    }
}
