using System;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Monitor.Agent.Services.Linux;
using Serilog;
using Serilog.Events;

namespace Monitor.Agent;

/// <summary>
/// The agent's start: reads every report on a fixed tick until it is stopped, and writes each one
/// to standard output as a line of JSON that names its kind.
/// </summary>
[SupportedOSPlatform("linux")]
internal static class Program
{
    private static readonly TimeSpan TickInterval = TimeSpan.FromSeconds(5);

    private static async Task Main()
    {
        // Every log level goes to standard error, so standard output holds only reports.
        Log.Logger = new LoggerConfiguration()
            .WriteTo.Console(standardErrorFromLevel: LogEventLevel.Verbose)
            .CreateLogger();

        // One instance of each serves every tick: the resource service keeps its CPU baseline on
        // the instance, so a new one would measure each tick against a fresh window instead of
        // against the tick before.
        var hardware = new LinuxHardwareService();
        var software = new LinuxSoftwareService();
        var processes = new LinuxProcessService();
        var resources = new LinuxResourceService();
        var serviceStates = new LinuxServiceStateService();
        var serviceInventory = new LinuxServiceInventoryService();
        var sessions = new LinuxSessionProbe();

        using var timer = new PeriodicTimer(TickInterval);
        do
        {
            Write("hardware", hardware.GetInfo());
            Write("software", software.GetInfo());
            Write("processes", processes.GetInfo());
            Write("resources", resources.GetInfo());
            Write("service states", serviceStates.GetInfo());
            Write("service inventory", serviceInventory.GetInfo());
            Write("logged-in users", sessions.LoggedInUsers());
        }
        while (await timer.WaitForNextTickAsync());
    }

    private static void Write(string kind, object report)
    {
        // The report is typed object, so the serializer writes all of its runtime type's properties.
        Console.Out.WriteLine(JsonSerializer.Serialize(new { kind, report }));
    }
}
