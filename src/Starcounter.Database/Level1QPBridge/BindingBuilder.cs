/*
 * Builds query-processor type bindings for database classes. For each TypeDef it loads the CLR
 * type, gets a proxy factory for it, and creates one typed property binding per PropertyDef; each
 * binding reads its property through a getter delegate compiled once. A property binding answers
 * only the getters for its own value type plus the wider types that value fits into; every other
 * getter throws NotImplementedException. DatabaseClassImpl pairs a database proxy with its
 * TypeBinding, so a column is read by index by handing the proxy to the property binding at that
 * index.
 */
using Starcounter.Database.Data;

namespace Starcounter.Database.Level1QPBridge {
    using Starcounter.Binding;
    using Starcounter.QueryProcessor.Interfaces;
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    /// <summary>
    /// Implements IBindingBuilder; each request yields a new TypeBindingImpl built from the given
    /// TypeDef.
    /// </summary>
    internal class BindingBuilder : IBindingBuilder {

        /// <summary>
        /// Generic base for all property bindings, where T is the nullable CLR type its compiled
        /// getter returns. Every typed DoGet here throws, and each subclass overrides only the ones
        /// its value can be read as, so reading a column as an unsupported type fails with
        /// NotImplementedException.
        /// </summary>
        private class PropertyBindingBase<T> : PropertyBinding {
            /// <summary>
            /// Compiled delegate equivalent to (object o) =&gt; (T)((DeclaringType)o).Getter(),
            /// built once in the constructor.
            /// </summary>
            private Func<object, T> _accessor;
            /// <summary>
            /// Kept so TypeBinding can look up the target type's binding by name when it is asked
            /// for.
            /// </summary>
            private String _targetTypeName;

            public PropertyBindingBase(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName) {
                TypeCode = typeCode;

                _targetTypeName = targetTypeName;
                // The lambda takes a plain object and casts it to the getter's declaring type, so
                // passing an object of another type makes the delegate throw InvalidCastException.
                var arg = Expression.Parameter(typeof(Object));
                var getExpression = Expression.Call(Expression.Convert(arg, accessor.DeclaringType), accessor);
                Expression convert = null;
                // A conversion is added only when the getter's return type differs from T; for
                // example, a getter returning int used by Int32PropertyBinding (T is int?) gets a
                // Convert from int to int?, while a getter already returning int? is used as is.
                if (accessor.ReturnType != typeof(T)) {
                    convert = Expression.Convert(getExpression, typeof(T));
                }

                // Compiling once here turns every later read into a plain delegate call instead of
                // a reflection invoke per row.
                this._accessor = Expression.Lambda<Func<object, T>>(convert ?? getExpression, new[] { arg }).Compile();
            }

            public override ITypeBinding TypeBinding {
                get {
                    // Resolved through Bindings by name each time the property is read; nothing is
                    // cached in this class.
                    return Bindings.GetTypeBinding(_targetTypeName);
                }
            }

            public override DbTypeCode TypeCode { get; }

            /// <summary>
            /// Shared read path for all subclasses; it returns whatever the compiled getter yields,
            /// including null for nullable values.
            /// </summary>
            protected T get(object obj) {
                return _accessor(obj);
            }

            protected override BinaryImpl DoGetBinary(object obj) {
                throw new NotImplementedException();
            }

            protected override Boolean? DoGetBoolean(object obj) {
                throw new NotImplementedException();
            }

            protected override Byte? DoGetByte(object obj) {
                throw new NotImplementedException();
            }

            protected override DateTime? DoGetDateTime(object obj) {
                throw new NotImplementedException();
            }

            protected override Decimal? DoGetDecimal(object obj) {
                throw new NotImplementedException();
            }

            protected override Double? DoGetDouble(object obj) {
                throw new NotImplementedException();
            }

            protected override Int16? DoGetInt16(object obj) {
                throw new NotImplementedException();
            }

            protected override Int32? DoGetInt32(object obj) {
                throw new NotImplementedException();
            }

            protected override Int64? DoGetInt64(object obj) {
                throw new NotImplementedException();
            }

            protected override IObjectViewInternal DoGetObject(object obj) {
                throw new NotImplementedException();
            }

            protected override SByte? DoGetSByte(object obj) {
                throw new NotImplementedException();
            }

            protected override Single? DoGetSingle(object obj) {
                throw new NotImplementedException();
            }

            protected override String DoGetString(object obj) {
                throw new NotImplementedException();
            }

            protected override UInt16? DoGetUInt16(object obj) {
                throw new NotImplementedException();
            }

            protected override UInt32? DoGetUInt32(object obj) {
                throw new NotImplementedException();
            }

            protected override UInt64? DoGetUInt64(object obj) {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Exposes a Binary column only as BinaryImpl, built from the nullable value the getter
        /// returns.
        /// </summary>
        sealed class BinaryPropertyBinding : PropertyBindingBase<Binary?> {
            public BinaryPropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override BinaryImpl DoGetBinary(object obj) {
                return new BinaryImpl(get(obj));
            }
        }

        sealed class BooleanPropertyBinding : PropertyBindingBase<Boolean?> {
            public BooleanPropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override bool? DoGetBoolean(object obj) {
                return get(obj);
            }
        }

        /// <summary>
        /// Reads a byte and also offers it widened to every larger integer type, signed and
        /// unsigned; SByte is not offered because values above 127, such as 200, would not fit.
        /// </summary>
        sealed class BytePropertyBinding : PropertyBindingBase<Byte?> {
            public BytePropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override Byte? DoGetByte(object obj) {
                return get(obj);
            }

            protected override Int16? DoGetInt16(object obj) {
                // A null value stays null; otherwise the cast unwraps the nullable and the byte
                // widens implicitly, so 200 comes back as 200 in each wider type.
                var val = DoGetByte(obj);
                if (val == null) {
                    return null;
                }
                return (Byte)val;
            }

            protected override Int32? DoGetInt32(object obj) {
                var val = DoGetByte(obj);
                if (val == null) {
                    return null;
                }
                return (Byte)val;
            }

            protected sealed override long? DoGetInt64(object obj) {
                var val = DoGetByte(obj);
                if (val == null) {
                    return null;
                }
                return (Byte)val;
            }

            protected sealed override UInt16? DoGetUInt16(object obj) {
                var val = DoGetByte(obj);
                if (val == null) {
                    return null;
                }
                return (Byte)val;
            }

            protected sealed override UInt32? DoGetUInt32(object obj) {
                var val = DoGetByte(obj);
                if (val == null) {
                    return null;
                }
                return (Byte)val;
            }

            protected sealed override UInt64? DoGetUInt64(object obj) {
                var val = DoGetByte(obj);
                if (val == null) {
                    return null;
                }
                return (Byte)val;
            }
        }

        /// <summary>
        /// Exposes a DateTime column only as DateTime, with no conversions.
        /// </summary>
        sealed class DateTimePropertyBinding : PropertyBindingBase<DateTime?> {
            public DateTimePropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override DateTime? DoGetDateTime(object obj) {
                return get(obj);
            }
        }

        /// <summary>
        /// Exposes a Decimal column only as Decimal.
        /// </summary>
        sealed class DecimalPropertyBinding : PropertyBindingBase<Decimal?> {
            public DecimalPropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }
            protected override Decimal? DoGetDecimal(object obj) {
                return get(obj);
            }
        }

        /// <summary>
        /// Exposes a Double column only as Double; nothing narrower is offered.
        /// </summary>
        sealed class DoublePropertyBinding : PropertyBindingBase<Double?> {
            public DoublePropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override Double? DoGetDouble(object obj) {
                return get(obj);
            }
        }

        /// <summary>
        /// Offers an Int16 value also as Int32 and Int64; unsigned types are not offered because
        /// negative values such as -1 would not fit.
        /// </summary>
        sealed class Int16PropertyBinding : PropertyBindingBase<Int16?> {
            public Int16PropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override Int16? DoGetInt16(object obj) {
                return get(obj);
            }

            protected override Int32? DoGetInt32(object obj) {
                // Null passes through as null; a value like -300 widens unchanged to Int32.
                var val = DoGetInt16(obj);
                if (val == null) {
                    return null;
                }
                return (Int16)val;
            }

            protected sealed override long? DoGetInt64(object obj) {
                var val = DoGetInt16(obj);
                if (val == null) {
                    return null;
                }

                return (Int16)val;
            }
        }

        /// <summary>
        /// Offers an Int32 value also as Int64, the only wider signed type.
        /// </summary>
        sealed class Int32PropertyBinding : PropertyBindingBase<Int32?> {
            public Int32PropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override Int32? DoGetInt32(object obj) {
                return get(obj);
            }

            protected sealed override long? DoGetInt64(object obj) {
                // Null passes through; 2147483647 becomes the same value as Int64.
                var val = DoGetInt32(obj);
                if (val == null) {
                    return null;
                }

                return (Int32)val;
            }
        }

        /// <summary>
        /// Int64 has no wider integer type, so only its own getter is overridden.
        /// </summary>
        sealed class Int64PropertyBinding : PropertyBindingBase<Int64?> {
            public Int64PropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override Int64? DoGetInt64(object obj) {
                return get(obj);
            }
        }

        /// <summary>
        /// Object-typed binding for references to other database objects; T is Object because the
        /// referenced class is not known here.
        /// </summary>
        sealed class ObjectPropertyBinding : PropertyBindingBase<Object> {
            public ObjectPropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override IObjectViewInternal DoGetObject(object obj) {
                // The property value is cast to IDbProxy, so a non-proxy value throws
                // InvalidCastException; a null reference yields null, and anything else is wrapped
                // as a query-processor object view.
                var proxy = (IDbProxy)get(obj);
                if (proxy != null) {
                    return CreateObjectProxyInternal(proxy);
                }
                return null;
            }
        }

        /// <summary>
        /// Offers an SByte value also as Int16, Int32 and Int64; unsigned types are not offered
        /// because -5 would not fit.
        /// </summary>
        sealed class SBytePropertyBinding : PropertyBindingBase<SByte?> {
            public SBytePropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override SByte? DoGetSByte(object obj) {
                return get(obj);
            }

            protected override Int16? DoGetInt16(object obj) {
                // Null stays null; -5 widens to -5 in each signed type.
                var val = DoGetSByte(obj);
                if (val == null) {
                    return null;
                }
                return (SByte)val;
            }

            protected override Int32? DoGetInt32(object obj) {
                var val = DoGetSByte(obj);
                if (val == null) {
                    return null;
                }
                return (SByte)val;
            }

            protected sealed override long? DoGetInt64(object obj) {
                var val = DoGetSByte(obj);
                if (val == null) {
                    return null;
                }
                return (SByte)val;
            }

        }

        /// <summary>
        /// Offers a Single value also as Double.
        /// </summary>
        sealed class SinglePropertyBinding : PropertyBindingBase<Single?> {
            public SinglePropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override Single? DoGetSingle(object obj) {
                return get(obj);
            }

            protected sealed override double? DoGetDouble(object obj) {
                // Widening is exact for the stored float, so 0.1f comes back as
                // 0.100000001490116..., not 0.1.
                var val = DoGetSingle(obj);
                if (val == null) {
                    return null;
                }

                return (Single)val;
            }
        }

        sealed class StringPropertyBinding : PropertyBindingBase<String> {
            public StringPropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override String DoGetString(object obj) {
                return get(obj);
            }
        }

        /// <summary>
        /// Offers a UInt16 value also as Int32, Int64, UInt32 and UInt64; Int16 is left out because
        /// 40000 exceeds its maximum of 32767.
        /// </summary>
        sealed class UInt16PropertyBinding : PropertyBindingBase<UInt16?> {
            public UInt16PropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override UInt16? DoGetUInt16(object obj) {
                return get(obj);
            }

            protected override Int32? DoGetInt32(object obj) {
                // Null stays null; 40000 widens to 40000 in each wider type.
                var val = DoGetUInt16(obj);
                if (val == null) {
                    return null;
                }
                return (UInt16)val;
            }

            protected sealed override long? DoGetInt64(object obj) {
                var val = DoGetUInt16(obj);
                if (val == null) {
                    return null;
                }
                return (UInt16)val;
            }

            protected sealed override uint? DoGetUInt32(object obj) {
                var val = DoGetUInt16(obj);
                if (val == null) {
                    return null;
                }
                return (UInt16)val;
            }

            protected sealed override ulong? DoGetUInt64(object obj) {
                var val = DoGetUInt16(obj);
                if (val == null) {
                    return null;
                }
                return (UInt16)val;
            }
        }

        /// <summary>
        /// Offers a UInt32 value also as Int64 and UInt64; Int32 is left out because values above
        /// 2147483647 would not fit.
        /// </summary>
        sealed class UInt32PropertyBinding : PropertyBindingBase<UInt32?> {
            public UInt32PropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override UInt32? DoGetUInt32(object obj) {
                return get(obj);
            }

            protected sealed override long? DoGetInt64(object obj) {
                // Null stays null; 4000000000 widens unchanged to Int64.
                var val = DoGetUInt32(obj);
                if (val == null) {
                    return null;
                }
                return (UInt32)val;
            }

            protected sealed override ulong? DoGetUInt64(object obj) {
                var val = DoGetUInt32(obj);
                if (val == null) {
                    return null;
                }
                return (UInt32)val;
            }
        }

        /// <summary>
        /// UInt64 has no wider integer type, so only its own getter is overridden.
        /// </summary>
        sealed class UInt64PropertyBinding : PropertyBindingBase<UInt64?> {
            public UInt64PropertyBinding(DbTypeCode typeCode, MethodInfo accessor, String targetTypeName)
                : base(typeCode, accessor, targetTypeName) {
            }

            protected override UInt64? DoGetUInt64(object obj) {
                return get(obj);
            }
        }

        /// <summary>
        /// Implements <see cref="ITypeBinding"/> interface.
        /// </summary>
        class TypeBindingImpl : TypeBinding {

            /// <summary>
            /// Factory for proxies of the loaded CLR type, fetched once in the constructor and used
            /// by CreateProxy.
            /// </summary>
            DbProxyFactory _proxyFactory;

            /// <summary>
            /// Constructor.
            /// </summary>
            public TypeBindingImpl(TypeDef typeDef, UInt16[] currentAndBaseLayoutIds) {
                // The loaded type serves twice: it selects the proxy factory and it is reflected
                // over for property getters.
                Type type = typeDef.TypeLoader.Load();

                _proxyFactory = ProxyMap.Instance.GetFactory(type);

                this.Name = typeDef.Name;
                this.LayoutId = typeDef.TableDef.LayoutId;
                // TypeDef must be assigned before BuildPropertyBindingList runs, because that
                // method reads TypeDef.PropertyDefs.
                this.TypeDef = typeDef;
                this.SetCurrentAndBaseLayoutIds(currentAndBaseLayoutIds);
                BuildPropertyBindingList(type);
            }

            /// <summary>
            /// Takes oid first and dbRef second, matching the factory's argument order.
            /// </summary>
            public IDbProxy CreateProxy(ulong oid, ulong dbRef) {
                return _proxyFactory(oid, dbRef);
            }

            /// <summary>
            /// The returned wrapper has no proxy or binding yet; its members that read the proxy
            /// throw NullReferenceException until Bind is called.
            /// </summary>
            protected override IObjectProxyInternal NewUninitializedInst() {
                return new DatabaseClassImpl();
            }

            /// <summary>
            /// Maps each DbTypeCode to its binding class; a code with no case throws
            /// ArgumentException naming the typeCode parameter.
            /// </summary>
            private static PropertyBinding CreateBindingForType(bool nullable, DbTypeCode typeCode, MethodInfo accessor, String targetTypeName) {
                switch (typeCode) {
                    case DbTypeCode.Binary:
                        return new BinaryPropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.Boolean:
                        return new BooleanPropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.Byte:
                        return new BytePropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.DateTime:
                        return new DateTimePropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.Decimal:
                        return new DecimalPropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.Double:
                        return new DoublePropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.Int16:
                        return new Int16PropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.Int32:
                        return new Int32PropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.Int64:
                        return new Int64PropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.Object:
                        return new ObjectPropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.SByte:
                        return new SBytePropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.Single:
                        return new SinglePropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.String:
                        return new StringPropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.UInt16:
                        return new UInt16PropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.UInt32:
                        return new UInt32PropertyBinding(typeCode, accessor, targetTypeName);

                    case DbTypeCode.UInt64:
                        return new UInt64PropertyBinding(typeCode, accessor, targetTypeName);

                    default:
                        throw new ArgumentException(String.Format("Invalid type code {0}.", typeCode), "typeCode");
                }
            }

            private static PropertyBinding BuildPropertyBinding(PropertyDef propertyDef, int index, Type dbObjectType) {
                // Looks for a public instance property with the PropertyDef's name; if none
                // exists, proxyProp is null and the next line throws NullReferenceException.
                var proxyProp = dbObjectType.GetProperty(propertyDef.Name, BindingFlags.Instance | BindingFlags.Public);
                PropertyBinding propertyBinding = CreateBindingForType(propertyDef.IsNullable, propertyDef.Type, proxyProp.GetGetMethod(), propertyDef.TargetTypeName);
                // Data index and binding index are separate: the third PropertyDef with
                // ColumnIndex 5 gets data index 5 and index 2.
                propertyBinding.SetDataIndex(propertyDef.ColumnIndex);
                propertyBinding.SetIndex(index);
                propertyBinding.SetName(propertyDef.Name);

                return propertyBinding;
            }

            private void BuildPropertyBindingList(Type dbObjectType) {
                // Select is lazy, so ToArray on the next line builds every binding eagerly in the
                // constructor, in PropertyDefs order, with each index equal to its array position.
                var propList = TypeDef.PropertyDefs.Select((prop, i) => BuildPropertyBinding(prop, i, dbObjectType));
                this.SetPropertyBindings(propList.ToArray());
            }
        }

        /// <summary>
        /// Builds a new binding on every call; nothing is cached here.
        /// </summary>
        public TypeBinding CreateTypeBinding(TypeDef typeDef, UInt16[] currentAndBaseLayoutIds) {
            return new TypeBindingImpl(typeDef, currentAndBaseLayoutIds);
        }

        public static IObjectProxyInternal CreateObjectProxyInternal(IDbProxy realObject) {
            // The low 16 bits of the object's reference select its type binding; for a reference
            // of 0x00001234_0000002A the mask gives 0x2A, so binding 42 is used.
            return new DatabaseClassImpl(realObject, Bindings.GetTypeBinding((int)realObject.DbGetReference() & 0xFFFF));
        }

        /// <summary>
        /// Implementation of <see cref="IObjectProxyInternal"/> interface. 
        /// Serves as an internal implementation of reflection-based access to 
        /// view-model objects.
        /// </summary>
        class DatabaseClassImpl : IObjectProxyInternal, IObjectSurrogate {
            /// <summary>
            /// Set together with _object, either by the two-argument constructor or by Bind.
            /// </summary>
            TypeBinding _typeBinding;
            IDbProxy _object;

            /// <summary>
            /// The proxy handed to property bindings as obj; their compiled getters cast it to the
            /// declaring type.
            /// </summary>
            public object RealObject {
                get {
                    return _object;
                }
            }

            /// <summary>
            /// Default constructor.
            /// </summary>
            public DatabaseClassImpl() { }

            /// <summary>
            /// Constructor.
            /// </summary>
            public DatabaseClassImpl(IDbProxy obj, TypeBinding typeBinding) {
                _object = obj;
                _typeBinding = typeBinding;
            }

            public void Bind(ulong dbRef, ulong oid, TypeBinding typeBinding) {
                // Bind receives dbRef before oid, while CreateProxy takes oid first; the arguments
                // are swapped here to match. The cast assumes a TypeBindingImpl; any other
                // TypeBinding makes the as-cast yield null and throws NullReferenceException.
                this._object = (typeBinding as TypeBindingImpl).CreateProxy(oid, dbRef);
                this._typeBinding = typeBinding;
            }

            /// <summary>
            /// The database reference of the wrapped proxy, as opposed to Identity, which is its
            /// oid.
            /// </summary>
            public ulong ThisHandle {
                get {
                    return _object.DbGetReference();
                }
            }

            public ITypeBinding TypeBinding {
                get {
                    return _typeBinding;
                }
            }

            public ulong Identity {
                get {
                    return _object.GetOid();
                }
            }

            public bool AssertEquals(IObjectViewInternal other) {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Each typed getter forwards to the property binding at the index with the wrapped
            /// proxy, so the types a column can be read as depend on that binding's class.
            /// </summary>
            public BinaryImpl? GetBinary(int index) {
                return _typeBinding.GetPropertyBinding(index).GetBinary(this.RealObject);
            }

            public bool? GetBoolean(int index) {
                return _typeBinding.GetPropertyBinding(index).GetBoolean(this.RealObject);
            }

            public byte? GetByte(int index) {
                return _typeBinding.GetPropertyBinding(index).GetByte(this.RealObject);
            }

            public DateTime? GetDateTime(int index) {
                return _typeBinding.GetPropertyBinding(index).GetDateTime(this.RealObject);
            }

            public decimal? GetDecimal(int index) {
                return _typeBinding.GetPropertyBinding(index).GetDecimal(this.RealObject);
            }

            public double? GetDouble(int index) {
                return _typeBinding.GetPropertyBinding(index).GetDouble(this.RealObject);
            }

            public short? GetInt16(int index) {
                return _typeBinding.GetPropertyBinding(index).GetInt16(this.RealObject);
            }

            public int? GetInt32(int index) {
                return _typeBinding.GetPropertyBinding(index).GetInt32(this.RealObject);
            }

            public long? GetInt64(int index) {
                return _typeBinding.GetPropertyBinding(index).GetInt64(this.RealObject);
            }

            public IObjectViewInternal GetObject(int index) {
                return _typeBinding.GetPropertyBinding(index).GetObject(this.RealObject);
            }

            public sbyte? GetSByte(int index) {
                return _typeBinding.GetPropertyBinding(index).GetSByte(this.RealObject);
            }

            public float? GetSingle(int index) {
                return _typeBinding.GetPropertyBinding(index).GetSingle(this.RealObject);
            }

            public string GetString(int index) {
                return _typeBinding.GetPropertyBinding(index).GetString(this.RealObject);
            }

            public ushort? GetUInt16(int index) {
                return _typeBinding.GetPropertyBinding(index).GetUInt16(this.RealObject);
            }

            public uint? GetUInt32(int index) {
                return _typeBinding.GetPropertyBinding(index).GetUInt32(this.RealObject);
            }

            public ulong? GetUInt64(int index) {
                return _typeBinding.GetPropertyBinding(index).GetUInt64(this.RealObject);
            }

            /// <summary>
            /// Two wrappers are equal only when both are DatabaseClassImpl and their oids match,
            /// even if they wrap different proxy instances or bindings.
            /// </summary>
            public override bool Equals(object obj) {
                var comparedObj = obj as DatabaseClassImpl;
                if (ReferenceEquals(comparedObj, null))
                    return false;
                return comparedObj.Identity == this.Identity;
            }

            /// <summary>
            /// Hashes the oid so that wrappers equal under Equals share a hash code.
            /// </summary>
            public override int GetHashCode() {
                return this.Identity.GetHashCode();
            }
        }
    }
}
