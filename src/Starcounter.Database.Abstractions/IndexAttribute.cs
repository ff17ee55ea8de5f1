using System;

namespace Starcounter.Database {
	/// <summary>
	/// Specify a database index.
	/// </summary>
	/// <remarks>
	/// Must be applied to one or more properties of a given database object class.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public sealed class IndexAttribute : Attribute {
		/// <summary>
		/// Unique index.
		/// </summary>
		public bool Unique { get; set; }

		/// <summary>
		/// Descending index.
		/// </summary>
		public bool Descending { get; set; }
	} // end of class IndexAttribute
} // end of namespace Starcounter.Database
