using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;
using Monitor.Shared.ServerInformation;
using Serilog;

namespace Monitor.Agent.Services.Linux;

/// <summary>
/// The process list on Linux, read from <c>/proc</c> by the framework.
/// </summary>
[SupportedOSPlatform("linux")]
internal class LinuxProcessService : IInformationService<TaskInfo>
{
    public TaskInfo GetInfo()
    {
        return new TaskInfo { Processes = Processes() };
    }

    private static List<ProcessInfo> Processes()
    {
        try
        {
            // ToList runs inside the try. Select is lazy, so without it a failure reading a
            // process would be thrown outside this catch.
            return Process.GetProcesses().Select(process =>
            {
                // Each Process holds a handle until it is disposed, so it is released once read.
                using (process)
                {
                    return new ProcessInfo
                    {
                        Id = process.Id,
                        Name = process.ProcessName
                    };
                }
            }).ToList();
        }
        catch (Exception ex)
        {
            // Any failure drops the whole list; the report still carries an empty one.
            Log.Warning(ex, "Could not enumerate processes");
            return [];
        }
    }
}
