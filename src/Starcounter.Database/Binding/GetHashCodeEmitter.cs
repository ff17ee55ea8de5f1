/*
 * Emits a GetHashCode for a generated proxy that hashes only the oid field. This keeps it
 * consistent with the oid-based equality, so proxies with the same oid produce the same hash.
 */
using Starcounter.Database.Binding.Abstractions;
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Starcounter.Database.Binding
{
    internal class GetHashCodeEmitter : IIlCodeEmitter
    {
        private static readonly MethodInfo ulongGetHashCode = typeof(ulong).GetMethod("GetHashCode");
        /// <summary>
        /// Without NewSlot, this virtual GetHashCode replaces the inherited one in its slot.
        /// </summary>
        private const MethodAttributes _defaultMethodAttributes = MethodAttributes.FamANDAssem
                                                                    | MethodAttributes.Family
                                                                    | MethodAttributes.Final
                                                                    | MethodAttributes.HideBySig
                                                                    | MethodAttributes.Virtual;

        private readonly EmitterConfiguration _config;
        private readonly MethodAttributes _methodAttributes;

        public GetHashCodeEmitter(EmitterConfiguration config, MethodAttributes attributes = _defaultMethodAttributes)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _methodAttributes = attributes;
        }
        
        public void Emit()
        {
            var getHashCodeMethod = _config.TypeBuilder.DefineMethod("GetHashCode", _methodAttributes);
            getHashCodeMethod.SetReturnType(typeof(int));
            getHashCodeMethod.SetParameters(Type.EmptyTypes);
            var gen = getHashCodeMethod.GetILGenerator();

            gen.Emit(OpCodes.Ldarg_0);
            // ulong.GetHashCode is an instance method on a value type, so the call needs the
            // field's address as its this rather than the field's value.
            gen.Emit(OpCodes.Ldflda, _config.OidField);
            gen.Emit(OpCodes.Call, ulongGetHashCode);

            gen.Emit(OpCodes.Ret);
        }
    }
}
