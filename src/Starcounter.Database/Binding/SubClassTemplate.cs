/*
 * Shows the shape of a database proxy: a sealed subclass of ParentDatabaseClass that keeps an
 * object id and a database reference. It forwards identity, type id and delete calls to DbCrud,
 * reads and writes its property through DbCrud, and compares instances by object id alone.
 */
using Starcounter.Database.Data;
using System;

namespace Starcounter.Database.Binding
{
    internal sealed class SubClassTemplate : ParentDatabaseClass, IDbProxy, IEquatable<IDbProxy>
    {
        internal ulong __oid;
        internal ulong __dbRef;

        public SubClassTemplate(ulong oid, ulong dbRef)
        {
            // Example: (5, 0) keeps oid 5 and looks up the reference; (5, 7) stores both values;
            // an oid of 0 ignores dbRef and takes both values from DbCrud.Create.
            if (oid != default) {
                __oid = oid;
                __dbRef = dbRef != default ? dbRef : DbImpl.Statics.LookupReference(oid);
            }
            else {
                DbCrud.Create(out __oid, out __dbRef, 10ul);
            }
        }

        /// <summary>
        /// Hashing and equality both use __oid only, which keeps them consistent with each other.
        /// </summary>
        public override int GetHashCode()
        {
            return __oid.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return DbEquals(obj as IDbProxy);
        }

        ulong IDbProxy.DbGetReference()
        {
            return __dbRef;
        }

        ulong IDbProxy.DbGetIdentity()
        {
            return __oid;
        }

        ulong IDbProxy.GetOid()
        {
            return __oid;
        }

        ushort IDbProxy.DbGetTypeId()
        {
            return DbCrud.GetTypeId(__oid, __dbRef);
        }

        void IDbProxy.DbDelete()
        {
            DbCrud.Delete(__oid, __dbRef);
        }

        bool IEquatable<IDbProxy>.Equals(IDbProxy other)
        {
            return DbEquals(other);
        }

        public override long PropLong
        {
            get
            {
                return DbCrud.GetLong(__oid, __dbRef, 21);
            }
            set
            {
                DbCrud.SetLong(__oid, __dbRef, 21, value);
            }
        }

        internal bool DbEquals(IDbProxy other)
        {
            // A null other, or an object that is not an IDbProxy, compares as oid 0.
            var otherOid = (other != null) ? other.GetOid() : default(ulong);
            return __oid == otherOid;
        }
    }
}
