namespace Starcounter.Database {
    /// <summary>
    /// Execute DDL expressed in StarcounterSQL.
    /// </summary>
    /// <remarks>
    /// This interface provides a simple way to drive the database schema
    /// using StarcounterSQL. Typically this will be used to modify
    /// the schema at runtime, for example "CREATE TABLE ...".
    /// </remarks>
    public interface IDdlExecutor {
        /// <summary>
        /// Execute DDL statement.
        /// </summary>
        /// <param name="ddlStatement"></param>
        void Execute(string ddlStatement);
    }
}
