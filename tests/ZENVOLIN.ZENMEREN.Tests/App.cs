namespace ZENVOLIN.ZENMEREN.App;

/// <summary>
/// What the linked client files read of the WPF App: the settings, here in memory, and the
/// addresses of the started stand-in server.
/// </summary>
internal static class App
{
    internal static ISettings Settings { get; set; }

    internal static RemoteSettings RemoteSettings { get; set; }
}

internal class MemorySettings : Dictionary<string, string>, ISettings
{
    public void SetValue(string name, string value) => this[name] = value;

    public string GetValue(string name) => TryGetValue(name, out var value) ? value : null;
}
