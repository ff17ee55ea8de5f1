/*
 * Starts long-running star processes (start, failover-standby, starservice) and follows the engine
 * they host through a marker file, db/db.<marker>, that holds its process id. Each test runs
 * client commands against the running engine, stops the host with SIGTERM through Star.Terminate,
 * and expects the engine to be gone. Liveness is read from /proc, so these checks depend on Linux.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class HostedServiceTests
{
    static int? EnginePid(Star star, string marker = "ready")
    {
        try
        {
            var pid = int.Parse(File.ReadAllText(star.Path_("db/db." + marker)).Trim());
            // The state letter follows the last ')' in /proc/<pid>/stat, because the command name
            // in parentheses may contain spaces. A zombie ('Z') counts as not running, just like a
            // missing stat file.
            return File.Exists("/proc/" + pid + "/stat") && File.ReadAllText("/proc/" + pid + "/stat").Split(')')[^1].Trim()[0] != 'Z' ? pid : null;
        }
        catch (IOException)
        {
            // A marker file that is missing or unreadable means no engine yet.
            return null;
        }
    }

    static int WaitForEngine(Star star, string marker = "ready")
    {
        // 600 polls of 50 ms give an engine about 30 seconds to write its marker.
        for (var i = 0; i < 600; i++)
        {
            if (EnginePid(star, marker) is int pid)
                return pid;
            Thread.Sleep(50);
        }
        throw new TimeoutException("no engine " + marker);
    }

    [Fact]
    public void StartRunsTheDatabaseUntilStoppedAndClientsUseIt()
    {
        using var star = new Star();
        star.Run(null, "new", "db");
        using var host = star.Start("star", "start", "db");
        var engine = WaitForEngine(star);
        var list = star.Run(null, "list", "table", "db", "-s");
        Assert.Equal(0, list.Exit);
        Assert.Contains("Starcounter.Metadata.RawView", list.Out);
        // After the client has run, the same engine process is still the one the marker names.
        Assert.Equal(engine, EnginePid(star));
        Star.Terminate(host);
        Assert.Null(EnginePid(star));
    }

    [Fact]
    public void StandbyKeepsClientsWaitingUntilActivated()
    {
        using var star = new Star();
        star.Run(null, "new", "db");
        using var standby = star.Start("star", "failover-standby", "db", "1");
        WaitForEngine(star, "standby");
        var client = Task.Run(() => star.Run(null, "list", "table", "db", "-s"));
        // After 1.5 seconds the client must still be blocked on the standby.
        Thread.Sleep(1500);
        Assert.False(client.IsCompleted);
        // Pumping alone must not release the waiting client; only activation does.
        Assert.Equal(0, star.Run(null, "failover-pump", "db").Exit);
        Assert.False(client.IsCompleted);
        Assert.Equal(0, star.Run(null, "failover-activate", "db").Exit);
        Assert.True(client.Wait(60000));
        Assert.Contains("Starcounter.Metadata.RawView", client.Result.Out);
        Star.Terminate(standby);
        Assert.Null(EnginePid(star));
        // Once the standby is stopped, failover-pump has nothing to reach and must fail.
        Assert.NotEqual(0, star.Run(null, "failover-pump", "db").Exit);
    }

    [Fact]
    public void StarserviceRunsTheServiceUntilStopped()
    {
        using var star = new Star();
        star.Run(null, "new", "db");
        using var service = star.Start("starservice", "--DatabasePath", "db");
        WaitForEngine(star);
        Assert.Equal(0, star.Run(null, "list", "table", "db").Exit);
        Star.Terminate(service);
        Assert.Null(EnginePid(star));
    }
}
