/*
 * Builds process-wide settings when the type loads, and when the application object is created,
 * sets up daily file logging in the temp folder. A dispatcher handler logs each UI-thread
 * exception and reports it to the user instead of letting it end the process.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Extensions.Configuration;
using ZENVOLIN.ZENMEREN.App.UI;
using Serilog;

namespace ZENVOLIN.ZENMEREN.App;

/// <summary>
///     Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    internal static ISettings Settings { get; } = new RegistrySettings();

    /// <summary>
    /// appsettings.json must exist, while the Development file is optional and, being added later,
    /// overrides matching keys.
    /// </summary>
    internal static IConfiguration Config { get; } = new ConfigurationBuilder().AddJsonFile("appsettings.json")
        .AddJsonFile("appsettings.Development.json", true)
        .Build();

    /// <summary>
    /// Config is declared above this property so it is built first; binding yields null if the
    /// RemoteSettings section is absent.
    /// </summary>
    internal static RemoteSettings RemoteSettings { get; } = Config.GetSection("RemoteSettings").Get<RemoteSettings>();

    public App()
    {
        DispatcherUnhandledException += App_DispatcherUnhandledException;
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .WriteTo.File(Path.Combine(Path.GetTempPath(), "ZENVOLIN.ZENMEREN.App.log"),
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                rollingInterval: RollingInterval.Day)
            .CreateLogger();
        Log.Information("Приложение запущено.");
    }

    private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        Log.Error(e.Exception, "Произошла непредвиденная ошибка.");
        MessageBox.Show("Произошла непредвиденная ошибка: " + e.Exception.Message);
        // Marking the exception handled keeps the application running after the message box
        // closes.
        e.Handled = true;
    }
}
