/*
 * Declares a disposable database engine that exposes its SystemInstanceInfo.
 */
using Starcounter.Database.Bluestar.Abstractions;
using System;

namespace Starcounter.Database.Hosting.Abstractions
{
    interface IDatabaseEngine:IDisposable
    {
        SystemInstanceInfo Instance { get; }
    }
}
