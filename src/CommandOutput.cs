using System;
using System.Diagnostics;
using Serilog;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// The standard output of a short-lived program, for the readers that parse a command's text.
/// </summary>
internal static class CommandOutput
{
    private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Runs <paramref name="fileName"/> and returns what it printed, or <c>null</c> when it cannot
    /// start, fails without output, or does not finish in time.
    /// </summary>
    /// <param name="fileName">The program, found on PATH.</param>
    /// <param name="arguments">Each goes to the program whole, tabs and newlines included.</param>
    public static string? Run(string fileName, params string[] arguments)
    {
        // The arguments fill ArgumentList, which hands each one on as it is, never split on whitespace.
        var startInfo = new ProcessStartInfo(fileName, arguments)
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
                return null;
            }

            // Standard output is read in the background while the wait runs, so neither a full pipe
            // nor a program that stalls with its output open can outlast the timeout.
            var reading = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(CallTimeout))
            {
                // Kill(true) ends the whole process tree, not just the program.
                process.Kill(true);
                Log.Warning("{Program} did not finish within {Timeout}s", fileName, CallTimeout.TotalSeconds);
                return null;
            }

            var output = reading.Result;
            // A non-zero exit that still printed something keeps it.
            if (process.ExitCode != 0 && output.Length == 0)
            {
                Log.Warning("{Program} failed with exit code {ExitCode}", fileName, process.ExitCode);
                return null;
            }

            return output;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not run {Program}", fileName);
            return null;
        }
    }
}
