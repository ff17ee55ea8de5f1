/*
 * Connects .NET database classes to the native Bluestar store: DbImpl finds, inserts, deletes and
 * identifies objects, DbType maps CLR types to native type codes, and DbCrud wraps the native
 * per-field get and set calls. Reading an existing object goes from id to reference through
 * star_context_lookup on the current transaction context, then to a type id through
 * DbCrud.GetTypeId, then to a factory from ProxyMap.Instance that builds the proxy.
 * Reference-typed fields take the same route back through GetIDbProxy and Statics.Get.
 * ProxyMap.Instance must therefore be assigned before any object is inserted or read. The equality
 * comparer lives both on each DbImpl and in a static slot that each new DbImpl overwrites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Starcounter.BluestarFFI;
using Starcounter.ErrorCodes;

namespace Starcounter.Database.Data {
    /// <summary>
    /// Every lookup here goes through Transaction.CurrentContextHandle, so results depend on which
    /// transaction is current when a method runs, not when the DbImpl was built.
    /// </summary>
    internal class DbImpl: IDatabaseObjectContext {
        /// <summary>
        /// Static helpers that work without a DbImpl instance; DbCrud.GetIDbProxy relies on Get to
        /// turn stored references back into proxies.
        /// </summary>
        public static class Statics {
            /// <summary>
            /// Assigned by the DbImpl constructor, with the last constructed instance winning;
            /// Statics.Equals dereferences it, so a DbImpl must have been created first.
            /// </summary>
            public static IEqualityComparer<object> EqualityComparer;
            /// <summary>
            /// The native status goes through DatabaseError.Check; TryLookupReference is the
            /// variant that turns a not-found status into a false result.
            /// </summary>
            public static ulong LookupReference(ulong dbId) {
                DatabaseError.Check(BluestarFFI.ScCore.ScCoreDb.star_context_lookup(Transaction.CurrentContextHandle, dbId, out ulong dbRef));
                return dbRef;
            }

            /// <summary>
            /// Builds a proxy for an object that already exists, passing the same oid and reference
            /// on to the chosen factory.
            /// </summary>
            public static IDbProxy Get(ulong oid, ulong dbRef) {
                // An oid of zero stands for no object and yields null without touching the store.
                if (oid == 0L) {
                    return null;
                }
                // The type id read from the store, not T or any caller hint, decides which factory
                // and so which proxy class is built.
                var typeId = DbCrud.GetTypeId(oid, dbRef);
                // The factory call sits inside the try as well, so an IndexOutOfRangeException
                // from the lookup or from the factory, and a null factory, all surface as error
                // 4019 with a message such as "TypeId=7".
                try {
                    var factory = ProxyMap.Instance.GetFactory(typeId);
                    if (factory == null)
                        throw ErrorCode.ToException(4019u, $"TypeId={typeId}");
                    return factory(oid, dbRef);
                } catch (IndexOutOfRangeException) {
                    throw ErrorCode.ToException(4019u, $"TypeId={typeId}");
                }
            }

            /// <summary>
            /// Casting through object lets any T compile; a proxy of another class throws
            /// InvalidCastException, and null passes through for reference types.
            /// </summary>
            public static T Get<T>(ulong oid, ulong dbRef) {
                return (T)(object)Get(oid, dbRef);
            }

            /// <summary>
            /// Returns false when CheckRecordNotFound reports the id as missing; a true result
            /// means dbRef holds the looked-up reference.
            /// </summary>
            public static bool TryLookupReference(ulong dbId, out ulong dbRef) {
                if (DatabaseError.CheckRecordNotFound(BluestarFFI.ScCore.ScCoreDb.star_context_lookup(Transaction.CurrentContextHandle, dbId, out dbRef), dbId))
                    return false;
                return true;
            }

            public static bool Equals(object objA, object objB) {
                return EqualityComparer.Equals(objA, objB);
            }
        }

        /// <summary>
        /// Sets both the instance and the static comparer, so constructing a second DbImpl changes
        /// what Statics.Equals uses for every caller.
        /// </summary>
        public DbImpl(IDatabaseEqualityComparer equalityComparer) {
            Statics.EqualityComparer = equalityComparer;
            EqualityComparer = equalityComparer;
        }

        /// <summary>
        /// Picks the factory by CLR type instead of by stored type id, and calls it with zero for
        /// both oid and reference, unlike Statics.Get, which passes the ids of an existing object.
        /// </summary>
        public T Insert<T>() where T : class {
            try {
                return (T)(object)ProxyMap.Instance.GetFactory(typeof(T)).Invoke(0, 0);
            } catch (KeyNotFoundException) {
                throw ErrorCode.ToException(4177u,
                    $"There's no database class with the type {typeof(T)} to insert. " +
                    $"Verify that the class to insert is decorated with {typeof(DatabaseAttribute)}.");
            }
        }

        /// <summary>
        /// Proxies delete themselves through DbDelete. The `as` cast gives null both for null input
        /// and for non-proxies, so the null test afterwards tells ArgumentNullException apart from
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Delete(object obj) {
            var dbProxy = obj as IDbProxy;
            if (dbProxy != null) {
                dbProxy.DbDelete();
                return;
            }
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            throw new ArgumentOutOfRangeException(
                nameof(obj),
                "The passed object is not a database object"
                );
        }

        /// <summary>
        /// Same dispatch as Delete: only IDbProxy objects have an oid, null gets
        /// ArgumentNullException and anything else ArgumentOutOfRangeException.
        /// </summary>
        public ulong GetOid(object databaseObject) {
            var dbProxy = databaseObject as IDbProxy;
            if (dbProxy != null) {
                return dbProxy.GetOid();
            }
            if (databaseObject == null)
                throw new ArgumentNullException(nameof(databaseObject));
            throw new ArgumentOutOfRangeException(
                nameof(databaseObject),
                "The passed object is not a database object"
                );
        }

        /// <summary>
        /// An id that the lookup reports as missing gives default(T), which is null for classes,
        /// instead of an exception; a found id is resolved fully through Statics.Get.
        /// </summary>
        public T Get<T>(ulong oid) {
            if (Statics.TryLookupReference(oid, out var dbRef))
                return Statics.Get<T>(oid, dbRef);
            else
                return default(T);
        }

        /// <summary>
        /// Uses the instance comparer, which matches Statics.EqualityComparer only while no later
        /// DbImpl has replaced the static one.
        /// </summary>
        bool IDatabaseObjectContext.Equals(object objA, object objB) {
            return EqualityComparer.Equals(objA, objB);
        }

        public IEqualityComparer<object> EqualityComparer { get; }
    }

    /// <summary>
    /// Holds fixed numeric codes for native storage types; each code comes from the tables below
    /// and is not computed.
    /// </summary>
    internal static class DbType {
        /// <summary>
        /// Each primary type has a code of its own, no two share one, and object maps to 8, which
        /// the name table lists as STAR_TYPE_REFERENCE.
        /// </summary>
        static readonly Dictionary<Type, byte> _primaryTypes = new Dictionary<System.Type, byte>
        {
            {typeof(System.Boolean), 10},
            {typeof(System.Decimal), 5},
            {typeof(System.Double), 7},
            {typeof(System.Single), 6},
            {typeof(System.Int64), 3},
            {typeof(System.String), 1},
            {typeof(System.UInt64), 4},
            {typeof(Binary), 2},
            {typeof(object), 8 }
        };

        /// <summary>
        /// Secondary types reuse a primary code: Int32, Int16 and SByte share Int64's 3, while
        /// Byte, UInt16, UInt32, Char and DateTime share UInt64's 4.
        /// </summary>
        static readonly Dictionary<Type, byte> _secondaryTypes = new Dictionary<System.Type, byte> {
            {typeof(System.Byte), 4},
            {typeof(System.Char), 4},
            {typeof(System.DateTime), 4},
            {typeof(System.Int32), 3},
            {typeof(System.SByte), 3},
            {typeof(System.Int16), 3},
            {typeof(System.UInt32), 4},
            {typeof(System.UInt16), 4}
        };
        /// <summary>
        /// ToDictionary throws on a repeated key during type initialization, so a type may appear
        /// in only one of the two tables.
        /// </summary>
        private static readonly Dictionary<Type, byte> _typeMap =
            _primaryTypes.Concat(_secondaryTypes).ToDictionary(k => k.Key, v => v.Value);

        /// <summary>
        /// Exposes only the primary table, in which each code belongs to exactly one CLR type.
        /// </summary>
        internal static IReadOnlyDictionary<Type, byte> PrimaryTypes { get; } = _primaryTypes;

        /// <summary>
        /// Turns a code into its native name. Code 9 appears only here: no CLR type maps to it in
        /// _typeMap, so MapTypeToStarcounterType never returns it.
        /// </summary>
        private static readonly IDictionary<byte, string> _primitiveTypeNames =
            new Dictionary<byte, string>(9) {
                {2, "STAR_TYPE_BINARY"},
                {5, "STAR_TYPE_DECIMAL"},
                {7, "STAR_TYPE_DOUBLE"},
                {6, "STAR_TYPE_FLOAT"},
                {9, "STAR_TYPE_KEY"},
                {3, "STAR_TYPE_LONG"},
                {8, "STAR_TYPE_REFERENCE"},
                {1, "STAR_TYPE_STRING"},
                {4, "STAR_TYPE_ULONG"},
                {10, "STAR_LOGICAL_TYPE_BOOL"}
            };
        /// <summary>
        /// Reads a length-prefixed UTF-16 string.
        /// </summary>
        public static string BluestarPtrToStringUni(IntPtr ptr) {
            // The first 4 bytes hold an Int32 character count and the characters start at ptr + 4;
            // for example, a count of 3 followed by 6 bytes of text gives a 3-character string. A
            // zero pointer gives null, not an empty string.
            return ptr == IntPtr.Zero
                ? null
                : System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr + 4, System.Runtime.InteropServices.Marshal.ReadInt32(ptr));
        }

        /// <summary>
        /// Swaps an enum, or a nullable enum, for its underlying integral type and leaves every
        /// other type as it is.
        /// </summary>
        public static Type UnwrapEnum(Type t) {
            // Strips Nullable first so that enum? is caught too; for int? the unwrapped int is not
            // an enum, and the original int? is returned.
            var underlyingType = Nullable.GetUnderlyingType(t) ?? t;
            var isEnum = underlyingType.GetTypeInfo().IsEnum;
            if (!isEnum) return t;

            var underlyingEnumType = Enum.GetUnderlyingType(underlyingType);
            // Keeps nullability: an enum Color : byte gives byte, Color? gives byte?.
            return underlyingType == t ? underlyingEnumType : typeof(Nullable<>).MakeGenericType(underlyingEnumType);
        }

        /// <summary>
        /// Types absent from both tables fall back to 8. This includes nullable types such as int?,
        /// database classes, and enums not passed through UnwrapEnum.
        /// </summary>
        public static byte MapTypeToStarcounterType(Type t) {
            return _typeMap.TryGetValue(t, out var value)
                ? value
                : (byte)8;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for codes outside the name table, for example 0 or
        /// 11.
        /// </summary>
        public static string GetPrimitiveTypeName(byte type) {
            if (_primitiveTypeNames.TryGetValue(type, out var name))
                return name;
            throw new ArgumentOutOfRangeException(nameof(type), type, $"No primitive type {type} exist");
        }
    }

    /// <summary>
    /// Process-wide holder for the factory repository. Insert, Statics.Get and so GetIDbProxy
    /// dereference Instance directly, so it must be set before they run.
    /// </summary>
    internal static class ProxyMap {
        internal static IProxyFactoryRepository Instance { get; set; }
    }


    /// <summary>
    /// Static typed accessors over the native CRUD calls. Each takes an object id, its reference
    /// and a crudHandle, and the name tables let callers choose an accessor by CLR type.
    /// </summary>
    public static class DbCrud {
        /// <summary>
        /// Covers plain and nullable forms of each supported type. Non-nullable Binary maps to
        /// GetBinaryValue and Binary? to GetBinary, unlike the Nullable prefix the other pairs use;
        /// the IDbProxy entry is for members typed as the interface itself.
        /// </summary>
        static readonly Dictionary<Type, string> _getterNames = new Dictionary<Type, string>{
            { typeof(bool), nameof(GetBool) },
            { typeof(byte), nameof(GetByte) },
            { typeof(char), nameof(GetChar) },
            { typeof(DateTime), nameof(GetDateTime) },
            { typeof(decimal), nameof(GetDecimal) },
            { typeof(double), nameof(GetDouble) },
            { typeof(float), nameof(GetFloat) },
            { typeof(int), nameof(GetInt) },
            { typeof(long), nameof(GetLong) },
            { typeof(sbyte), nameof(GetSByte) },
            { typeof(short), nameof(GetShort) },
            { typeof(string), nameof(GetString) },
            { typeof(uint), nameof(GetUInt) },
            { typeof(ulong), nameof(GetULong) },
            { typeof(ushort), nameof(GetUShort) },
            { typeof(Binary), nameof(GetBinaryValue) },
            { typeof(IDbProxy), nameof(GetIDbProxy) },
            { typeof(bool?), nameof(GetNullableBool) },
            { typeof(byte?), nameof(GetNullableByte) },
            { typeof(char?), nameof(GetNullableChar) },
            { typeof(DateTime?), nameof(GetNullableDateTime) },
            { typeof(decimal?), nameof(GetNullableDecimal) },
            { typeof(double?), nameof(GetNullableDouble) },
            { typeof(float?), nameof(GetNullableFloat) },
            { typeof(int?), nameof(GetNullableInt) },
            { typeof(long?), nameof(GetNullableLong) },
            { typeof(sbyte?), nameof(GetNullableSByte) },
            { typeof(short?), nameof(GetNullableShort) },
            { typeof(uint?), nameof(GetNullableUInt) },
            { typeof(ulong?), nameof(GetNullableULong) },
            { typeof(ushort?), nameof(GetNullableUShort) },
            { typeof(Binary?), nameof(GetBinary) },
        };

        /// <summary>
        /// Has the same keys as _getterNames, so GetterName and SetterName accept and reject the
        /// same types.
        /// </summary>
        static readonly Dictionary<Type, string> _setterNames = new Dictionary<Type, string>{
            { typeof(bool), nameof(SetBool) },
            { typeof(byte), nameof(SetByte) },
            { typeof(char), nameof(SetChar) },
            { typeof(DateTime), nameof(SetDateTime) },
            { typeof(decimal), nameof(SetDecimal) },
            { typeof(double), nameof(SetDouble) },
            { typeof(float), nameof(SetFloat) },
            { typeof(int), nameof(SetInt) },
            { typeof(long), nameof(SetLong) },
            { typeof(sbyte), nameof(SetSByte) },
            { typeof(short), nameof(SetShort) },
            { typeof(string), nameof(SetString) },
            { typeof(uint), nameof(SetUInt) },
            { typeof(ulong), nameof(SetULong) },
            { typeof(ushort), nameof(SetUShort) },
            { typeof(Binary), nameof(SetBinaryValue) },
            { typeof(IDbProxy), nameof(SetIDbProxy) },
            { typeof(bool?), nameof(SetNullableBool) },
            { typeof(byte?), nameof(SetNullableByte) },
            { typeof(char?), nameof(SetNullableChar) },
            { typeof(DateTime?), nameof(SetNullableDateTime) },
            { typeof(decimal?), nameof(SetNullableDecimal) },
            { typeof(double?), nameof(SetNullableDouble) },
            { typeof(float?), nameof(SetNullableFloat) },
            { typeof(int?), nameof(SetNullableInt) },
            { typeof(long?), nameof(SetNullableLong) },
            { typeof(sbyte?), nameof(SetNullableSByte) },
            { typeof(short?), nameof(SetNullableShort) },
            { typeof(uint?), nameof(SetNullableUInt) },
            { typeof(ulong?), nameof(SetNullableULong) },
            { typeof(ushort?), nameof(SetNullableUShort) },
            { typeof(Binary?), nameof(SetBinary) },
        };

        /// <summary>
        /// Builds a new MetalayerContext on every access, so GetTypeId always uses the transaction
        /// that is current when it runs.
        /// </summary>
        static MetalayerContext _metalayerContext => new MetalayerContext(Transaction.CurrentContextHandle);
        /// <summary>
        /// Unwraps enums first, so enum Color : int gives "GetInt" and Color? gives
        /// "GetNullableInt". The table is checked before typeRepository, so a type in both gets its
        /// table entry. Other repository types read as references through GetIDbProxy, and anything
        /// else raises error 4226 with the type's full name.
        /// </summary>
        public static string GetterName(Type t, IEnumerable<Type> typeRepository) {
            t = DbType.UnwrapEnum(t);
            if (_getterNames.TryGetValue(t, out string name)) {
                return name;
            }
            else if (typeRepository.Contains(t))
                return nameof(GetIDbProxy);
            else throw ErrorCode.ToException(4226u, $"Type={t.FullName}");
        }

        /// <summary>
        /// Follows the same rules as GetterName, so the two always select a matching getter and
        /// setter pair or fail for the same type.
        /// </summary>
        public static string SetterName(Type t, IEnumerable<Type> typeRepository) {
            t = DbType.UnwrapEnum(t);
            if (_setterNames.TryGetValue(t, out string name)) {
                return name;
            } else if (typeRepository.Contains(t))
                return nameof(SetIDbProxy);
            else throw ErrorCode.ToException(4226u, $"Type={t.FullName}");
        }

        /// <summary>
        /// The native type id is 64-bit but the cast keeps only the low 16 bits, so 0x1_0005 would
        /// come back as 5; Statics.Get uses this value to pick the factory.
        /// </summary>
        public static ushort GetTypeId(ulong dbId, ulong dbRef) {
            DatabaseError.Check(ScDbMetalayer.star_crud_GetObjectTypeId(_metalayerContext, dbId, dbRef, out ulong typeId));
            return (ushort)typeId;
        }

        public static void Delete(ulong dbId, ulong dbRef) {
            BluestarFFI.DbCrud.Delete(dbId, dbRef);
        }

        /// <summary>
        /// The native call hands back both the new object's id and its reference.
        /// </summary>
        public static void Create(out ulong dbId, out ulong dbRef, ulong crudHandle) {
            BluestarFFI.DbCrud.Create(out dbId, out dbRef, crudHandle);
        }

        /// <summary>
        /// The caller chooses the id, and only the reference comes back.
        /// </summary>
        public static void CreateWithId(ulong dbId, out ulong dbRef, ulong crudHandle) {
            BluestarFFI.DbCrud.CreateKernelWithId(dbId, out dbRef, crudHandle);
        }

        /// <summary>
        /// This accessor and those that follow pass their arguments unchanged to the same-named
        /// BluestarFFI.DbCrud method; nullable variants pass the nullable value through as it is.
        /// </summary>
        public static bool GetBool(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetBool(dbId, dbRef, crudHandle);
        public static void SetBool(ulong dbId, ulong dbRef, ulong crudHandle, bool value) {
            BluestarFFI.DbCrud.SetBool(dbId, dbRef, crudHandle, value);
        }
        public static bool? GetNullableBool(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableBool(dbId, dbRef, crudHandle);
        public static void SetNullableBool(ulong dbId, ulong dbRef, ulong crudHandle, bool? value) {
            BluestarFFI.DbCrud.SetNullableBool(dbId, dbRef, crudHandle, value);
        }
        public static byte GetByte(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetByte(dbId, dbRef, crudHandle);
        public static void SetByte(ulong dbId, ulong dbRef, ulong crudHandle, byte value) {
            BluestarFFI.DbCrud.SetByte(dbId, dbRef, crudHandle, value);
        }
        public static byte? GetNullableByte(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableByte(dbId, dbRef, crudHandle);
        public static void SetNullableByte(ulong dbId, ulong dbRef, ulong crudHandle, byte? value) {
            BluestarFFI.DbCrud.SetNullableByte(dbId, dbRef, crudHandle, value);
        }
        public static char GetChar(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetChar(dbId, dbRef, crudHandle);
        public static void SetChar(ulong dbId, ulong dbRef, ulong crudHandle, char value) {
            BluestarFFI.DbCrud.SetChar(dbId, dbRef, crudHandle, value);
        }
        public static char? GetNullableChar(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableChar(dbId, dbRef, crudHandle);
        public static void SetNullableChar(ulong dbId, ulong dbRef, ulong crudHandle, char? value) {
            BluestarFFI.DbCrud.SetNullableChar(dbId, dbRef, crudHandle, value);
        }
        public static DateTime GetDateTime(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetDateTime(dbId, dbRef, crudHandle);
        public static void SetDateTime(ulong dbId, ulong dbRef, ulong crudHandle, DateTime value) {
            BluestarFFI.DbCrud.SetDateTime(dbId, dbRef, crudHandle, value);
        }
        public static DateTime? GetNullableDateTime(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableDateTime(dbId, dbRef, crudHandle);
        public static void SetNullableDateTime(ulong dbId, ulong dbRef, ulong crudHandle, DateTime? value) {
            BluestarFFI.DbCrud.SetNullableDateTime(dbId, dbRef, crudHandle, value);
        }
        public static decimal GetDecimal(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetDecimal(dbId, dbRef, crudHandle);
        public static void SetDecimal(ulong dbId, ulong dbRef, ulong crudHandle, decimal value) {
            BluestarFFI.DbCrud.SetDecimal(dbId, dbRef, crudHandle, value);
        }
        public static decimal? GetNullableDecimal(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableDecimal(dbId, dbRef, crudHandle);
        public static void SetNullableDecimal(ulong dbId, ulong dbRef, ulong crudHandle, decimal? value) {
            // This is the only setter that passes an extra argument, the X6Decimal.ToRaw method
            // group, which the native wrapper receives along with the nullable decimal.
            BluestarFFI.DbCrud.SetNullableDecimal(dbId, dbRef, crudHandle, value, X6Decimal.ToRaw);
        }
        public static double GetDouble(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetDouble(dbId, dbRef, crudHandle);
        public static void SetDouble(ulong dbId, ulong dbRef, ulong crudHandle, double value) {
            BluestarFFI.DbCrud.SetDouble(dbId, dbRef, crudHandle, value);
        }
        public static double? GetNullableDouble(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableDouble(dbId, dbRef, crudHandle);
        public static void SetNullableDouble(ulong dbId, ulong dbRef, ulong crudHandle, double? value) {
            BluestarFFI.DbCrud.SetNullableDouble(dbId, dbRef, crudHandle, value);
        }
        public static float GetFloat(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetFloat(dbId, dbRef, crudHandle);
        public static void SetFloat(ulong dbId, ulong dbRef, ulong crudHandle, float value) {
            BluestarFFI.DbCrud.SetFloat(dbId, dbRef, crudHandle, value);
        }
        public static float? GetNullableFloat(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableFloat(dbId, dbRef, crudHandle);
        public static void SetNullableFloat(ulong dbId, ulong dbRef, ulong crudHandle, float? value) {
            BluestarFFI.DbCrud.SetNullableFloat(dbId, dbRef, crudHandle, value);
        }
        public static int GetInt(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetInt(dbId, dbRef, crudHandle);
        public static void SetInt(ulong dbId, ulong dbRef, ulong crudHandle, int value) {
            BluestarFFI.DbCrud.SetInt(dbId, dbRef, crudHandle, value);
        }
        public static int? GetNullableInt(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableInt(dbId, dbRef, crudHandle);
        public static void SetNullableInt(ulong dbId, ulong dbRef, ulong crudHandle, int? value) {
            BluestarFFI.DbCrud.SetNullableInt(dbId, dbRef, crudHandle, value);
        }
        public static long GetLong(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetLong(dbId, dbRef, crudHandle);
        public static void SetLong(ulong dbId, ulong dbRef, ulong crudHandle, long value) {
            BluestarFFI.DbCrud.SetLong(dbId, dbRef, crudHandle, value);
        }
        public static long? GetNullableLong(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableLong(dbId, dbRef, crudHandle);
        public static void SetNullableLong(ulong dbId, ulong dbRef, ulong crudHandle, long? value) {
            BluestarFFI.DbCrud.SetNullableLong(dbId, dbRef, crudHandle, value);
        }
        public static sbyte GetSByte(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetSByte(dbId, dbRef, crudHandle);
        public static void SetSByte(ulong dbId, ulong dbRef, ulong crudHandle, sbyte value) {
            BluestarFFI.DbCrud.SetSByte(dbId, dbRef, crudHandle, value);
        }
        public static sbyte? GetNullableSByte(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableSByte(dbId, dbRef, crudHandle);
        public static void SetNullableSByte(ulong dbId, ulong dbRef, ulong crudHandle, sbyte? value) {
            BluestarFFI.DbCrud.SetNullableSByte(dbId, dbRef, crudHandle, value);
        }
        public static short GetShort(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetShort(dbId, dbRef, crudHandle);
        public static void SetShort(ulong dbId, ulong dbRef, ulong crudHandle, short value) {
            BluestarFFI.DbCrud.SetShort(dbId, dbRef, crudHandle, value);
        }
        public static short? GetNullableShort(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableShort(dbId, dbRef, crudHandle);
        public static void SetNullableShort(ulong dbId, ulong dbRef, ulong crudHandle, short? value) {
            BluestarFFI.DbCrud.SetNullableShort(dbId, dbRef, crudHandle, value);
        }
        public static string GetString(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetString(dbId, dbRef, crudHandle);
        public static void SetString(ulong dbId, ulong dbRef, ulong crudHandle, string value) {
            BluestarFFI.DbCrud.SetString(dbId, dbRef, crudHandle, value);
        }
        public static uint GetUInt(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetUInt(dbId, dbRef, crudHandle);
        public static void SetUInt(ulong dbId, ulong dbRef, ulong crudHandle, uint value) {
            BluestarFFI.DbCrud.SetUInt(dbId, dbRef, crudHandle, value);
        }
        public static uint? GetNullableUInt(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableUInt(dbId, dbRef, crudHandle);
        public static void SetNullableUInt(ulong dbId, ulong dbRef, ulong crudHandle, uint? value) {
            BluestarFFI.DbCrud.SetNullableUInt(dbId, dbRef, crudHandle, value);
        }
        public static ulong GetULong(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetULong(dbId, dbRef, crudHandle);
        public static void SetULong(ulong dbId, ulong dbRef, ulong crudHandle, ulong value) {
            BluestarFFI.DbCrud.SetULong(dbId, dbRef, crudHandle, value);
        }
        public static ulong? GetNullableULong(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableULong(dbId, dbRef, crudHandle);
        public static void SetNullableULong(ulong dbId, ulong dbRef, ulong crudHandle, ulong? value) {
            BluestarFFI.DbCrud.SetNullableULong(dbId, dbRef, crudHandle, value);
        }
        public static ushort GetUShort(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetUShort(dbId, dbRef, crudHandle);
        public static void SetUShort(ulong dbId, ulong dbRef, ulong crudHandle, ushort value) {
            BluestarFFI.DbCrud.SetUShort(dbId, dbRef, crudHandle, value);
        }
        public static ushort? GetNullableUShort(ulong dbId, ulong dbRef, ulong crudHandle) => BluestarFFI.DbCrud.GetNullableUShort(dbId, dbRef, crudHandle);
        public static void SetNullableUShort(ulong dbId, ulong dbRef, ulong crudHandle, ushort? value) {
            BluestarFFI.DbCrud.SetNullableUShort(dbId, dbRef, crudHandle, value);
        }
        /// <summary>
        /// A stored null becomes a null Binary? through FromBytesOrDefault. GetBinaryValue below
        /// turns that null into default(Binary) for non-nullable members.
        /// </summary>
        public static Binary? GetBinary(ulong dbId, ulong dbRef, ulong crudHandle) => Binary.FromBytesOrDefault(BluestarFFI.DbCrud.GetBinary(dbId, dbRef, crudHandle));
        public static Binary GetBinaryValue(ulong dbId, ulong dbRef, ulong crudHandle) => GetBinary(dbId, dbRef, crudHandle) ?? default;
        /// <summary>
        /// Wraps the value in Binary?, so this path never takes the null branch of SetBinary.
        /// </summary>
        public static void SetBinaryValue(ulong dbId, ulong dbRef, ulong crudHandle, Binary value) => SetBinary(dbId, dbRef, crudHandle, value);
        /// <summary>
        /// A null value is written as an empty span with length 0; otherwise the span and its
        /// length both come from the same Binary.
        /// </summary>
        public static void SetBinary(ulong dbId, ulong dbRef, ulong crudHandle, Binary? value) {
            ReadOnlySpan<byte> bytes = null;
            ulong length = 0;
            if (value.HasValue) {
                // Length is taken from the Binary itself, so the span and the length passed to
                // native code describe the same bytes.
                bytes = value.Value.AsSpan();
                length = (ulong)value.Value.Length;
            }
            Starcounter.BluestarFFI.DbCrud.SetBinary(dbId, dbRef, crudHandle, bytes, length, 0);
        }


        /// <summary>
        /// Reads the stored reference and turns it back into a proxy, or null when none is stored.
        /// </summary>
        public static IDbProxy GetIDbProxy(ulong dbId, ulong dbRef, ulong crudHandle) {
            var reference = Starcounter.BluestarFFI.DbCrud.GetKernelRef(dbId, dbRef, crudHandle);
            // An id of zero means no referenced object and returns null without a lookup.
            // Otherwise opt is passed as the reference to Statics.Get, which reads the type id and
            // builds the matching proxy.
            if (reference.id != 0)
                return DbImpl.Statics.Get(reference.id, reference.opt);
            else return null;
        }

        /// <summary>
        /// A null value resets the field through SetDefault. Otherwise the target's oid and
        /// reference are written, and the target must be a live IDbProxy to provide both.
        /// </summary>
        public static void SetIDbProxy(ulong dbId, ulong dbRef, ulong crudHandle, IDbProxy value) {
            if (value == null) {
                Starcounter.BluestarFFI.DbCrud.SetDefault(dbId, dbRef, crudHandle);
            } else {
                Starcounter.BluestarFFI.DbCrud.SetKernelRef(dbId, dbRef, crudHandle, value.GetOid(), value.DbGetReference());
            }
        }
    }
}
