namespace Starcounter.Database
{
	/// <summary>
	/// Provide database object related services.
	/// </summary>
	/// <remarks>
	/// We always assume objects provided here belongs to the underlying database context.
	/// </remarks>
    public interface IDatabaseObjectContext {
        /// <summary>
        /// Insert a proxy object.
        /// </summary>
        /// <typeparam name="T">Type of proxy object to insert.</typeparam>
        /// <returns></returns>
        T Insert<T>() where T : class;

        /// <summary>
        /// Delete specified database object.
        /// </summary>
        /// <param name="obj"></param>
        void Delete(object obj);

        /// <summary>
        /// Get proxy object by Starcounter object id.
        /// </summary>
        /// <typeparam name="T">Type of database object.</typeparam>
        /// <param name="oid">Starcounter object id.</param>
        /// <returns></returns>
        T Get<T>(ulong oid);

        /// <summary>
        /// Get Starcounter object id for given proxy object.
        /// </summary>
        /// <param name="databaseObject">Proxy object.</param>
        /// <returns>Starcounter object id.</returns>
        ulong GetOid(object databaseObject);

        /// <summary>
        /// Determine if two proxy objects equals.
        /// </summary>
        /// <param name="objA"></param>
        /// <param name="objB"></param>
        /// <returns>True if objA equals objB.</returns>
        bool Equals(object objA, object objB);
    }
}
