/*
 * Emits four public virtual accessors that expose a proxy's stored identity. DbGetReference
 * returns the reference field, and both GetOid and DbGetIdentity return the oid field. DbGetTypeId
 * asks DbCrud.GetTypeId for a ushort type id from the oid and reference pair. GetOid is the name
 * DbEquals calls through IDbProxy when it compares two proxies.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using Starcounter.Database.Binding.Abstractions;
using Starcounter.Database.Data;

namespace Starcounter.Database.Binding
{
    internal class GetClassMetadataEmitter : IIlCodeEmitter
    {
        /// <summary>
        /// NewSlot makes each accessor start its own virtual slot rather than override a same-named
        /// virtual inherited from the parent. FamANDAssem together with Family equals Public.
        /// </summary>
        private const MethodAttributes _methodAttributes = MethodAttributes.FamANDAssem |
                                                            MethodAttributes.Family | MethodAttributes.HideBySig |
                                                                MethodAttributes.NewSlot | MethodAttributes.Virtual;

        static readonly MethodInfo dbCrudGetTypeIdMethod = typeof(DbCrud).GetMethod(nameof(DbCrud.GetTypeId));
        private readonly EmitterConfiguration _config;

        public GetClassMetadataEmitter(EmitterConfiguration config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public void Emit()
        {
            EmitDbGetReference();
            EmitGetOid();
            EmitDbGetIdentity();
            this.EmitDbGetTypeId();
        }

        private void EmitDbGetReference()
        {
            var dbGetReferenceMethod = _config.TypeBuilder.DefineMethod("DbGetReference", _methodAttributes);
            dbGetReferenceMethod.SetReturnType(typeof(ulong));
            dbGetReferenceMethod.SetParameters(Type.EmptyTypes);
            var dbGetReferenceG = dbGetReferenceMethod.GetILGenerator();
            dbGetReferenceG.Emit(OpCodes.Ldarg_0); //this				
            dbGetReferenceG.Emit(OpCodes.Ldfld, _config.DbRefField); //this.__dbRef
            dbGetReferenceG.Emit(OpCodes.Ret);
        }

        private void EmitDbGetIdentity()
        {
            var dbGetIdentityMethod = _config.TypeBuilder.DefineMethod("DbGetIdentity", _methodAttributes);
            dbGetIdentityMethod.SetReturnType(typeof(ulong));
            dbGetIdentityMethod.SetParameters(Type.EmptyTypes);
            var dbGetIdentityG = dbGetIdentityMethod.GetILGenerator();
            dbGetIdentityG.Emit(OpCodes.Ldarg_0); //this				
            dbGetIdentityG.Emit(OpCodes.Ldfld, _config.OidField); //this.__oid				
            dbGetIdentityG.Emit(OpCodes.Ret);
        }

        private void EmitGetOid()
        {
            // Same body as DbGetIdentity; the two exist as separately named methods that read the
            // one oid field.
            var getOidMethod = _config.TypeBuilder.DefineMethod("GetOid", _methodAttributes);
            getOidMethod.SetReturnType(typeof(ulong));
            getOidMethod.SetParameters(Type.EmptyTypes);
            var getOidG = getOidMethod.GetILGenerator();
            getOidG.Emit(OpCodes.Ldarg_0);
            getOidG.Emit(OpCodes.Ldfld, _config.OidField);
            getOidG.Emit(OpCodes.Ret);
        }

        private void EmitDbGetTypeId()
        {
            var dbGetTypeIdMethod = _config.TypeBuilder.DefineMethod("DbGetTypeId", _methodAttributes);
            dbGetTypeIdMethod.SetReturnType(typeof(ushort));
            dbGetTypeIdMethod.SetParameters(Type.EmptyTypes);

            var dbGetTypeIdG = dbGetTypeIdMethod.GetILGenerator();

            // GetTypeId receives the oid first and the reference second, and its ushort result is
            // returned directly.
            dbGetTypeIdG.Emit(OpCodes.Ldarg_0);
            dbGetTypeIdG.Emit(OpCodes.Ldfld, _config.OidField);
            dbGetTypeIdG.Emit(OpCodes.Ldarg_0);
            dbGetTypeIdG.Emit(OpCodes.Ldfld, _config.DbRefField);
            dbGetTypeIdG.Emit(OpCodes.Call, dbCrudGetTypeIdMethod);

            dbGetTypeIdG.Emit(OpCodes.Ret);
        }
    }
}
