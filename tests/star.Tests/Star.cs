using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Runs the built star program in a folder of its own, as a user would from a shell.
/// </summary>
public sealed class Star : IDisposable
{
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "star-" + Path.GetRandomFileName());

    public Star() => Directory.CreateDirectory(Folder);

    /// <summary>
    /// Starts a program of the build (star or starservice) in the folder.
    /// </summary>
    public Process Start(string program, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
        foreach (var a in args)
            info.ArgumentList.Add(a);
        return Process.Start(info);
    }

    public (int Exit, string Out, string Error) Run(string input, params string[] args)
    {
        using var p = Start("star", args);
        var error = p.StandardError.ReadToEndAsync();
        if (input != null)
            p.StandardInput.Write(input);
        p.StandardInput.Close();
        var output = p.StandardOutput.ReadToEnd();
        if (!p.WaitForExit(120000))
        {
            p.Kill(true);
            throw new TimeoutException("star " + string.Join(" ", args));
        }
        return (p.ExitCode, output, error.Result);
    }

    /// <summary>
    /// Stops a started program the way Ctrl+C or a service manager does.
    /// </summary>
    public static void Terminate(Process p)
    {
        Process.Start("kill", new[] { "-TERM", p.Id.ToString() }).WaitForExit();
        if (!p.WaitForExit(60000))
            p.Kill(true);
    }

    public string Path_(string name) => System.IO.Path.Combine(Folder, name);

    public void Dispose()
    {
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
