namespace Monitor.Agent.Services;

/// <summary>
/// One report about the host, read anew at each call.
/// </summary>
/// <typeparam name="T">The report's type.</typeparam>
internal interface IInformationService<out T>
{
    T GetInfo();
}
