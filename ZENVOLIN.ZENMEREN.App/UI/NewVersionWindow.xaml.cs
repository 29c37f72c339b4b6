/*
 * Tells the user that a newer version exists and offers its download link, which can be opened in
 * the default browser or copied to the clipboard.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using ZENVOLIN.ZENMEREN.Domain.Models;

namespace ZENVOLIN.ZENMEREN.App.UI;

/// <summary>
///     Interaction logic for NewVersionWindow.xaml
/// </summary>
public partial class NewVersionWindow
{
    public NewVersionWindow(Version currentVersion, VersionModel newVersionModel)
    {
        InitializeComponent();
        // ToString(2) shows only the major and minor parts, so version 2.5.1 is displayed as 2.5.
        MessageText.Text = $"Доступна новая версия {newVersionModel.Version.ToString(2)}!\n" +
                           $"Установленная версия:  {currentVersion.ToString(2)}";
        Hyperlink.NavigateUri = new Uri(newVersionModel.DownloadUrl);
        HyperlinkText.Text = newVersionModel.DownloadUrl;
    }

    private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute lets the system open the URL in the default browser, because a hyperlink
        // in a plain window does not navigate on its own.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
    }

    private void CopyClick(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(Hyperlink.NavigateUri.AbsoluteUri);
        MessageBox.Show("Ссылка скопирована в буфер обмена.");
    }
}
