/*
 * Declares a disposable instance connection reporting how many contexts it has.
 */
using System;

namespace Starcounter.Database.Hosting.Abstractions
{
    interface IInstanceConnection : IDisposable
    {
        uint ContextCount { get; }
    }
}
