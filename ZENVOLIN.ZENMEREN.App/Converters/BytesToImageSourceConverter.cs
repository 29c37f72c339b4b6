/*
 * Turns a byte array holding encoded image data into a BitmapImage for binding; anything else
 * becomes null, and converting back is not supported.
 */
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ZENVOLIN.ZENMEREN.App.Converters;

public sealed class BytesToImageSourceConverter : IValueConverter
{
    private BitmapImage ToImage(byte[] array)
    {
        using var ms = new MemoryStream(array);

        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad decodes during EndInit, so the image stays usable after the using statement
        // disposes the stream.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = ms;
        image.EndInit();

        return image;

    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is byte[] array ? ToImage(array) : null;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
