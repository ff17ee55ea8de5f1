// Stand-in for the query processor: what the host plugs in (dependencies, thread data, the
// binding builder, the enumerator schedulers) and the entry points it calls.
using System;
using Starcounter.Binding;
using Starcounter.BluestarFFI;
using Starcounter.Query;
using Starcounter.Query.Sql;
using Starcounter.QueryProcessor.Interfaces;

namespace Starcounter.QueryProcessor
{
    public interface IThreadData
    {
        ulong ContextHandle { get; }
        MetalayerContext Context { get; }
        int inTransactionScope_ { get; }
    }

    public interface IStaticDependencies
    {
        IThreadData ThreadData { get; }
        string DatabaseNameLower { get; }
        void TransactIgnoreHooks(Action a);
        void RunDDLTransaction(Action a);
    }

    public static class StaticDependencies
    {
        public static IStaticDependencies Current { get; set; }
    }

    public static class StaticBindingBuilder
    {
        public static IBindingBuilder Current { get; set; }
    }

    public static class StaticSqlEnumeratorSchedulerFactory
    {
        public static ISqlEnumeratorSchedulerFactory Current { get; set; }
    }

    public static class QueryModule
    {
        /// <summary>
        /// The stand-in needs no schedulers or temporary files set up.
        /// </summary>
        public static void Initiate(int schedulerCount, string tempDirectory)
        {
        }

        /// <summary>
        /// The type definitions that table names in queries resolve against.
        /// </summary>
        public static void UpdateSchemaInfo(string databaseNameLower, TypeDef[] typeDefs, bool clear)
        {
            Schema.Register(typeDefs, clear);
        }
    }

    public static class Db
    {
        /// <summary>
        /// Parses (or takes from the cache) and runs the statement. A fast query rejects literals
        /// with 7029; a slow one accepts them.
        /// </summary>
        public static QueryResultRowsImpl<T> FullQueryProcess<T>(string query, bool slowSQL, object unused, object[] values)
        {
            var statement = SqlStatement.Parse(query);
            if (!slowSQL && statement.HasLiterals)
                throw ErrorCodes.ErrorCode.ToException(7029);
            return statement.Run<T>(values ?? new object[0]);
        }
    }
}

namespace Starcounter.QueryProcessor.Interfaces
{
    public interface ISqlEnumeratorScheduler
    {
        object NrScheduledDisposesObj { get; }
        SqlEnumCache SqlEnumCache { get; }
        uint NrScheduledDisposes { get; set; }
        void Run(Action a);
    }

    public interface ISqlEnumeratorSchedulerFactory
    {
        ISqlEnumeratorScheduler Scheduler { get; }
        GlobalQueryCache GlobalCache { get; }
        void InvalidateGlobalAndCurrentContextCache(ulong generation);
    }
}

namespace Starcounter.Binding
{
    public interface IBindingBuilder
    {
        TypeBinding CreateTypeBinding(TypeDef typeDef, ushort[] currentAndBaseLayoutIds);
    }
}
