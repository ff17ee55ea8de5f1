/*
 * Enumerates the options for how a database is started, stopped and opened.
 */
namespace Starcounter.Database.Hosting
{
    enum DatabaseStartMode
    {
        RequireStarted,
        StartIfNotRunning,
        StartExclusive
    }

    enum DatabaseStopMode
    {
        IfWeStarted,
        Never
    }

    enum DatabaseOpenMode
    {
        Open,
        CreateIfNotExists
    }
}
