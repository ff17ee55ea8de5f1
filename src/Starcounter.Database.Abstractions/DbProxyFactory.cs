namespace Starcounter.Database {
    /// <summary>
    /// Factory for creating database proxy objects.
    /// </summary>
    /// <param name="dbId"></param>
    /// <param name="dbRef"></param>
    /// <returns>IDbProxy implementation.</returns>
    public delegate IDbProxy DbProxyFactory(ulong dbId, ulong dbRef);
}
