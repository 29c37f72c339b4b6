/*
 * Shows a message with OK and Cancel buttons. The button clicked becomes the ShowDialog result:
 * true for OK, false for Cancel.
 */
using System.Windows;

namespace ZENVOLIN.ZENMEREN.App.UI;

/// <summary>
/// Interaction logic for ModalDialog.xaml
/// </summary>
public partial class ModalDialog
{
    public ModalDialog(string message)
    {
        InitializeComponent();
        MessageText.Text = message;
    }

    private void OkClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void CancelClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
