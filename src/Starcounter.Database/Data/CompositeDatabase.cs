/*
 * Combines separate object, change-tracking, SQL and query-processor services behind one internal
 * database context. Each explicitly implemented interface member forwards to the matching service.
 * Because the members are explicit, callers reach them only through the interface types.
 */
using Starcounter.Database.Abstractions;
using Starcounter.Database.ChangeTracking;
using System;

namespace Starcounter.Database.Data
{
    internal class CompositeDatabase : IInternalDatabaseContext
    {
        private readonly IDatabaseObjectContext db;
        private readonly IChangeTracker tracker;
        private readonly ISqlContext sql;
        private readonly IQueryProcessor qp;

        /// <summary>
        /// Each dependency is required, and a null argument throws ArgumentNullException naming
        /// that parameter, so the forwarding members never see a null service.
        /// </summary>
        public CompositeDatabase(IDatabaseObjectContext databaseContext, IChangeTracker changeTracker, ISqlContext sqlContext, IQueryProcessor queryProcessor)
        {
            db = databaseContext ?? throw new ArgumentNullException(paramName: nameof(databaseContext));
            tracker = changeTracker ?? throw new ArgumentNullException(paramName: nameof(changeTracker));
            sql = sqlContext ?? throw new ArgumentNullException(paramName: nameof(sqlContext));
            qp = queryProcessor ?? throw new ArgumentNullException(paramName: nameof(queryProcessor));
        }

        IChangeTracker IDatabaseContext.ChangeTracker => tracker;

        IQueryProcessor IInternalDatabaseContext.QueryProcessor => qp;

        void IDatabaseObjectContext.Delete(object obj) => db.Delete(obj);

        bool IDatabaseObjectContext.Equals(object objA, object objB) => db.Equals(objA, objB);

        T IDatabaseObjectContext.Get<T>(ulong oid) => db.Get<T>(oid);

        ulong IDatabaseObjectContext.GetOid(object databaseObject) => db.GetOid(databaseObject);

        T IDatabaseObjectContext.Insert<T>() => db.Insert<T>();

        /// <summary>
        /// The values array is passed on as the params array itself, not wrapped as a single
        /// argument.
        /// </summary>
        ISqlResult<T> ISqlContext.Sql<T>(string query, params object[] values) => sql.Sql<T>(query, values);
    }
}
