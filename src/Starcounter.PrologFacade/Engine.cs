/*
 * Starts an embedded SWI-Prolog engine, loads a schema into it and runs SQL text through
 * predicates in the Prolog module "sql". Initialize must be called first: on Linux it consults the
 * Prolog source under the installation path, and on other platforms it boots a saved state file,
 * which must exist. LoadSchema and RunQuery both go through make_swi_prolog_call, which checks
 * initialization, gives the calling thread a Prolog engine for the call if it lacks one, and runs
 * the work inside a frame. RunQuery hands the first solution's output terms to a caller-supplied
 * callback.
 */
using SbsSW.SwiPlCs;
using SbsSW.SwiPlCs.Exceptions;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Starcounter.PrologFacade
{
    public static class Engine
    {
        private const string SwiStateName = "sqlparser.prc";
        private const string PrologFile = "sqlparser/sql.pl";

        /// <summary>
        /// Both argument sets share "-q" and "--nosignals"; this variant loads the Prolog source
        /// file instead of a saved state.
        /// </summary>
        private static string[] GetPlEngineFileArgs(string installationPath)
        {
            return new[] { "-q", "--nosignals", Path.Combine(installationPath, PrologFile) };
        }

        public static void Initialize(string installationPath)
        {
            var args = (
                    RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
                    ? GetPlEngineFileArgs(installationPath)
                    : GetPlEngineSwiStateArgs(installationPath)
                );
            PlEngine.Initialize(args);
        }

        /// <summary>
        /// "-x" boots the engine from the saved state; the file is checked first so that a missing
        /// state surfaces as a FileNotFoundException naming the full path.
        /// </summary>
        private static string[] GetPlEngineSwiStateArgs(string installationPath)
        {
            var pathToSwiStateFile = Path.Combine(installationPath, SwiStateName);
            if (!File.Exists(pathToSwiStateFile))
            {
                throw new FileNotFoundException(@"SQL parser state file """ + pathToSwiStateFile + @""" is not found!", pathToSwiStateFile);
            }

            return new[] { "-q", "--nosignals", "-x", pathToSwiStateFile };
        }

        public static void LoadSchema(string schemaFilePath)
        {
            make_swi_prolog_call(() =>
            {
                PlQuery.PlCall(
                    "sql",
                    "load_schema",
                    new PlTermV(PlTerm.PlString(schemaFilePath)));
            });
        }

        public delegate void QueryResultProcessor(Term varNumTerm, Term typedefTerm, Term execInfoTerm, Term errTerm);
        /// <summary>
        /// The callback runs inside the Prolog frame, so the Terms it receives should be fully read
        /// before it returns.
        /// </summary>
        public static void RunQuery(string databaseId, string query, QueryResultProcessor result_processor)
        {
            make_swi_prolog_call(() =>
            {
                // Only slots 0 and 1 are bound as inputs; slots 2 to 5 stay unbound for sql1 to
                // fill in as the results passed to the callback.
                var arg = new PlTermV(6);
                arg[0] = PlTerm.PlString(databaseId);
                arg[1] = PlTerm.PlString(query);
                using (var q = new PlQuery("sql", "sql1", arg))
                {
                    // Only the first solution is used; if sql1 yields none, First throws
                    // InvalidOperationException.
                    var res = q.Solutions.First();
                    result_processor(
                        new Term(res[2]),
                        new Term(res[3]),
                        new Term(res[4]),
                        new Term(res[5]));
                }
            });
        }

        private static object _lock = new object();

        private static void make_swi_prolog_call(Action call)
        {
            if (!PlEngine.IsInitialized)
                throw new PlLibException("PL lib is not initialized");

            // PlThreadSelf returns -1 on a thread with no Prolog engine, so "attach" is true when
            // one already exists; otherwise an engine is attached for this call only and destroyed
            // in the finally.
            var attach = (PlEngine.PlThreadSelf() != -1);

            try
            {
                // for threads new engine needs to be created
                if (!attach)
                    PlEngine.PlThreadAttachEngine();

                // from here on mimic prolog thread
                using (new PlFrame()) // everything goes on swi prolog stack which will be trimmed at exit of frame
                {
                    try
                    {
                        call();
                    }
                    catch (PlException cf)
                    {
                        // Prolog errors are rethrown as PlLibException carrying the Prolog error
                        // text, the same type used for the not-initialized case.
                        throw new PlLibException(cf.ToString());
                    }
                } // note we will first close frame and then the thread
            }
            finally
            {
                // for thread if engine is created, it needs to be destroyed 
                if (!attach)
                    PlEngine.PlThreadDestroyEngine();
            }
        }
    }
}
