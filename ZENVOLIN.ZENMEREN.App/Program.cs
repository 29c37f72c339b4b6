/*
 * Entry point that shows the icon splash screen, which closes by itself once startup finishes, and
 * then creates and runs the application.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Windows;

namespace ZENVOLIN.ZENMEREN.App;

partial class App
{
    [STAThread]
    public static void Main()
    {
        var splashScreen = new SplashScreen("resources/icon.ico");
        splashScreen.Show(true);
        var app = new App();
        app.InitializeComponent();
        app.Run();
    }
}
