/*
 * Stores named string settings under a per-user registry key. Writing creates the key when it is
 * missing, and reading returns null when the key or value is absent.
 */
using Microsoft.Win32;

namespace ZENVOLIN.ZENMEREN.App;

internal class RegistrySettings : ISettings
{
    private const string SettingsPath = @"SOFTWARE\NV\ZENVOLIN.ZENMEREN.App\";
    public void SetValue(string name, string value)
    {
        using var rk = Registry.CurrentUser.CreateSubKey(SettingsPath);
        rk?.SetValue(name, value);
    }

    public string GetValue(string name)
    {
        using var rk = Registry.CurrentUser.OpenSubKey(SettingsPath);
        return rk?.GetValue(name)?.ToString();
    }
}
