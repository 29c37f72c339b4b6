/*
 * Holds one photo as PNG bytes for binding. The command opens the TakePhoto dialog over the main
 * window, and only when the dialog closes with a true result does it store the bytes the dialog
 * left in its Tag. Data is a dependency property marked AffectsRender, so setting it redraws bound
 * views.
 */
using System.Windows;
using System.Windows.Input;
using ZENVOLIN.ZENMEREN.App.Controls;

namespace ZENVOLIN.ZENMEREN.App.Models;

internal class ImageModel : DependencyObject
{
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register(nameof(Data), typeof(byte[]), typeof(ImageModel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public ImageModel()
    {
        TakePhotoCommand = new RelayCommand(_ => TakePhoto(), _ => true);
    }

    public ICommand TakePhotoCommand { get; }

    /// <summary>
    /// PNG bytes of the last shot.
    /// </summary>
    public byte[] Data
    {
        get => (byte[])GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    /// <summary>
    /// True only for a non-null array with at least one byte, so both null and an empty array give
    /// false.
    /// </summary>
    public bool Selected => Data is { Length: > 0 };

    private void TakePhoto()
    {
        var window = new TakePhoto { Owner = Application.Current.MainWindow };
        if (window.ShowDialog() == true)
        {
            Data = (byte[])window.Tag;
        }
    }
}
