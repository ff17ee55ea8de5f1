using System;

namespace Starcounter.Database
{
	/// <summary>
	/// Base interface for database classes, i.e. all proxy objects.
	/// </summary>
	public interface IDbProxy : IEquatable<IDbProxy> {
		/// <summary>
		/// Gets an unique ID of the object, which will never be reused if the object gets deleted.
		/// </summary>
		/// <returns></returns>
		ulong DbGetReference();

		/// <summary>
		/// Gets identity of this database object.
		/// </summary>
		/// <returns></returns>
		[Obsolete("Use the GetOid method instead.")]
		ulong DbGetIdentity();

		/// <summary>
		/// Gets a temporarily ID of this database object, which can be used to retrieve it..
		/// </summary>
		/// <returns></returns>
		/// <remarks>The OID must be used immediately. For example, it cannot be passed to
		/// a stored procedure.</remarks>
		ulong GetOid();

		/// <summary>
		/// Gets object type ID for this database object.
		/// </summary>
		/// <returns></returns>
		ushort DbGetTypeId();

		/// <summary>
		/// Deletes this database object instance.
		/// </summary>
		void DbDelete();
	} // end of interface IDbProxy
} // end of namespace Starcounter.Database
