/*
 * Emits equality for a generated proxy based only on oids. A private DbEquals compares this
 * instance's oid with the other proxy's GetOid result, using 0 when the other is null. A public
 * Equals(object) and a private method bound to IEquatable<IDbProxy>.Equals both forward to
 * DbEquals. Emit must build DbEquals first, because the other two bodies embed a call to the
 * method it stores in _dbEqualsMethod.
 */
using Starcounter.Database.Binding.Abstractions;
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Starcounter.Database.Binding
{
    internal class EqualsEmitter : IIlCodeEmitter
    {
        private static readonly MethodInfo _equatableEqualsMethod = typeof(IEquatable<IDbProxy>).GetMethod("Equals");
        private const MethodAttributes _defaultPrivateAttributes = MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Private;
        /// <summary>
        /// Without NewSlot, a virtual Equals taking an object takes over the inherited Equals slot
        /// instead of starting a new one. FamANDAssem together with Family equals Public.
        /// </summary>
        private const MethodAttributes _defaultPublicAttributes = MethodAttributes.FamANDAssem
                                                                    | MethodAttributes.Family
                                                                    | MethodAttributes.Final
                                                                    | MethodAttributes.HideBySig
                                                                    | MethodAttributes.Virtual;

        private readonly EmitterConfiguration _config;
        private readonly MethodAttributes _publicAttributes;
        /// <summary>
        /// Set by EmitDbEquals and null before it runs; the Call emitted in the other two methods
        /// needs it to be set.
        /// </summary>
        private MethodInfo _dbEqualsMethod;

        public EqualsEmitter(EmitterConfiguration config, MethodAttributes publicMethodAttributes = _defaultPublicAttributes)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _publicAttributes = publicMethodAttributes;
        }

        public void Emit()
        {
            EmitDbEquals();
            EmitObjectEquals();
            EmitIEquatableEquals();
        }

        private void EmitDbEquals()
        {
            var dbEqualsMethod = _config.TypeBuilder.DefineMethod("DbEquals", _defaultPrivateAttributes);
            dbEqualsMethod.SetReturnType(typeof(bool));
            dbEqualsMethod.SetParameters(typeof(IDbProxy));

            var gen = dbEqualsMethod.GetILGenerator();
            var firstThenBranch = gen.DefineLabel();
            var secondThenBranch = gen.DefineLabel();

            gen.Emit(OpCodes.Ldarg_0); // this
            gen.Emit(OpCodes.Ldfld, _config.OidField); // this.__oid
            // Brfalse pops other. A null reference jumps to push a 64-bit zero; otherwise GetOid
            // supplies the value. Example: oid 5 against a null other compares 5 with 0 and
            // returns false, while an instance whose oid is 0 equals null.
            gen.Emit(OpCodes.Ldarg_1); // other

                                       /*
                                        * if (other != null)
                                        * {
                                        *	other.GetOid();
                                        * }
                                        * else
                                        * {
                                        *	other = 0;
                                        * }
                                        */
            gen.Emit(OpCodes.Brfalse_S, firstThenBranch);
            gen.Emit(OpCodes.Ldarg_1); // other
            gen.Emit(OpCodes.Callvirt, typeof(IDbProxy).GetMethod(nameof(IDbProxy.GetOid)));
            gen.Emit(OpCodes.Br_S, secondThenBranch);
            gen.MarkLabel(firstThenBranch);
            gen.Emit(OpCodes.Ldc_I4_0);
            gen.Emit(OpCodes.Conv_I8);

            /*
             * return (this.__oid == other.GetOid());
             */
            gen.MarkLabel(secondThenBranch);
            // Ceq pushes 1 or 0, which becomes the bool result.
            gen.Emit(OpCodes.Ceq);
            gen.Emit(OpCodes.Ret);

            this._dbEqualsMethod = dbEqualsMethod;
        }

        private void EmitIEquatableEquals()
        {
            // The return type and parameters passed here are replaced by the SetReturnType and
            // SetParameters calls below.
            var dbIEquatableEqualsMethod = _config.TypeBuilder.DefineMethod("IEquatable.Equals", MethodAttributes.Final | MethodAttributes.HideBySig |
                MethodAttributes.NewSlot | MethodAttributes.Private |
                MethodAttributes.Virtual, null, Type.EmptyTypes);
            dbIEquatableEqualsMethod.SetReturnType(typeof(bool));
            dbIEquatableEqualsMethod.SetParameters(typeof(IDbProxy));

            var gen = dbIEquatableEqualsMethod.GetILGenerator();

            gen.Emit(OpCodes.Ldarg_0); // this
            gen.Emit(OpCodes.Ldarg_1); // other

            gen.Emit(OpCodes.Call, this._dbEqualsMethod);

            gen.Emit(OpCodes.Ret);

            // Binds this private method to the interface method, so it is reached only through
            // IEquatable<IDbProxy>, much like an explicit interface implementation.
            _config.TypeBuilder.DefineMethodOverride(dbIEquatableEqualsMethod, _equatableEqualsMethod);
        }

        private void EmitObjectEquals()
        {
            var objEqualsMethod = _config.TypeBuilder.DefineMethod("Equals", _publicAttributes);
            objEqualsMethod.SetReturnType(typeof(bool));
            objEqualsMethod.SetParameters(typeof(object));

            var gen = objEqualsMethod.GetILGenerator();
            // bool DbEquals (IDbProxy other) IEquatable<IDbProxy>
            // public virtual bool Equals(object other);
            gen.Emit(OpCodes.Ldarg_0); // this
            gen.Emit(OpCodes.Ldarg_1); // other
            // Isinst turns any argument that is not an IDbProxy into null, so such an argument is
            // compared as oid 0.
            gen.Emit(OpCodes.Isinst, typeof(IDbProxy));
            gen.Emit(OpCodes.Call, _dbEqualsMethod);

            gen.Emit(OpCodes.Ret);
        }
    }
}
