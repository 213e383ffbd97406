using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Runs the player as README does, in a new process, and keeps its exit code and output.
/// </summary>
public class PlayerRun
{
    public static readonly string DataDirectory = Path.Combine(AppContext.BaseDirectory, "data");

    public int exitCode;
    public string output;

    public PlayerRun(params string[] args)
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet");
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        foreach (string arg in args)
        {
            info.ArgumentList.Add(arg);
        }
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;
        using (Process process = Process.Start(info))
        {
            string error = process.StandardError.ReadToEndAsync().Result;
            output = process.StandardOutput.ReadToEnd() + error;
            process.WaitForExit();
            exitCode = process.ExitCode;
        }
    }
}
