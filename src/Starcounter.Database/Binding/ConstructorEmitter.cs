/*
 * Emits a public method named .ctor that takes an oid and a reference for a generated proxy. A
 * nonzero oid binds the instance to an existing record: it stores the given reference, or one
 * looked up from the oid when that reference is zero. A zero oid instead creates a new record
 * through DbCrud.Create with the class's create handle. It then runs the BeforeReturn IL inside a
 * try block whose catch deletes the fresh record and throws the caught exception again.
 */
using Starcounter.Database.Binding.Abstractions;
using System;
using System.Reflection;
using System.Reflection.Emit;
using Starcounter.Database.Data;

namespace Starcounter.Database.Binding
{
    internal class ConstructorEmitter : IIlCodeEmitter
    {
        private static readonly MethodInfo _lookupReferenceMethod = typeof(DbImpl.Statics).GetMethod(nameof(DbImpl.Statics.LookupReference));
        private static readonly MethodInfo _dbCrudCreateMethod = typeof(DbCrud).GetMethod(nameof(DbCrud.Create));

        private readonly EmitterConfiguration _config;

        /// <summary>
        /// Optional IL callback spliced in right after the record is created. It runs only on the
        /// create path, because the existing-record path returns before reaching it.
        /// </summary>
        public Action<ILGenerator> BeforeReturn { get; set; }

        public ConstructorEmitter(EmitterConfiguration config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public void Emit()
        {
            // Only its IL-writing helper is used here; this instance defines no DbDelete method.
            var deleteEmitter = new DeleteEmitter(_config);
            // FamANDAssem together with Family makes up Public.
            var methodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig;
            var methodBuilder = _config.TypeBuilder.DefineMethod(".ctor", methodAttributes);
            methodBuilder.SetReturnType(typeof(void));
            methodBuilder.SetParameters(typeof(ulong), typeof(ulong));

            var createHandle = _config.HandleRetriever.RetrieveCreateHandle();

            var gen = methodBuilder.GetILGenerator();
            var createRecordLabel = gen.DefineLabel();
            var givenRefLabel = gen.DefineLabel();
            var storeRefLabel = gen.DefineLabel();

            //if (oid != 0)
            gen.Emit(OpCodes.Ldarg_1);
            // Example: oid 5 with dbref 0 stores 5 in the oid field and LookupReference(5) in the
            // reference field; oid 0 jumps straight to the create branch.
            gen.Emit(OpCodes.Brfalse_S, createRecordLabel);

            //this.oid = oid;
            gen.Emit(OpCodes.Ldarg_0);
            gen.Emit(OpCodes.Ldarg_1);
            gen.Emit(OpCodes.Stfld, _config.OidField);

            //if (dbref == 0)
            gen.Emit(OpCodes.Ldarg_0);
            // this was pushed just before, so the Stfld at storeRefLabel finds it beneath
            // whichever reference value the two branches leave.
            gen.Emit(OpCodes.Ldarg_2);
            gen.Emit(OpCodes.Brtrue_S, givenRefLabel);
            gen.Emit(OpCodes.Ldarg_1);
            gen.Emit(OpCodes.Call, _lookupReferenceMethod);

            //else
            gen.Emit(OpCodes.Br_S, storeRefLabel);
            gen.MarkLabel(givenRefLabel);

            //this._dbRef = dbref;
            gen.Emit(OpCodes.Ldarg_2);

            gen.MarkLabel(storeRefLabel);
            gen.Emit(OpCodes.Stfld, _config.DbRefField);

            //return
            gen.Emit(OpCodes.Ret);


            //else
            gen.MarkLabel(createRecordLabel);
            //this.oid = DbCrud.DbCrudCreate(out this.__dbRef, create);
            gen.Emit(OpCodes.Ldarg_0);
            // The addresses of both fields are passed so that Create can fill them on this
            // instance.
            gen.Emit(OpCodes.Ldflda, _config.OidField);
            gen.Emit(OpCodes.Ldarg_0);
            gen.Emit(OpCodes.Ldflda, _config.DbRefField);
            // The create handle is baked into the IL as a 64-bit constant; the long cast keeps its
            // bits.
            gen.Emit(OpCodes.Ldc_I8, (long)createHandle);
            gen.Emit(OpCodes.Call, _dbCrudCreateMethod);

            gen.BeginExceptionBlock();
            BeforeReturn?.Invoke(gen);
            gen.BeginCatchBlock(typeof(Exception));

            // If the BeforeReturn code throws, the record just created is removed using the fields
            // Create filled, and the exception left on the stack by the catch is thrown again.
            deleteEmitter.EmitDeleteLogic(gen);
            gen.Emit(OpCodes.Throw);

            gen.EndExceptionBlock();
            gen.Emit(OpCodes.Ret);
        }
    }
}
