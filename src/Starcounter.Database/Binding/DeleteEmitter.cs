/*
 * Produces record deletion for a generated proxy in two forms. One is a public virtual new-slot
 * DbDelete method; the other is inline IL for another emitter's method body. Both pass the
 * instance's oid and reference fields to DbCrud.Delete.
 */
using Starcounter.Database.Binding.Abstractions;
using Starcounter.Database.Data;
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Starcounter.Database.Binding
{
    internal class DeleteEmitter : IIlCodeEmitter
    {
        private const MethodAttributes _methodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual;
        private static readonly MethodInfo _dbCrudDeleteMethod = typeof(DbCrud).GetMethod(nameof(DbCrud.Delete));
        private readonly EmitterConfiguration _config;

        public DeleteEmitter(EmitterConfiguration config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public void Emit()
        {
            var handle = _config.HandleRetriever.RetrieveDeleteHandle();
            var deleteMethod = this._config.TypeBuilder.DefineMethod("DbDelete", _methodAttributes);
            deleteMethod.SetReturnType(typeof(void));
            deleteMethod.SetParameters(Type.EmptyTypes);
            var gen = deleteMethod.GetILGenerator();

            EmitDeleteLogic(gen);
            gen.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Writes only the call, with no Ret, so callers can place it inside larger bodies such as
        /// the constructor's catch block. It relies on argument 0 being the proxy instance.
        /// </summary>
        public void EmitDeleteLogic(ILGenerator generator)
        {
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldfld, _config.OidField);
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldfld, _config.DbRefField);
            generator.Emit(OpCodes.Call, _dbCrudDeleteMethod);
        }
    }
}
