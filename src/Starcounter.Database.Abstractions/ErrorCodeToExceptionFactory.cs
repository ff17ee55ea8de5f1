/*
 * Reports the product version of the assembly containing this factory as StarcounterVersion. The
 * static constructor reads it once from the assembly file's version info, and later reads reuse
 * that cached string.
 */
using System.Diagnostics;
using System.Reflection;
using Starcounter.ErrorCodes;

namespace Starcounter.Database
{
    /// <inheritdoc/>
    internal class ErrorCodeToExceptionFactory : ExceptionFactory
    {
        private static readonly string StarcounterProductVersion;

        static ErrorCodeToExceptionFactory()
        {
            StarcounterProductVersion = FileVersionInfo.GetVersionInfo(typeof(ErrorCodeToExceptionFactory).Assembly.Location).ProductVersion;
        }

        /// <inheritdoc/>
        public override string StarcounterVersion => StarcounterProductVersion;
    }
}
