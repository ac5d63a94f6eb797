using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Versioning;
using Serilog;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// Sessions, read from <c>who(1)</c>.
/// </summary>
[SupportedOSPlatform("linux")]
internal class LinuxSessionProbe : ISessionProbe
{
    private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(5);

    public IReadOnlyList<string> LoggedInUsers()
    {
        var output = Run();
        // Failure, timeout and no output all give an empty list without parsing.
        return output.Length > 0 ? WhoSessions.Parse(output) : [];
    }

    private static string Run()
    {
        var startInfo = new ProcessStartInfo("who")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        try
        {
            using var process = Process.Start(startInfo);
            if (process == null)
            {
                return string.Empty;
            }

            // Standard output is read in the background while the wait runs, so neither a full pipe
            // nor a who that stalls with its output open can outlast the timeout.
            var reading = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(CallTimeout))
            {
                // Kill(true) ends the whole process tree, not just who.
                process.Kill(true);
                Log.Warning("who did not finish within {Timeout}s - no logged-in user in this report", CallTimeout.TotalSeconds);
                return string.Empty;
            }

            var output = reading.Result;
            // A non-zero exit that still printed sessions keeps them.
            return process.ExitCode == 0 || output.Length > 0 ? output : string.Empty;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not run who");
            return string.Empty;
        }
    }
}
