/*
 * Runs a dump reload in-process by calling the dump program's Main with the reload verb and the
 * database and file switches, each followed by a full path. Main's return value becomes the exit
 * code.
 */
using System;
using System.IO;

using Dump = Starcounter.Dump.Program;

namespace DotnetStar
{
    internal class DumpReloadCliCommand
    {
        private readonly UnloadReloadContext context;
        public const string DumpReloadArgument = "reload";
        public DumpReloadCliCommand(UnloadReloadContext reloadContext)
        {
            this.context = reloadContext ?? throw new ArgumentNullException(nameof(reloadContext));
        }

        public int Execute()
        {
            // Relative paths are made absolute against the current working directory before being
            // passed.
            return Dump.Main(new string[]{ DumpReloadArgument, UnloadReloadContext.DumpDatabaseArgument, Path.GetFullPath(this.context.DatabasePath), UnloadReloadContext.DumpFileArgument, Path.GetFullPath(this.context.FilePath)});
        }
    }
}
