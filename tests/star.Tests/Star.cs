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

    public (int Exit, string Out, string Error) Run(string input, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "star.dll"));
        foreach (var a in args)
            info.ArgumentList.Add(a);
        using var p = Process.Start(info);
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

    public string Path_(string name) => System.IO.Path.Combine(Folder, name);

    public void Dispose()
    {
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
