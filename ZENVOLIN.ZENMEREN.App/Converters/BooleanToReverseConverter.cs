/*
 * Inverts a boolean for bindings; a null source converts to true, and ConvertBack turns null or
 * non-bool values into null.
 */
using System.Globalization;
using System.Windows.Data;

namespace ZENVOLIN.ZENMEREN.App.Converters;
public class BooleanToReverseConverter : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        !(bool?)value ?? true;

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        !(value as bool?);
    
}
