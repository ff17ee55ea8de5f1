namespace Starcounter.Tooling {
    /// <summary>
    /// Column access for a single table, keyed by column name.
    /// </summary>
    public interface ICrudHelper {
        string TableName { get; }

        /// <summary>
        /// Gets the handle used to read the specified column.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>UInt64.</returns>
        ulong GetGetter(string columnName);

        /// <summary>
        /// Gets the handle used to write the specified column.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>UInt64.</returns>
        ulong GetSetter(string columnName);

        /// <summary>
        /// The row is addressed by its id and reference pair, as the native calls expect.
        /// </summary>
        object GetValue(ulong dbId, ulong dbRef, string columnName);
        /// <summary>
        /// The value has to match the column's storage type as mapped by DataType.
        /// </summary>
        void SetValue(ulong dbId, ulong dbRef, string columnName, object value);

        /// <summary>
        /// Determines whether the specified column name has setter.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns><c>true</c> if the specified column name has setter; otherwise, <c>false</c>.</returns>
        bool HasSetter(string columnName);

        /// <summary>
        /// Determines whether the specified column name has getter.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns><c>true</c> if the specified column name has getter; otherwise, <c>false</c>.</returns>
        bool HasGetter(string columnName);
    }
}
