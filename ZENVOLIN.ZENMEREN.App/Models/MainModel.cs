/*
 * View model for the main window: it exposes login state, the Processing flag and the user name as
 * dependency properties, and owns the form client, the image and the report configuration.
 * Authorize sets Authorized, and OnPropertyChanged loads the report list into ReportConfig each
 * time Authorized becomes true. ProcessCommand sends the selected report, its parameter values and
 * the image data to the client, renders the result as an HTML table and opens it in a
 * ReportViewer. Logout asks for confirmation, replaces the client and clears the stored
 * credentials.
 */
using System.Windows;
using System.Windows.Input;
using ZENVOLIN.ZENMEREN.App.Controls;
using ZENVOLIN.ZENMEREN.App.RemoteServices;
using ZENVOLIN.ZENMEREN.App.UI;
using ZENVOLIN.ZENMEREN.Domain.Models;
using Serilog;
using System.Windows.Controls;
using ZENVOLIN.ZENMEREN.App.Capture;
using System.IO;
using System.Net;
using System.Text;

namespace ZENVOLIN.ZENMEREN.App.Models;

internal class MainModel : DependencyObject
{
    public static readonly DependencyProperty AuthorizedProperty =
        DependencyProperty.Register(nameof(Authorized), typeof(bool), typeof(MainModel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty ProcessingProperty =
        DependencyProperty.Register(nameof(Processing), typeof(bool), typeof(MainModel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty AuthErrorProperty =
        DependencyProperty.Register(nameof(AuthError), typeof(string), typeof(MainModel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty UserNameProperty =
        DependencyProperty.Register(nameof(UserName), typeof(string), typeof(MainModel),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Not readonly, because Logout swaps in a new client instance.
    /// </summary>
    private FormServiceClient _client = new FormServiceClient();
    private readonly string _rootPath = 
        Path.GetDirectoryName(AppContext.BaseDirectory);

    public MainModel()
    {
        Image = new ImageModel();
        // CanExecute reads Image.Selected and Authorized, so the buttons change state only when
        // WPF requeries them, which OnPropertyChanged forces after login.
        ProcessCommand = new RelayCommand(_ => DoProcess(), _ => Image.Selected);
        LogoutCommand = new RelayCommand(_ => Logout(), _ => Authorized);
        HelpCommand = new RelayCommand(_ => ShowHelp(), _ => true);
        ReportConfig = new ReportConfigModel();
    }

    public ImageModel Image { get; }

    public ICommand ProcessCommand { get; }

    public ICommand LogoutCommand { get; }
    public ICommand HelpCommand { get; }

    private void ShowHelp()
    {
        new ReportViewer("https://docs.example/files/help.pdf",
            "Просмотр справки").ShowDialog();

    }

    private void Logout()
    {
        var result = new ModalDialog("Вы уверены что хотите выйти или сменить пользователя?")
        {
            Owner = Application.Current.MainWindow
        }.ShowDialog();
        // Only an explicit true result logs out; false or null leaves the session as it is.
        if (result == true)
        {
            _client = new FormServiceClient();
            App.Settings.SetValue("User", "");
            App.Settings.SetValue("Password", "");
            // Setting Authorized to false also runs OnPropertyChanged, which returns at once for
            // an unauthorized state.
            Authorized = false;
        }
    }

    /// <summary>
    /// The override signature forces async void here; the report list is reloaded each time
    /// Authorized becomes true, so a new login refreshes it for the new user.
    /// </summary>
    protected override async void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (ReferenceEquals(e.Property, AuthorizedProperty))
        {
            //если не авторизован то выходим
            if (!Authorized) return;
            UserName = App.Settings.GetValue("User");
            // Forces every command to re-evaluate CanExecute, which enables Logout now that
            // Authorized is true.
            CommandManager.InvalidateRequerySuggested();
            //перезагружаем доступные типы отчетов
            ReportConfig.SetReports(await _client.GetReportList());

        }
    }

    public bool Authorized
    {
        get => (bool)GetValue(AuthorizedProperty);
        set => SetValue(AuthorizedProperty, value);
    }

    public bool Processing
    {
        get => (bool)GetValue(ProcessingProperty);
        set => SetValue(ProcessingProperty, value);
    }

    public string AuthError
    {
        get => (string)GetValue(AuthErrorProperty);
        set => SetValue(AuthErrorProperty, value);
    }

    public string UserName
    {
        get => (string)GetValue(UserNameProperty);
        set => SetValue(UserNameProperty, value);
    }

    public async Task Authorize()
    {
        try
        {
            Processing = true;
            AuthError = null;
            // The client's boolean is assigned directly, so a false result leaves the user logged
            // out with no error text; only an exception sets AuthError.
            Authorized = await _client.Authorize();
        }
        catch (Exception e)
        {
            Log.Error(e, "Ошибка авторизации.");
            AuthError = "Ошибка авторизации. Попробуйте войти, используя Вашу учетную запись.";
        }
        finally
        {
            Processing = false;
        }
    }

    public async Task Authorize(string user, string password)
    {
        try
        {
            Processing = true;
            AuthError = null;
            // Authorized is reset first so a failed attempt never leaves an earlier login active;
            // success here means the client call finished without throwing.
            Authorized = false;
            await _client.Authorize(user, password);
            Authorized = true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Ошибка авторизации.");
            AuthError = "Ошибка авторизации.";
        }
        finally
        {
            Processing = false;
        }
    }

    public ReportConfigModel ReportConfig { get; }

    private async Task GenerateReport()
    {
        if (ReportConfig.SelectedReport == null)
        {
            MessageBox.Show("Выберите необходимый тип заключения.");
            return;
        }
        // Every parameter needs a SelectedValue before this runs; a null one makes the mapping
        // throw, and DoProcess then reports the error in a message box.
        var request = new FormProcessRequest
        {
            FormId = ReportConfig.SelectedReport.Id,
            ParamValues = ReportConfig.SelectedReport.Params
                .Select(x => new ReportParamValue
                {
                    Name = x.Id,
                    Value = x.SelectedValue.Value
                })
                .ToArray()
        };

        // Image.Data is sent with the request; the result supplies the title, description, rows
        // and footer that are rendered below.
        var processResult = await _client.ProcessData(request, Image.Data);

        var source = new StringBuilder();
        // Title, Description, class names and tooltips are HTML-encoded, while column Content and
        // Footer are inserted as markup unchanged.
        source.Append("<h2>").Append(WebUtility.HtmlEncode(processResult.Title)).AppendLine("</h2>");
        if (!string.IsNullOrWhiteSpace(processResult.Description))
        {
            source.Append("<h4>").Append(WebUtility.HtmlEncode(processResult.Description)).AppendLine("</h4>");
        }

        source.Append("<table class='rtable'>");
        source.Append("<link rel='stylesheet' href='http://local/style.css'>");

        foreach (var row in processResult.Rows)
        {
            var rowClass = "";
            if (!string.IsNullOrWhiteSpace(row.Class))
            {
                rowClass = "class='" + WebUtility.HtmlEncode(row.Class) + "'";
            }
            source.AppendLine($"<tr {rowClass}>");
            foreach (var column in row.Columns)
            {
                var tdClass = "";
                if (!string.IsNullOrWhiteSpace(column.Class))
                {
                    tdClass = "class='" + WebUtility.HtmlEncode(column.Class) + "'";
                }

                var tdRowSpan = "";
                // Span attributes appear only when set: a Rowspan of 2 yields rowspan='2', and
                // unset ones add only spaces to the tag.
                if (column.Rowspan.HasValue)
                {
                    tdRowSpan = $"rowspan='{column.Rowspan}'";
                }

                var tdColSpan = "";
                if (column.Colspan.HasValue)
                {
                    tdColSpan = $"colspan='{column.Colspan}'";
                }

                source.Append($"<td {tdClass} {tdRowSpan} {tdColSpan}>{column.Content}");
                if (!string.IsNullOrWhiteSpace(column.Tooltip))
                {
                    // A tooltip adds an info icon after the cell content, and the icon's title
                    // attribute carries the encoded tooltip text.
                    source.Append($"<img src='http://local/info.png' class='tooltip' title='{WebUtility.HtmlEncode(column.Tooltip)}' />");
                }
                source.Append("</td>");
            }
            source.AppendLine("</tr>");
        }
        source.AppendLine("</table>");

        source.Append(processResult.Footer);

        new ReportViewer(source.ToString()).ShowDialog();
    }

    /// <summary>
    /// Processing is reset in finally, even though the exception is rethrown after the user has
    /// seen its message.
    /// </summary>
    private async Task DoProcess()
    {
        try
        {
            Processing = true;
            await GenerateReport();
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message, "Ошибка обработки запроса");
            throw;
        }
        finally
        { 
            Processing = false;
        }
    }
        
}
