/*
 * Runs a dump unload in-process by calling the dump program's Main with the unload verb and the
 * database and file switches, each followed by a full path. Main's return value becomes the exit
 * code.
 */
using System;
using System.IO;

using Dump = Starcounter.Dump.Program;

namespace DotnetStar
{
    internal class DumpUnloadCliCommand
    {
        private readonly UnloadReloadContext context;
        public const string DumpUnloadArgument = "unload";

        public DumpUnloadCliCommand(UnloadReloadContext unloadContext)
        {
            this.context = unloadContext ?? throw new ArgumentNullException(nameof(unloadContext));
        }

        public int Execute()
        {
            // Relative paths are made absolute against the current working directory before being
            // passed.
            return Dump.Main(new[] { DumpUnloadArgument, UnloadReloadContext.DumpDatabaseArgument, Path.GetFullPath(this.context.DatabasePath), UnloadReloadContext.DumpFileArgument, Path.GetFullPath(this.context.FilePath)});
        }
    }
}
