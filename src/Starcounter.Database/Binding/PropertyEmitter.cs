/*
 * Implements each property the generatable class lists, with accessors that read and write the
 * database directly. Both accessors push the proxy's oid and reference fields and a per-property
 * handle fetched once by name; the setter also pushes its value. They then call the static get or
 * set method the property handler picks for the property's type. Accessor names and attributes are
 * copied from the declared accessors and adjusted so the new accessors override them.
 */
using Starcounter.Database.Binding.Abstractions;
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Starcounter.Database.Binding
{
    internal class PropertyEmitter : IIlCodeEmitter
    {
        private readonly IPropertyHandler _propertyHandler;
        private readonly IGeneratableClass _generatable;
        private readonly EmitterConfiguration _config;

        public PropertyEmitter(EmitterConfiguration config, IGeneratableClass generatable, IPropertyHandler propertyHandler)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _generatable = generatable ?? throw new ArgumentNullException(nameof(generatable));
            _propertyHandler = propertyHandler ?? throw new ArgumentNullException(nameof(propertyHandler));
        }
        
        public void Emit()
        {
            foreach (var prop in _generatable.Properties)
            {
                EmitProperty(prop);
            }
        }

        private void EmitProperty(GeneratableProperty propInfo)
        {
            // Null parameter types mean a plain, non-indexed property.
            var propBuilder = _config.TypeBuilder.DefineProperty(propInfo.Name, propInfo.Attributes, propInfo.Type, null);

            var getMethodInfo = _propertyHandler.GetGetMethodInfo(propInfo.Type);
            var setMethodInfo = _propertyHandler.GetSetMethodInfo(propInfo.Type);

            //the definitions of our property accessors. Describes name and attributes.
            var propGetter = propInfo.GetMethod;
            var propSetter = propInfo.SetMethod;

            // Fetched once per property and shared by the getter and the setter as a constant.
            var handle = _config.HandleRetriever.RetrievePropertyHandle(propInfo.Name);

            var getMethodBuilder = _config.TypeBuilder.DefineMethod(propGetter.Name, FixAttributes(propGetter.Attributes), propInfo.Type, null);
            var getGen = getMethodBuilder.GetILGenerator();
            {
                getGen.Emit(OpCodes.Ldarg_0); //this
                getGen.Emit(OpCodes.Ldfld, _config.OidField); //value of oid field
                getGen.Emit(OpCodes.Ldarg_0); //this
                getGen.Emit(OpCodes.Ldfld, _config.DbRefField); //value of dbRef field
                // The handle is embedded as a 64-bit constant; the long cast keeps its bits.
                getGen.Emit(OpCodes.Ldc_I8, (long)handle);

                getGen.Emit(OpCodes.Call, getMethodInfo); // DbCrud.XXXReadGet(oid, ulong prop_handle)

                getGen.Emit(OpCodes.Ret);
            }

            var setMethodBuilder = _config.TypeBuilder.DefineMethod(propSetter.Name, FixAttributes(propSetter.Attributes), typeof(void), new Type[] { propInfo.Type });
            var setGen = setMethodBuilder.GetILGenerator();
            {
                setGen.Emit(OpCodes.Ldarg_0); //this
                setGen.Emit(OpCodes.Ldfld, _config.OidField); //value of oid field

                setGen.Emit(OpCodes.Ldarg_0); //this
                setGen.Emit(OpCodes.Ldfld, _config.DbRefField); //value of dbRef field
                setGen.Emit(OpCodes.Ldc_I8, (long)handle);
                // The incoming value is pushed last, after the oid, reference and handle.
                setGen.Emit(OpCodes.Ldarg_1);
                setGen.Emit(OpCodes.Call, setMethodInfo);
                setGen.Emit(OpCodes.Ret);
            }
            propBuilder.SetGetMethod(getMethodBuilder);
            propBuilder.SetSetMethod(setMethodBuilder);
        }

        /// <summary>
        /// Adds Final and drops Abstract and NewSlot, so the accessor reuses the inherited slot as
        /// a sealed override. Example: an abstract virtual new-slot getter becomes virtual and
        /// final, with its other flags, such as visibility, unchanged.
        /// </summary>
        private static MethodAttributes FixAttributes(MethodAttributes attr) => (attr | MethodAttributes.Final) & ~(MethodAttributes.Abstract | MethodAttributes.NewSlot);
    }
}
