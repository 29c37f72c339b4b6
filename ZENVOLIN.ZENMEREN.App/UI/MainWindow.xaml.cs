/*
 * Main window bound to a MainModel. Once loaded, it asks the form API for the latest version,
 * shows NewVersionWindow modally when that version is above this assembly's, and then signs in
 * through the model. A failed version check is only logged, so sign-in still runs.
 */
using System.Reflection;
using System.Windows;
using Serilog;
using ZENVOLIN.ZENMEREN.App.Models;
using ZENVOLIN.ZENMEREN.App.RemoteServices;

namespace ZENVOLIN.ZENMEREN.App.UI;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow
{
    private readonly MainModel _model = new();

    public MainWindow()
    {
        InitializeComponent();
        DataContext = _model;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var newVersion = await new UnauthorizedClient(App.RemoteSettings.FormApiUrl).CheckNewVersion();
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            if (newVersion.Version > currentVersion)
            {
                new NewVersionWindow(currentVersion, newVersion) { Owner = this }.ShowDialog();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Ошибка проверки новой версии.");
        }

        await _model.Authorize();
    }
}
