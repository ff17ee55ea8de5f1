/*
 * Supplies the query processor with its host services through IStaticDependencies: helper SQL run
 * through the database context, logging through an ILogger, running actions inside a context
 * transaction, deleting and identifying database objects by their proxy, and locating the
 * installation directory. TransactIgnoreHooks reuses the thread's context from
 * AmbientContext.Scope when one is set and otherwise takes and disposes its own.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Starcounter.Database.Data;
using Starcounter.ErrorCodes;
using Starcounter.QueryProcessor;
using Dependency = Starcounter.QueryProcessor.Db;

namespace Starcounter.Database.Level1QPBridge {
    internal class Dependencies : IStaticDependencies {
        private readonly ILogger _logger;
        private readonly IDatabaseContext _databaseContext;

        public IThreadData ThreadData { get; } = new ThreadDataStub();
        /// <summary>
        /// True on Windows and Linux, false on any other platform such as macOS.
        /// </summary>
        public bool UseNativeFilters { get; } = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

        /// <summary>
        /// Connects query processor with server.
        /// </summary>
        /// <param name="databaseContext"></param>
        /// <param name="logger"></param>
        public Dependencies(IDatabaseContext databaseContext, ILogger logger) {
            // Both dependencies are required, so a null argument fails at construction rather than
            // at first use.
            _databaseContext = databaseContext ?? throw new ArgumentNullException(nameof(databaseContext));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public string SimpleSqlQuery(string query, params object[] values) {
            // First() will be evaluated fully, and the result (string) is returned,
            // so the enumerable itself isn't needed any more.
            return ((ISqlContext)_databaseContext).Sql<string>(query, values).FirstOrDefault();
        }

        public void LogDebugSqlMessage(string message) {
            _logger.LogDebug(message);
        }

        public void LogExceptionSql(Exception exception, string message) {
            _logger.LogError($"{message} {exception}");
        }

        public void LogWarningSqlMessage(string message) {
            _logger.LogWarning(message);
        }

        public void LogWarningSqlMessage(string message, bool logApplicationName) {
            String application_name = null;
            String modified_message = message;

            if (logApplicationName && application_name != null) {
                modified_message = message + Environment.NewLine + " Application: " + application_name;
            }

            LogWarningSqlMessage(modified_message);
        }

        public void TransactIgnoreHooks(Action a) {
            // Inside AmbientContext.Scope the action runs in that scope's context; otherwise a
            // context is taken for this call alone and disposed afterwards.
            if (AmbientContext.Set) {
                AmbientContext.Current.Transact(_ => a(), null);
            }
            else {
                // If no transaction is already pending, a new transaction is started.
                using (var context = Context.Take()) {
                    context.Transact(_ => a(), null);
                }
            }
        }

        public void RunDDLTransaction(Action a) {
            // Refuses to run the action while the thread data reports a nonzero transaction-scope
            // count, throwing the exception for error code 4266.
            if (ThreadData.inTransactionScope_ != 0) {
                throw ErrorCode.ToException(4266u);
            }
            a();
        }

        public void Delete(object o) {
            ((IDbProxy)o).DbDelete();
        }

        public bool IsDatabaseObject(object o) {
            return o is IDbProxy;
        }

        public ulong GetObjectNo(object o) {
            // The oid comes from the database context, which must implement IDatabaseObjectContext
            // for the cast to succeed.
            return ((IDatabaseObjectContext)_databaseContext).GetOid(o);
        }

        // This is intentionally just an empty string for now.
        public string DatabaseNameLower => "";

        public string InstallationDirectory {
            get {
                // Directory of the assembly that defines IStaticDependencies.
                return System.IO.Path.GetDirectoryName(typeof(IStaticDependencies).GetTypeInfo().Assembly.Location);
            }
        }

        public void cm3_yieldc() { }

        public void SetYieldBlock() { }

        public void ReleaseYieldBlock() { }

        public void StartSQLProfiler() { }

        public void StopSQLProfiler() { }

        public Type DbExceptionType => typeof(Exception);
    }
}
