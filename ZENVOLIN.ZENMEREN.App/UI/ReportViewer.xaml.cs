using System.IO;
using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace ZENVOLIN.ZENMEREN.App.UI;

/// <summary>
/// Shows a generated report, whose links to http://local/ are served from the "local" folder
/// beside the program, or a page by its address.
/// </summary>
public partial class ReportViewer
{
    private ReportViewer()
    {
        InitializeComponent();
        Owner = Application.Current.MainWindow;
    }

    public ReportViewer(string html) : this()
    {
        Loaded += async (_, _) =>
        {
            await WebView.EnsureCoreWebView2Async();
            WebView.CoreWebView2.SetVirtualHostNameToFolderMapping("local",
                Path.Combine(AppContext.BaseDirectory, "local"), CoreWebView2HostResourceAccessKind.Allow);
            WebView.NavigateToString(html);
        };
    }

    public ReportViewer(string url, string title) : this()
    {
        Title = title;
        WebView.Source = new Uri(url);
    }
}
